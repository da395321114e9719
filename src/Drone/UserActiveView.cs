/*
 * Drives an activation-code dialog. Show resets the field and offers a code found by the HID
 * device lookup, and OnConfirm sends the field's text to UserCenter.Active. Success hides the
 * dialog and then calls the callback given to Show. Failure shows the server's message, which any
 * edit to the field hides again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class UserActiveView : UIView
    {
        public InputField activeCodeIF;
        public Button confirmBtn;
        public Button cancelButton;
        public Text activeError;
        public GameObject hidDeviceActivePanel;
        public Button hidDeviceActiveConfirmBtn;
        public string hidDeviceActiveCode;

        private UnityAction _onSuccess;

        protected override void Start()
        {
            base.Start();
            activeCodeIF.onValueChanged.AddListener(OnCodeInput);
            confirmBtn.onClick.AddListener(OnConfirm);
            cancelButton.onClick.AddListener(OnCancel);
            HideActiveError();
            // Accepting the offered code closes the prompt and copies the code into the field,
            // where Confirm will submit it.
            hidDeviceActiveConfirmBtn.onClick.AddListener(() =>
            {
                hidDeviceActivePanel.gameObject.SetActive(false);
                activeCodeIF.text = hidDeviceActiveCode;
            });
        }

        public void Show(UnityAction onSuccess = null)
        {
            _onSuccess = onSuccess;
            gameObject.SetActive(true);
            HideActiveError();
            activeCodeIF.text = null;
            hidDeviceActiveCode = HIDDeviceMgr.Instance.FindDeviceManufacturer("startrc", 30, 32);
            // The prompt appears only when the lookup returned a non-empty string.
            hidDeviceActivePanel.gameObject.SetActive(hidDeviceActiveCode != "");
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void OnCodeInput(string value)
        {
            HideActiveError();
        }

        private void ActiveSuccess()
        {
            Hide();
            _onSuccess?.Invoke();
        }

        private void ActiveFailed(string error)
        {
            ShowActiveError(error);
        }

        private void ShowActiveError(string error)
        {
            activeError.text = error;
            activeError.gameObject.SetActive(true);
        }

        private void HideActiveError()
        {
            activeError.gameObject.SetActive(false);
        }

        private void OnConfirm()
        {
            string verificationCode = activeCodeIF.text;
            // An empty field returns without a message or a request.
            if (string.IsNullOrEmpty(verificationCode))
            {
                return;
            }
            UserCenter.Instance.Active(verificationCode, ActiveSuccess, ActiveFailed);
        }

        private void OnCancel()
        {
            Hide();
        }
    }
}
