/*
 * Reset finds every concrete type in the game and test assemblies that derives from
 * MonoSingleton<> and clears that base's private static _isQuited flag through reflection. It then
 * resets the remaining static state that tests change: GameManager's login, network and map lists,
 * SceneLoader's loading queue, the UserCenter singleton, RequestConfig's token and URL,
 * ConfigsManager's defaults and the clipboard. Tests call it between two scene loads to act like a
 * restart.
 */
using System;
using System.Linq;
using System.Reflection;
using Drone;
using JALSALOR.Foundation;

namespace Tests
{
    /// <summary>Puts the game's static state back as a fresh process has it.</summary>
    public static class GameState
    {
        private const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Reset()
        {
            // A quit marks every singleton as quitted for the rest of the process.
            foreach (var t in typeof(GameManager).Assembly.GetTypes().Concat(typeof(GameState).Assembly.GetTypes()))
            {
                if (t.IsAbstract || t.IsGenericTypeDefinition) continue;
                // Each constructed MonoSingleton<T> has its own static fields, so the flag is
                // cleared on the closed base type of each subclass rather than once on the generic
                // definition.
                for (var b = t.BaseType; b != null; b = b.BaseType)
                    if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(MonoSingleton<>))
                        b.GetField("_isQuited", Statics)?.SetValue(null, false);
            }
            GameManager.HasLogin = false;
            GameManager.IsUseNetwork = false;
            // The lists are replaced with fresh ones through reflection rather than cleared, so no
            // earlier reference to the old lists sees the change.
            typeof(GameManager).GetProperty("MapDatas", Statics).SetValue(null, new System.Collections.Generic.List<MapData>());
            typeof(GameManager).GetProperty("AllMapDatas", Statics).SetValue(null, new System.Collections.Generic.List<MapData>());
            SceneLoader.isLoading = false;
            SceneLoader.outstandingOperations.Clear();
            SceneLoader.heldOperation = SceneLoader.pendingOperation = null;
            UserCenter.DestroySingleton();
            RequestConfig.Token = null;
            RequestConfig.ServerUrl = "http://127.0.0.1:5080/";
            // The null-conditional call skips the step if the field is not found.
            typeof(ConfigsManager).GetField("defaultDroneConfigDatas", Statics)?.SetValue(null, null);
            ConfigsManager.SelectDroneConfigKey = "";
            UnityEngine.GUIUtility.systemCopyBuffer = "";
        }
    }
}
