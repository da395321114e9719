/*
 * Holds the logged-in user's info and a local cache of per-map scores, and wraps the login,
 * account, score and activation requests. Each wrapper sends a request asynchronously. On success
 * it first updates local state, such as UserInfo, RequestConfig.Token or Scores, and then calls
 * onSuccess. On failure it passes the server message, or the code and message for Login, to the
 * failure callback. Login or Register must succeed before the members that dereference UserInfo
 * are used. GetAllScores fills the cache that UpdateScore compares against.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using JALSALOR.Foundation;
using LeafDronePhysics;

namespace Drone
{
    public class UserCenter: Singleton<UserCenter>
    {
        public UserInfo UserInfo { get; set; }
        /// <summary>
        /// Dereferences UserInfo, which stays null until Login or Register succeeds and becomes
        /// null again after Logout.
        /// </summary>
        public bool IsActive => UserInfo.active;
        
        /// <summary>
        /// Null until GetAllScores succeeds or a score upload succeeds. A successful GetAllScores
        /// replaces the whole list with the server's data.
        /// </summary>
        public List<ScoreData> Scores { get; private set; }


        /// <summary>
        /// Linear search that returns the first entry for mapId. A null or empty cache gives false
        /// and a null score.
        /// </summary>
        public bool TryGetScore(int mapId, out ScoreData score)
        {
            score = null;
            if (Scores == null || Scores.Count == 0)
            {
                return false;
            }
            foreach (var s in Scores)
            {
                if (s.mapId == mapId)
                {
                    score = s;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When the request fails, Scores keeps its previous contents and only an error is logged.
        /// </summary>
        public void GetAllScores()
        {
            ScoreRequest.GetUserScore(response =>
            {
                if (response.IsSuccess)
                {
                    Scores = response.data;
                }
                else
                {
                    Debug.LogError($"获取分数失败！");
                }
            });
        }

        /// <summary>
        /// A lower score is a better record. A request is sent only when the new score is strictly
        /// below the cached one, and a map with no cached entry compares against float.MaxValue.
        /// Example: cached 42.5 and new 40 uploads; new 45 or 42.5 skips the request and returns
        /// the cached 42.5 entry. On success the cache takes the server's returned data before the
        /// callback runs. On failure errCallback runs and an error is logged.
        /// </summary>
        public void UpdateScore(int mapId, float score, UnityAction<ScoreData> callback, UnityAction errCallback)
        {
            float recordScore = float.MaxValue;
            if (TryGetScore(mapId, out var oldScore))
            {
                recordScore = oldScore.score;
            }
            if (score < recordScore)
            {
                ScoreRequest.UpdateUserScore(mapId, score, (response) =>
                {
                    if (response.IsSuccess)
                    {
                        UpdateScore(response.data);
                        callback?.Invoke(response.data);
                    }
                    else
                    {
                        errCallback?.Invoke();
                        Debug.LogError($"更新分数失败！");
                    }
                });
            }
            else
            {
                // This is null when no cached entry exists and the score is not below
                // float.MaxValue, for example NaN or positive infinity.
                callback?.Invoke(oldScore);
            }
        }
        
        /// <summary>
        /// Same record rule as the overload above. Here a failed upload only logs an error, and
        /// callback is not invoked.
        /// </summary>
        public void UpdateScore(int mapId, float score, UnityAction<ScoreData> callback)
        {
            float recordScore = float.MaxValue;
            if (TryGetScore(mapId, out var oldScore))
            {
                recordScore = oldScore.score;
            }
            if (score < recordScore)
            {
                ScoreRequest.UpdateUserScore(mapId, score, (response) =>
                {
                    if (response.IsSuccess)
                    {
                        UpdateScore(response.data);
                        callback?.Invoke(response.data);
                    }
                    else
                    {
                        Debug.LogError($"更新分数失败！");
                    }
                });
            }
            else
            {
                callback?.Invoke(oldScore);
            }
        }

        /// <summary>
        /// Keeps at most one entry per map by removing the old one before adding; Scores is
        /// created empty if it has not been loaded yet.
        /// </summary>
        private void UpdateScore(ScoreData scoreData)
        {
            // The removal can come before the null check because TryGetScore returns false when
            // Scores is null, so Remove is never called on a null list.
            if (TryGetScore(scoreData.mapId, out var oldScore))
            {
                Scores.Remove(oldScore);
            }
            if (Scores == null)
            {
                Scores = new List<ScoreData>();
            }
            Scores.Add(scoreData);
        }
        
        /// <summary>
        /// On success, stores the user info and the returned token in RequestConfig.Token. Login is
        /// the only wrapper that also passes response.code to its failure callback.
        /// </summary>
        public void Login(string username, string password, UnityAction onSuccess, UnityAction<int, string> onFailure)
        {
            LoginRequest.Login(username, password, response =>
            {
                if (response.IsSuccess)
                {
                    UserInfo = response.data.loginUserInfo;
                    RequestConfig.Token = response.data.token;
                    onSuccess?.Invoke();
                }
                else
                {
                    onFailure?.Invoke(response.code, response.message);
                }
            });
        }
        
        public void ResetPassword(string username, string password, string verificationCode, UnityAction onSuccess, UnityAction<string> onFailure)
        {
            LoginRequest.ResetPassword(username, password, verificationCode, response =>
            {
                if (response.IsSuccess)
                {
                    onSuccess?.Invoke();
                }
                else
                {
                    onFailure?.Invoke(response.message);
                }
            });
        }

        public void Register(string username, string password, string activeCode, string verificationCode, UnityAction onSuccess, UnityAction<string> onFailure)
        {
            // The username is passed twice: as the account name and again as the third argument.
            // On success it logs in locally the same way Login does.
            LoginRequest.Register(username, password, username, activeCode, verificationCode, response =>
            {
                if (response.IsSuccess)
                {
                    UserInfo = response.data.loginUserInfo;
                    RequestConfig.Token = response.data.token;
                    onSuccess?.Invoke();
                }
                else
                {
                    onFailure?.Invoke(response.message);
                }
            });
        }
        
        public void Active(string activeCode, UnityAction onSuccess, UnityAction<string> onFailure)
        {
            LoginRequest.Active(activeCode, response =>
            {
                if (response.IsSuccess)
                {
                    onSuccess?.Invoke();
                }
                else
                {
                    onFailure?.Invoke(response.message);
                }
            });
        }
        
        /// <summary>
        /// Differs from SendResetVerificationCode only in the purpose string sent with the request.
        /// </summary>
        public void SendVerificationCode(string mail, UnityAction onSuccess, UnityAction<string> onFailure)
        {
            LoginRequest.SendVerificationCode(mail, "REGISTER", response =>
            {
                if (response.IsSuccess)
                {
                    onSuccess?.Invoke();
                }
                else
                {
                    onFailure?.Invoke(response.message);
                }
            });
        }

        public void SendResetVerificationCode(string mail, UnityAction onSuccess, UnityAction<string> onFailure)
        {
            LoginRequest.SendVerificationCode(mail, "RESET_PASSWORD", response =>
            {
                if (response.IsSuccess)
                {
                    onSuccess?.Invoke();
                }
                else
                {
                    onFailure?.Invoke(response.message);
                }
            });
        }
        
        public void ChangeRegion(string region, UnityAction onSuccess, UnityAction<string> onFailure)
        {
            LoginRequest.ChangeRegion(region, response =>
            {
                if (response.IsSuccess)
                {
                    // The local UserInfo changes only after the server confirms, so the cache
                    // never shows a region the server rejected. UserInfo must not be null at that
                    // point.
                    UserInfo.region = region;
                    onSuccess?.Invoke();
                }
                else
                {
                    onFailure?.Invoke(response.message);
                }
            });
        }

        public void ChangeUserName(string userName, UnityAction onSuccess, UnityAction<string> onFailure)
        {
            LoginRequest.ChangeUserName(userName, response =>
            {
                if (response.IsSuccess)
                {
                    // Updated only after a successful request, for the same reason as the region
                    // change.
                    UserInfo.name = userName;
                    onSuccess?.Invoke();
                }
                else
                {
                    onFailure?.Invoke(response.message);
                }
            });
        }

        public void Logout(UnityAction onSuccess, UnityAction<string> onFailure)
        {
            LoginRequest.Logout(response =>
                {
                    if (response.IsSuccess)
                    {
                        // The local user and token are cleared only when the server confirms.
                        // After a failed logout the user remains logged in locally.
                        UserInfo = null;
                        RequestConfig.Token = null;
                        onSuccess?.Invoke();
                    }
                    else
                    {
                        onFailure?.Invoke(response.message);
                    }
                }, false,
                -1);
        }
        
        /// <summary>
        /// 激活设备
        /// </summary>
        public void ActivateDevice(string activeCode, UnityAction<ActivationResponseData> onSuccess, UnityAction<string> onFailure)
        {
            // Sends the activation code together with this machine's unique identifier, platform
            // name and device name. The server's activation data is passed to onSuccess.
            ActivationRequest.Activate(
                activeCode,
                DeviceInfoUtility.DeviceUniqueIdentifier,
                DeviceInfoUtility.PlatformName,
                DeviceInfoUtility.DeviceName,
                response =>
                {
                    if (response.IsSuccess)
                    {
                        onSuccess?.Invoke(response.data);
                    }
                    else
                    {
                        onFailure?.Invoke(response.message);
                    }
                }
            );
        }

        /// <summary>
        /// 检查设备绑定状态
        /// </summary>
        public void CheckBindingStatus(string machineCode, UnityAction<BindingStatusResponseData> onSuccess, UnityAction<string> onFailure)
        {
            // Unlike ActivateDevice, the machine code comes from the caller rather than from
            // DeviceInfoUtility.
            ActivationRequest.CheckBindingStatus(machineCode, response =>
            {
                if (response.IsSuccess)
                {
                    onSuccess?.Invoke(response.data);
                }
                else
                {
                    onFailure?.Invoke(response.message);
                }
            });
        }

        /// <summary>
        /// 取消激活(同时会自动解绑该机器码)
        /// </summary>
        public void CancelActivation(string activeCode, UnityAction onSuccess, UnityAction<string> onFailure)
        {
            // Sends the same DeviceUniqueIdentifier that ActivateDevice sends, so it targets this
            // machine's binding.
            ActivationRequest.CancelActivation(
                activeCode,
                DeviceInfoUtility.DeviceUniqueIdentifier,
                response =>
                {
                    if (response.IsSuccess)
                    {
                        onSuccess?.Invoke();
                    }
                    else
                    {
                        onFailure?.Invoke(response.message);
                    }
                }
            );
        }

        /// <summary>
        /// 激活VR设备
        /// </summary>
        public void ActivateVrDevice(string activeCode, UnityAction onSuccess, UnityAction<string> onFailure)
        {
            // Sends only the activation code, with no device information.
            ActivationRequest.ActivateVr(activeCode, response =>
            {
                if (response.IsSuccess)
                {
                    onSuccess?.Invoke();
                }
                else
                {
                    onFailure?.Invoke(response.message);
                }
            });
        }

        /// <summary>
        /// 检查VR设备绑定状态
        /// </summary>
        public void CheckVrBindingStatus(UnityAction<VrBindingStatusResponseData> onSuccess, UnityAction<string> onFailure)
        {
            ActivationRequest.CheckVrBindingStatus(response =>
            {
                if (response.IsSuccess)
                {
                    onSuccess?.Invoke(response.data);
                }
                else
                {
                    onFailure?.Invoke(response.message);
                }
            });
        }

        /// <summary>
        /// 判断是否是未注册错误码
        /// </summary>
        public bool IsUnregistered(int code)
        {
            // True for exactly one fixed code value; any other code gives false.
            return code == 1001;
        }
    }
}
