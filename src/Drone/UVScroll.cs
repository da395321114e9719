/*
 * Scrolls a material's _BaseMap texture every frame by accumulating speed times frame time into a
 * UV offset, so speed is in UV units per second.
 */
using UnityEngine;

namespace Drone
{
    public class UVScroll : MonoBehaviour
    {
        private static readonly int BaseMap = Shader.PropertyToID("_BaseMap");
        private Vector2 _uvOffset;
        public Material material;


        // 滚动速度
        public Vector2 speed = Vector2.zero;

        void Update()
        {
            // 更新 UV 偏移量
            _uvOffset += speed * Time.deltaTime;

            // 应用到材质的 _BaseMap
            material.SetTextureOffset(BaseMap, _uvOffset);
        }
    }
}
