// The stand-in's log store: what the game logged, for the host's console and the tests' checks.
using System.Collections.Generic;
using UnityEngine;

namespace Stubs
{
    public static class Log
    {
        public struct Entry
        {
            public LogType type;
            public string message;
            public string stackTrace;
            public override string ToString() => type + ": " + message;
        }

        private static readonly List<Entry> Entries = new List<Entry>();

        /// <summary>When set, every entry is also written to the console (the host sets it).</summary>
        public static bool Echo;

        public static IReadOnlyList<Entry> All => Entries;

        internal static void Add(LogType type, string message, string stack)
        {
            var e = new Entry { type = type, message = message, stackTrace = stack };
            Entries.Add(e);
            if (Entries.Count > 5000) Entries.RemoveRange(0, 1000);
            if (Echo || type == LogType.Exception && System.Environment.GetEnvironmentVariable("STUBS_ECHO_EXCEPTIONS") == "1")
                System.Console.WriteLine("[" + type + "] " + message + (type == LogType.Exception ? "\n" + stack : ""));
            Application.RaiseLog(message, stack, type);
        }

        /// <summary>Entries of the given types logged so far.</summary>
        public static List<Entry> Of(params LogType[] types)
        {
            var list = new List<Entry>();
            foreach (var e in Entries)
                if (System.Array.IndexOf(types, e.type) >= 0) list.Add(e);
            return list;
        }

        public static void Clear() => Entries.Clear();
    }
}
