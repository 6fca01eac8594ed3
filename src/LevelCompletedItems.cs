/*
 * Per-level entry: its PlayerPrefs key plus letter and report textures.
 */
using UnityEngine;

namespace Metro2
{
    [System.Serializable]
    public class LevelCompletedItems
    {
        public string level;
        public string safeVar;
        public Texture letterTexture;
        public Texture reportTexture;
    }
}
