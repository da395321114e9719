/*
 * Runs the login panel. It restores the cached username, password and remember-password state,
 * then checks credentials either through UserCenter when GameManager.Instance.useNetwork is set or
 * against a locally cached name-to-password dictionary. On success it caches the credentials and
 * hands off to onLoginSuccess. On failure it opens registration when UserCenter reports the code
 * as unregistered, and otherwise shows an error text. Showing and hiding combine a fade with a
 * bounce scale between 1 and 2.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class LoginView : UIView
    {
        /// <summary>
        /// Local accounts keyed by username, loaded in Start and written back after each offline
        /// login.
        /// </summary>
        private Dictionary<string, string> _userInfo;
        /// <summary>
        /// Credentials of the current attempt, taken from the fields on login or password reset, or
        /// from the register view after registration.
        /// </summary>
        private string _username;
        private string _password;

        public CanvasGroup canvasGroup;
        public Button exitBtn;

        [Header("Login")]
        public InputField usernameIF;
        public InputField passwordIF;
        public Button loginButton;
        public Button registerButton;
        public Button ResetButton;
        public Toggle cacheToggle;
        public Toggle passwordCharToggle;
        public Text loginError;
        public RegisterView registerView;
        public ResetPwdView resetPwdView;
        public UserActiveView userActiveView;

        [Header("Toast")]
        public ToastView toastView;

        /// <summary>
        /// Invoked once login completes; in network mode this happens only after the account is
        /// active.
        /// </summary>
        public UnityAction onLoginSuccess;

        /// <summary>
        /// Starts at alpha 0 and scale 2 so that the Show call at the end animates the panel in.
        /// </summary>
        void Start()
        {
            _userInfo = CacheManager.GetUserInfo();
            passwordIF.onValueChanged.AddListener(OnPasswordInput);
            loginButton.onClick.AddListener(OnLogin);
            registerButton.onClick.AddListener(ShowRegister);
            ResetButton.onClick.AddListener(ShowResetPwd);
            HideLoginError();

            exitBtn.onClick.AddListener(OnExit);
            cacheToggle.isOn = CacheManager.GetCachePasswordState();
            usernameIF.text = CacheManager.GetLastUsername();
            // The password is restored only if remember-password was on last time.
            if(cacheToggle.isOn)
            {
                passwordIF.text = CacheManager.GetLastPassword();
            }
            canvasGroup.alpha = 0;
            this.transform.localScale = Vector3.one * 2;
            passwordCharToggle.onValueChanged.AddListener((v)=>
            {
                passwordIF.contentType = v ? InputField.ContentType.Standard : InputField.ContentType.Password;
                // Disabling and re-enabling the field rebuilds its display so the new content type
                // takes effect.
                passwordIF.gameObject.SetActive(false);
                passwordIF.gameObject.SetActive(true);
            });
            Show();
        }

        void OnExit()
        {
            // GameManager.OnExit runs only if the toast's confirm callback fires.
            toastView.Show(OnConfirm);
        }

        void OnConfirm()
        {
            GameManager.OnExit();
        }

        /// <summary>
        /// 点击登录按钮
        /// </summary>
        void OnLogin()
        {
            _username = usernameIF.text;
            _password = passwordIF.text;

            // An empty username or password returns without showing any error.
            if (string.IsNullOrEmpty(_username) || string.IsNullOrEmpty(_password))
            {
                return;
            }
            //后门方式进入CAAC测试场景
            if(_username.ToLower() == "admin" && _password == "123456")
            {
                SceneManager.LoadScene("EVRENOTestScene");
            }
            if (GameManager.Instance.useNetwork)
            {
                // UserCenter calls back into LoginSuccess or LoginFailed.
                UserCenter.Instance.Login(_username, _password, LoginSuccess, LoginFailed);
            }
            else
            {
                // Offline, an unknown name or a wrong password goes through LoginFailed with code
                // 0, which still asks UserCenter whether that code means unregistered.
                if (_userInfo.TryGetValue(_username, out var password))
                {
                    if (_password == password)
                    {
                        LoginSuccess();
                    }
                    else
                    {
                        LoginFailed(0, "密码错误");
                    }
                }
                else
                {
                    LoginFailed(0, "未注册");
                }
            }
        }

        /// <summary>
        /// 显示注册界面
        /// </summary>
        private void ShowRegister()
        {
            // Registration opens prefilled with the last attempt's credentials. On success, the
            // registered credentials are used and the user is logged in directly.
            registerView.Show(_username, _password, () =>
            {
                // 注册成功后使用注册界面中填写的账号和密码
                _username = registerView.usernameIF.text;
                _password = registerView.passwordIF.text;
                LoginSuccess();
            });
        }

        private void ShowResetPwd()
        {
            _username = usernameIF.text;
            _password = passwordIF.text;
            // The reset view's own Hide is passed as its completion callback.
            resetPwdView.Show(_username, _password, resetPwdView.Hide);
        }


        /// <summary>
        /// 登录成功
        /// </summary>
        private void LoginSuccess()
        {
            // Login state and cached credentials are written first; the stored password is null
            // when remember-password is off.
            GameManager.HasLogin = true;
            CacheManager.SetCachePasswordState(cacheToggle.isOn);
            CacheManager.SetLastUsername(_username);
            CacheManager.SetLastPassword(cacheToggle.isOn ? _password : null);
            Show(false);
            if (GameManager.Instance.useNetwork)
            {
                // 登录成功 非激活状态显示激活界面
                if (UserCenter.Instance.IsActive)
                {
                    // An active account loads scores and map data before the callback; an inactive
                    // one gets the activation view, which receives onLoginSuccess.
                    UserCenter.Instance.GetAllScores();
                    GameManager.GetMapData();
                    onLoginSuccess?.Invoke();
                }
                else
                {
                    userActiveView.Show(onLoginSuccess);
                }
            }
            else
            {
                // Offline success adds or overwrites the local entry and persists the whole
                // dictionary.
                _userInfo[_username] = _password;
                CacheManager.SetUserInfo(_userInfo);
                onLoginSuccess?.Invoke();
            }
        }
        /// <summary>
        /// 登录失败
        /// </summary>
        /// <param name="code"></param>
        /// <param name="message"></param>
        private void LoginFailed(int code, string message)
        {
            // Unregistered codes go to registration instead of showing the message.
            if (UserCenter.Instance.IsUnregistered(code))
            {
                ShowRegister();
            }
            else
            {
                ShowLoginError(message);
            }
        }

        /// <summary>
        /// Any edit to the password clears the error text.
        /// </summary>
        private void OnPasswordInput(string value)
        {
            HideLoginError();
        }

        private void ShowLoginError(string error)
        {
            loginError.text = error;
            loginError.gameObject.SetActive(true);
        }

        private void HideLoginError()
        {
            loginError.gameObject.SetActive(false);
        }

        /// <summary>
        /// Tweens alpha and scale over 0.5 s with bounce eases. No shown-state flag is kept, so
        /// each call starts new tweens, and the finished callback is not used here.
        /// </summary>
        public override void Show(bool isShow = true, UnityAction finished = null)
        {
            var duration = 0.5f;
            if (isShow)
            {
                canvasGroup.DOFade(1, duration);
                transform.DOScale(Vector3.one, duration).SetEase(Ease.OutBounce);
            }
            else
            {
                canvasGroup.DOFade(0, duration);
                transform.DOScale(Vector3.one * 2, duration).SetEase(Ease.InBounce);
            }
        }
    }
}
