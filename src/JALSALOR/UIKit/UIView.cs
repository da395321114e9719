/*
 * Base class for UI views: lazily caches its Transform, GameObject and RectTransform, and tracks a
 * shown state that raises onStateChange only when the value really changes. SendAbove and
 * SendBelow reorder the view among its siblings, which sets draw order, and Show switches both the
 * state and the GameObject's active flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace JALSALOR.UIKit
{
    public class UIView : UIBehaviour
    {
        private Transform _trans;
        private GameObject _gameObj;
        private RectTransform _rectTrans;
        private bool _show;

        public UnityEvent<bool> onStateChange;

        public Transform trans
        {
            get
            {
                if (_trans == null)
                {
                    _trans = transform;
                }
                return _trans;
            }
        }
        public GameObject gameObj
        {
            get
            {
                if (_gameObj == null)
                {
                    _gameObj = gameObject;
                }
                return _gameObj;
            }
        }
        public RectTransform rectTrans
        {
            get
            {
                if (_rectTrans == null)
                {
                    _rectTrans = trans as RectTransform;
                }
                return _rectTrans;
            }
        }
        public bool IsShow
        {
            get { return _show; }
            protected set
            {
                // Setting the same value again raises no event, so repeated Show(true) calls
                // notify listeners only once.
                if (_show != value)
                {
                    _show = value;

                    onStateChange?.Invoke(_show);
                }
            }
        }

        public virtual void Init()
        {
            // _show starts false, so Init raises onStateChange(true) only for an active object and
            // stays silent for an inactive one.
            IsShow = gameObject.activeSelf;
        }

        /// <summary>
        /// 显示到所有界面的上面
        /// </summary>
        public virtual void SendAbove(Transform belowTrans = null)
        {
            // With no reference, the index is the child count, which places the view last and so
            // drawn on top.
            int index = trans.parent.childCount;
            if (belowTrans != null)
            {
                index = belowTrans.GetSiblingIndex() + 1;
                if (trans.GetSiblingIndex() < index)
                {
                    // Removing this view first shifts later siblings down by one. Example: view at
                    // 1, belowTrans at 3, so index 4 becomes 3; after the move belowTrans is at 2
                    // and the view sits right above it at 3.
                    index--;
                }
            }
            trans.SetSiblingIndex(index);
        }
        /// <summary>
        /// 显示到所有界面的下面
        /// </summary>
        public virtual void SendBelow(Transform aboveTrans = null)
        {
            int index = 0;

            if (aboveTrans != null)
            {
                // This view lands just before aboveTrans, so aboveTrans draws
                // over this view.
                index = aboveTrans.GetSiblingIndex();
                // Same removal shift. Example: view at 1, aboveTrans at 4, so index 4 becomes 3,
                // and aboveTrans ends at 4 just after the view.
                if (trans.GetSiblingIndex() < index)
                {
                    index--;
                }
            }
            trans.SetSiblingIndex(index);
        }

        public virtual void Show(bool isShow = true, UnityAction finished = null)
        {
            // The state and its event change before the GameObject is switched, so listeners run
            // while the old active state still holds. The finished callback then runs at once,
            // with no animation wait.
            IsShow = isShow;
            gameObj.SetActive(isShow);

            finished?.Invoke();
        }
    }
}
