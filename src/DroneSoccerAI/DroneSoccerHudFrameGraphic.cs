/*
 * Builds the mesh for a UI panel shaped like a rectangle with its four corners cut off, which
 * leaves eight outline points. OnPopulateMesh fans triangles from the rect centre to those points
 * to draw the filled body. When the border is wide enough and visible, it then adds a ring of
 * quads between that outline and an inset copy of it. Configure stores the sizes and colours and
 * marks the vertices dirty so the mesh is rebuilt with them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DroneSoccerAI
{
    /// <summary>
    /// Octagonal HUD panel with cut corners, a filled body and an optional border ring.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    internal sealed class DroneSoccerHudFrameGraphic : MaskableGraphic
    {
        /// <summary>
        /// Cutting each corner leaves two points per side of the rect, eight in all, and every loop
        /// below walks this many.
        /// </summary>
        private const int CornerCount = 8;

        private float cornerCut = 18f;
        private float borderWidth = 2f;
        private Color fillColor = Color.black;
        private Color borderColor = Color.white;

        public void Configure(float cut, float width, Color fill, Color border)
        {
            // Negative cut or width is clamped to zero here; values that are too large are clamped
            // later against half the rect's smaller side.
            cornerCut = Mathf.Max(0f, cut);
            borderWidth = Mathf.Max(0f, width);
            fillColor = fill;
            borderColor = border;
            color = Color.white;
            // The panel is decorative, so it does not take pointer raycasts.
            raycastTarget = false;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vertexHelper)
        {
            vertexHelper.Clear();
            Rect rect = GetPixelAdjustedRect();
            // For example, a 760 by 112 rect gives a maxInset of 56, so a cut of 18 is kept but a
            // cut of 70 would become 56.
            float maxInset = Mathf.Max(0f, Mathf.Min(rect.width, rect.height) * 0.5f);
            float outerCut = Mathf.Min(cornerCut, maxInset);
            Vector2[] outerCorners = BuildCorners(rect, outerCut);

            int centerIndex = vertexHelper.currentVertCount;
            vertexHelper.AddVert(rect.center, fillColor, Vector2.zero);
            for (int i = 0; i < CornerCount; i++)
            {
                vertexHelper.AddVert(outerCorners[i], fillColor, Vector2.zero);
            }

            for (int i = 0; i < CornerCount; i++)
            {
                int current = centerIndex + 1 + i;
                // The modulo wraps the last triangle back to the first corner: for i = 7, next is
                // centerIndex + 1.
                int next = centerIndex + 1 + (i + 1) % CornerCount;
                vertexHelper.AddTriangle(centerIndex, current, next);
            }

            float border = Mathf.Min(borderWidth, maxInset);
            // A zero width or a fully transparent border colour leaves only the filled body.
            if (border <= 0f || borderColor.a <= 0f)
            {
                return;
            }

            // The inner rect shrinks by the border on every side, and its width and height cannot
            // go below zero.
            Rect innerRect = new Rect(
                rect.xMin + border,
                rect.yMin + border,
                Mathf.Max(0f, rect.width - border * 2f),
                Mathf.Max(0f, rect.height - border * 2f));
            // With a cut of 18 and a border of 2, the inner outline uses a cut of 16.
            Vector2[] innerCorners = BuildCorners(innerRect, Mathf.Max(0f, outerCut - border));

            // Ring vertices are interleaved: corner i's outer point is at ringStart + 2i and its
            // inner point at ringStart + 2i + 1.
            int ringStart = vertexHelper.currentVertCount;
            for (int i = 0; i < CornerCount; i++)
            {
                vertexHelper.AddVert(outerCorners[i], borderColor, Vector2.zero);
                vertexHelper.AddVert(innerCorners[i], borderColor, Vector2.zero);
            }

            for (int i = 0; i < CornerCount; i++)
            {
                int outer = ringStart + i * 2;
                int inner = outer + 1;
                // This parses as ((i + 1) % CornerCount) * 2, so for i = 7 it wraps back to
                // ringStart.
                int nextOuter = ringStart + (i + 1) % CornerCount * 2;
                int nextInner = nextOuter + 1;
                // These two triangles together fill the quad between this edge and the next one.
                vertexHelper.AddTriangle(outer, nextOuter, nextInner);
                vertexHelper.AddTriangle(outer, nextInner, inner);
            }
        }

        /// <summary>
        /// The points go around the outline starting on the yMin edge, so each point neighbours the
        /// next one. Both the fan and the ring indexing depend on that order.
        /// </summary>
        private static Vector2[] BuildCorners(Rect rect, float cut)
        {
            return new Vector2[]
            {
                new Vector2(rect.xMin + cut, rect.yMin),
                new Vector2(rect.xMax - cut, rect.yMin),
                new Vector2(rect.xMax, rect.yMin + cut),
                new Vector2(rect.xMax, rect.yMax - cut),
                new Vector2(rect.xMax - cut, rect.yMax),
                new Vector2(rect.xMin + cut, rect.yMax),
                new Vector2(rect.xMin, rect.yMax - cut),
                new Vector2(rect.xMin, rect.yMin + cut),
            };
        }
    }
}
