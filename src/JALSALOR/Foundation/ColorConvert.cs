/*
 * Serializes UnityEngine.Color for Json.NET as an object with r, g, b and a float properties;
 * JsonExtensions puts it in its default converter list. It only writes, and reading a Color is
 * left to Json.NET's own handling.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace JALSALOR.Foundation {
    public class ColorConvert : JsonConverter {
        public override bool CanConvert(Type objectType) {
            if (objectType == typeof(Color)) {
                return true;
            }

            return false;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                                        JsonSerializer serializer) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// False makes Json.NET skip this converter when reading, so the serializer never reaches
        /// ReadJson.
        /// </summary>
        public override bool CanRead {
            get { return false; }
        }

        public override bool CanWrite {
            get { return true; }
        }

        /// <summary>
        /// CanConvert limits this to Color, so obj is a boxed Color; Color.red writes
        /// {"r":1.0,"g":0.0,"b":0.0,"a":1.0}.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object obj, JsonSerializer serializer) {
            var color = (Color) obj;
            writer.WriteStartObject();
            writer.WritePropertyName(("r"));
            writer.WriteValue(color.r);
            writer.WritePropertyName(("g"));
            writer.WriteValue(color.g);
            writer.WritePropertyName(("b"));
            writer.WriteValue(color.b);
            writer.WritePropertyName(("a"));
            writer.WriteValue(color.a);
            writer.WriteEndObject();
        }
    }
}
