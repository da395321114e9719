/*
 * Runs a confirm/cancel popup that fades and bounces in and out over 0.3 s. Show stores the two
 * callbacks and animates in. Each button calls Hide with its own callback, which runs only after
 * the closing animation finishes and the object is deactivated. _isShow stops a second Show from
 * restarting the animation and a second click from firing twice.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Drone
{
    public class ToastView : MonoBehaviour
    {
        private const float Duration = 0.3f;
        private bool _isShow;
        private UnityAction _confirmAction;
        private UnityAction _cancelAction;

        public CanvasGroup canvasGroup;
        public Transform content;

        public Text titleLabel;
        public Text confirmLabel;
        public Text cancelLabel;

        public Button confirmButton;
        public Button cancelButton;

        private void Start()
        {
            confirmButton.onClick.AddListener(OnConfirm);
            cancelButton.onClick.AddListener(OnCancel);
        }

        private void OnConfirm()
        {
            Hide(_confirmAction);
        }

        private void OnCancel()
        {
            Hide(_cancelAction);
        }

        public void Show(string title, string confirm, string cancel, UnityAction confirmAction, UnityAction cancelAction = null)
        {
            titleLabel.text = title;
            confirmLabel.text = confirm;
            cancelLabel.text = cancel;
            Show(confirmAction, cancelAction);
        }

        public void Show(UnityAction confirmAction, UnityAction cancelAction = null)
        {
            // Completing leftover tweens first lets a hide still in progress finish, deactivating
            // the object and running its callback, before the popup reappears.
            if (!_isShow)
            {
                canvasGroup.DOKill(true);
                content.DOKill(true);
            }
            // Callbacks are replaced even while showing, so the latest Show decides what the
            // buttons do.
            _confirmAction = confirmAction;
            _cancelAction = cancelAction;
            if (_isShow)
            {
                return;
            }
            _isShow = true;
            gameObject.SetActive(true);
            canvasGroup.alpha = 0;
            content.localScale = Vector3.one * 2;
            canvasGroup.DOFade(1, Duration);
            content.DOScale(Vector3.one, Duration).SetEase(Ease.OutBounce);
        }

        private void Hide(UnityAction action = null)
        {
            if (!_isShow)
            {
                return;
            }
            // The fields are cleared now, but the chosen callback survives in the parameter
            // captured by OnComplete.
            _isShow = false;
            _confirmAction = null;
            _cancelAction = null;
            canvasGroup.DOFade(0, Duration);
            content.DOScale(Vector3.one * 2, Duration).SetEase(Ease.InBounce).OnComplete(() =>
            {
                gameObject.SetActive(false);
                action?.Invoke();
            });
        }
    }
}
