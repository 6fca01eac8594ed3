// The start: plays the engine's part. It registers the scenes, starts in the logo scene, and runs
// typed commands on standard input that drive the Daydream controller, the head and the phone,
// printing what the game does as it happens.
using System;

namespace Metro2.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Game.Start(Console.Out);
            string line;
            while (!UnityEngine.EngineHost.quitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    break;
                if (!Commands.Execute(line))
                    Console.WriteLine("? unknown command: " + line.Trim());
            }
            UnityEngine.PlayerPrefs.Save();
            return 0;
        }
    }
}
