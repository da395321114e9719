// Stand-in for the Unity engine's LineRenderer: it holds its points (nothing is drawn).
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get => _positions.Length;
            set => System.Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < _positions.Length && i < positions.Length; i++) _positions[i] = positions[i];
        }
    }
}
