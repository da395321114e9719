/*
 * Keeps a static set of enabled targets, each caching the Renderers on its object (and its
 * children when includeChildren is set) whose layer is in targetLayers, and merges those still
 * enabled and active into one world-space box on request. Membership follows OnEnable, OnDisable
 * and OnDestroy, and CopyActiveTargets hands callers a filtered copy of the set to iterate. The
 * renderer cache is rebuilt on Awake, OnEnable, child changes, validation and layer changes, and
 * TryGetWorldBounds builds it first if it has never been built.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DroneUI.ThermalVision
{
    /// <summary>
    /// 标记可被无人机透视识别的目标物体。
    /// 该组件使用目标物体及其渲染器的AABB作为识别框，不修改原有Prefab和动画结构。
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class DroneRecognitionTarget : MonoBehaviour
    {
        /// <summary>
        /// Children are collected including inactive ones, so a child activated later is already in
        /// the cache; whether it counts is decided per call in TryGetWorldBounds.
        /// </summary>
        [SerializeField, InspectorName("包含子物体"), Tooltip("使用此物体及其子物体的全部渲染器计算识别框范围。")]
        private bool includeChildren = true;

        /// <summary>
        /// ~0 sets every bit, so every layer passes IsTargetLayer by default.
        /// </summary>
        [SerializeField, InspectorName("目标层"), Tooltip("仅使用所选Layer上的渲染器计算识别框；默认选择所有层以兼容原有行为。")]
        private LayerMask targetLayers = ~0;

        // 静态目标注册表，避免每帧用FindObjectsOfType扫描整个场景。
        private static readonly HashSet<DroneRecognitionTarget> ActiveTargets = new HashSet<DroneRecognitionTarget>();

        private Renderer[] targetRenderers;
        /// <summary>
        /// Lets TryGetWorldBounds build the cache itself if it runs before Awake or OnEnable, so
        /// targetRenderers is never null in its loop.
        /// </summary>
        private bool rendererCacheInitialized;

        public LayerMask TargetLayers => targetLayers;

        private void Awake()
        {
            CacheRenderers();
        }

        private void OnEnable()
        {
            ActiveTargets.Add(this);
            // Recaching here picks up hierarchy or layer changes made while the component was
            // disabled; on first enable this repeats the Awake build.
            CacheRenderers();
        }

        private void OnDisable()
        {
            ActiveTargets.Remove(this);
        }

        private void OnDestroy()
        {
            ActiveTargets.Remove(this);
        }

        private void OnTransformChildrenChanged()
        {
            // Child changes only matter when children are included; a disabled target is skipped
            // because OnEnable recaches anyway.
            if (isActiveAndEnabled && includeChildren)
            {
                RefreshRenderers();
            }
        }

        private void OnValidate()
        {
            RefreshRenderers();
        }

        /// <summary>
        /// 计算目标物体上所有激活渲染器的世界空间AABB。
        /// </summary>
        public bool TryGetWorldBounds(out Bounds bounds)
        {
            if (!rendererCacheInitialized)
            {
                CacheRenderers();
            }

            bounds = new Bounds();
            bool found = false;
            for (int i = 0; i < targetRenderers.Length; i++)
            {
                Renderer renderer = targetRenderers[i];
                // Cached renderers are checked again each call because they can be destroyed
                // (Unity null), disabled or deactivated after caching.
                if (renderer == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // The first bounds seed the result, because the default Bounds sits at the origin
                // and Encapsulate would stretch it to include the origin.
                if (!found)
                {
                    bounds = renderer.bounds;
                    found = true;
                }
                else
                {
                    bounds.Encapsulate(renderer.bounds);
                }
            }

            // False when no renderer qualifies; bounds is then the empty default and should not be
            // used.
            return found;
        }

        internal bool Owns(Transform candidate)
        {
            // True for the target's own transform or any transform below it in the hierarchy.
            return candidate != null && (candidate == transform || candidate.IsChildOf(transform));
        }

        internal static void CopyActiveTargets(List<DroneRecognitionTarget> buffer)
        {
            // The buffer is cleared first, so a caller can reuse one list each frame without
            // leftovers.
            buffer.Clear();
            foreach (DroneRecognitionTarget target in ActiveTargets)
            {
                // 在遍历过程中热重载或销毁时，静态集合的一次复制比维护侵入式链表更稳定。
                if (target != null && target.isActiveAndEnabled)
                {
                    buffer.Add(target);
                }
            }
        }

        /// <summary>
        /// Prefab结构发生变化后可从菜单或代码触发，重新缓存渲染器。
        /// </summary>
        [ContextMenu("刷新识别目标渲染器")]
        public void RefreshRenderers()
        {
            CacheRenderers();
        }

        /// <summary>
        /// 运行时在同一个Prefab上改变识别目标层时调用。
        /// </summary>
        public void SetTargetLayers(LayerMask layers)
        {
            targetLayers = layers;
            RefreshRenderers();
        }

        private void CacheRenderers()
        {
            Renderer[] renderers = includeChildren ? GetComponentsInChildren<Renderer>(true) : GetComponents<Renderer>();
            List<Renderer> filteredRenderers = new List<Renderer>(renderers.Length);
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer != null && IsTargetLayer(renderer.gameObject.layer))
                {
                    filteredRenderers.Add(renderer);
                }
            }

            targetRenderers = filteredRenderers.ToArray();
            rendererCacheInitialized = true;
        }

        private bool IsTargetLayer(int layer)
        {
            // 一个渲染器只能有一个Layer；目标层为空时该渲染器不参与识别，提供高性能抽出方式。
            return (targetLayers.value & (1 << layer)) != 0;
        }
    }
}
