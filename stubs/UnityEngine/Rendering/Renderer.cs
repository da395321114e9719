// Stand-in for the Unity engine's renderers and meshes: they hold their values and bounds; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private readonly List<string> _blendShapes = new List<string>();

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
        public int blendShapeCount => _blendShapes.Count;

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }

        public int GetBlendShapeIndex(string blendShapeName) => _blendShapes.IndexOf(blendShapeName);

        /// <summary>
        /// Only the shape's name is kept and the weight and delta arrays are ignored, while Unity
        /// stores them as a frame of that shape.
        /// </summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!_blendShapes.Contains(shapeName)) _blendShapes.Add(shapeName);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Unity's mesh getter gives this filter its own copy of the shared mesh, but here both
        /// properties return the same Mesh object.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unity's isVisible is true only while some camera actually renders the renderer, but here
        /// it depends only on enabled and the object being active.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;

        /// <summary>The local box the renderer covers: its mesh's bounds, else a unit cube.</summary>
        protected virtual Bounds LocalBounds => GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? new Bounds(Vector3.zero, Vector3.one);

        /// <summary>The world axis-aligned box around the transformed local bounds.</summary>
        public Bounds bounds
        {
            get
            {
                var lb = LocalBounds;
                var m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var c = lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    b.Encapsulate(m.MultiplyPoint3x4(c));
                }
                return b;
            }
        }

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set => _materials = new[] { value };
        }

        public Material material
        {
            // Unity's material getter gives the renderer its own copy of the shared material, but
            // this stub returns the shared one, so edits reach every renderer using it.
            get => sharedMaterial;
            set => sharedMaterial = value;
        }

        public Material[] sharedMaterials { get => _materials; set => _materials = value ?? new Material[0]; }
        public Material[] materials { get => _materials; set => _materials = value ?? new Material[0]; }

        private readonly Dictionary<string, object> _overrides = new Dictionary<string, object>();

        /// <summary>Copies this renderer's overrides into the block.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            foreach (var p in _overrides) properties.values[p.Key] = p.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _overrides.Clear();
            if (properties != null) foreach (var p in properties.values) _overrides[p.Key] = p.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        private readonly Dictionary<int, float> _weights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }

        protected override Bounds LocalBounds => sharedMesh?.bounds ?? base.LocalBounds;

        public float GetBlendShapeWeight(int index) => _weights.TryGetValue(index, out var w) ? w : 0f;

        public void SetBlendShapeWeight(int index, float value)
        {
            if (sharedMesh == null || index < 0 || index >= sharedMesh.blendShapeCount) return;
            _weights[index] = value;
        }
    }
}
