/*
 * Runs the login panel. On start it reads the cached user info, wires the login and exit buttons,
 * hides the error text and plays a fade-and-scale-in. After 0.1 s it logs in directly if isLoad is
 * set. Typed codes are compared case-insensitively: one loads another scene, one runs the same
 * direct login as auto-load, and any other non-empty text goes through LoginFailed. Show only
 * animates the panel; OnLoginScene is what hides it, by deactivating gameObj.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Drone;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;
using Random = System.Random;

public class CdkLoginView : UIView
{
    // 用户信息
    private Dictionary<string, string> _userInfo;

    // 玩家输入账号
    private string _username;

    [Header("CdkLogin")] 
    // 账号输入框
    public InputField usernameIF;

    // 登录按鈕
    public Button loginButton;

    // 登录失败提示
    public Text loginError;

    public UnityEvent onLoginSuccessEvent;
    [Header("Toast")] public ToastView toastView;
    public bool isLoad = true;
    public UnityAction onLoginSuccess;

    // 退出登录按钮
    public Button exitBtn;

    // UI呈现时进行初始化
    private IEnumerator Start()
    {
        _userInfo = CacheManager.GetUserInfo();
        loginButton.onClick.AddListener(OnLogin);
        HideLoginError();
        
        exitBtn.onClick.AddListener(OnExit);
        // Starts transparent and at double size so that Show's tween to alpha 1 and scale 1 is
        // visible from the first frame.
        canvasGroup.alpha = 0;
        transform.localScale = Vector3.one * 2f;
        Show();
        yield return new WaitForSeconds(0.1f);
        // With isLoad true, login skips user input entirely and runs 0.1 s after the show tween
        // starts.
        if (isLoad)
        {
            OnLoginScene();
        }
    }

    private void OnExit()
    {
        toastView.Show(OnConfirm);
    }

    private void OnConfirm()
    {
        
    }

    /// <summary>
    /// Sets a default user, hides the view, fires onLoginSuccessEvent and sets isEvreno on
    /// GameManager.
    /// </summary>
    public void OnLoginScene()
    {
        UserCenter.Instance.UserInfo = new UserInfo();
        UserCenter.Instance.UserInfo.name = "admin";
        gameObj.SetActive(false);
        onLoginSuccessEvent?.Invoke();
        MonoSingleton<GameManager>.Instance.isEvreno = true;
    }

    private void OnLogin()
    {
        _username = usernameIF.text;
        if (string.IsNullOrEmpty(_username))
        {
            // Empty input returns silently, with no error text shown.
            return;
        }
        
        // ToLower makes the match case-insensitive, so "ADMIN" or "Drone2026" are accepted too.
        if (_username.ToLower() == "admin")
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("EVRENOTestScene");
        }
        else if (_username.ToLower() == "drone2026")
        {
            OnLoginScene();
        }
        else
        {
            // Code 0 is passed; LoginFailed lets UserCenter decide whether it counts as
            // unregistered, otherwise the message is shown.
            LoginFailed(0,"登录码错误");
        }

    }

    // 已激活，但未注册
    private void ShowRegister()
    {
    }

    // 弹出密码重置
    private void ShowResetPwd()
    {
    }

    // 登录成功
    private void LoginSuccess()
    {
    }

    // 登录失败
    private void LoginFailed(int code, string message)
    {
        if (UserCenter.Instance.IsUnregistered(code))
        {
            ShowRegister();
        }
        else
        {
            ShowLoginError(message);
        }
    }

    // 密码输入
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

    public CanvasGroup canvasGroup;

    public override void Show(bool isShow = true, UnityAction finished = null)
    {
        float duration = 0.5f;
        if (isShow)
        {
            canvasGroup.DOFade(1f, duration);
            // Shrinks from the 2x scale set in Start back to 1 with a bounce; hiding reverses this
            // back to 2x.
            transform.DOScale(Vector3.one, duration).SetEase(Ease.OutBounce);
        }
        else
        {
            canvasGroup.DOFade(0f, duration);
            transform.DOScale(Vector3.one * 2f, duration).SetEase(Ease.InBounce);
        }
    }
}
