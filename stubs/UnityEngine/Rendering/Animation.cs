// Stand-in for the Unity engine's legacy Animation component: it records which clip was last played (nothing is animated).
namespace UnityEngine
{
    public class Animation : Behaviour
    {
        private string _clip;

        public bool isPlaying => _clip != null;

        public bool Play(string animation)
        {
            _clip = animation;
            return true;
        }

        public bool IsPlaying(string name) => _clip == name;
    }
}
