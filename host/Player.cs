// The host's part of Unity's player for this game, and no more: it sets the Application paths,
// runs the [RuntimeInitializeOnLoadMethod] methods, registers the builders of the scenes the game
// loads, creates the boot scene, advances frames with game time and sends the messages of a stop.
// Program (the start) and the tests go through these same steps.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
    public static class Player
    {
        public const string BootScene = "Boot";
        public const string MasterScene = "Master";

        /// <summary>The checkout: the folder that holds Game.sln, above the working folder or this program.</summary>
        public static string FindCheckout()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "Game.sln")))
                    {
                        return dir.FullName;
                    }
                }
            }
            throw new DirectoryNotFoundException("No checkout (Game.sln) above " + Directory.GetCurrentDirectory());
        }

        /// <summary>Sets the paths, runs the start-up methods and loads the boot scene.</summary>
        public static void Start(string checkout, string persistentDataPath)
        {
            Application.dataPath = checkout;
            Application.streamingAssetsPath = Path.Combine(checkout, "003_Match3", "StreamingAssets");
            Application.persistentDataPath = persistentDataPath;
            Application.quitRequested = false;
            Directory.CreateDirectory(persistentDataPath);

            Engine.RegisterScene(BootScene, BuildBootScene);
            Engine.RegisterScene(MasterScene, BuildMasterScene);

            Engine.LoadSceneNow(BootScene, () => RunStartupMethods(RuntimeInitializeLoadType.BeforeSceneLoad));
            RunStartupMethods(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        /// <summary>One frame of game time: 1 / Application.targetFrameRate, or 1/60 s.</summary>
        public static float Frame()
        {
            float dt = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            Engine.Frame(dt);
            return dt;
        }

        /// <summary>What the player sends when it goes to the background and then quits.</summary>
        public static void Stop()
        {
            Engine.SendToAll("OnApplicationPause", true);
            Engine.SendToAll("OnApplicationFocus", false);
            Engine.SendToAll("OnApplicationQuit");
            Engine.DestroyAll();
        }

        private static void RunStartupMethods(RuntimeInitializeLoadType when)
        {
            Assembly game = typeof(BootScreen).Assembly;
            foreach (MethodInfo m in game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                var attribute = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                if (attribute != null && attribute.loadType == when)
                {
                    m.Invoke(null, null);
                }
            }
        }

        // The boot scene: one GameObject holding BootScreen, whose prefab is the BootManager view.
        private static void BuildBootScene()
        {
            var go = new GameObject("BootScreen");
            go.SetActive(false);
            BootScreen screen = go.AddComponent<BootScreen>();
            typeof(BootScreen).GetField("singletonInstancePrefab", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(screen, Resources.Load<BootManager>("Views/BootManager"));
            go.SetActive(true);
        }

        // The master scene's root objects: the menu manager with its menus, top bar and bottom panel.
        private static void BuildMasterScene()
        {
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Views/Master"));
        }
    }
}
