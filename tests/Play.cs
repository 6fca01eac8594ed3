// Starts the example's game for a test with its own preferences file, and drives it with the
// example's typed commands.
using System;
using System.IO;
using Metro2.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Metro2.Tests
{
    public static class Play
    {
        public static StringWriter output;

        // This run's own preferences file, so that runs at once do not share one.
        private static readonly string file = Path.Combine(Path.GetTempPath(), "metro2-test-prefs-" + Guid.NewGuid() + ".txt");

        static Play()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) => File.Delete(file);
        }

        /// <summary>Fresh preferences (the given ones saved first), then the named scene, built but not yet started.</summary>
        public static void Start(string scene, params (string key, int value)[] prefs)
        {
            File.Delete(file);
            Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", file);
            PlayerPrefs.Reload();
            foreach (var (key, value) in prefs)
                PlayerPrefs.SetInt(key, value);
            PlayerPrefs.Save();
            UnityEngine.Random.InitState(1);
            output = new StringWriter();
            Game.Start(output, scene);
        }

        public static void Do(params string[] commands)
        {
            foreach (string c in commands)
                Assert.True(Commands.Execute(c), c);
        }

        /// <summary>The storage permission the logo scene asks for, as already granted on the device.</summary>
        public static void GrantStorage()
        {
            GvrPermissionsRequester.SetGranted("android.permission.READ_EXTERNAL_STORAGE", true);
        }

        public static T Find<T>(Func<T, bool> which = null) where T : UnityEngine.Object
        {
            foreach (T o in UnityEngine.Object.FindObjectsOfType<T>())
            {
                if (which == null || which(o))
                    return o;
            }
            throw new Xunit.Sdk.XunitException("no " + typeof(T).Name + " found");
        }

        /// <summary>A menu item of the menu or a result screen, hidden ones too (from the screen's own list).</summary>
        public static MenuItem Item(string name)
        {
            MonoBehaviour screen = (MonoBehaviour)UnityEngine.Object.FindObjectOfType<MainMenu>() ?? UnityEngine.Object.FindObjectOfType<LevelCompleted>()
                ?? (MonoBehaviour)UnityEngine.Object.FindObjectOfType<LevelFailed>();
            return Build.Get<System.Collections.Generic.List<MenuItem>>(screen, "menuItems").Find(i => i.itemName == name);
        }

        /// <summary>Aims at a menu item and clicks it.</summary>
        public static void Click(string item, string wait = "wait 1.1")
        {
            AimAt(Item(item).gameObject);
            Do("click", wait);
        }

        /// <summary>Aims the controller at an object from the tracked pointer.</summary>
        public static void AimAt(GameObject target)
        {
            Vector3 from = Find<TrackedController>().transform.position;
            Vector3 d = target.transform.position - from;
            float yaw = (float)(Math.Atan2(d.x, d.z) * 180 / Math.PI);
            float pitch = (float)(Math.Atan2(d.y, Math.Sqrt(d.x * d.x + d.z * d.z)) * 180 / Math.PI);
            Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "aim {0} {1}", yaw, pitch));
        }

        public static void NoErrors()
        {
            Assert.Empty(EngineHost.errors);
        }
    }
}
