using Metro2.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Metro2.Tests
{
    public class MenuTests
    {
        private static MenuItem Item(string name)
        {
            return Play.Find<MenuItem>(i => i.itemName == name);
        }

        private static void Click(string item)
        {
            Play.AimAt(Item(item).gameObject);
            Play.Do("click", "wait 1.1");
        }

        [Fact]
        public void EachSettingsItemFlipsItsPreferenceAndLabelAndASecondClickFlipsItBack()
        {
            Play.Start(Scenes.Menu, ("FirstStart", 0));
            Play.GrantStorage();
            Play.Do("wait 1");
            foreach (var (item, type, key) in new[] { ("ModeSet", typeof(ModeSettings), "Mode"), ("DifficultySet", typeof(DifficultySettings), "Difficulty"),
                ("Voiceover", typeof(VoiceoverSettings), "Voiceover"), ("Graphics", typeof(GraphicsSettings), "Graphics"), ("Weapon", typeof(WeaponSettings), "Weapon") })
            {
                Text label = Build.Get<Text>(Item(item).GetComponent(type), "text");
                int before = PlayerPrefs.GetInt(key, key == "Voiceover" ? 1 : 0);
                string shown = label.text;
                Click(item);
                Assert.Equal(1 - before, PlayerPrefs.GetInt(key, -1));
                Assert.NotEqual(shown, label.text);
                Click(item);
                Assert.Equal(before, PlayerPrefs.GetInt(key, -1));
                Assert.Equal(shown, label.text);
            }
            Play.NoErrors();
        }
    }
}
