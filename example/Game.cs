// The example's game: registers a builder for every scene the code loads by name, attaches the
// host's animator controllers, prints what the game does, and starts in the logo scene.
using System.Collections.Generic;
using System.IO;
using Metro2.Enemies;
using UnityEngine;

namespace Metro2.Example
{
    public static class Game
    {
        public const string LogoScene = "Logo";
        public const int PlayerLayer = 8;
        public const int ExecutionLayer = 9;
        public static TextWriter output = TextWriter.Null;
        private static bool attached;
        private static readonly HashSet<Enemy> killed = new HashSet<Enemy>();

        /// <summary>Registers the scenes, puts the devices in their starting state and loads the logo scene.</summary>
        public static void Start(TextWriter writer, string firstScene = LogoScene)
        {
            output = writer ?? TextWriter.Null;
            if (!attached)
            {
                attached = true;
                LayerMask.layers["Player"] = 8;
                LayerMask.layers["Execution"] = 9;
                AnimatorController.Attach();
                EngineHost.Reported += Print;
                EngineHost.FrameEnded += ReportKills;
                Scenes.Register();
            }
            killed.Clear();
            GvrControllerInput.Reset();
            GvrControllerInput.State = GvrConnectionState.Connected;
            GvrSettings.Handedness = GvrSettings.UserPrefsHandedness.Right;
            GvrPermissionsRequester.Reset();
            EngineHost.Start(firstScene);
        }

        private static void Print(string kind, Object source, string detail)
        {
            switch (kind)
            {
                case "scene":
                    output.WriteLine("== scene " + detail);
                    break;
                case "text":
                    output.WriteLine("[text] " + source.name + ": " + detail.Replace("\n", " / "));
                    break;
                case "sound":
                case "video":
                    output.WriteLine("[" + kind + "] " + detail + " (" + source.name + ")");
                    break;
                case "animator":
                case "android":
                    break;
                default:
                    output.WriteLine("[" + kind + "] " + detail);
                    break;
            }
        }

        private static void ReportKills()
        {
            foreach (Enemy enemy in Object.FindObjectsOfType<Enemy>())
            {
                if (Build.Get<EnemyStates>(enemy, "state") == EnemyStates.Destroy && killed.Add(enemy))
                    output.WriteLine("[killed] " + enemy.name);
            }
        }
    }
}
