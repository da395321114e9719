// Stand-in for the Unity engine's Android Java bridge: there is no Android here, so every call finds nothing.
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { }

        public T Call<T>(string methodName, params object[] args) => default;
        public void Call(string methodName, params object[] args) { }
        public T Get<T>(string fieldName) => default;
        public T GetStatic<T>(string fieldName) => default;
        public T CallStatic<T>(string methodName, params object[] args) => default;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
