// Stand-in for the Lattice mesh deformer: a box of handles (a grid over the unit cube in the lattice's space) that bends the meshes inside it; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Lattice
{
    public class Lattice : MonoBehaviour
    {
        /// <summary>Handles per axis (at least 2).</summary>
        public Vector3Int resolution = new Vector3Int(3, 3, 3);

        public IEnumerable<Vector3Int> GetHandles()
        {
            for (int x = 0; x < resolution.x; x++)
            for (int y = 0; y < resolution.y; y++)
            for (int z = 0; z < resolution.z; z++)
                yield return new Vector3Int(x, y, z);
        }

        public Vector3 GetHandleWorldPosition(Vector3Int handle)
        {
            var local = new Vector3(
                (float)handle.x / (resolution.x - 1) - 0.5f,
                (float)handle.y / (resolution.y - 1) - 0.5f,
                (float)handle.z / (resolution.z - 1) - 0.5f);
            return transform.TransformPoint(local);
        }
    }
}
