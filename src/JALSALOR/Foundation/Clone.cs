using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace JALSALOR.Foundation
{
    public class Clone
    {
        /// <summary>
        /// Copies through a binary serialize and deserialize round trip, so the whole object graph
        /// must be serializable.
        /// </summary>
        public static T DeepCopy<T>(T source)
        {
            // Only the declared type is checked. A field of a non-serializable type still throws
            // during Serialize.
            if (!typeof(T).IsSerializable)//System.Runtime.Serialization.SerializationException:“Type '数据类型' in Assembly 'xx' is not marked as serializable.”
            {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object
            if (Object.ReferenceEquals(source, null))
            {
                return default(T);
            }

            IFormatter formatter = new BinaryFormatter();

            Stream stream = new MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, source);
                // Rewinds so deserialization reads from the start.
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
