/*
 * Asks the player to climb to a target height and hold it. Each call to CheckCompleted adds up the
 * time spent inside the allowed band and shows a seconds countdown through the shared alert event.
 * It reports completion once the hold time exceeds the target.
 */
using I2.Loc;
using UnityEngine;
using JALSALOR.Foundation;

namespace Drone
{
    public class DriveTask : SubTask
    {
        /// <summary>
        /// The translated text carries {height} and {time} placeholders, which are replaced with
        /// the current field values.
        /// </summary>
        public override string Description
        {
            get
            {
                return LocalizationManager.GetTranslation("请上升到高度并保持")
                    .Replace("{height}", $"{height}")
                    .Replace("{time}", $"{time}");
            }
        }


        public int time = 10;
        public int height = 30;
        public float offset = 5;

        private float _keepTime;

        private TrainingController TrainingController => MonoSingleton<TrainingController>.Instance;

        public override void OnReset()
        {
            base.OnReset();
            _keepTime = 0;
        }


        /// <summary>
        /// With height 30 and offset 5 the band is strictly between 25 and 35; after 3.2 s held the
        /// alert reads ceil(10 - 3.2) = 7 s. Leaving the band restarts the hold from zero and
        /// clears the alert if a countdown was showing.
        /// </summary>
        public override bool CheckCompleted()
        {
            if (Mathf.Abs(TrainingController.PlayerHeight - height) < offset)
            {
                _keepTime += Time.deltaTime;
                var countDown = Mathf.CeilToInt(time - _keepTime);
                GameManager.onAlertInfo?.Invoke($"{countDown} s", AlertInfoType.Warning);
            }
            else
            {
                if(_keepTime>0)
                    GameManager.onAlertInfo?.Invoke(null, AlertInfoType.Warning);
                _keepTime = 0;
            }

            // The test is strictly greater, so with time 10 the hold must pass 10 s; the alert is
            // cleared on that call.
            bool completed = _keepTime > time;
            if (completed)
                GameManager.onAlertInfo?.Invoke(null, AlertInfoType.Warning);
            return completed;
        }
    }
}
