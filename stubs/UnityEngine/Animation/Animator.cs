// Stand-in for the Unity engine's Animator: it holds the parameters the game sets (no clips are played).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly HashSet<string> _triggers = new HashSet<string>();

        public void SetFloat(string name, float value) => _floats[name] = value;

        public void SetTrigger(string name) => _triggers.Add(name);
    }
}
