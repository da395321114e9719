/*
 * Drives a sign-up dialog. Show fills the fields and stores the callback, OnSend requests a
 * verification code and starts a 60 s resend lockout, and OnConfirm submits the form. In network
 * mode both requests go through UserCenter, whose callbacks come back into RegisterSuccess or
 * RegisterFailed. Offline, sending only starts the lockout, and any six-character code passes. The
 * lockout's start lives in _time and its running state in sendBtn.interactable, which is how Show
 * knows to resume it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class RegisterView : UIView
    {
        /// <summary>
        /// Static, so every instance shares them: the countdown label refreshes every 0.5 s, and
        /// Cooldown is the lockout length in seconds.
        /// </summary>
        private static WaitForSeconds Tick = new WaitForSeconds(0.5f);
        private static float Cooldown = 60;

        /// <summary>
        /// Time.time when the current lockout began; it is kept across hide and show so a resumed
        /// countdown still ends on schedule.
        /// </summary>
        private float _time;
        private string _username;
        private string _password;

        public GameObject activeCodeGO;
        public InputField verificationCodeIF;
        public InputField activeCodeIF;
        public InputField usernameIF;
        public InputField passwordIF;
        public Button sendBtn;
        public Text sendBtnLabel;
        public Button confirmBtn;
        public Button cancelButton;
        public Text registerError;
        public GameObject hidDeviceActivePanel;
        public Button hidDeviceActiveConfirmBtn;
        public string hidDeviceActiveCode;

        private UnityAction _onSuccess;

        protected override void Start()
        {
            base.Start();
            // The activation-code group is visible only in network mode, since offline
            // confirmation checks just the verification code.
            activeCodeGO.SetActive(GameManager.Instance.useNetwork);
            verificationCodeIF.onValueChanged.AddListener(OnCodeInput);
            activeCodeIF.onValueChanged.AddListener(OnCodeInput);
            sendBtn.onClick.AddListener(OnSend);
            confirmBtn.onClick.AddListener(OnConfirm);
            cancelButton.onClick.AddListener(OnCancel);
            HideRegisterError();
            hidDeviceActiveConfirmBtn.onClick.AddListener(() =>
            {
                hidDeviceActivePanel.gameObject.SetActive(false);
                activeCodeIF.text = hidDeviceActiveCode;
            });
        }

        public void Show(string username, string password, UnityAction onSuccess = null)
        {
            usernameIF.text = username;
            passwordIF.text = password;
            _username = username;
            _password = password;
            _onSuccess = onSuccess;
            gameObject.SetActive(true);
            // A cooldown cut short by hiding the dialog picks up where it left off.
            if (!sendBtn.interactable)
            {
                StartCoroutine(CooldownSendTime());
            }
            HideRegisterError();
            verificationCodeIF.text = null;
            activeCodeIF.text = null;
            // Clipboard text that passes the letters-and-digits check replaces the just-cleared
            // activation field.
            if (StringUtility.IsValidWithLettersAndDigits(GUIUtility.systemCopyBuffer, 32))
            {
                activeCodeIF.text = GUIUtility.systemCopyBuffer;
            }
            // A non-empty result from the device lookup shows the prompt that offers that code; an
            // empty one keeps it hidden.
            hidDeviceActiveCode = HIDDeviceMgr.Instance.FindDeviceManufacturer("startrc", 30, 32);
            hidDeviceActivePanel.gameObject.SetActive(hidDeviceActiveCode != "");
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void OnCodeInput(string value)
        {
            HideRegisterError();
        }

        /// <summary>
        /// Hides before invoking the callback, so the dialog is already closed when the caller's
        /// code runs.
        /// </summary>
        private void RegisterSuccess()
        {
            confirmBtn.interactable = true;
            Hide();
            _onSuccess?.Invoke();
        }

        private void RegisterFailed(string error)
        {
            confirmBtn.interactable = true;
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
                _username = usernameIF.text;
                // The lockout starts only once the server reports the code as sent; on failure the
                // error shows and Send stays clickable.
                UserCenter.Instance.SendVerificationCode(_username, () =>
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
            // Disabled before any check; every path below re-enables it through RegisterSuccess or
            // RegisterFailed, which blocks double submission while a request is pending.
            confirmBtn.interactable = false;
            if (GameManager.Instance.useNetwork)
            {
                string activeCode = activeCodeIF.text;
                string verificationCode = verificationCodeIF.text;
                _username = usernameIF.text;
                _password = passwordIF.text;
                if (string.IsNullOrEmpty(activeCode) || string.IsNullOrEmpty(verificationCode))
                {
                    RegisterFailed(I2.Loc.LocalizationManager.GetTranslation("验证码或注册码不能为空"));
                    return;
                }
                UserCenter.Instance.Register(_username, _password, activeCode, verificationCode, RegisterSuccess, RegisterFailed);
            }
            else
            {
                // Offline, any six-character code is accepted: "123456" succeeds and "12345"
                // fails.
                if (verificationCodeIF.text != null && verificationCodeIF.text.Length == 6)
                {
                    RegisterSuccess();
                }
                else
                {
                    RegisterFailed("验证码错误");
                }
            }
        }

        private void OnCancel()
        {
            Hide();
        }

        private IEnumerator CooldownSendTime()
        {
            // A new cooldown starts from now; a resumed one keeps its original start time.
            if (sendBtn.interactable)
            {
                _time = Time.time;
            }
            // Example: 10.3 s after _time the label reads "50 s" (60 - 10.3 = 49.7, rounded up).
            // At 60 s the loop ends and Send is restored. Deactivating the object stops this
            // coroutine with Send still disabled, which is the state Show checks.
            while (Time.time - _time < Cooldown)
            {
                // The first label update comes only after one 0.5 s tick, so a new lockout shows
                // the old label for that long.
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
