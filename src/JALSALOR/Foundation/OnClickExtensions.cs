/*
 * Lets a Toggle's value-changed listeners be replaced without losing the toggle's own event.
 * TogExt swaps toggle.onValueChanged for an OnTogEventExtensions that wraps the original, and
 * later calls reuse that wrapper. On each change, ClickAction runs the normal listeners, then the
 * other listeners, then the original event with its listeners.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace JALSALOR.Foundation
{
    public class OnTogEventExtensions : Toggle.ToggleEvent
    {
        /// <summary>
        /// click time
        /// </summary>
        private float mClickTime;
        
        private List<UnityAction<bool>> mNormalAction;
        private List<UnityAction<bool>> mOtherAction;

        /// <summary>
        /// Kept so that listeners on the original event, inspector ones included, still fire.
        /// </summary>
        private readonly Toggle.ToggleEvent mOriginEvent;

        public OnTogEventExtensions(Toggle.ToggleEvent originEvent)
        {
            this.mOriginEvent = originEvent;
            // This is the wrapper's only direct listener; everything else is dispatched from
            // ClickAction.
            AddListener(ClickAction);
        }

        private void ClickAction(bool isOn)
        {
            if (mNormalAction != null)
            {
                for (int i = 0; i < mNormalAction.Count; i++)
                {
                    mNormalAction[i]?.Invoke(isOn);
                }
            }

            if (mOtherAction != null)
            {
                for (int i = 0; i < mOtherAction.Count; i++)
                {
                    mOtherAction[i]?.Invoke(isOn);
                }
            }

            mOriginEvent?.Invoke(isOn);
        }

        public void AddNormalListener(UnityAction<bool> action)
        {
            if (mNormalAction == null) mNormalAction = new List<UnityAction<bool>>();
            mNormalAction.Add(action);
        }

        /// <summary>
        /// 重复利用
        /// </summary>
        public void SetClick(UnityAction<bool> action) {
            // Replaces every normal listener with action. The other list and the original event
            // are untouched.
            if (mNormalAction?.Count > 0) {
                mNormalAction.Clear();
            }
            AddNormalListener(action);
        }

        public void AddOtherListener(UnityAction<bool> action)
        {
            if (mOtherAction == null) mOtherAction = new List<UnityAction<bool>>();
            mOtherAction.Add(action);
        }

        public void SetOtherListener(UnityAction<bool> action) {
            if (mOtherAction != null) {
                mOtherAction.Clear();
            }

            AddOtherListener(action);
        }

        /// <summary>
        /// This hides the base method rather than overriding it, so it runs only through an
        /// OnTogEventExtensions reference. ClickAction is added back at the end so the wrapper
        /// keeps dispatching.
        /// </summary>
        public new void RemoveAllListeners()
        {
            base.RemoveAllListeners();
            mNormalAction?.Clear();
            mOtherAction?.Clear();
            mOriginEvent?.RemoveAllListeners();
            AddListener(ClickAction);
        }

        public new void RemoveListener(UnityAction<bool> action)
        {
            base.RemoveListener(action);
            // Only the first matching entry is removed from each list, since the Add methods allow
            // duplicates.
            mNormalAction?.Remove(action);
            mOtherAction?.Remove(action);
            mOriginEvent?.RemoveListener(action);
        }
    }

    public static class TogExt {
        static OnTogEventExtensions GetAction(this Toggle btn) {
            // After the first call the toggle already holds the wrapper, so each toggle is wrapped
            // only once.
            if (btn.onValueChanged is OnTogEventExtensions act) {
                return act;
            }

            var action = new OnTogEventExtensions(btn.onValueChanged);
            btn.onValueChanged = action;
            return action;
        }

        public static void ReSetClick(this Toggle btn, UnityAction<bool> action) {
            btn.GetAction().SetClick(action);
        }
    }
}
