/*
 * Drives a password-reset dialog built like the sign-up one. OnSend asks UserCenter for a reset
 * code and starts a 60 s resend lockout, and OnConfirm submits the username, new password and
 * code. Server callbacks land in RegisterSuccess, which closes the dialog before calling the
 * caller's callback, or in RegisterFailed, which shows the message. The lockout state is split
 * between _time and sendBtn.interactable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class ResetPwdView : UIView
    {
        private static WaitForSeconds Tick = new WaitForSeconds(0.5f);
        private static float Cooldown = 60;

        private float _time;
        private string _username;
        private string _password;

        public InputField verificationCodeIF;
        public InputField passwordCodeIF;
        public InputField usernameCodeIF;
        public Button sendBtn;
        public Text sendBtnLabel;
        public Button confirmBtn;
        public Button cancelButton;
        public Text registerError;

        private UnityAction _onSuccess;

        protected override void Start()
        {
            base.Start();
            verificationCodeIF.onValueChanged.AddListener(OnCodeInput);
            sendBtn.onClick.AddListener(OnSend);
            confirmBtn.onClick.AddListener(OnConfirm);
            cancelButton.onClick.AddListener(OnCancel);
            HideRegisterError();
        }

        public void Show(string username, string password, UnityAction onSuccess = null)
        {
            _username = username;
            _password = password;
            _onSuccess = onSuccess;
            // Read before SetActive, because afterwards the object is always active. A lockout
            // resumes only if the dialog was hidden, so a running countdown is not started twice.
            // It also resumes only if the object ends up active in the hierarchy, since
            // StartCoroutine cannot run on an inactive object.
            bool resumeCooldown = !gameObject.activeInHierarchy && !sendBtn.interactable;
            gameObject.SetActive(true);
            if (resumeCooldown && gameObject.activeInHierarchy)
            {
                StartCoroutine(CooldownSendTime());
            }
            HideRegisterError();
            verificationCodeIF.text = null;
            passwordCodeIF.text = null;
            // The username field is seeded from Show's argument, while the password and code
            // fields start empty.
            usernameCodeIF.text = _username;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void OnCodeInput(string value)
        {
            HideRegisterError();
        }

        private void RegisterSuccess()
        {
            Hide();
            _onSuccess?.Invoke();
        }

        private void RegisterFailed(string error)
        {
            ShowRegisterError(error);
        }

        private void ShowRegisterError(string error)
        {
            registerError.text = error;
            registerError.gameObject.SetActive(true);
        }

        private void HideRegisterError()
        {
            registerError.gameObject.SetActive(false);
        }

        private void OnSend()
        {
            if (GameManager.Instance.useNetwork)
            {
                // The username is read from the field, not from Show, so edits made in the dialog
                // are used; the lockout starts only on reported success.
                UserCenter.Instance.SendResetVerificationCode(usernameCodeIF.text, () =>
                {
                    StartCoroutine(CooldownSendTime());
                }, ShowRegisterError);
            }
            else
            {
                StartCoroutine(CooldownSendTime());
            }
        }

        private void OnConfirm()
        {
            // Acts only in network mode. An empty code returns without a message, and the password
            // is sent exactly as typed.
            if (GameManager.Instance.useNetwork)
            {
                string verificationCode = verificationCodeIF.text;
                string username = usernameCodeIF.text;
                string password = passwordCodeIF.text;
                if (string.IsNullOrEmpty(verificationCode))
                {
                    return;
                }
                UserCenter.Instance.ResetPassword(username, password, verificationCode, RegisterSuccess, RegisterFailed);
            }
        }

        private void OnCancel()
        {
            Hide();
        }

        private IEnumerator CooldownSendTime()
        {
            if (sendBtn.interactable)
            {
                _time = Time.time;
            }
            // Example: 20.2 s after _time the label shows "40 s" (60 - 20.2 = 39.8, rounded up);
            // the button stays disabled until 60 s have passed.
            while (Time.time - _time < Cooldown)
            {
                sendBtn.interactable = false;
                yield return Tick;
                float t = Cooldown - (Time.time - _time);
                sendBtnLabel.text = string.Format("{0} s", Mathf.CeilToInt(t));
            }
            sendBtnLabel.text = "发送验证码";
            sendBtn.interactable = true;
        }
    }
}
