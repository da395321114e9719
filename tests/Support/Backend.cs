/*
 * Starts a BackendServer and writes its URL into StreamingAssets/Configs/RequestConfig.json under
 * the given data directory. It then points UNITY_STREAMING_ASSETS_PATH at that folder and sets
 * RequestConfig.ServerUrl directly, so the config file and the static setting name the same
 * server. Dispose stops the server and clears the variable; the written file and ServerUrl are
 * left as they are.
 */
using System;
using System.IO;
using Server;

namespace Tests
{
    /// <summary>The server stand-in started in-process, with the game's RequestConfig setting pointed at it.</summary>
    public sealed class Backend : IDisposable
    {
        public readonly BackendServer Server;
        private readonly string _streaming;

        public Backend(string dataDir, int port = 0)
        {
            // The port is passed through as given, which lets a test start the server on a port
            // the game is already calling.
            Server = new BackendServer(port);
            _streaming = Path.Combine(dataDir, "StreamingAssets");
            Directory.CreateDirectory(Path.Combine(_streaming, "Configs"));
            File.WriteAllText(Path.Combine(_streaming, "Configs", "RequestConfig.json"), "{\"ServerUrl\":\"" + Server.Url + "\"}");
            Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", _streaming);
            Drone.RequestConfig.ServerUrl = Server.Url;
        }

        public void Dispose()
        {
            Server.Dispose();
            Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", null);
        }
    }
}
