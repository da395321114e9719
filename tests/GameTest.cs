using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test starts the engine afresh with its own persistent-data folder.</summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataDir;

        protected GameTest()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataDir);
            Stubs.Player.Reset();
            Stubs.Log.Clear();
        }

        public virtual void Dispose()
        {
            Stubs.Player.Reset();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }

        /// <summary>A GameObject with a RectTransform, under the given parent.</summary>
        protected static GameObject Ui(string name, Transform parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>Fails on any exception the game logged.</summary>
        protected static void NoExceptions() =>
            Assert.Empty(Stubs.Log.Of(LogType.Exception).Select(e => e.message + "\n" + e.stackTrace));
    }
}
