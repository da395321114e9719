using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;

namespace JALSALOR.ToolKit.Runtime
{
    /// <summary>
    /// Sends its fields as query parameters, escaped, after any query the Uri already has. Get
    /// copies the shared WebRequest fields in when the request is created.
    /// </summary>
    public class GetRequest<T> : RequestBase<T> where T : class, IResponse, new()
    {
        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        public GetRequest(Uri uri) : base(uri)
        {
        }

        public Dictionary<string, object> Data => _data;

        /// <summary>
        /// A repeated key takes the later value. A null value is sent as an empty parameter.
        /// </summary>
        public override RequestBase<T> AddField(string key, object value)
        {
            _data[key] = value;
            return this;
        }

        public override RequestBase<T> AddField(Dictionary<string, object> values)
        {
            foreach (var (key, value) in values)
            {
                AddField(key, value);
            }

            return this;
        }

        protected override UnityWebRequest CreateRequest()
        {
            var url = Uri.AbsoluteUri;
            if (_data.Count > 0)
            {
                var query = string.Join("&", _data.Select(kv =>
                    UnityWebRequest.EscapeURL(kv.Key) + "=" + UnityWebRequest.EscapeURL(kv.Value?.ToString() ?? "")));
                url += (string.IsNullOrEmpty(Uri.Query) ? "?" : "&") + query;
            }

            return UnityWebRequest.Get(url);
        }
    }
}
