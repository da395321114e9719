/*
 * Gives every test a fresh engine state and its own temporary persistent-data folder. The folder
 * is set through an environment variable in the constructor and deleted in Dispose, and the
 * player, log and game state are reset at both ends. Tests in the assembly run one at a time,
 * since that variable and the engine state are process-wide. Reflection helpers reach private
 * serialized fields, and NoExceptions fails a test on any logged exception.
 */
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
            // A GUID formatted with "N" (no hyphens) keeps each test's folder unique under the
            // temp path.
            DataDir = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataDir);
            Stubs.Player.Reset();
            Stubs.Log.Clear();
            GameState.Reset();
        }

        public virtual void Dispose()
        {
            Stubs.Player.Reset();
            GameState.Reset();
            // Only an IOException is swallowed, leaving the folder behind; any other exception
            // from the delete still fails the test.
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }

        /// <summary>A GameObject with a RectTransform, under the given parent.</summary>
        protected static GameObject Ui(string name, Transform parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>Sets a field as the scene would hold it (private [SerializeField] ones too).</summary>
        protected static void Set(object target, string field, object value)
        {
            // Walks up the base types because GetField with these flags does not return private
            // fields declared on a base class.
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (f == null) continue;
                f.SetValue(target, value);
                return;
            }
            // Reached only when no type in the chain, up to object, declares the field.
            throw new ArgumentException(field + " not found on " + target.GetType().Name);
        }

        /// <summary>Reads a field the way a test inspects the scene.</summary>
        protected static T Get<T>(object target, string field)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                // Unlike Set, this also finds static fields, read with a null target; the value is
                // cast to T, so a mismatched T throws InvalidCastException.
                if (f != null) return (T)f.GetValue(f.IsStatic ? null : target);
            }
            throw new ArgumentException(field + " not found on " + target.GetType().Name);
        }

        /// <summary>Fails on any exception the game logged.</summary>
        protected static void NoExceptions() =>
            Assert.Empty(Stubs.Log.Of(LogType.Exception).Select(e => e.message + "\n" + e.stackTrace));
    }
}
