using UnityEngine;

namespace Metro2.Example
{
    public static partial class Scenes
    {
        private static void Level(int index)
        {
        }
    }
}
