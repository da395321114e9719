/*
 * Lets blend shape weights be read and written by name instead of by index, looking the name up on
 * the renderer's shared mesh on each call.
 */
using UnityEngine;

namespace JALSALOR.Foundation
{
    public static class SkinnedMeshRendererExtensions
    {
        /// <summary>
        /// 获取 BlendShape 权重
        /// </summary>
        public static float GetBlendShapeWeight(this SkinnedMeshRenderer meshRenderer, string blendShapeName)
        {
            int blendShapeIndex = meshRenderer.sharedMesh.GetBlendShapeIndex(blendShapeName);

            return meshRenderer.GetBlendShapeWeight(blendShapeIndex);
        }
        
        /// <summary>
        /// 设置 BlendShape 权重
        /// </summary>
        /// <param name="blendShapeValue">权重</param>
        public static void SetBlendShapeWeight(this SkinnedMeshRenderer meshRenderer, float blendShapeValue, string blendShapeName)
        {
            // Note the parameter order: the weight comes before the name, whereas Unity's own
            // overload takes the index first and the weight second.
            int blendShapeIndex = meshRenderer.sharedMesh.GetBlendShapeIndex(blendShapeName);
            meshRenderer.SetBlendShapeWeight(blendShapeIndex, blendShapeValue);
        }
        
    }
}
