/*
 * Downloads a texture with UnityWebRequestTexture under TaskManager's scheduling. The request is
 * built in Init, sent in OnStart and polled in Update until it is done, then success or failure is
 * reported through the base class. The texture is read into Result both when the request completes
 * and again in OnSuccess.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace JALSALOR.Foundation
{
    public class TextureLoadTask : LoadTask
    {
        public UnityWebRequest Request { get; protected set; }

        public override void Init(string url)
        {
            base.Init(url);
            Request = UnityWebRequestTexture.GetTexture(url);
        }

        public override void Update()
        {
            if (State != LoadState.Doing)
                return;

            // The outcome is decided by the error text: empty means success, anything else means
            // failure.
            if (Request.isDone)
            {
                if (string.IsNullOrEmpty(Request.error))
                    OnSuccess();
                else
                    OnFailure();
            }
            else
            {
                OnProgress(Request.downloadProgress);
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            Request.SendWebRequest().completed += OnCompleted;
        }

        public override void Cancel()
        {
            State = LoadState.Unknown;
            // The null-conditional call is needed because Dispose clears Request.
            Request?.Abort();
        }

        private void OnCompleted(AsyncOperation operation)
        {
            if (Result != null || string.IsNullOrEmpty(Request.error) == false)
                return;
            Result = DownloadHandlerTexture.GetContent(Request);
        }

        protected override void OnSuccess()
        {
            Result = DownloadHandlerTexture.GetContent(Request);
            base.OnSuccess();
        }

        public override void Dispose()
        {
            Request?.Dispose();
            Request = null;
            base.Dispose();
        }
    }
}
