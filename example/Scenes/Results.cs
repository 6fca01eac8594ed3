using UnityEngine;

namespace Metro2.Example
{
    public static partial class Scenes
    {
        private static void LevelCompleted()
        {
        }

        private static void LevelFailed()
        {
        }
    }
}
