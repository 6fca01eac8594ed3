// The typed commands: each drives the Daydream controller, the head, the phone or the clock, and
// runs frames.
using System;
using System.Globalization;
using UnityEngine;

namespace Metro2.Example
{
    public static class Commands
    {
        public const float Frame = 1f / 60f;

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>Runs one command line; false when it is not a command.</summary>
        public static bool Execute(string line)
        {
            string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                return true;
            switch (w[0] + (w.Length > 1 ? " " + w[1] : ""))
            {
                case "click":
                    Press(GvrControllerInput.SetClickButton);
                    return true;
                case "app":
                    Press(GvrControllerInput.SetAppButton);
                    return true;
                case "home":
                    Press(GvrControllerInput.SetHomeButton);
                    return true;
                case "back":
                    Input.PressKey(KeyCode.Escape);
                    Frames(2);
                    return true;
                case "swipe up":
                    Swipe(new Vector2(0.5f, 0.1f));
                    return true;
                case "swipe down":
                    Swipe(new Vector2(0.5f, 0.9f));
                    return true;
                case "swipe left":
                    Swipe(new Vector2(0.1f, 0.5f));
                    return true;
                case "swipe right":
                    Swipe(new Vector2(0.9f, 0.5f));
                    return true;
                case "disconnect":
                    GvrControllerInput.State = GvrConnectionState.Disconnected;
                    Frames(2);
                    return true;
                case "connect":
                    GvrControllerInput.State = GvrConnectionState.Connected;
                    Frames(2);
                    return true;
                case "handedness left":
                    GvrSettings.Handedness = GvrSettings.UserPrefsHandedness.Left;
                    Frames(2);
                    return true;
                case "handedness right":
                    GvrSettings.Handedness = GvrSettings.UserPrefsHandedness.Right;
                    Frames(2);
                    return true;
                case "permission grant":
                    GvrPermissionsRequester.UserGrants = true;
                    Frames(1);
                    return true;
                case "permission deny":
                    GvrPermissionsRequester.UserGrants = false;
                    Frames(1);
                    return true;
                case "status":
                    Status.Print(Game.output);
                    return true;
            }
            if (w[0] == "wait" && w.Length == 2)
            {
                EngineHost.Run(Number(w[1]), Frame);
                return true;
            }
            if ((w[0] == "aim" || w[0] == "look") && w.Length == 3)
            {
                // Yaw turns right, pitch turns up, in degrees.
                Quaternion turn = Quaternion.Euler(-Number(w[2]), Number(w[1]), 0f);
                if (w[0] == "aim")
                    GvrControllerInput.Orientation = turn;
                else if (Camera.main != null)
                    Camera.main.transform.localRotation = turn;
                Frames(2);
                return true;
            }
            return false;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                EngineHost.Step(Frame);
        }

        private static void Press(Action<bool> button)
        {
            button(true);
            Frames(1);
            button(false);
            Frames(1);
        }

        private static void Swipe(Vector2 end)
        {
            Vector2 start = new Vector2(0.5f, 0.5f);
            GvrControllerInput.SetTouch(true, start);
            Frames(1);
            GvrControllerInput.SetTouch(true, end);
            Frames(1);
            GvrControllerInput.SetTouch(false, end);
            Frames(2);
        }
    }
}
