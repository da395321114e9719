/*
 * Completes when GameManager raises onResetPos during the frame R goes down. The handler stays
 * subscribed from Start to OnDestroy, so it checks IsOn itself.
 */
using UnityEngine;

namespace Drone
{
    public class RestartTask : SubTask
    {
        private void Awake()
        {
        }

        private void Start()
        {
            GameManager.onResetPos += OnRestartAction;
        }

        private void OnDestroy()
        {
            GameManager.onResetPos -= OnRestartAction;
        }

        private void OnRestartAction()
        {
            if (!IsOn || IsCompleted)
                return;

            IsCompleted = Input.GetKeyDown(KeyCode.R);
        }
    }
}
