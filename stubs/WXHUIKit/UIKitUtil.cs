// Stand-in for the WXHUIKit asset's UIKitUtil: UI prefabs looked up by name through Resources.
using UnityEngine;

namespace WXHUIKit.Runtime
{
    public static class UIKitUtil
    {
        public static T GetUIPrefab<T>(string name) where T : Object => Resources.Load<T>(name);
    }
}
