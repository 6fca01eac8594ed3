/*
 * Plays a mission to its end by calling LevelManager directly and checks the unlocked level, the
 * result text written to Play.output and the scene each result-screen button loads.
 * CompleteTheMission and FailTheLevel each start a fresh Level1 scene, so the loops can call them
 * again and again without state carried over from the previous pass.
 */
using Metro2.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Metro2.Tests
{
    public class ResultsTests
    {
        /// <summary>Level1 with one secret found, then both parts completed as the level's FSM completes them: the completed screen.</summary>
        private static void CompleteTheMission()
        {
            Play.Start(Scenes.Levels[0], ("FirstStart", 0));
            Play.Do("wait 0.5");
            // Enemy aggression is turned off so enemies do not act during the eight-second wait.
            GlobalEventsAndFlags.instance.EnemyAgroEnabled = false;
            LevelManager.instance.SecretFound();
            // The first LevelCompleted moves from Levels[0] to Levels[1] within half a second;
            // only the second reaches the completed screen.
            LevelManager.instance.LevelCompleted();
            Play.Do("wait 0.5");
            Assert.Equal(Scenes.Levels[1], EngineHost.sceneName);
            LevelManager.instance.LevelCompleted();
            Play.Do("wait 8");
            Assert.Equal(Scenes.Completed, EngineHost.sceneName);
        }

        private static void FailTheLevel()
        {
            Play.Start(Scenes.Levels[0], ("FirstStart", 0));
            Play.Do("wait 0.5");
            LevelManager.instance.LevelFailed();
            Play.Do("wait 2");
            Assert.Equal(Scenes.Failed, EngineHost.sceneName);
        }

        [Fact]
        public void CompletingALevelUnlocksTheNextAndShowsTheSecretsFound()
        {
            CompleteTheMission();
            Assert.Equal(1, PlayerPrefs.GetInt("UnlockedLevel", -1));
            // The total after the slash depends on the level, so only the found count is matched,
            // on any line of output.
            Assert.Contains(Play.output.ToString().Split('\n'), l => l.Contains("Secrets found: 1/"));
            Play.NoErrors();
        }

        [Fact]
        public void Mission2PlayedFromTheMenuEndsOnAWorkingCompletedScreen()
        {
            Play.Start(Scenes.Menu, ("FirstStart", 0), ("UnlockedLevel", 1));
            Play.GrantStorage();
            Play.Do("wait 5");
            Play.Click("Next");
            Play.Click("Play", "wait 7");
            Assert.Equal(Scenes.Levels[1], EngineHost.sceneName);
            LevelManager.instance.SecretFound();
            LevelManager.instance.LevelCompleted();
            Play.Do("wait 8");
            Assert.Equal(Scenes.Completed, EngineHost.sceneName);
            // Finishing mission 2 sets UnlockedLevel to 2, just as finishing Level1 sets it to 1.
            Assert.Equal(2, PlayerPrefs.GetInt("UnlockedLevel", -1));
            Assert.Contains("Secrets found: 1/1", Play.output.ToString());
            Assert.Contains("Game Completed", Play.output.ToString());
            // Restart after mission 2 reloads Levels[1], not Levels[0], so it repeats the mission
            // that was played.
            Play.Click("Restart", "wait 6");
            Assert.Equal(Scenes.Levels[1], EngineHost.sceneName);
            Play.NoErrors();
        }

        [Fact]
        public void TheResultScreensLoadTheirScenes()
        {
            foreach (var (item, scene) in new[] { ("Restart", Scenes.Levels[0]), ("Next", Scenes.Levels[1]), ("Menu", Scenes.Menu) })
            {
                CompleteTheMission();
                Play.Click(item, "wait 6");
                Assert.Equal(scene, EngineHost.sceneName);
            }
            // The failure screen is checked without Next, for Restart and Menu only.
            foreach (var (item, scene) in new[] { ("Restart", Scenes.Levels[0]), ("Menu", Scenes.Menu) })
            {
                FailTheLevel();
                Play.Click(item, "wait 6");
                Assert.Equal(scene, EngineHost.sceneName);
            }
            Play.NoErrors();
        }
    }
}
