/*
 * Runs before the splash screen starts and stops it at once from a background task; Preserve keeps
 * the class from being stripped.
 */
using UnityEngine;
using System.Threading.Tasks;
using UnityEngine.Scripting;
using UnityEngine.Rendering;

[Preserve]
public class SkipSplashImage
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
    private static void Run()
    {
        Task.Run(() =>
        {
            SplashScreen.Stop(SplashScreen.StopBehavior.StopImmediate);
        });
    }
}
