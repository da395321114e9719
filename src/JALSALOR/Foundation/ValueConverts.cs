/*
 * Newtonsoft.Json converters that write Unity vectors and quaternions, and Unity.Mathematics
 * double vectors, as JSON objects keyed by component name. Each subclass supplies only the key
 * list and how to split a value into doubles and join doubles back. The base class does all
 * reading and writing, so Names, Split and Join must agree on count and order. Float components
 * widen to double on write and narrow back on read.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.Mathematics;
using UnityEngine;

namespace JALSALOR.Foundation {
    /// <summary>
    /// Reads and writes a value type as an object of its named components, e.g. Vector3.up as
    /// {"x":0.0,"y":1.0,"z":0.0}. A component missing from the JSON reads as 0.
    /// </summary>
    public abstract class ComponentsConvert<T> : JsonConverter where T : struct {
        /// <summary>
        /// The order here sets the property order on write and which array slot each key fills on
        /// read; Split must return one value per name.
        /// </summary>
        protected abstract string[] Names { get; }
        protected abstract double[] Split(T value);
        protected abstract T Join(double[] components);

        public override bool CanConvert(Type objectType) {
            // Accepting T? as well lets one registered converter also handle nullable members of
            // the same type.
            return objectType == typeof(T) || objectType == typeof(T?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                                        JsonSerializer serializer) {
            if (reader.TokenType == JsonToken.Null) {
                // A JSON null becomes default(T), all components zero, for a plain T, and null for
                // T?.
                return objectType == typeof(T) ? default(T) : (object) null;
            }

            // Load reads the whole object, so a token that is not an object makes it throw; keys
            // outside Names are read but ignored.
            var obj = JObject.Load(reader);
            var names = Names;
            var components = new double[names.Length];
            for (int i = 0; i < names.Length; i++) {
                // An absent key gives null, which becomes 0; e.g. {"x":2} read as a Vector3 gives
                // (2, 0, 0).
                components[i] = obj.Value<double?>(names[i]) ?? 0;
            }

            return Join(components);
        }

        public override void WriteJson(JsonWriter writer, object obj, JsonSerializer serializer) {
            var names = Names;
            var components = Split((T) obj);
            writer.WriteStartObject();
            for (int i = 0; i < names.Length; i++) {
                writer.WritePropertyName(names[i]);
                // Each component is written as a double, so 0.1f appears as 0.10000000149011612.
                writer.WriteValue(components[i]);
            }
            writer.WriteEndObject();
        }
    }

    public class Vector2Convert : ComponentsConvert<Vector2> {
        protected override string[] Names => new[] { "x", "y" };
        protected override double[] Split(Vector2 v) => new double[] { v.x, v.y };
        /// <summary>
        /// Each double is narrowed to float, so digits beyond float precision are lost on read.
        /// </summary>
        protected override Vector2 Join(double[] c) => new Vector2((float) c[0], (float) c[1]);
    }

    public class Vector3Convert : ComponentsConvert<Vector3> {
        protected override string[] Names => new[] { "x", "y", "z" };
        protected override double[] Split(Vector3 v) => new double[] { v.x, v.y, v.z };
        protected override Vector3 Join(double[] c) => new Vector3((float) c[0], (float) c[1], (float) c[2]);
    }

    public class Vector4Convert : ComponentsConvert<Vector4> {
        protected override string[] Names => new[] { "x", "y", "z", "w" };
        protected override double[] Split(Vector4 v) => new double[] { v.x, v.y, v.z, v.w };
        protected override Vector4 Join(double[] c) => new Vector4((float) c[0], (float) c[1], (float) c[2], (float) c[3]);
    }

    public class QuaternionConvert : ComponentsConvert<Quaternion> {
        protected override string[] Names => new[] { "x", "y", "z", "w" };
        protected override double[] Split(Quaternion q) => new double[] { q.x, q.y, q.z, q.w };
        /// <summary>
        /// The four numbers are taken as stored, with no normalisation, so a non-unit quaternion in
        /// the JSON stays non-unit.
        /// </summary>
        protected override Quaternion Join(double[] c) => new Quaternion((float) c[0], (float) c[1], (float) c[2], (float) c[3]);
    }

    public class Double2Convert : ComponentsConvert<double2> {
        protected override string[] Names => new[] { "x", "y" };
        protected override double[] Split(double2 v) => new[] { v.x, v.y };
        /// <summary>
        /// No cast is needed here, so double vectors round-trip with no loss.
        /// </summary>
        protected override double2 Join(double[] c) => new double2(c[0], c[1]);
    }

    public class Double3Convert : ComponentsConvert<double3> {
        protected override string[] Names => new[] { "x", "y", "z" };
        protected override double[] Split(double3 v) => new[] { v.x, v.y, v.z };
        protected override double3 Join(double[] c) => new double3(c[0], c[1], c[2]);
    }

    public class Double4Convert : ComponentsConvert<double4> {
        protected override string[] Names => new[] { "x", "y", "z", "w" };
        protected override double[] Split(double4 v) => new[] { v.x, v.y, v.z, v.w };
        protected override double4 Join(double[] c) => new double4(c[0], c[1], c[2], c[3]);
    }
}
