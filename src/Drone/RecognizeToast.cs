/*
 * Shows a recognizing toast whose text gains one to three trailing dots, or none, stepping once
 * per unscaled second. ShowSuccess or ShowFailure then replaces it with a green or red result
 * message and hides the toast after 0.5 seconds.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JALSALOR.Foundation;
using JALSALOR.UIKit;

namespace Drone
{
    public class RecognizeToast : UIView
    {
        public UnityEngine.UI.Text toastText;

        private string _text;
        private bool _isRecognizing;
        private int _times;
        private float _timer;
        /// <summary>
        /// Seconds between dot updates, measured in unscaled time so the animation continues while
        /// the game is paused.
        /// </summary>
        private float _timeStep = 1;

        public override void Show(bool isShow = true, UnityAction finished = null)
        {
            base.Show(isShow, finished);
            if (isShow)
            {
                // Clearing the text and color here resets the toast after a previous green or red
                // result.
                _text = I2.Loc.LocalizationManager.GetTranslation("正在识别中");
                _isRecognizing = true;
                _timer = Time.unscaledTime;
                toastText.text = _text;
                toastText.color = Color.white;
            }
        }

        private void Update()
        {
            if (!_isRecognizing)
            {
                return;
            }

            // The dot count cycles 1, 2, 3, 0, 1 and so on. _times is not reset in Show, so a new
            // toast continues from the previous count.
            if (Time.unscaledTime - _timer > _timeStep)
            {
                _timer = Time.unscaledTime;
                _times++;
                if(_times > 3)
                {
                    _times = 0;
                }
                var newText = _text;
                for (int i = 0; i < _times; i++)
                {
                    newText += ".";
                }
                toastText.text = newText;
            }
        }

        public void ShowSuccess()
        {
            // Clearing the flag first keeps Update from overwriting the result text with dots.
            _isRecognizing = false;
            toastText.color = Color.green;
            toastText.text = I2.Loc.LocalizationManager.GetTranslation("识别成功");
            this.ExecuteLater(()=> Show(false), 0.5f);
        }
        public void ShowFailure()
        {
            _isRecognizing = false;
            toastText.color = Color.red;
            toastText.text = I2.Loc.LocalizationManager.GetTranslation("识别失败");
            this.ExecuteLater(() => Show(false), 0.5f);
        }
    }
}
