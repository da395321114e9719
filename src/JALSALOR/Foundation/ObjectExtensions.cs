/*
 * Deep-copies by serializing with ToJson and deserializing as T, so only state that survives a
 * JSON round trip is carried over.
 */
namespace JALSALOR.Foundation {
    
    public static class ObjectExtensions {

        /// <summary>
        /// Copy 一份 Class
        /// </summary>
        public static T Copy<T>(this object obj) {
            return JsonExtensions.ToJson(obj).ToObject<T>();
        }
    }
}
