/*
 * Provides one shared instance per type: Singleton for plain classes created with new, and
 * MonoSingleton for components that are found in the scene or created on a new GameObject. Static
 * fields in a generic class are separate for each T, so every derived type keeps its own instance
 * and quit flag.
 */
using UnityEngine;

namespace JALSALOR.Foundation
{
    public class Singleton<T> where T : class, new()
    {
        private static T _instance;

        public static bool isExists => _instance != null;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new T();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Only clears the reference, so the next Instance read builds a fresh object.
        /// </summary>
        public static void DestroySingleton()
        {
            if (isExists)
            {
                _instance = default(T);
            }
        }
    }

    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        protected virtual bool IsDontDestroyOnLoad => _isDontDestroyOnLoad;

        [SerializeField]
        protected bool _isDontDestroyOnLoad;

        private static bool _isQuited = false;

        private static T _instance = null;

        public static bool isExists => _instance != null;

        [JetBrains.Annotations.CanBeNull]
        public static T Instance
        {
            get
            {
                // After OnApplicationQuit nothing is searched for or created, so the getter can
                // return null during shutdown.
                if (!_isQuited && _instance == null)
                {
                    var findInstance = FindInstance();
                    if (findInstance == null)
                    {
                        findInstance = CreateNewSingleton();
                    }

                    _instance = findInstance;
                }

                return _instance;
            }
        }

        private static T FindInstance()
        {
            return GameObject.FindObjectOfType<T>();
        }

        protected virtual string GetGameObjectName()
        {
            return typeof(T).Name;
        }

        private static T CreateNewSingleton()
        {
            var go = new GameObject();
            var instance = go.AddComponent<T>();

            go.name = instance.GetGameObjectName();

            return instance;
        }

        public virtual void Awake()
        {
            // A second copy destroys its whole GameObject, not just the component, and leaves the
            // first instance registered; subclasses that override Awake need to call this base
            // version for that to hold.
            if (_instance != null && _instance != this)
            {
                Destroy(this.gameObject);
                return;
            }
            

            _instance = this as T;

            if (IsDontDestroyOnLoad)
            {
                DontDestroyOnLoad(this.gameObject);
            }

        }

        public static void DestroySingleton()
        {
            if (isExists)
            {
                Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        protected virtual  void OnApplicationQuit()
        {
            _isQuited = true;
        }
    }
}
