/*
 * Relays a Toggle on the same object as three UnityEvents: the negated state, plus onCorrect when
 * it turns on and onIncorrect when it turns off. Start subscribes and OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.Events; // 编辑器拖拽必须引用这个命名空间
using UnityEngine.UI; // 引用UI命名空间

namespace Drone
{
    public class InvertedToggleEvent : MonoBehaviour
    {
        private Toggle _targetToggle;

        [Header("事件")]
        public UnityEvent<bool> onInvertedValueChanged;
        
        [Header("对错事件")] 
        public UnityEvent onCorrect;
        public UnityEvent onIncorrect;

        void Start()
        {
            // 获取 UI 组件并绑定事件
            _targetToggle = GetComponent<Toggle>();
            // Requires a Toggle on this GameObject; without one GetComponent returns null and this
            // line throws.
            _targetToggle.onValueChanged.AddListener(OnToggleValueChanged);
        }

        // Toggle 选中状态变化回调
        private void OnToggleValueChanged(bool isOn)
        {
            // Switching the toggle on sends false here, and switching it off sends true.
            onInvertedValueChanged.Invoke(!isOn);
            
            if (isOn)
            {
                onCorrect?.Invoke();
            }
            else
            {
                onIncorrect?.Invoke();
            }
        }

        void OnDestroy()
        {
            // 取消绑定
            if (_targetToggle != null)
                _targetToggle.onValueChanged.RemoveListener(OnToggleValueChanged);
        }
    }
}
