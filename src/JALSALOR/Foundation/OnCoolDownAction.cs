/*
 * Wraps a button click event so one invocation fans out, in fixed order, to a rate-limited action,
 * the normal listeners, the other listeners and finally the original event passed to the
 * constructor. The constructor subscribes ClickAction to this event itself, and RemoveAllListeners
 * adds it back after clearing so the fan-out keeps working. The Set methods replace a group, while
 * the Add methods append to it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JALSALOR.Foundation
{
    public class OnCoolDownAction : Button.ButtonClickedEvent
    {
        /// <summary>
        /// Time.time of the last accepted cooldown run. It starts at 0, so a click before the first
        /// delay has passed since startup is ignored, and it is kept when SetCDListener swaps the
        /// action.
        /// </summary>
        private float mClickTime;

        private List<UnityAction> mNormalAction;
        private List<UnityAction> mOtherAction;
        private UnityAction mCDAction;
        private readonly Button.ButtonClickedEvent mOriginEvent;
        
        public OnCoolDownAction(Button.ButtonClickedEvent originEvent)
        {
            mOriginEvent = originEvent;
            AddListener(ClickAction);
        }

        private void ClickAction()
        {
            mCDAction?.Invoke();
            
            if (mNormalAction!= null)
                for (int i = 0; i < mNormalAction.Count; i++)
                {
                    mNormalAction[i]?.Invoke();
                }
            
            if (mOtherAction!= null)
                for (int i = 0; i < mOtherAction.Count; i++)
                {
                    mOtherAction[i]?.Invoke();
                }
            
            mOriginEvent?.Invoke();
        }

        public OnCoolDownAction SetCDListener(UnityAction action,float time)
        {
            if (action == null)
            {
                mCDAction = null;
                return this;
            }
            var mDelayTime = time;
            // With time 0.5, clicks at 1.0, 1.3 and 1.6 run, skip (0.3 is not over 0.5) and run
            // again (0.6 is over 0.5); a skipped click does not restart the wait.
            mCDAction = () =>
            {
                var now = Time.time;
                if (now - mClickTime > mDelayTime)
                {
                    action();
                    mClickTime = now;
                }            
            };
            return this;
        }

        public void RemoveCDListener()
        {
            mCDAction = null;
        }
        
        public void AddNormalListener(UnityAction action)
        {
            mNormalAction ??= new List<UnityAction>();
            mNormalAction.Add(action);
        }
        
        public void SetClick(UnityAction action)
        {
            if (mNormalAction?.Count > 0)
            {
                mNormalAction.Clear();
            }
            
            AddNormalListener(action);
        }

        public void AddOtherListener(UnityAction action)
        {
            mOtherAction ??= new List<UnityAction>();
            mOtherAction.Add(action);
        }
        
        public void SetOtherListener(UnityAction action)
        {
            if (mOtherAction != null)
            {
                mOtherAction.Clear();
            }
            
            AddOtherListener(action);
        }

        /// <summary>
        /// Because this hides the base method with new, a caller holding a UnityEvent reference
        /// gets the base version, which also removes ClickAction. This version also clears the
        /// original event's listeners.
        /// </summary>
        public new void RemoveAllListeners()
        {
            base.RemoveAllListeners();
            mNormalAction?.Clear();
            mOtherAction?.Clear();
            mCDAction = null;
            mOriginEvent?.RemoveAllListeners();
            AddListener(ClickAction);
        }


        public new void RemoveListener(UnityAction action)
        {
            base.RemoveListener(action);
            if (action == mCDAction)
            {
                mCDAction = null;
            }
            else
            {
                mNormalAction?.Remove(action);
                mOtherAction?.Remove(action);
            }

            mOriginEvent?.RemoveListener(action);
        }
    }
}
