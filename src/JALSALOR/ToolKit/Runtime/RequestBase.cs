/*
 * Shared lifecycle for one HTTP request. Chained setters record headers, timeout, content type and
 * callbacks. Send or SendBy then starts a coroutine that builds the request through the subclass's
 * CreateRequest and sends it. When the send finishes, the coroutine fills a new T and calls the
 * success or failure callback, then the complete callback. The object is also an IEnumerator, so
 * another coroutine can yield on it until Response is set. Abort stops the coroutine, still sets
 * Response and calls the complete callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using JALSALOR.Foundation;

namespace JALSALOR.ToolKit.Runtime
{
    public abstract class RequestBase<T> : IDisposable, IEnumerator where T : class, IResponse, new()
    {
        private Coroutine _requestCoroutine;
        private MonoBehaviour _sender;
        private UnityAction<T> _onSuccess;
        private UnityAction<T> _onFailure;
        private UnityAction<T> _onComplete;
        private Dictionary<string, string> _headers;
        /// <summary>
        /// A value of -1 means unset, and Timeout then falls back to the global WebRequest.Timeout;
        /// because the check is &gt;= 0, SetTimeout(0) yields 0 rather than the default.
        /// </summary>
        private int _timeout = -1;
        private string _contentType = "application/json;charset=utf-8";

        public int Timeout => _timeout >= 0 ? _timeout : WebRequest.Timeout;
        public UnityWebRequest www { get; protected set; }
        public Uri Uri { get; protected set; }
        public Dictionary<string, string> Headers
        {
            get
            {
                if (_headers == null) _headers = new Dictionary<string, string>();
                return _headers;
            }
        }

        public RequestBase(Uri uri)
        {
            Uri = uri;
        }

        public RequestBase<T> AddHeader(string key, object value)
        {
            Headers[key] = value.ToString();
            return this;
        }

        public RequestBase<T> SetTimeout(int timeout)
        {
            _timeout = timeout;
            return this;
        }
        
        /// <summary>
        /// Each callback slot holds one delegate, so a second call replaces the first rather than
        /// adding to it.
        /// </summary>
        public RequestBase<T> OnSuccess(UnityAction<T> callback)
        {
            _onSuccess = callback;
            return this;
        }

        public T Response { get; protected set; }

        public virtual string ContentType => _contentType;

        public virtual RequestBase<T> SetContentType(string contentType)
        {
            _contentType = contentType;
            return this;
        }
        public RequestBase<T> OnFailure(UnityAction<T> callback)
        {
            _onFailure = callback;
            return this;
        }

        public RequestBase<T> OnComplete(UnityAction<T> callback)
        {
            _onComplete = callback;
            return this;
        }

        protected abstract UnityWebRequest CreateRequest();
        public abstract RequestBase<T> AddField(string key, object value);
        public abstract RequestBase<T> AddField(Dictionary<string, object> values);

        /// <summary>
        /// The chosen MonoBehaviour runs the coroutine and is kept so Abort can stop it there; Send
        /// uses the WebRequest singleton instead.
        /// </summary>
        public RequestBase<T> SendBy(MonoBehaviour sender)
        {
            _sender = sender;
            _requestCoroutine = sender.StartCoroutine(SendInternal());
            return this;
        }

        public RequestBase<T> Send()
        {
            _sender = WebRequest.Instance;
            _requestCoroutine = WebRequest.Instance.StartCoroutine(SendInternal());
            return this;
        }
        protected virtual IEnumerator SendInternal()
        {
            www = CreateRequest();
            // Set after CreateRequest, so every response is read from a buffered download handler.
            www.downloadHandler = new DownloadHandlerBuffer();
            www.timeout = Timeout;

            // Per-request headers are applied after CreateRequest, so they override same-named
            // headers set there.
            if (_headers != null && _headers.Count > 0)
            {
                foreach (var (key, value) in _headers)
                {
                    www.SetRequestHeader(key, value);
                }
            }

            yield return www.SendWebRequest();
            // Response becomes non-null only at this point, which ends waiting through MoveNext.
            Response = new();
            try
            {
                Response.SetResult(www.result, www.downloadHandler);
                if (Response.IsSuccess)
                {
                    _onSuccess?.Invoke(Response);
                }
                else
                {
                    _onFailure?.Invoke(Response);
                }
            }
            catch (Exception e)
            {
                // Errors from SetResult or a callback are logged rather than rethrown, so the
                // complete callback still runs.
                Debug.LogError(e);
            }
            finally
            {
                // Runs after the success or failure callback, and also after a caught error.
                _onComplete?.Invoke(Response);
                _requestCoroutine = null;
            }
        }

        public void Abort()
        {
            www?.Abort();
            // A finished or never-started request has a null coroutine, so Abort returns here
            // without calling the complete callback a second time.
            if (_requestCoroutine == null) return;
            _sender.StopCoroutine(_requestCoroutine);
            _requestCoroutine = null;
            // The stopped coroutine never sets Response, so set it here to end the MoveNext wait.
            Response = new();
            try
            {
                // SetResult reports whatever state the aborted request had reached.
                if (www != null) Response.SetResult(www.result, www.downloadHandler);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            finally
            {
                _onComplete?.Invoke(Response);
            }
        }

        public void Dispose()
        {
            // Aborting first makes a running request end and fire its complete callback before it
            // is disposed.
            Abort();
            www?.Dispose();
        }

        public bool MoveNext()
        {
            // Returns true while Response is null.
            return Response == null;
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Never assigned, so it stays null; only MoveNext matters to a waiting coroutine.
        /// </summary>
        public object Current { get; }
    }
}
