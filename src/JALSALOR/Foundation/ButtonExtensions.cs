/*
 * Lets buttons carry listeners through an OnCoolDownAction that takes the place of the button's
 * onClick event. Every helper except RemoveAllListeners first calls GetAction. GetAction swaps
 * onClick for an OnCoolDownAction on first use and reuses it afterwards. The helper then hands the
 * listener to the matching OnCoolDownAction method.
 */
using UnityEngine.Events;
using UnityEngine.UI;

namespace JALSALOR.Foundation
{
    public static class ButtonExtensions
    {
        static OnCoolDownAction GetAction(this Button btn)
        {
            // If the button is already wrapped, the wrapper is reused so listeners set earlier on
            // this button are kept.
            if (btn.onClick is OnCoolDownAction action)
                return action;
            // The existing onClick is passed to the constructor before being replaced, then the
            // wrapper is assigned back so the button raises it on click.
            action = new OnCoolDownAction(btn.onClick);
            btn.onClick = action;
            return action;
        }

        /// <summary>
        /// 给按钮点击事件添加监听。
        /// </summary>
        /// <param name="btn">按钮本身。</param>
        /// <param name="action">添加的监听事件</param>
        /// <param name="time">按钮操作的间隔时间</param>
        public static void AddListenerWithCD(this Button btn, UnityAction action, float time = 1)
        {
            var clickEvent = btn.GetAction();
            clickEvent.SetCDListener(action, time);
        }

        /// <summary>
        /// （会清除上次的注册事件）
        /// </summary>
        public static void ReSetClick(this Button btn, System.Action action)
        {
            var clickEvent = btn.GetAction();
            // The lambda turns a System.Action into a UnityAction and tolerates a null action, so
            // with a null argument the registered handler does nothing.
            clickEvent.SetClick(() => { action?.Invoke(); });
        }

        /// <summary>
        /// （会清除上次的注册事件）
        /// </summary>
        public static void ReSetUnityClick(this Button btn, UnityAction action)
        {
            var clickEvent = btn.GetAction();
            clickEvent.SetClick(action);
        }

        public static void AddNormalListener(this Button btn, UnityAction action)
        {
            var clickEvent = btn.GetAction();
            clickEvent.AddNormalListener(action);
        }

        /// <summary>
        /// （会清除上次的注册事件）设置一个不受cd时间控制的按钮其他事件
        /// </summary>
        public static void SetOtherListener(this Button btn, UnityAction action)
        {
            var clickEvent = btn.GetAction();
            clickEvent.SetOtherListener(action);
        }

        /// <summary>
        /// 设置一个不受cd时间控制的按钮其他事件
        /// </summary>
        public static void AddOtherListener(this Button btn, UnityAction action)
        {
            var clickEvent = btn.GetAction();
            clickEvent.AddOtherListener(action);
        }

        /// <summary>
        /// 移除按钮点击事件中的所有监听。
        /// </summary>
        /// <param name="btn">移除监听的按钮。</param>
        public static void RemoveAllListeners(this Button btn)
        {
            // A button that was never wrapped still holds a plain UnityEvent, so this falls back
            // to its own RemoveAllListeners.
            if (btn.onClick is OnCoolDownAction action)
                action.RemoveAllListeners();
            else
                btn.onClick.RemoveAllListeners();
        }
    }
}
