/*
 * Serializable helper that clones a MonoBehaviour prefab under a parent Transform and keeps the
 * clones in instanceList, so they can be destroyed one at a time or all together.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Drone
{
    [System.Serializable]
    public class PrefabListUtility<T>  where T : MonoBehaviour
    {
        public T prefab;
        public Transform parentTransform;
        [SerializeField] private List<T> instanceList = new List<T>();

        public T CreatePrefab()
        {
            // Both references must be set; otherwise nothing is created and null is returned.
            if (prefab != null && parentTransform != null)
            {
                // 如果预制件和父物体都存在，则在父物体下创建预制件
                T newObj = GameObject.Instantiate(prefab, parentTransform);
                // Activating the clone lets the prefab be kept inactive as a template.
                newObj.gameObject.SetActive(true);
                instanceList.Add(newObj);
                return newObj;
            }

            return null;
        }
        
        public void DestroyPrefab(T instance)
        {
            // Instances that were not created through this list are ignored.
            if (instanceList.Contains(instance))
            {
                instanceList.Remove(instance);
                GameObject.Destroy(instance.gameObject);
            }
        }
        
        public void DestroyAllPrefabs()
        {
            // 如果列表中存在预制件，则销毁所有预制件
            foreach (var instance in instanceList)
            {
                GameObject.Destroy(instance.gameObject);
            }
        
            // The list is cleared after the loop because removing entries inside the foreach would
            // throw.
            instanceList.Clear();
        }
    }
}
