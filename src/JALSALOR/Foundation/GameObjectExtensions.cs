/*
 * Builds the slash-separated path from the root down to the object by prepending each parent's
 * name, e.g. "Canvas/Panel/Button".
 */
using UnityEngine;

namespace JALSALOR.Foundation
{
    public static class GameObjectExtensions
    {
        public static string GetNodePathInHierarchy(this GameObject obj)
        {
            var nodePath = obj.name;
            var parent = obj.transform.parent;
            while (parent != null)
            {
                nodePath = parent.name + "/" + nodePath;
                parent = parent.parent;
            }

            return nodePath;
        }
    }
}
