using JALSALOR.Foundation;
using JALSALOR.ToolKit.Runtime;

namespace Drone
{
    /// <summary>
    /// The backend's address, read from Configs/RequestConfig.json by BaseConfig when the scene's
    /// RequestConfig object wakes. Token is the login token; while it is set every request carries
    /// it as a bearer header.
    /// </summary>
    public class RequestConfig : BaseConfig
    {
        public static string ServerUrl = "http://127.0.0.1:5080/";

        private static string _token;

        public static string Token
        {
            get => _token;
            set
            {
                _token = value;
                if (string.IsNullOrEmpty(value))
                {
                    WebRequest.RemoveHeader("AUTHORIZATION");
                }
                else
                {
                    WebRequest.BearerToken = value;
                }
            }
        }

        /// <summary>
        /// The server address with exactly one trailing slash.
        /// </summary>
        public static string GetBaseUrl()
        {
            return ServerUrl.TrimEnd('/') + "/";
        }

        public static string GetUrl(string path)
        {
            return GetBaseUrl() + path.TrimStart('/');
        }
    }
}
