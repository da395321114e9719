/*
 * Raises one UnityEvent in Start and others when a collider enters or leaves this object's
 * trigger. A collider counts if its own tag, or its direct parent's tag, is in the target list. As
 * usual for Unity trigger messages, this object needs a trigger collider, and a Rigidbody must be
 * on one side of the contact.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace Drone
{
    public class CollisionTriggerHandler : MonoBehaviour
    {
        /// <summary>
        /// Tags are matched as exact strings. Only the immediate parent is checked, never
        /// grandparents. Because of the else-if, a contact fires at most once, even when both the
        /// collider and its parent match.
        /// </summary>
        public List<string> targetTags = new List<string> { "Player" }; 

        // 不带参数的 UnityEvents
        public UnityEvent onStartEvent;
        public UnityEvent onTriggerEnterEvent;
        public UnityEvent onTriggerExitEvent;

        private void Start()
        {
            onStartEvent?.Invoke();
        }

        // 当有碰撞体进入 Trigger 时触发
        private void OnTriggerEnter(Collider other)
        {
            // 判断进入 Trigger 的对象是否是目标碰撞体
            if (targetTags.Contains(other.tag))
            {
                // 触发 UnityEvent
                onTriggerEnterEvent?.Invoke();
            }
            // 检查父物体是否匹配
            else if (other.transform.parent != null && targetTags.Contains(other.transform.parent.tag))
            {
                // 触发 UnityEvent
                onTriggerEnterEvent?.Invoke();
            }
        }

        // 当有碰撞体离开 Trigger 时触发
        private void OnTriggerExit(Collider other)
        {
            // 判断离开 Trigger 的对象是否是目标碰撞体
            if (targetTags.Contains(other.tag))
            {
                // 触发 UnityEvent
                onTriggerExitEvent?.Invoke();
            }
            // 检查父物体是否匹配
            else if (other.transform.parent != null && targetTags.Contains(other.transform.parent.tag))
            {
                // 触发 UnityEvent
                onTriggerExitEvent?.Invoke();
            }
        }
    }
}
