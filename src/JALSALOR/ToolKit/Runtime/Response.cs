/*
 * Default result that keeps the raw outcome and download handler. It counts as successful only
 * when the result equals Success.
 */
using UnityEngine.Networking;

namespace JALSALOR.ToolKit.Runtime
{
    public class Response : IResponse
    {
        public UnityWebRequest.Result Result { get; private set; }
        public DownloadHandler Handler { get; private set; }
        protected bool _isSuccess;

        /// <summary>
        /// Virtual, so subclasses can replace the check that SetResult records.
        /// </summary>
        public virtual bool IsSuccess => _isSuccess;

        public virtual void SetResult(UnityWebRequest.Result result, DownloadHandler handler)
        {
            Result = result;
            Handler = handler;
            _isSuccess = result == UnityWebRequest.Result.Success;
        }
    }
}
