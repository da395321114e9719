// Stand-in for the Unity engine's timeline player (PlayableDirector): play state and the timeline's duration; nothing is animated.
namespace UnityEngine.Playables
{
    public class PlayableAsset : ScriptableObject
    {
        public virtual double duration { get; set; }
    }

    public enum PlayState { Paused, Playing }

    public class PlayableDirector : Behaviour
    {
        public PlayableAsset playableAsset { get; set; }
        public PlayState state { get; private set; } = PlayState.Paused;
        public double time { get; set; }

        public void Play() => state = PlayState.Playing;
        public void Stop() { state = PlayState.Paused; time = 0; }
        public void Pause() => state = PlayState.Paused;
    }
}
