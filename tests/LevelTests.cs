/*
 * Drives the levels through the same Play script helpers and checks the level machinery rather
 * than the enemies. It covers the cart on its path, the rail switch, a PlayMaker path-tracking
 * action, barrels, the lightning trap, boss parts, the secret, and the level event handler's
 * input, position and enemy-chain calls. It also covers the tutorial, the exit, and LevelManager's
 * preferences and scene changes. Most tests start through Level, which turns enemy aggro off right
 * after loading, and call Aggro again after points where enemies may be woken. The cart's z
 * position, read by CartZ, often serves as the clock for track events.
 */
using System.Text.RegularExpressions;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Metro2.Controller;
using Metro2.Enemies;
using Metro2.Example;
using Metro2.Level;
using Metro2.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Metro2.Tests
{
    public class LevelTests
    {
        /// <summary>The level started, with the enemies chasing from the start held back as the level's FSM could.</summary>
        private static void Level(int index)
        {
            Play.Start(Scenes.Levels[index]);
            // The 0.1 s wait lets the level start before aggro is switched off.
            Play.Do("wait 0.1");
            Aggro(false);
        }

        private static void Aggro(bool enabled)
        {
            GlobalEventsAndFlags.instance.EnemyAgroEnabled = enabled;
        }

        /// <summary>Aims at the object and fires, then lets the bullet arrive.</summary>
        private static void Shoot(GameObject target)
        {
            Play.AimAt(target);
            // One shot per call; the 0.4 s wait is the bullet's travel time.
            Play.Do("click", "wait 0.4");
        }

        private static float CartZ()
        {
            return Play.Find<CarHandler>().transform.position.z;
        }

        private static int Count(string line)
        {
            // Regex.Escape makes characters such as brackets literal, so "[fsm] Tutorial" is
            // counted as text and not read as a character class. It counts the line's occurrences
            // in the whole output so far.
            return Regex.Matches(Play.output.ToString(), Regex.Escape(line)).Count;
        }

        [Fact]
        public void TheCartCarriesThePlayerPausesWithTheGameBrakesAndACrashStopsItForGood()
        {
            Level(0);
            CarHandler car = Play.Find<CarHandler>();
            Play.Do("wait 1");
            // The cart stands for the first second, then must be past 2 m after three more.
            Assert.Equal(0f, CartZ());
            Play.Do("wait 3");
            Assert.True(CartZ() > 2f);
            // The player rides on the cart's Seat, within 1 cm.
            Assert.True(Vector3.Distance(car.transform.Find("Seat").position, LevelManager.instance.player.transform.position) < 0.01f);

            Play.Do("disconnect");
            float z = CartZ();
            Play.Do("wait 1");
            // While disconnected the cart must not move at all, and after reconnecting it must
            // cover over 1 m in a second.
            Assert.Equal(z, CartZ());
            Play.Do("connect", "wait 1");
            Assert.True(CartZ() > z + 1f);

            car.SetState(CarState.Break);
            // After 4 s of braking the cart must be stopped, and Accelerate must start it again.
            Play.Do("wait 4");
            z = CartZ();
            Play.Do("wait 1");
            Assert.Equal(z, CartZ());
            car.SetState(CarState.Accelerate);
            Play.Do("wait 1");
            Assert.True(CartZ() > z);

            // Something tagged as a crash tag on the track ahead of the bumper.
            GameObject obstacle = Build.Obj("Obstacle", (Transform)null, new Vector3(0f, 0.3f, CartZ() + 3f), "Obstacle");
            // A trigger sphere of radius 0.5 sits 3 m ahead of the cart.
            Build.Sphere(obstacle, 0.5f, true);
            Play.Do("wait 3");
            Assert.True(GlobalEventsAndFlags.instance.CarCrashed);
            // After the crash, the LevelFSM's Trigger variable must not have been set to the
            // obstacle's name.
            Assert.NotEqual("Obstacle", Play.Find<PlayMakerFSM>(f => f.name == "LevelFSM").FsmVariables.FindFsmString("Trigger").Value);
            z = CartZ();
            car.SetState(CarState.Accelerate);
            // After the crash, neither Accelerate nor a pause and resume may move the cart.
            Play.Do("disconnect", "connect", "wait 1");
            Assert.Equal(z, CartZ());
            Play.NoErrors();
        }

        [Fact]
        public void TheCartStopsAtThePathsEndWhereItsTriggerReachesTheLevelFsmAndArmsTheExit()
        {
            Level(0);
            Play.Do("wait 19");
            // The ambush woken at 40 m: held back too.
            Aggro(false);
            Play.Do("wait 6");
            CarHandler car = Play.Find<CarHandler>();
            // After 25 s the path tracker reports the end, the animator's Move bool is off, and
            // the cart stands about 60 m along.
            Assert.True(car.GetComponent<PathTracker>().endOfPath);
            Assert.False(car.GetComponent<Animator>().GetBool("Move"));
            float z = CartZ();
            Assert.True(z > 59.5f && z < 60.5f, "cart at " + z);
            Play.Do("wait 1");
            Assert.Equal(z, CartZ());
            // The end of the path sets LevelEnd as the LevelFSM's Trigger and enables level
            // completion.
            Assert.Equal("LevelEnd", Play.Find<PlayMakerFSM>(f => f.name == "LevelFSM").FsmVariables.FindFsmString("Trigger").Value);
            Assert.True(GlobalEventsAndFlags.instance.LevelCompletionEnabled);
            Assert.True(LevelManager.instance.player.activeInHierarchy);
            Play.NoErrors();
        }

        [Fact]
        public void AShotTogglesTheRailSwitchAfterItsCooldownUntilThePlayerPassesItsTrigger()
        {
            Level(0);
            RailSwitch railSwitch = Play.Find<RailSwitch>();
            Play.Do("wait 2");
            Shoot(railSwitch.gameObject);
            // The first shot sets the base node's next node to d2; an immediate second shot
            // changes nothing, because of the cooldown.
            Assert.Same(railSwitch.d2Node, railSwitch.baseNode.nextNode);
            Shoot(railSwitch.gameObject);
            Assert.Same(railSwitch.d2Node, railSwitch.baseNode.nextNode);
            Play.Do("wait 1");
            Shoot(railSwitch.gameObject);
            // After 1 s each shot toggles again: back to d1, then to d2.
            Assert.Same(railSwitch.d1Node, railSwitch.baseNode.nextNode);
            Play.Do("wait 1");
            Shoot(railSwitch.gameObject);
            Assert.Same(railSwitch.d2Node, railSwitch.baseNode.nextNode);

            // The player has passed the lock's trigger (at 18.3 m); the cart turns off at 20 m.
            while (CartZ() < 19f)
                Play.Do("wait 0.05");
            Shoot(railSwitch.gameObject);
            // Past the lock's trigger the switch ignores shots, and 2.5 s later the cart has
            // turned off to x above 1.5.
            Assert.Same(railSwitch.d2Node, railSwitch.baseNode.nextNode);
            Play.Do("wait 2.5");
            Assert.True(Play.Find<CarHandler>().transform.position.x > 1.5f);
            Play.NoErrors();
        }

        [Fact]
        public void ASecondTrolleyOnTheTrolleysTrackRidesItToTheEndEachTimeItsStateIsEntered()
        {
            Level(0);
            Transform start = Play.Find<PathNode>(n => n.name == "TrolleyNode0").transform;
            Vector3 end = Play.Find<PathNode>(n => n.name == "TrolleyNode1").transform.position;
            GameObject trolley = new GameObject("SecondTrolley");
            PlayMakerFSM fsm = trolley.AddComponent<PlayMakerFSM>();
            // A path-tracking action from the trolley's first node at speed 1.5, whose finish
            // raises Stopped.
            pmcaPathTracker ride = new pmcaPathTracker { gameObject = new FsmOwnerDefault(), firstNode = start.gameObject, speed = 1.5f,
                angularSpeed = 5f, trackPath = true, finishEvent = new FsmEvent("Stopped") };
            // Stopped exits the state, so a finished ride leaves the FSM with no state running.
            fsm.On("Stopped", fsm.ExitState);
            // Left twice on the way by another transition; then ridden to the end while the level's trolley, a second ahead,
            // reaches it first; then ridden again.
            foreach (bool leave in new[] { true, true, false, false })
            {
                trolley.transform.position = start.position;
                ride.trackPath.Value = true;
                // Each pass puts the trolley back at TrolleyNode0 and sets trackPath again before
                // running the state.
                fsm.RunState(ride);
                Play.Do(leave ? "wait 0.5" : "wait 7");
                if (leave)
                    fsm.ExitState();
                else
                    Assert.True(Vector3.Distance(end, trolley.transform.position) < 0.1f && !fsm.StateRunning, "at " + trolley.transform.position);
            }
            Play.NoErrors();
        }

        [Fact]
        public void AShotBarrelsGrowingBlastSetsOffTheOtherBarrelKillsTheZombieAndReachesThePlayer()
        {
            Play.Start(Scenes.Levels[0]);
            ExplosiveObject barrel = Play.Find<ExplosiveObject>(b => b.name == "Barrel1");
            // A barrel like it by the track.
            GameObject byTrack = Object.Instantiate(barrel.gameObject, new Vector3(1.6f, 0.5f, 12f), Quaternion.identity);
            // The 2.1 s wait lets the zombie reach the barrels before the shot.
            Play.Do("wait 2.1");
            // The zombie walks on towards the cart, past the barrels.
            Shoot(barrel.transform.Find("Barrel1Model").gameObject);
            Play.Do("wait 1.5");
            Aggro(false);
            // The first blast must set off Barrel2 and kill the zombie, but not reach the player
            // on the cart.
            Assert.True(Build.Get<bool>(Play.Find<ExplosiveObject>(b => b.name == "Barrel2"), "exploded"));
            Assert.Contains("[killed] Zombie", Play.output.ToString());
            Assert.True(LevelManager.instance.player.activeInHierarchy);

            while (CartZ() < 10f)
                Play.Do("wait 0.1");
            Shoot(byTrack.transform.GetChild(0).gameObject);
            Play.Do("wait 1");
            // The blast swaps the player for the action player with a debris hit.
            Assert.False(LevelManager.instance.player.activeInHierarchy);
            Assert.True(LevelManager.instance.actionPlayer.activeInHierarchy);
            Assert.Contains("DebrisHit", Play.output.ToString());
            Play.NoErrors();
        }

        [Fact]
        public void TheLightningTrapPausesNearAnEnemyKillsThePlayerWhoRidesIntoItAndCanBeShotOut()
        {
            Play.Start(Scenes.Levels[1]);
            LightningTrap trap = Play.Find<LightningTrap>();
            ParticleSystem lightning = Build.Get<ParticleSystem>(trap, "lightning");
            AudioSource sound = trap.GetComponent<AudioSource>();
            // The spider drops from the ceiling and runs past the trap.
            Play.Do("wait 4");
            // At 4 s the trap is quiet while the enemy is near it; at 5 s it fires, with sound.
            Assert.False(lightning.isPlaying || sound.isPlaying);
            Play.Do("wait 1");
            Assert.True(lightning.isPlaying && sound.isPlaying);
            Aggro(false);
            Shoot(trap.gameObject);
            // One shot stops the lightning and sound and hides the trap object; StartLightning
            // afterwards must not restart it.
            Assert.False(lightning.isPlaying || sound.isPlaying);
            Assert.False(Build.Get<GameObject>(trap, "trap").activeInHierarchy);
            trap.StartLightning();
            Play.Do("wait 0.5");
            Assert.False(lightning.isPlaying);
            Play.NoErrors();

            Level(1);
            // With aggro off the cart rides into the trap: the player is still there at 15 s and
            // gone by 17.5 s with a debris hit.
            Play.Do("wait 15");
            Assert.True(LevelManager.instance.player.activeInHierarchy);
            Play.Do("wait 2.5");
            Assert.False(LevelManager.instance.player.activeInHierarchy);
            Assert.Contains("DebrisHit", Play.output.ToString());
            Play.NoErrors();
        }

        [Fact]
        public void BossPartsTakeTheirHitPointsAndTheArmourPassesItsHitsOn()
        {
            Level(1);
            Play.Do("wait 2");
            MetroBossPart left = Play.Find<MetroBossPart>(p => p.name == "LeftLamp");
            MetroBossPart right = Play.Find<MetroBossPart>(p => p.name == "RightLamp");
            Shoot(left.gameObject);
            Shoot(left.gameObject);
            // Two shots leave the left lamp intact; the third destroys it once the bullet has
            // arrived.
            Assert.False(left.isDestroyed);
            // 80 m off: the bullet takes half a second.
            Shoot(left.gameObject);
            Play.Do("wait 0.3");
            Assert.True(left.isDestroyed);
            Assert.False(Build.Get<GameObject>(left, "intactPart").activeInHierarchy);
            // A destroyed part hides its intact model and shows its destroyed one.
            Assert.True(Build.Get<GameObject>(left, "destroyedPart").activeInHierarchy);
            GameObject armour = right.GetComponentInChildren<ImpactTransmitter>().gameObject;
            Shoot(armour);
            Shoot(armour);
            Assert.False(right.isDestroyed);
            Shoot(armour);
            Play.Do("wait 0.3");
            // Three shots on the right lamp's armour destroy the lamp itself, and each destroyed
            // part plays MetalBreak once.
            Assert.True(right.isDestroyed);
            Assert.Equal(2, Count("MetalBreak"));
            Play.NoErrors();
        }

        [Fact]
        public void TheFirstShotAtTheSecretCountsLogsAndSavesItAndTheNextStartCountsItAsFound()
        {
            Level(0);
            Play.Do("wait 2");
            LevelSecret safe = Play.Find<LevelSecret>();
            LevelProgressionData data = Play.Find<LevelProgressionData>();
            Shoot(safe.gameObject);
            Shoot(safe.gameObject);
            // Two shots count the secret only once and save it in the level1_safe preference.
            Assert.Equal(1, data.secretFound);
            Assert.Equal("True", PlayerPrefs.GetString("level1_safe", ""));
            Assert.Contains("Secret found: a letter", Play.Find<LogHandler>().logText.text);
            Assert.True(Build.Get<GameObject>(safe, "secretObject").activeInHierarchy);

            LevelManager.instance.RestartLevel();
            Play.Do("wait 0.1");
            // After a restart the level manager's progression record still counts the secret as
            // found.
            Assert.Equal(1, Build.Get<LevelProgressionData>(LevelManager.instance, "levelProgressionData").secretFound);
            // In place of the record the restart left, not beside it.
            Assert.Single(Object.FindObjectsOfType<LevelProgressionData>());
            Play.NoErrors();
        }

        [Fact]
        public void TheLevelEventHandlerHoldsTheInputMovesThePlayerAndWakesTheEnemyChainOneByOne()
        {
            Level(0);
            LevelEventHandler events = Play.Find<LevelEventHandler>();
            // The level's FSM holds the input until the view has faded in.
            Play.Do("wait 0.5", "click");
            // A click 0.5 s in must not fire: input is still blocked and the pistol keeps 8
            // rounds.
            Assert.False(GlobalEventsAndFlags.instance.InputEnabled);
            Assert.Equal(8, LevelManager.instance.inventory.pistol.magazine);
            // Meanwhile the cart stands still.
            Transform node = Play.Find<PathNode>(n => n.name == "Node1").transform;
            // The position change fades out, moves the player to Node1, then fades back in.
            events.StartPlayerPositionChange(node, "FadeOut");
            Play.Do("wait 0.3");
            events.FinishPlayerPositionChange("FadeIn");
            Aggro(false);
            Play.Do("wait 0.1");
            // The player must end up within 1 cm of the node.
            Assert.True(Vector3.Distance(node.position, LevelManager.instance.player.transform.position) < 0.01f);
            Play.Do("wait 1.5");
            Assert.True(GlobalEventsAndFlags.instance.InputEnabled);
            events.SetInputState(false);
            Play.Do("wait 0.5");
            // SetInputState turns input off and on.
            Assert.False(GlobalEventsAndFlags.instance.InputEnabled);
            events.SetInputState(true);
            Play.Do("wait 0.1");
            Assert.True(GlobalEventsAndFlags.instance.InputEnabled);

            // InitEnemyChains (from the level's FSM) has put the chain's enemies away.
            Enemy first = events.enemyChains[0].enemyList[0];
            Enemy second = events.enemyChains[0].enemyList[1];
            GameObject firstObject = first.gameObject;
            // The second enemy of the chain stays hidden until its turn.
            Assert.False(second.GetComponentInChildren<Renderer>().enabled);
            // UpdateEnemyChain returns false while enemies of the chain remain.
            Assert.False(events.UpdateEnemyChain("Ambush"));
            Play.Do("wait 3.1");
            // 3.1 s later the first enemy chases while the second stays idle.
            Assert.Equal(EnemyStates.Chase, Build.Get<EnemyStates>(first, "state"));
            Assert.Equal(EnemyStates.Idle, Build.Get<EnemyStates>(second, "state"));
            first.DestroyEnemy();
            Play.Do("wait 2.5");
            // 2.5 s after DestroyEnemy the first enemy's object is gone.
            Assert.True(events.IsGameObjectNull(firstObject));
            Assert.False(events.UpdateEnemyChain("Ambush"));
            Assert.False(events.CheckEnemyChain("Ambush"));
            Play.Do("wait 3.1");
            // After the first dies, the second wakes within 3.1 s and becomes visible.
            Assert.Equal(EnemyStates.Chase, Build.Get<EnemyStates>(second, "state"));
            Assert.True(second.GetComponentInChildren<Renderer>().enabled);
            second.DestroyEnemy();
            Play.Do("wait 2.5");
            // With both gone, UpdateEnemyChain and CheckEnemyChain report the chain done.
            Assert.True(events.UpdateEnemyChain("Ambush"));
            Assert.True(events.CheckEnemyChain("Ambush"));
            Assert.False(events.IsGameObjectNull(LevelManager.instance.player));
            Assert.True(events.IsPlayerReady());
            Play.NoErrors();
        }

        [Fact]
        public void TheTutorialStepsOnEachDoneWaitFromTheFirstShotsToTheWeaponHud()
        {
            Level(0);
            Play.Do("wait 2");
            TutorialHandler tutorial = Play.Find<TutorialHandler>();
            Text hint = Play.Find<Text>(t => t.name == "TutorialHint");
            Assert.Equal("PULL THE TRIGGER TO SHOOT", hint.text);
            foreach (ShootingTarget target in Object.FindObjectsOfType<ShootingTarget>())
                Shoot(target.gameObject);
            Shoot(Play.Find<AmmoCrate>().gameObject);
            // Shooting all targets and the crate does not change the hint by itself; the two state
            // getters report both done.
            Assert.Equal("PULL THE TRIGGER TO SHOOT", hint.text);
            Assert.True(tutorial.GetShootingTargetsState());
            Assert.True(tutorial.GetWeaponCrateState());
            // The next aimed click moves to the reload hint.
            Play.Do("aim 0 -10", "click", "wait 1.2");
            Assert.Equal(ControllerType.DaydreamRight, tutorial.GetCurrentController());
            Assert.Equal("PRESS THE APP BUTTON TO RELOAD", hint.text);
            // Pressing the app button moves to the look-down hint, and looking down ends the
            // tutorial with an empty hint.
            Play.Do("app", "wait 0.5");
            Assert.Equal("LOOK DOWN TO SEE YOUR WEAPONS", hint.text);
            Play.Do("look 0 -70", "wait 0.5");
            Assert.Equal("", hint.text);
            Assert.Contains("TutorialComplete", Play.output.ToString());

            int steps = Count("[fsm] Tutorial");
            // WaitForExecution adds exactly one Tutorial step, later than 2.5 s and by 3.5 s.
            tutorial.WaitForExecution();
            Play.Do("wait 2.5");
            Assert.Equal(steps, Count("[fsm] Tutorial"));
            Play.Do("wait 1");
            Assert.Equal(steps + 1, Count("[fsm] Tutorial"));
            Play.NoErrors();
        }

        [Fact]
        public void TheArmedExitShowsItsPromptAndArrowAndASwipeUpWithTheWeaponHudClosedCompletesTheLevel()
        {
            Level(0);
            Play.Do("wait 2");
            LevelCompletionHandler completion = Play.Find<LevelCompletionHandler>();
            GameObject prompt = Build.Get<GameObject>(completion, "eventObjects");
            Transform arrow = Build.Get<PathTracker>(completion, "path").transform;
            Assert.False(prompt.activeSelf);
            completion.SetState(true);
            Play.Do("wait 1.2");
            Assert.True(prompt.activeSelf);
            Assert.Equal("SwipeUpController", Build.Get<Image>(completion, "swipeImage").sprite.name);
            Assert.Equal(1f, Play.Find<Text>(t => t.name == "ExitText").color.a);
            // The arrow rises and starts again from the bottom.
            float highest = 0f, lowest = 10f;
            for (int i = 0; i < 30; i++)
            {
                Play.Do("wait 0.05");
                highest = Mathf.Max(highest, arrow.position.y);
                lowest = Mathf.Min(lowest, arrow.position.y);
            }
            // Over that time the arrow must rise above 2.85 and have started again below 2.55.
            Assert.True(highest > 2.85f && lowest < 2.55f, lowest + " to " + highest);

            completion.SetState(false);
            float y = arrow.position.y;
            Play.Do("swipe up", "wait 0.5");
            Assert.False(prompt.activeSelf);
            // While the exit is off, a swipe up neither shows the prompt nor moves the arrow.
            Assert.Equal(y, arrow.position.y);
            completion.SetState(true);
            // With the weapon HUD open (looking down) a swipe up does nothing; looking ahead, the
            // next swipe completes the level and loads the next one.
            Play.Do("look 0 -70", "wait 0.5", "swipe up", "wait 0.5");
            Assert.Equal(0, Count("[fsm] LevelCompleted"));
            Play.Do("look 0 0", "wait 0.5", "swipe up", "wait 3");
            Assert.Equal(1, Count("[fsm] LevelCompleted"));
            Assert.Equal(Scenes.Levels[1], EngineHost.sceneName);
            Play.NoErrors();
        }

        [Fact]
        public void TheLevelManagerReadsThePreferencesKeepsTheProgressionAndFadesOutBeforeLoading()
        {
            Play.Start(Scenes.Levels[0], ("Difficulty", 1), ("Mode", 1), ("Voiceover", 0), ("DevMode", 1));
            Play.Do("wait 2");
            GlobalEventsAndFlags flags = GlobalEventsAndFlags.instance;
            // The preference values given to Play.Start must come out as the flags: easy
            // difficulty, comfort mode, dev mode and no voiceover.
            Assert.True(flags.easyDiff && flags.comfortMode && flags.devMode && !flags.isVoiceover);
            LevelProgressionData data = Play.Find<LevelProgressionData>();
            Assert.Equal(Scenes.Levels[0], data.levelName);
            // The progression record holds the level's name and a secret count of 2.
            Assert.Equal(2, data.secretCount);
            Play.Do("aim 0 -10", "click", "home", "wait 0.5");
            // The home press during the level must not leave Level1.
            Assert.Equal(Scenes.Levels[0], EngineHost.sceneName);

            LevelManager.instance.LevelCompleted();
            Play.Do("wait 0.1");
            Assert.Equal(Scenes.Levels[1], EngineHost.sceneName);
            // LevelCompleted loads the next level and carries the pistol over with 7 rounds, one
            // fewer after the shot fired.
            Assert.Equal(7, LevelManager.instance.inventory.pistol.magazine);
            LevelManager.instance.RestartLevel();
            Play.Do("wait 0.1");
            // RestartLevel reloads the same scene, so its start line shows twice.
            Assert.Equal(2, Count("== scene " + Scenes.Levels[1]));

            LevelManager.instance.BackToMenu();
            Play.Do("wait 0.1");
            // BackToMenu puts a fade on the camera; the scene is still the level after 1.1 s and
            // is the menu after 1.9 s.
            Assert.NotNull(Camera.main.GetComponent<OVRScreenFade>());
            Play.Do("wait 1");
            Assert.Equal(Scenes.Levels[1], EngineHost.sceneName);
            Play.Do("wait 0.8");
            Assert.Equal(Scenes.Menu, EngineHost.sceneName);
            Play.NoErrors();

            Level(0);
            LevelManager.instance.LevelFailed();
            Play.Do("wait 0.1");
            // LevelFailed fades the action player's view, and the Failed scene loads between 0.9
            // and 1.5 s later.
            Assert.NotNull(LevelManager.instance.actionPlayer.GetComponentInChildren<OVRScreenFade>(true));
            Play.Do("wait 0.8");
            Assert.Equal(Scenes.Levels[0], EngineHost.sceneName);
            Play.Do("wait 0.6");
            Assert.Equal(Scenes.Failed, EngineHost.sceneName);
            Play.NoErrors();
        }
    }
}
