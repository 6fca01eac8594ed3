/*
 * Drives the logo and menu scenes through scripted input and checks which scene is loaded, which
 * preferences are written and which widgets are shown. Most tests go through InMenu, which starts
 * the menu with preference overrides, grants storage and waits one second before any click.
 * MissionShown reads the mission label from the scene's MenuDocumentHandler. Preferences are read
 * back with a default of -1, so a key that was never written fails the equality checks instead of
 * matching a default.
 */
using Metro2.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Metro2.Tests
{
    public class MenuTests
    {
        private static void InMenu(params (string key, int value)[] prefs)
        {
            // Storage is granted before the one-second wait, so every menu test starts with access
            // already given; the logo tests start their scene directly and answer the permission
            // themselves.
            Play.Start(Scenes.Menu, prefs);
            Play.GrantStorage();
            Play.Do("wait 1");
        }

        private static string MissionShown()
        {
            // Reads the missionText field of the scene's MenuDocumentHandler through Build.Get, so
            // the test sees the label on screen.
            return Build.Get<Text>(Play.Find<MenuDocumentHandler>(), "missionText").text;
        }

        [Fact]
        public void TheLogoLoadsTheMenuOnceStorageIsGrantedAndStaysOnADenial()
        {
            Play.Start(Game.LogoScene);
            // The denied run must still be on the logo after three seconds; the granted run uses
            // the same timings, so the permission answer is the only difference between the two
            // halves.
            Play.Do("permission deny", "wait 2.2", "click", "wait 3");
            Assert.Equal(Game.LogoScene, EngineHost.sceneName);
            Play.Start(Game.LogoScene);
            Play.Do("permission grant", "wait 2.2", "click", "wait 2");
            Assert.Equal(Scenes.Menu, EngineHost.sceneName);
            Play.NoErrors();
        }

        [Fact]
        public void AGrantMadeLongAfterTheDenialStillLoadsTheMenu()
        {
            Play.Start(Game.LogoScene);
            // The grant comes four seconds after the denial and needs a second click, so the logo
            // must keep waiting after a refusal.
            Play.Do("permission deny", "wait 2.2", "click", "wait 4", "permission grant", "click", "wait 2");
            Assert.Equal(Scenes.Menu, EngineHost.sceneName);
            Play.NoErrors();
        }

        [Fact]
        public void TheLogoAsksForStorageOnlyOnceItsAnimationIsOverEvenIfTheAppRegainsFocusBefore()
        {
            Play.Start(Game.LogoScene);
            Play.Do("wait 1");
            PermissionRequester requester = Play.Find<PermissionRequester>();
            GameObject window = Build.Get<GameObject>(requester, "permissionWindow");
            // Focus returns one second in, before the 2.2 seconds the other logo tests wait, and
            // must not open the window; 1.2 seconds later it must be open.
            requester.gameObject.SendMessage("OnApplicationFocus", true);
            Assert.False(window.activeSelf);
            Play.Do("wait 1.2");
            Assert.True(window.activeSelf);
            Play.NoErrors();
        }

        [Fact]
        public void TheFirstStartAsksTheModeThenTheDifficultyThenOpensTheMenu()
        {
            InMenu();
            // With no FirstStart preference the main items stay hidden until a mode and then a
            // difficulty are picked.
            Assert.False(Play.Item("Play").gameObject.activeInHierarchy);
            Assert.False(Play.Item("EasyDiff").gameObject.activeInHierarchy);
            Play.Click("ComfortMode");
            Assert.Equal(1, PlayerPrefs.GetInt("Mode", -1));
            Assert.False(Play.Item("ComfortMode").gameObject.activeInHierarchy);
            Play.Click("EasyDiff");
            Assert.Equal(1, PlayerPrefs.GetInt("Difficulty", -1));
            // Picking the difficulty also sets FirstStart to 0, which is the value the other tests
            // preset to skip these questions.
            Assert.Equal(0, PlayerPrefs.GetInt("FirstStart", -1));
            Play.Do("wait 4");
            Assert.True(Play.Item("Play").gameObject.activeInHierarchy);
            Assert.Equal("Mission 1", MissionShown());
            Play.NoErrors();
        }

        [Fact]
        public void TheMissionBrowserShowsOnlyUnlockedMissionsAndPlayLoadsTheSelectedOne()
        {
            InMenu(("FirstStart", 0));
            Play.Do("wait 4");
            // Without UnlockedLevel only mission 1 exists, so Next is hidden; with UnlockedLevel 1
            // there are two, so Previous is hidden on mission 1 and Next is hidden after one step.
            Assert.False(Play.Item("Next").gameObject.activeInHierarchy);
            InMenu(("FirstStart", 0), ("UnlockedLevel", 1));
            Play.Do("wait 4");
            Assert.False(Play.Item("Previous").gameObject.activeInHierarchy);
            Play.Click("Next");
            Assert.Equal("Mission 2", MissionShown());
            Assert.False(Play.Item("Next").gameObject.activeInHierarchy);
            Play.Click("Play");
            Play.Do("wait 7");
            // Scenes.Levels is zero-based, so mission 2 is Levels[1].
            Assert.Equal(Scenes.Levels[1], EngineHost.sceneName);
            Play.NoErrors();
        }

        [Fact]
        public void FiveQuickDevModeClicksUnlockEveryLevel()
        {
            InMenu(("FirstStart", 0));
            Play.AimAt(Play.Item("DevMode").gameObject);
            // All five clicks land in one burst with 0.1 s to act; they must set UnlockedLevel to
            // 10 and leave the menu loaded.
            Play.Do("click", "click", "click", "click", "click", "wait 0.1");
            Assert.Equal(1, PlayerPrefs.GetInt("DevMode", -1));
            Assert.Equal(10, PlayerPrefs.GetInt("UnlockedLevel", -1));
            Assert.Equal(Scenes.Menu, EngineHost.sceneName);
        }

        [Fact]
        public void EachSettingsItemFlipsItsPreferenceAndLabelAndASecondClickFlipsItBack()
        {
            Play.Start(Scenes.Menu, ("FirstStart", 0));
            Play.GrantStorage();
            Play.Do("wait 1");
            // Each entry pairs a menu item, the component type whose text field holds its label,
            // and the preference it toggles.
            foreach (var (item, type, key) in new[] { ("ModeSet", typeof(ModeSettings), "Mode"), ("DifficultySet", typeof(DifficultySettings), "Difficulty"),
                ("Voiceover", typeof(VoiceoverSettings), "Voiceover"), ("Graphics", typeof(GraphicsSettings), "Graphics"), ("Weapon", typeof(WeaponSettings), "Weapon") })
            {
                Text label = Build.Get<Text>(Play.Item(item).GetComponent(type), "text");
                // The defaults treat an unset Voiceover as 1 and the others as 0; 1 - before then
                // gives the flipped value, for example an unset Voiceover reads 1 and must become
                // 0.
                int before = PlayerPrefs.GetInt(key, key == "Voiceover" ? 1 : 0);
                string shown = label.text;
                Play.Click(item);
                Assert.Equal(1 - before, PlayerPrefs.GetInt(key, -1));
                // The label is only checked to differ, so any wording passes as long as the two
                // states show different text.
                Assert.NotEqual(shown, label.text);
                Play.Click(item);
                Assert.Equal(before, PlayerPrefs.GetInt(key, -1));
                Assert.Equal(shown, label.text);
            }
            Play.NoErrors();
        }
    }
}
