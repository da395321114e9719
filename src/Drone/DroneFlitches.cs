/*
 * Drives a glitch effect tied to a trigger volume: when a collider under a DroneInputController
 * leaves it, a coroutine ramps the Artifacts intensity toward 1, and once it passes 0.99 the
 * effect is cleared and GameManager.onRestart fires. Re-entering during the ramp cancels it, and
 * enabling, disabling or a Restart operation each reset intensity to 0.
 */
using System.Collections;
using FronkonGames.Glitches.Artifacts;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;

namespace Drone
{
    public class DroneFlitches : MonoBehaviour
    {
        public Artifacts yourRender;
        public UniversalRendererData rendererData;

        public float Speed = 0.05f;

        bool _isFlitchesing;

        private void OnEnable()
        {
            Reset();
            GameManager.onOperationAction += OnOperation;
        }

        private void OnDisable()
        {
            Reset();
            GameManager.onOperationAction -= OnOperation;
        }

        private void Update()
        {
            // Flags the renderer data as changed on every frame of the ramp so the new intensity
            // is picked up.
            if (_isFlitchesing)
                rendererData.SetDirty();
        }

        void OnOperation(Operation operation)
        {
            if (operation == Operation.Restart)
                Reset();
        }

        void Reset()
        {
            yourRender.settings.intensity = 0;
            rendererData.SetDirty();
        }

        public IEnumerator SetFlitches()
        {
            _isFlitchesing = true;
            while (yourRender.settings.intensity < 0.99f)
            {
                // Each frame Lerp closes a fraction Speed*deltaTime of the remaining gap, e.g.
                // 0.05 * 0.02 s = 0.001, so the approach slows as it nears 0.99.
                yourRender.settings.intensity = Mathf.Lerp(yourRender.settings.intensity, 1, Speed * Time.deltaTime);
                yield return null;
            }
            Reset();
            _isFlitchesing = false;
            GameManager.onRestart?.Invoke();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.transform.GetComponentInParent<DroneInputController>(true) != null)
            {
                if (_isFlitchesing)
                {
                    Reset();
                    _isFlitchesing = false;
                    StopAllCoroutines();
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.transform.GetComponentInParent<DroneInputController>(true) != null)
            {
                // Stops any ramp already running, so two exits in a row never run two ramps at
                // once.
                StopAllCoroutines();
                StartCoroutine(SetFlitches());
            }
        }
    }
}
