/*
 * Contract for result objects that a finished web request fills in through SetResult.
 */
using UnityEngine.Networking;

namespace JALSALOR.ToolKit.Runtime
{
    public interface IResponse
    {
        bool IsSuccess { get; }
        void SetResult(UnityWebRequest.Result result, DownloadHandler handler);
    }
}
