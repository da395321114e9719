using System;

namespace Host
{
    /// <summary>
    /// dotnet run --project host [-- --offline]: registers the Start scene, loads it and runs the
    /// loop until the game quits (or Ctrl+C). Online by default; the server address comes from
    /// StreamingAssets/Configs/RequestConfig.json.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            bool useNetwork = Array.IndexOf(args, "--offline") < 0;
            Stubs.Log.Echo = true;
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                UnityEngine.Application.Quit();
            };
            StartScene.Load(useNetwork);
            Console.WriteLine(useNetwork
                ? "Start scene up, online: server " + Drone.RequestConfig.GetBaseUrl() + "; Ctrl+C quits"
                : "Start scene up, offline; Ctrl+C quits");
            Stubs.Player.RunUntilQuit();
        }
    }
}
