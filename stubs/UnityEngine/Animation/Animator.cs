// Stand-in for the Unity engine's Animator: holds the parameters the game sets; no animation is played.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly List<string> _triggers = new List<string>();

        /// <summary>The triggers set so far, oldest first (the driver's read-back; a state machine would consume them).</summary>
        public IReadOnlyList<string> triggers => _triggers;

        public void SetTrigger(string name) => _triggers.Add(name);

        public void SetFloat(string name, float value) => _floats[name] = value;
    }
}
