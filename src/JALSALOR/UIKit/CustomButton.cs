using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JALSALOR.UIKit
{
    /// <summary>
    /// Wraps the Button on the same object. A click flips isOn, raises onChangeValueEvent with the
    /// new value, then onClick and onClick1. A locked button ignores clicks. Each status shows its
    /// own object from statusObjects (indexed by Status), when the scene gives them.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class CustomButton : MonoBehaviour
    {
        public enum Status
        {
            Normal,
            Selected,
            Lock,
            Pressed
        }

        public int index;
        public bool isOn;
        public List<GameObject> statusObjects = new List<GameObject>();
        public UnityEvent<bool> onChangeValueEvent = new UnityEvent<bool>();
        public UnityAction onClick;
        public UnityAction<CustomButton> onClick1;

        [SerializeField] private Status _status;
        private Button _button;

        public Status status => _status;

        private Button button
        {
            get
            {
                if (_button == null)
                {
                    _button = GetComponent<Button>();
                }

                return _button;
            }
        }

        public bool interactable
        {
            get => button.interactable;
            set => button.interactable = value;
        }

        private void Awake()
        {
            button.onClick.AddListener(OnButtonClick);
            SetStatus(_status);
        }

        public void SetStatus(Status value)
        {
            _status = value;
            for (int i = 0; i < statusObjects.Count; i++)
            {
                if (statusObjects[i] != null)
                {
                    statusObjects[i].SetActive(i == (int)value);
                }
            }
        }

        private void OnButtonClick()
        {
            if (_status == Status.Lock)
            {
                return;
            }

            isOn = !isOn;
            onChangeValueEvent.Invoke(isOn);
            onClick?.Invoke();
            onClick1?.Invoke(this);
        }
    }
}
