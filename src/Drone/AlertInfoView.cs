/*
 * Shows alert messages raised through GameManager.onAlertInfo, with one item per alert type that
 * hides itself three seconds after its latest message. The handler is attached only while the
 * component is enabled. Each type's running hide coroutine is kept in a dictionary, so a new
 * message restarts the timer and an empty message cancels it and hides the item at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Drone
{
    public class AlertInfoView : MonoBehaviour
    {
        public List<AlertInfoItem> items;


        private readonly Dictionary<AlertInfoType, Coroutine> _coroutines =
            new(3);

        private readonly WaitForSeconds _hideSeconds = new(3);

        private void OnEnable()
        {
            GameManager.onAlertInfo += ShowInfo;
        }

        private void OnDisable()
        {
            GameManager.onAlertInfo -= ShowInfo;
        }

        private void ShowInfo(string info, AlertInfoType type = AlertInfoType.Error)
        {
            if (string.IsNullOrEmpty(info))
            {
                HideImmediately(type);
            }
            else
            {
                ShowAndAutoHide(info, type);
            }
        }

        private void ShowAndAutoHide(string info, AlertInfoType type)
        {
            // The enum value is used as the list index, so items must be ordered to match
            // AlertInfoType.
            var item = items[(int)type];
            // Deactivating and then reactivating restarts the item even when it is already shown.
            item.gameObject.SetActive(false);
            item.gameObject.SetActive(true);
            item.label.text = info;

            if (_coroutines.TryGetValue(type, out var coroutine))
            {
                StopCoroutine(coroutine);
            }

            coroutine = StartCoroutine(AutoHide(type));
            _coroutines[type] = coroutine;
        }

        private void Hide(AlertInfoType type)
        {
            items[(int)type].gameObject.SetActive(false);
            _coroutines.Remove(type);
        }

        private void HideImmediately(AlertInfoType type)
        {
            if (_coroutines.TryGetValue(type, out var coroutine))
            {
                StopCoroutine(coroutine);
            }

            Hide(type);
        }

        private IEnumerator AutoHide(AlertInfoType type)
        {
            yield return _hideSeconds;
            Hide(type);
        }
    }
}
