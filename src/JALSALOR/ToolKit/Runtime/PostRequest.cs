/*
 * Builds POST requests whose fields collect in a dictionary that is created on first use and
 * serialized with ToJson into a UTF-8 body. Setting a field again under the same key replaces the
 * earlier value. RequestBase calls CreateRequest only when its send coroutine starts, so fields
 * added before Send or SendBy are all included.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using JALSALOR.Foundation;

namespace JALSALOR.ToolKit.Runtime
{
    public class PostRequest<T> : RequestBase<T> where T : class, IResponse, new()
    {
        private Dictionary<string, object> _data;
        public PostRequest(Uri uri) : base(uri)
        {
        }

        public Dictionary<string, object> Data
        {
            get
            {
                // Data never returns null, so callers can add fields without checking.
                if (_data == null) _data = new Dictionary<string, object>();
                return _data;
            }
        }

        public override RequestBase<T> AddField(string key, object value)
        {
            Data[key] = value;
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
            var body = "";
            // An empty dictionary leaves the body empty, so no upload handler is attached.
            if (Data != null && Data.Count > 0)
            {
                body = Data.ToJson();
            }

            var www = new UnityWebRequest(Uri, UnityWebRequest.kHttpVerbPOST);
            if (string.IsNullOrEmpty(body))
            {
                // Without an upload handler, the content type is sent as a plain request header
                // instead.
                www.SetRequestHeader("Content-Type", ContentType);
            }
            else
            {
                var bodyRaw = System.Text.Encoding.UTF8.GetBytes(body);
                www.uploadHandler = new UploadHandlerRaw(bodyRaw);
                www.uploadHandler.contentType = ContentType;
            }

            return www;
        }

    }
}
