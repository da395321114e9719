/*
 * Json.NET helpers that share one settings recipe. GetSettings starts from a fixed list of Unity
 * vector, double-vector, quaternion and color converters, adds any caller converters and turns
 * type names off. ToJson, ToBytes and every ToObject overload build their settings through it, so
 * the defaults apply in both directions. ToDictionary and SetClassValue use Json.NET's plain calls
 * instead.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace JALSALOR.Foundation {
    public static class JsonExtensions {
        /// <summary>
        /// Built once on first use and shared by all calls. GetSettings copies it, so converters
        /// passed by a caller never end up in this list.
        /// </summary>
        private static List<JsonConverter> _defaultConverters;

        private static List<JsonConverter> DefaultConverters {
            get {
                if (_defaultConverters == null) {
                    _defaultConverters = new List<JsonConverter>();
                    _defaultConverters.Add(new Vector2Convert());
                    _defaultConverters.Add(new Vector3Convert());
                    _defaultConverters.Add(new Vector4Convert());
                    _defaultConverters.Add(new Double2Convert());
                    _defaultConverters.Add(new Double3Convert());
                    _defaultConverters.Add(new Double4Convert());
                    _defaultConverters.Add(new QuaternionConvert());
                    _defaultConverters.Add(new ColorConvert());
                }

                return _defaultConverters;
            }
        }

        /*******************************************************************************
        *  Name:              JsonSerializer & Deserialize
        *  Description        提取成一起，避免重复写
        ******************************************************************************/
        public static JsonSerializerSettings GetSettings(List<JsonConverter> converters = null,
                                                         Formatting formatting = Formatting.None) {
            // Caller converters come after the defaults. Json.NET takes the first converter whose
            // CanConvert accepts a type, so a caller converter cannot replace a default one for
            // the same type.
            var settings = new JsonSerializerSettings {
                                                          TypeNameHandling = TypeNameHandling.None,
                                                          Converters =
                                                              new List<JsonConverter>(DefaultConverters),
                                                          Formatting = formatting
                                                      };

            if (converters != null) {
                foreach (var converter in converters) {
                    settings.Converters.Add(converter);
                }
            }

            return settings;
        }


        /// <summary>
        /// Round-trips through JSON text without the default converters. Nested objects and arrays
        /// come back as Json.NET token objects rather than as dictionaries or lists.
        /// </summary>
        public static Dictionary<string, object> ToDictionary(this object obj) {
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(obj));
        }


        public static T ToObject<T>(this string json, List<JsonConverter> converters = null) {
            try {
                T value = JsonConvert.DeserializeObject<T>(json, GetSettings(converters));
                return value;
            }
            catch (Exception e) {
                // Any failure becomes a plain Exception carrying the json text and the message;
                // the original exception is not attached as the inner one.
                throw new Exception("Deserialize JsonString to Object failure, json=" + json + " error=" + e.Message);
            }
        }

        public static object ToObject(this string json, Type type, List<JsonConverter> converters = null) {
            try {
                var value = JsonConvert.DeserializeObject(json, type, GetSettings(converters));
                return value;
            }
            catch (Exception e) {
                throw new Exception("Deserialize JsonString to Object failure, json=" + json + " error=" + e.Message);
            }
        }


        public static string ToJson(this object obj, List<JsonConverter> converters = null,
                                    Formatting formatting = Formatting.None) {
            return JsonConvert.SerializeObject(obj, GetSettings(converters, formatting));
        }

        /// <summary>
        /// 通过读取json, 给类的静态变量赋值
        /// </summary>
        public static void SetClassValue(this JObject obj, Type target, System.Reflection.BindingFlags bindingAttr = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public) {
            // Only fields matching bindingAttr are visited, which by default means the public
            // static ones.
            var fields = target.GetFields(bindingAttr);
            foreach (var fieldInfo in fields) {
                try {
                    // The lookup uses the exact field name; a field with no matching key keeps its
                    // current value.
                    var jToken = obj.GetValue(fieldInfo.Name);
                    if (jToken != null) {
                        var fieldValue = jToken.ToObject(fieldInfo.FieldType);
                        // A null target means only static fields can be set. An instance field, or
                        // a value that will not convert, throws and is logged, and the loop goes
                        // on.
                        fieldInfo.SetValue(null, fieldValue);
                    }
                }
                catch (Exception e) {
                    Debug.LogError(e);
                }
            }
        }

        public static byte[] ToBytes(this object obj, List<JsonConverter> converters = null) {
            string json = JsonConvert.SerializeObject(obj, GetSettings(converters));
            // Encodes as UTF-8 without a byte order mark; ToObject<T>(byte[]) reverses it.
            return System.Text.Encoding.UTF8.GetBytes(json);
        }

        public static T ToObject<T>(this byte[] bytes, List<JsonConverter> converters = null) {
            string json = System.Text.Encoding.UTF8.GetString(bytes);
            // Unlike the string overloads, exceptions here propagate unwrapped.
            T t = JsonConvert.DeserializeObject<T>(json, GetSettings(converters));
            return t;
        }
    }
}
