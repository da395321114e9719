// Stand-in for the Unity engine's terrain types: the data the game holds (nothing is rendered).
namespace UnityEngine
{
    public struct TreeInstance
    {
        public Vector3 position;
        public int prototypeIndex;
    }

    public class DetailPrototype { }

    public class TerrainData : Object
    {
        public TreeInstance[] treeInstances { get; set; } = new TreeInstance[0];
        public DetailPrototype[] detailPrototypes { get; set; } = new DetailPrototype[0];
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
    }
}
