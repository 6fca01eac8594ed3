// Every scene the code loads by name, each built the way its scene file would hold it. The logo
// scene and the menu are in Menu.cs, the levels in Level.cs (their enemies and objects in
// LevelContent.cs), the completed and failed screens in Results.cs.
using UnityEngine;

namespace Metro2.Example
{
    public static partial class Scenes
    {
        public const string Menu = "MainMenu";
        public const string Completed = "LevelCompleted";
        public const string Failed = "LevelFailed";
        public static readonly string[] Levels = { "Level1", "Level2" };

        public static void Register()
        {
            EngineHost.RegisterScene(Game.LogoScene, Logo);
            EngineHost.RegisterScene(Menu, MainMenu);
            EngineHost.RegisterScene(Levels[0], () => Level(0));
            EngineHost.RegisterScene(Levels[1], () => Level(1));
            EngineHost.RegisterScene(Completed, LevelCompleted);
            EngineHost.RegisterScene(Failed, LevelFailed);
        }
    }
}
