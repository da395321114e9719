// Stand-in for the Unity engine's ProfilerMarker: named scopes the profiler would time; nothing is measured here.
using System;

namespace Unity.Profiling
{
    public readonly struct ProfilerMarker
    {
        public readonly string name;

        public ProfilerMarker(string name) { this.name = name; }

        public AutoScope Auto() => default;

        public readonly struct AutoScope : IDisposable
        {
            public void Dispose() { }
        }
    }
}
