/*
 * Wraps each account endpoint as one request. The URL comes from RequestConfig.GetUrl, inputs go
 * in as named form fields through WebRequest's fluent builder, and the caller's callback receives
 * the parsed WebResponse envelope when the request completes. Send is the last call in every
 * chain, after the fields and the completion handler are attached. None of these methods stores a
 * token from a reply; only Logout touches RequestConfig.Token.
 */
using JALSALOR.ToolKit.Runtime;
using UnityEngine.Events;

namespace Drone
{
    /// <summary>
    /// Account requests. Login and Register answer with the user record and its token.
    /// </summary>
    public static class LoginRequest
    {
        /// <summary>
        /// A successful reply's token is not saved here; the caller must assign RequestConfig.Token
        /// for later requests to carry it.
        /// </summary>
        public static void Login(string username, string password, UnityAction<WebResponse<LoginData>> callback)
        {
            WebRequest.Post<WebResponse<LoginData>>(RequestConfig.GetUrl("user/login"))
                .AddField("username", username)
                .AddField("password", password)
                .OnComplete(callback)
                .Send();
        }

        /// <summary>
        /// Sends all five inputs exactly as given, with no checks made here.
        /// </summary>
        public static void Register(string username, string password, string name, string activeCode, string verificationCode,
            UnityAction<WebResponse<LoginData>> callback)
        {
            WebRequest.Post<WebResponse<LoginData>>(RequestConfig.GetUrl("user/register"))
                .AddField("username", username)
                .AddField("password", password)
                .AddField("name", name)
                .AddField("activeCode", activeCode)
                .AddField("verificationCode", verificationCode)
                .OnComplete(callback)
                .Send();
        }

        /// <summary>
        /// type is "REGISTER" or "RESET_PASSWORD".
        /// </summary>
        public static void SendVerificationCode(string mail, string type, UnityAction<WebResponse<object>> callback)
        {
            WebRequest.Post<WebResponse<object>>(RequestConfig.GetUrl("user/send-code"))
                .AddField("mail", mail)
                .AddField("type", type)
                .OnComplete(callback)
                .Send();
        }

        public static void ResetPassword(string username, string password, string verificationCode, UnityAction<WebResponse<object>> callback)
        {
            WebRequest.Post<WebResponse<object>>(RequestConfig.GetUrl("user/reset-password"))
                .AddField("username", username)
                .AddField("password", password)
                .AddField("verificationCode", verificationCode)
                .OnComplete(callback)
                .Send();
        }

        public static void Active(string activeCode, UnityAction<WebResponse<object>> callback)
        {
            WebRequest.Post<WebResponse<object>>(RequestConfig.GetUrl("user/active"))
                .AddField("activeCode", activeCode)
                .OnComplete(callback)
                .Send();
        }

        /// <summary>
        /// With clearToken the stored token is dropped once the reply arrives, whatever it says.
        /// A timeout of -1 keeps WebRequest's default.
        /// </summary>
        public static void Logout(UnityAction<WebResponse<object>> callback, bool clearToken = true, int timeout = -1)
        {
            WebRequest.Post<WebResponse<object>>(RequestConfig.GetUrl("user/logout"))
                .SetTimeout(timeout)
                .OnComplete(response =>
                {
                    // Setting Token to null makes RequestConfig remove the AUTHORIZATION header.
                    // This happens before the callback, so the caller already sees the logged-out
                    // state, and a failed or timed-out reply still clears it.
                    if (clearToken)
                    {
                        RequestConfig.Token = null;
                    }

                    // Unlike the other methods, this one tolerates a null callback.
                    callback?.Invoke(response);
                })
                .Send();
        }

        public static void ChangeRegion(string region, UnityAction<WebResponse<object>> callback)
        {
            WebRequest.Post<WebResponse<object>>(RequestConfig.GetUrl("user/region"))
                .AddField("region", region)
                .OnComplete(callback)
                .Send();
        }

        public static void ChangeUserName(string name, UnityAction<WebResponse<object>> callback)
        {
            WebRequest.Post<WebResponse<object>>(RequestConfig.GetUrl("user/name"))
                .AddField("name", name)
                .OnComplete(callback)
                .Send();
        }
    }
}
