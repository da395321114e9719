/*
 * Transform and RectTransform helpers for sizing, hierarchy search and paths, UI alpha, and a
 * model's spatial extent. Center and Bounds both walk the model's subtree depth-first through
 * private recursive helpers that read each Renderer's world-space bounds, optionally skipping
 * inactive branches.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALSALOR.Foundation
{
    public static class TransformExtensions
    {
        public static void ChangeSizeX(this RectTransform rect, float x)
        {
            // sizeDelta returns a copy, so the edited value must be assigned back.
            var temp = rect.sizeDelta;
            temp.x = x;
            rect.sizeDelta = temp;
        }

        public static void ChangeSizeY(this RectTransform rect, float y)
        {
            var temp = rect.sizeDelta;
            temp.y = y;
            rect.sizeDelta = temp;
        }

        /// <summary>
        /// 移除物体下所有子节点
        /// </summary>
        public static void DestroyChild(this Transform t)
        {
            // Object.Destroy waits until the end of the frame, so childCount and the indices stay
            // stable during the loop.
            for (int i = 0; i < t.childCount; i++)
                Object.Destroy(t.GetChild(i).gameObject);
        }

        public static void Init(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Searches direct children first through Find, then each child's subtree depth-first. The
        /// first match in that order wins, and null means no match was found.
        /// </summary>
        public static Transform GetChild(this Transform transf, string childName)
        {
            var child = transf.Find(childName);
            if (child != null)
                return child;

            var childCount = transf.childCount;
            for (var i = 0; i < childCount; i++)
            {
                // The string argument selects this extension rather than Transform.GetChild(int).
                child = transf.GetChild(i).GetChild(childName);
                if (child != null)
                    return child;
            }
            return null;
        }

        /// <summary>
        /// 递归设置 RectTransform 的透明度 (包括所有子节点)
        /// </summary>
        public static void SetAlpha(this RectTransform transform, float alpha, bool isContainChild = true)
        {
            var graphic = transform.GetComponent<Graphic>();
            if (graphic != null)
            {
                // Sets the CanvasRenderer's alpha without changing the Graphic's color.
                graphic.canvasRenderer.SetAlpha(alpha);
            }

            if (!isContainChild) 
                return;

            var childCount = transform.childCount;
            // Children always recurse with isContainChild true, which covers the whole subtree.
            for (int i = 0; i < childCount; i++)
            {
                (transform.GetChild(i) as RectTransform).SetAlpha(alpha);
            }
        }

        /// <summary>
        /// 获得节点在场景层级中的全路径
        /// </summary>
        public static string GetNodePathInHierarchy(this Transform trans) {
            string path = trans.name;
            var parent = trans.parent;
            while (parent != null) {
                // Example: Leaf under Child under Root gives "Root/Child/Leaf".
                path = parent.name + "/" + path;
                parent = parent.parent;
            }

            return path;
        }

        /// <summary>
        /// 返回model模型中心点位置
        /// </summary>
        public static Vector3 Center(this Transform model, bool isOnlyActive = false) {
            var result = Vector3.zero;
            var counter = 0;
            CalculateCenter(model, ref result, ref counter, isOnlyActive);
            // This is an unweighted average of renderer bounds centers, so a small and a large
            // renderer count the same. Example: centers at (0,0,0) and (2,0,0) give (1,0,0).
            return result / counter;
        }
        
        /// <summary>
        /// 模型边界
        /// </summary>
        public static Bounds Bounds(this Transform model, bool isOnlyActive = false) {
            var pos = model.position;
            // Working at the origin makes the collected bounds relative to the model's position.
            // Rotation and scale still apply, and the position is restored afterwards.
            model.position = Vector3.zero;
            var bounds = new Bounds(Vector3.zero, Vector3.zero);
            CalculateBounds(model, ref bounds, isOnlyActive);
            model.position = pos;
            // Dividing by the product of the model's and every ancestor's localScale undoes scale.
            // Example: a model scaled 2 under a parent scaled 0.5 divides by 1.
            var sale = ScaleValue(model);
            bounds.min = new Vector3(
                                     bounds.min.x / sale.x,
                                     bounds.min.y / sale.y,
                                     bounds.min.z / sale.z
                                    );
            bounds.max = new Vector3(
                                     bounds.max.x / sale.x,
                                     bounds.max.y / sale.y,
                                     bounds.max.z / sale.z
                                    );
            return bounds;
        }
        
        private static void CalculateBounds(Transform model, ref Bounds bounds, bool isOnlyActive = false) {

            // Returning here skips the whole branch, children included, when only active objects
            // count.
            if (isOnlyActive && !model.gameObject.activeInHierarchy) {
                return;
            }
            var renderer = model.GetComponent<Renderer>();
            if (renderer != null) {
                // renderer.bounds is a world-space, axis-aligned box.
                bounds.Encapsulate(renderer.bounds);
            }

            for (int i = 0; i < model.childCount; i++) {
                CalculateBounds(model.GetChild(i).transform, ref bounds, isOnlyActive);
            }
        }
        
        private static Vector3 ScaleValue(Transform model) {
            var scale = model.localScale;
            return CalculateScale(model, ref scale);
        }
        
        /// <summary>
        /// Multiplies value by each ancestor's localScale in turn, up to the root.
        /// </summary>
        private static Vector3 CalculateScale(Transform model, ref Vector3 value) {
            if (model.parent != null) {
                var tempScale = model.parent.localScale;
                value = new Vector3(
                                    value.x * tempScale.x,
                                    value.y * tempScale.y,
                                    value.z * tempScale.z
                                   );
                CalculateScale(model.parent, ref value);
            }

            return value;
        }
 

        private static void CalculateCenter(Transform model, ref Vector3 result, ref int counter, bool isOnlyActive = false) {
            if (isOnlyActive && !model.gameObject.activeInHierarchy) {
                return;
            }
            var renderer = model.GetComponent<Renderer>();
            if (renderer != null) {
                result += renderer.bounds.center;
                counter++;
            }

            for (int i = 0; i < model.childCount; i++) {
                CalculateCenter(model.GetChild(i).transform, ref result, ref counter, isOnlyActive);
            }
        }
    }
}
