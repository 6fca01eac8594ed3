/*
 * Plays the levels through the Play script driver and checks enemy behaviour. It covers chasing
 * and holding while aggro or the controller is off, kill sequences at attack distance, deaths
 * through the explosion pool, executions and their cooldowns, damage by body part, the kollie's
 * throw, and the spider's and duck's movement. Each test starts a level with Play.Start, steps it
 * with Play.Do commands and reads state back through the helpers at the top. Those helpers pick
 * content enemies by their parent's name, read the enemy's state field through Build.Get and poll
 * conditions with WaitUntil.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Metro2.Enemies;
using Metro2.Example;
using Metro2.Player;
using UnityEngine;
using Xunit;

namespace Metro2.Tests
{
    public class EnemyTests
    {
        /// <summary>
        /// An expression-bodied property, so it reads GlobalEventsAndFlags.instance anew on every
        /// use and follows whichever instance the level started last holds.
        /// </summary>
        private static GlobalEventsAndFlags Flags => GlobalEventsAndFlags.instance;

        private static EnemyStates State(Enemy enemy)
        {
            // Reads the enemy's field named "state" by name through Build.Get, because the asserts
            // compare it with EnemyStates values.
            return Build.Get<EnemyStates>(enemy, "state");
        }

        /// <summary>The level content's enemy of a kind (not one of the ambush).</summary>
        private static T Enemy<T>() where T : Enemy
        {
            // Matching on the parent's name leaves out enemies of the same kind that sit under
            // another parent, such as the ambush's.
            return Play.Find<T>(e => e.transform.parent.name == "Content");
        }

        private static List<Enemy> ContentEnemies()
        {
            // A snapshot list. Unity's overloaded == makes a destroyed entry compare equal to
            // null, and the death and kill tests rely on that.
            return UnityEngine.Object.FindObjectsOfType<Enemy>().Where(e => e.transform.parent.name == "Content").ToList();
        }

        private static GameObject Part(Enemy enemy, string part)
        {
            // First throws if no EnemyBodyPartHandler child has that name, which fails the test at
            // the lookup rather than at a later assert.
            return enemy.GetComponentsInChildren<EnemyBodyPartHandler>().First(h => h.name == part).gameObject;
        }

        private static GameObject Child(Component root, string name)
        {
            // The true argument includes inactive children, so hidden objects such as a stump,
            // DebrisInHand or a highlight can be found and their activeSelf checked.
            return root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
        }

        private static void Shoot(GameObject target, int shots = 1)
        {
            // Aims again before every shot because the target may have moved. Each shot clicks and
            // then waits 0.3, so three shots take at least 0.9 s of game steps.
            for (int i = 0; i < shots; i++)
            {
                Play.AimAt(target);
                Play.Do("click", "wait 0.3");
            }
        }

        private static void WaitUntil(Func<bool> condition, float seconds)
        {
            // t counts the 0.05 steps taken, not measured time. With seconds 1 the condition gets
            // about 20 checks before the assert fails, and its message carries the scene name and
            // Time.time for the report.
            for (float t = 0f; !condition(); t += 0.05f)
            {
                Assert.True(t < seconds, "timed out in " + EngineHost.sceneName + " at " + Time.time);
                Play.Do("wait 0.05");
            }
        }

        private static float Distance(Component a)
        {
            // Straight-line distance from the component to LevelManager.instance.player, with
            // height included.
            return Vector3.Distance(a.transform.position, LevelManager.instance.player.transform.position);
        }

        /// <summary>The action player's sequence playing (its setup's name), if any.</summary>
        private static string Sequence()
        {
            // Takes the first ActionEnemy found anywhere. Its parent's name (for example DogKill)
            // identifies the sequence, and null means no action sequence is running, which several
            // tests assert.
            ActionEnemy playing = UnityEngine.Object.FindObjectsOfType<ActionEnemy>().FirstOrDefault();
            return playing == null ? null : playing.transform.parent.name;
        }

        private static bool Heard(string sound)
        {
            // The trailing " (" ends the sound's name, so a sound whose name merely begins with
            // the given one does not count.
            return Play.output.ToString().Contains("[sound] " + sound + " (");
        }

        private static bool PlayerBackWithGun()
        {
            // Every flag must be back on and the weapon's animator must have settled in its Idle
            // state, so a player still mid-swap does not count.
            return LevelManager.instance.player.activeSelf && Flags.InputEnabled && Flags.EnemyAgroEnabled && Flags.AttackEnabled
                && LevelManager.instance.player.GetComponentInChildren<Weapon>().animator.GetCurrentStateName() == "Idle";
        }

        // Each enemy kind ---------------------------------------------------------------------

        [Fact]
        public void EveryEnemyKindRegistersChasesThePlayerAndHoldsWhileAggroIsOff()
        {
            // The whole check repeats for each level in Scenes.Levels, starting each one afresh.
            foreach (string level in Scenes.Levels)
            {
                Play.Start(level);
                Play.Do("wait 0.5");
                List<Enemy> enemies = ContentEnemies();
                // Level1 is expected to hold two content enemies and every other level three; a
                // change to a level's content changes this count.
                Assert.Equal(level == "Level1" ? 2 : 3, enemies.Count);
                // Distances are taken before aggro is toggled, so the final assert shows each
                // enemy closed in overall.
                Dictionary<Enemy, float> before = enemies.ToDictionary(e => e, Distance);
                Assert.All(enemies, e => Assert.Contains(e, Flags.Enemies));
                Assert.All(enemies, e => Assert.Equal(EnemyStates.Chase, State(e)));
                Flags.EnemyAgroEnabled = false;
                // Positions are sampled 0.1 s after aggro goes off, not at once, so any movement
                // in the switching frame is already done before they must stay exactly still for
                // 0.5 s.
                Play.Do("wait 0.1");
                Dictionary<Enemy, Vector3> held = enemies.ToDictionary(e => e, e => e.transform.position);
                Play.Do("wait 0.5");
                Assert.All(enemies, e => Assert.Equal(EnemyStates.Pause, State(e)));
                Assert.All(enemies, e => Assert.Equal(held[e], e.transform.position));
                Flags.EnemyAgroEnabled = true;
                Play.Do("wait 0.5");
                Assert.All(enemies, e => Assert.Equal(EnemyStates.Chase, State(e)));
                // The enemy's name is the assert message, so a failure says which kind did not
                // close in.
                Assert.All(enemies, e => Assert.True(Distance(e) < before[e], e.name));
                Play.NoErrors();
            }
        }

        [Fact]
        public void EveryEnemyKindAtItsAttackDistanceStartsItsOwnKillSequence()
        {
            // The duck's attack is its self-destruct (TheDuckFliesIn... below).
            foreach (var (level, kind, sequence) in new[] { ("Level1", "Dog", "DogKill"), ("Level1", "Zombie", "MaleZombieKill"),
                ("Level2", "Spider", "SpiderKill"), ("Level2", "Kollie", "KollieKill") })
            {
                Play.Start(level);
                Play.Do("wait 0.5");
                // The ones that would come first are blown up, as a level's FSM may do.
                foreach (Enemy other in ContentEnemies())
                {
                    // For Zombie and Kollie every other content enemy is blown up; for Dog and
                    // Spider only the Duck is. In Level1 with kind Dog, the zombie's name is not
                    // Dog, kind is neither Zombie nor Kollie and it is not the Duck, so the zombie
                    // stays.
                    if (other.name != kind && (kind == "Zombie" || kind == "Kollie" || other.name == "Duck"))
                        other.GetComponent<EnemyDamageModel>().SelfDestruct();
                }
                // The 1.2 s wait lets the kollie come into view before its right arm takes the two
                // shots.
                if (kind == "Kollie")
                {
                    // Without its right arm it cannot throw, so it comes all the way.
                    Play.Do("wait 1.2");
                    Shoot(Part(Enemy<EnemyKollie>(), "RightArm"), 2);
                }
                // The zombie by the barrels walks and the cart leaves it behind: one of the ambush comes.
                Enemy enemy = null;
                // The lambda stores the match in enemy as it searches. It looks at every Enemy,
                // ambush ones included, and allows up to 40 s.
                WaitUntil(() => (enemy = UnityEngine.Object.FindObjectsOfType<Enemy>().FirstOrDefault(e => State(e) == EnemyStates.Attack)) != null, 40f);
                Assert.Equal(kind, enemy.name);
                // The attacker must be inside its own attackDistance, so the Attack state was
                // reached by distance and not by some other path.
                Assert.True(Distance(enemy) < enemy.attackDistance, kind);
                Play.Do("wait 0.8");
                // 0.8 s is given for the swap to the action player before the sequence's setup
                // name is compared.
                Assert.Equal(sequence, Sequence());
                Play.NoErrors();
            }
        }

        [Fact]
        public void EveryEnemyKindKilledPlaysItsDeathAndExplodesThroughThePool()
        {
            foreach (string level in Scenes.Levels)
            {
                Play.Start(level);
                Play.Do("wait 0.3");
                List<Enemy> enemies = ContentEnemies();
                // Every content enemy self-destructs at once, so all deaths overlap in one window.
                foreach (Enemy enemy in enemies)
                    enemy.GetComponent<EnemyDamageModel>().SelfDestruct();
                Play.Do("wait 0.05");
                // (The spider, still on its link, blows up at once.)
                foreach (Enemy enemy in enemies.Where(e => e != null))
                {
                    Assert.Equal(EnemyStates.Destroy, State(enemy));
                    Assert.StartsWith("Death", enemy.animator.GetCurrentStateName());
                }
                Play.Do("wait 2.2");
                Assert.All(enemies, e => Assert.True(e == null));
                // Splitting on the marker gives one piece more than its occurrences: three enemies
                // give four pieces, so one explosion sound per enemy is expected.
                Assert.Equal(enemies.Count, Play.output.ToString().Split("[sound] EnemyExplosion").Length - 1);
                // A clone of the explosion sound exists shortly after the deaths and is gone 2.2 s
                // later, so clones are expected to be removed after use.
                Assert.Contains(UnityEngine.Object.FindObjectsOfType<SoundEffect>(), s => s.name == "EnemyExplosion(Clone)");
                Play.Do("wait 2.2");
                Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<SoundEffect>(), s => s.name == "EnemyExplosion(Clone)");
                // A kill is called out now and then (15%, then a cooldown): with the seeded draws, once a level.
                Assert.True(Heard("DestroyCyborg"));
                Play.NoErrors();
            }
        }

        [Fact]
        public void TheDogWaitsInItsAttackWhileAttacksAreBlockedTakingNoDamageThenStrikes()
        {
            Play.Start("Level1");
            Play.Do("wait 1");
            // With attacks blocked the dog must sit in Attack without starting its sequence.
            Flags.AttackEnabled = false;
            EnemyDog dog = Enemy<EnemyDog>();
            WaitUntil(() => State(dog) == EnemyStates.Attack, 10f);
            Play.Do("wait 1");
            Shoot(Part(dog, "Body"), 3);
            Assert.Equal(EnemyStates.Attack, State(dog));
            // The body's first phase still holds 60 HP after three shots, so the dog takes no
            // damage while it waits.
            Assert.Equal(60, dog.GetComponent<EnemyDamageModel>().GetBodyPart("Body").phases[0].hp);
            Assert.Null(Sequence());
            Flags.AttackEnabled = true;
            Play.Do("wait 1");
            // Within 1 s of attacks being allowed again the held attack must go on to DogKill.
            Assert.Equal("DogKill", Sequence());
            Play.NoErrors();
        }

        // Pause -------------------------------------------------------------------------------

        [Fact]
        public void DisconnectingTheControllerPausesTheGameAndReconnectingResumesIt()
        {
            Play.Start("Level1");
            // 2 s after the start the controller is disconnected, which must pause the game and
            // block input.
            Play.Do("wait 2", "disconnect");
            Assert.True(Flags.GamePaused);
            Assert.False(Flags.InputEnabled);
            List<Enemy> enemies = ContentEnemies();
            Dictionary<Enemy, Vector3> held = enemies.ToDictionary(e => e, e => e.transform.position);
            // The click during the pause must not fire, checked by the missing PistolShot sound.
            Play.Do("wait 1.2", "click", "wait 0.3");
            Assert.All(enemies, e => Assert.Equal(EnemyStates.Pause, State(e)));
            Assert.All(enemies, e => Assert.Equal(held[e], e.transform.position));
            // While paused the listener volume is 0; it must be back at 1 after reconnecting.
            Assert.Equal(0f, AudioListener.volume);
            Assert.False(Heard("PistolShot"));
            Assert.True(Play.Find<PlayersHandler>().daydreamControllerMsg.activeSelf);
            Play.Do("connect", "wait 1.2");
            Assert.False(Flags.GamePaused);
            Assert.True(Flags.InputEnabled);
            Assert.Equal(1f, AudioListener.volume);
            Assert.All(enemies, e => Assert.Equal(EnemyStates.Chase, State(e)));
            // Positions must differ after reconnecting, so the enemies really move again and do
            // not just report Chase.
            Assert.All(enemies, e => Assert.NotEqual(held[e], e.transform.position));
            Play.NoErrors();
        }

        // The kill sequence -------------------------------------------------------------------

        [Fact]
        public void AKillSwapsToTheActionPlayerWhereTheWoundedDogBitesAndTheLevelFails()
        {
            Play.Start("Level1");
            Play.Do("wait 1.6");
            EnemyDog dog = Enemy<EnemyDog>();
            // Two shots take the front legs off, as the body-part test shows, so the dog arrives
            // wounded.
            Shoot(Part(dog, "FrontLegs"), 2);
            WaitUntil(() => State(dog) == EnemyStates.Attack, 10f);
            // When the dog attacks, the players handler is expected to switch to the action player
            // and input is blocked during the swap.
            Assert.Equal(PlayerState.ActionPLayer, Play.Find<PlayersHandler>().nextState);
            Assert.False(Flags.InputEnabled);
            Play.Do("wait 0.5");
            Assert.False(LevelManager.instance.player.activeSelf);
            // By then the dog itself is destroyed and its part is played by the sequence's
            // ActionEnemy.
            Assert.True(dog == null);
            Assert.Equal("DogKill", Sequence());
            ActionEnemy biting = Play.Find<ActionEnemy>();
            // The biting enemy must mirror the dog's wounds: front legs hidden, rear legs still
            // shown.
            Assert.False(Child(biting, "FrontLegsIntact").activeSelf);
            Assert.True(Child(biting, "RearLegsIntact").activeSelf);
            Assert.True(Flags.InputEnabled);
            // At 2.6 s AnimPlayerKilled: the death method "Bitten" fades to red, and the sound out, over 1.5 s.
            Play.Do("wait 3.8");
            Assert.False(Flags.InputEnabled);
            ScreenOverlayHandler overlay = LevelManager.instance.actionPlayer.GetComponentInChildren<ScreenOverlayHandler>();
            // After 3.8 s the red overlay is mostly in, with the BloodSplatter sprite, and the
            // volume is nearly faded, while the scene is still Level1.
            Assert.True(overlay.currentIntensity > 0.8f);
            Assert.Equal("BloodSplatter", Build.Get<UnityEngine.UI.Image>(overlay, "overlayImage").sprite.name);
            Assert.True(AudioListener.volume < 0.2f);
            Assert.Equal("Level1", EngineHost.sceneName);
            Play.Do("wait 2");
            // Two seconds later the level must have been swapped for the Failed scene.
            Assert.Equal(Scenes.Failed, EngineHost.sceneName);
            Play.NoErrors();
        }

        [Fact]
        public void EachBlastOrDebrisKillFacesTheWayThePlayersTurnedHeadFaced()
        {
            // The barrel and the player's own grenade in Level1; the lightning trap, the duck and the kollie's debris in Level2.
            foreach (string source in new[] { "Barrel", "Grenade", "Lightning", "Duck", "Debris" })
            {
                // The debris case needs the kollie alone in Level2, so it uses KollieAlone instead
                // of a plain start.
                if (source == "Debris")
                    KollieAlone();
                else
                {
                    Play.Start(source == "Barrel" || source == "Grenade" ? "Level1" : "Level2");
                    Play.Do("wait 0.1");
                    // Only the duck case keeps aggro on, because the duck must come to the player.
                    // In the other cases paused enemies cannot start their own kill sequences
                    // first.
                    Flags.EnemyAgroEnabled = source == "Duck";
                }
                // As a position change leaves it: the head turned to the right of the track.
                LevelManager.instance.playersHandler.SetHeadDirection(LevelManager.instance.player, Vector3.right);
                // The 2 s wait gives the level time to settle after the head turn.
                Play.Do("wait 2");
                if (source == "Barrel")
                {
                    // A copy of Barrel1 is placed beside the track at z 12 so that its blast
                    // reaches the cart.
                    GameObject barrel = UnityEngine.Object.Instantiate(Play.Find<Metro2.Level.ExplosiveObject>(b => b.name == "Barrel1").gameObject,
                        new Vector3(1.6f, 0.5f, 12f), Quaternion.identity);
                    // The copy is shot only once the cart has passed z 10, so that the cart is
                    // inside the blast.
                    WaitUntil(() => LevelManager.instance.car.transform.position.z > 10f, 10f);
                    Shoot(barrel.transform.GetChild(0).gameObject);
                }
                if (source == "Grenade")
                    Play.Do("swipe down", "wait 2", "aim 0 -35", "click");
                WaitUntil(() => Sequence() != null, 20f);
                Assert.Equal("DebrisKill", Sequence());
                // The action player must face within 1 degree of Vector3.right, the head direction
                // set before, whatever the source; the source name is the failure message.
                Assert.True(Vector3.Angle(Vector3.right, LevelManager.instance.actionPlayer.transform.forward) < 1f, source);
            }
            Play.NoErrors();
        }

        // Executions --------------------------------------------------------------------------

        private static string PromptedSwipe()
        {
            // Takes the first enabled image under the execution HUD, inactive children included.
            UnityEngine.UI.Image prompt = Play.Find<ExecutionHUDHandler>().GetComponentsInChildren<UnityEngine.UI.Image>(true).First(i => i.enabled);
            Assert.StartsWith("ControllerSwipe", prompt.name);
            // The name's suffix becomes the command: an image named ControllerSwipeLeft gives
            // "swipe left".
            return "swipe " + prompt.name.Substring("ControllerSwipe".Length).ToLowerInvariant();
        }

        private static void LookAtWhenInRange(Enemy enemy)
        {
            Func<float> away = () => Vector3.Distance(enemy.transform.position, Camera.main.transform.position);
            // The distance must lie inside executionRange with margins. For a range of (2, 10)
            // that means between 2.5 and 9, which avoids the edges where the prompt could flicker.
            WaitUntil(() => away() > enemy.executionRange.x + 0.5f && away() < enemy.executionRange.y - 1f, 20f);
            Vector2 look = Status.AimAt(Child(enemy, "ExecutionTrigger").transform.position);
            // FormattableString.Invariant keeps a decimal point in the angles whatever the
            // culture, so the look command parses the same everywhere.
            Play.Do(FormattableString.Invariant($"look {look.x} {look.y}"), "wait 0.1");
        }

        [Fact]
        public void ASwipeTheWayThePromptShowsExecutesTheDogOnItsAttackAndGivesTheGunBack()
        {
            Play.Start("Level1");
            Play.Do("wait 1.6");
            EnemyDog dog = Enemy<EnemyDog>();
            LookAtWhenInRange(dog);
            // Looking at the trigger while in range must show the execution prompt.
            Assert.True(Flags.ExecutionHUDEnabled);
            // The prompted swipe is given, then the view returns to straight ahead, and the prompt
            // must close.
            Play.Do(PromptedSwipe(), "look 0 0");
            Assert.False(Flags.ExecutionHUDEnabled);
            WaitUntil(() => Sequence() != null, 5f);
            Assert.StartsWith("DogExecution", Sequence());
            // Once the execution starts, the enemy object is replaced by the sequence's actors.
            Assert.True(dog == null);
            Play.Do("wait 4.5");
            // 4.5 s is enough for the execution to play out and the gun to return.
            Assert.True(PlayerBackWithGun());
            Assert.Equal("Level1", EngineHost.sceneName);
            Play.NoErrors();
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void LookingAwayWhileTheDogLeapsLetsThePlayerEscapeBackToHisGunInEitherMode(int mode)
        {
            Play.Start("Level1", ("Mode", mode));
            EnemyDog dog = Enemy<EnemyDog>();
            // No shot is fired, so the dog reaches the player and starts its kill.
            WaitUntil(() => Sequence() != null, 10f);
            Play.Do("wait 0.2");
            Assert.Equal("DogKill", Sequence());
            GameObject highlight = Child(LevelManager.instance.actionPlayer.transform, "Highlight");
            Assert.True(highlight.activeSelf);
            // Turning 90 degrees away must hide the highlight, which the test treats as the
            // escape.
            Play.Do("look 90 0", "wait 0.6");
            Assert.False(highlight.activeSelf);
            Play.Do("wait 3.5");
            Assert.True(PlayerBackWithGun());
            // After escaping, the player is back with his gun, the dog has exploded, and the level
            // goes on instead of failing.
            Assert.True(Heard("EnemyExplosion"));
            Play.Do("wait 2");
            Assert.Equal("Level1", EngineHost.sceneName);
            Play.NoErrors();
        }

        [Fact]
        public void AMarkedSpiderShotOutOfItsExecutionsAttacksAsAnUnmarkedOne()
        {
            Play.Start("Level2");
            Play.Do("wait 0.5");
            // Duck and kollie are removed so that only the spider can come.
            Enemy<EnemyDuck>().GetComponent<EnemyDamageModel>().SelfDestruct();
            Enemy<EnemyKollie>().GetComponent<EnemyDamageModel>().SelfDestruct();
            EnemySpider spider = Enemy<EnemySpider>();
            LookAtWhenInRange(spider);
            Play.Do(PromptedSwipe(), "look 0 0");
            // Shooting the marked spider during its executions must clear all the executions it
            // offers.
            Shoot(Part(spider, "Body"), 2);
            Assert.Empty(spider.GetComponent<EnemyDamageModel>().GetAvailableExecutions());
            WaitUntil(() => Sequence() != null, 10f);
            // It then attacks with its ordinary SpiderKill sequence.
            Assert.Equal("SpiderKill", Sequence());
            Play.NoErrors();
        }

        [Fact]
        public void NoPromptShowsDuringTheCooldownsNorInComfortMode()
        {
            // Mode 1 is comfort mode, where no prompt may show even in range.
            Play.Start("Level1", ("Mode", 1));
            Play.Do("wait 1.6");
            LookAtWhenInRange(Enemy<EnemyDog>());
            Assert.False(Flags.ExecutionHUDEnabled);

            Play.Start("Level1");
            Play.Do("wait 1.6");
            EnemyDog dog = Enemy<EnemyDog>();
            LookAtWhenInRange(dog);
            Play.Do(PromptedSwipe(), "look 0 0");
            // The next prompt waits 5 s, the next execution 20 s.
            LookAtWhenInRange(dog);
            Assert.False(Flags.ExecutionHUDEnabled);
            Play.Do("look 0 0");
            // This waits for the dog's execution started by the first swipe.
            WaitUntil(() => Sequence() != null, 5f);
            // The zombie is only checked once the player is back and input is on.
            WaitUntil(() => LevelManager.instance.player.activeSelf && Flags.InputEnabled, 5f);
            EnemyZombie zombie = Enemy<EnemyZombie>();
            LookAtWhenInRange(zombie);
            // The zombie still offers executions, so the missing prompt comes from the cooldown,
            // not from the zombie.
            Assert.NotEmpty(zombie.GetComponent<EnemyDamageModel>().GetAvailableExecutions());
            Assert.False(Flags.ExecutionHUDEnabled);
            Play.NoErrors();
        }

        // Damage by body part -----------------------------------------------------------------

        [Fact]
        public void ShotsWearABodyPartThroughItsPhasesAndAPartShotOffFallsAndTakesNoMoreHits()
        {
            Play.Start("Level1");
            Play.Do("wait 1.6");
            EnemyDog dog = Enemy<EnemyDog>();
            GameObject legs = Part(dog, "FrontLegs");
            Shoot(legs);
            Play.Do("wait 0.2");
            // One shot leaves the front legs' first phase at 5 HP, still intact.
            Assert.Equal(5, dog.GetComponent<EnemyDamageModel>().GetBodyPart("FrontLegs").phases[0].hp);
            Assert.True(Child(legs.transform, "FrontLegsIntact").activeSelf);
            Shoot(legs);
            Play.Do("wait 0.2");
            // The second shot takes the legs off: intact model hidden, stump shown, collider off
            // so no more hits land, and a fragment body spawned. The dog keeps chasing.
            Assert.False(Child(legs.transform, "FrontLegsIntact").activeSelf);
            Assert.True(Child(legs.transform, "FrontLegsStump").activeSelf);
            Assert.False(legs.GetComponent<Collider>().enabled);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<Rigidbody>(), r => r.name == "DogFragment(Clone)");
            Assert.Equal(EnemyStates.Chase, State(dog));

            EnemyZombie zombie = Enemy<EnemyZombie>();
            GameObject torso = Part(zombie, "Torso");
            // Four torso shots only move the zombie's torso to its first damaged phase; its
            // collider stays on and the zombie keeps chasing.
            Shoot(torso, 4);
            Play.Do("wait 0.2");
            Assert.False(Child(torso.transform, "TorsoIntact").activeSelf);
            Assert.True(Child(torso.transform, "TorsoDamaged1").activeSelf);
            Assert.True(torso.GetComponent<Collider>().enabled);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<Rigidbody>(), r => r.name == "ZombieFragment(Clone)");
            Assert.Equal(EnemyStates.Chase, State(zombie));
            Play.NoErrors();
        }

        [Fact]
        public void AHeadShotPhaseIsCalledOutBothRelatedLegsKillAndABarrelBlastWrecksEveryPart()
        {
            Play.Start("Level2");
            Play.Do("wait 1.6");
            EnemyKollie kollie = Enemy<EnemyKollie>();
            // Three head shots move the head to its first damaged phase.
            Shoot(Part(kollie, "Head"), 3);
            Play.Do("wait 0.4");
            Assert.True(Child(kollie, "HeadDamaged1").activeSelf);
            // 50%, with the seeded draws.
            Assert.True(Heard("Headshot"));

            // Its legs hold 120 of its 200 HP, and each is listed as the other's related part.
            Play.Start("Level2");
            Play.Do("wait 1.6");
            kollie = Enemy<EnemyKollie>();
            Shoot(Part(kollie, "LeftLeg"), 3);
            Play.Do("wait 0.4");
            // Losing one leg leaves the kollie alive and chasing.
            Assert.True(kollie.GetComponent<EnemyDamageModel>().GetBodyPart("LeftLeg").destroyed);
            Assert.Equal(EnemyStates.Chase, State(kollie));
            Shoot(Part(kollie, "RightLeg"), 3);
            Play.Do("wait 0.4");
            // Losing the second, related leg kills it.
            Assert.Equal(EnemyStates.Destroy, State(kollie));

            // The barrel's blast (100) is over the zombie's instant-kill threshold (60).
            Play.Start("Level1");
            Play.Do("wait 1.6");
            EnemyZombie zombie = Enemy<EnemyZombie>();
            // The barrel is shot through its model child.
            Shoot(Child(Play.Find<Metro2.Level.ExplosiveObject>(b => b.name == "Barrel1"), "Barrel1Model"));
            Play.Do("wait 1");
            Assert.Equal(EnemyStates.Destroy, State(zombie));
            // The blast must wreck every part: each shows its stump and has its collider off.
            Assert.All(zombie.GetComponentsInChildren<EnemyBodyPartHandler>(), h => Assert.True(Child(h, h.name + "Stump").activeSelf));
            Assert.All(zombie.GetComponentsInChildren<EnemyBodyPartHandler>(), h => Assert.False(h.GetComponent<Collider>().enabled));
            Play.NoErrors();
        }

        [Fact]
        public void InComfortModeTheZombieToExecuteHasItsLowerHP()
        {
            foreach (int mode in new[] { 0, 1 })
            {
                Play.Start("Level1", ("Mode", mode));
                Play.Do("wait 1.6");
                // The zombie to execute is read from the tutorial handler's execEnemy field.
                Enemy zombie = Build.Get<GameObject>(Play.Find<TutorialHandler>(), "execEnemy").GetComponent<Enemy>();
                Shoot(Part(zombie, "Torso"), 3);
                Play.Do("wait 0.5");
                // The same three torso shots kill it only in comfort mode (mode 1).
                Assert.Equal(mode == 1 ? EnemyStates.Destroy : EnemyStates.Chase, State(zombie));
            }
            Play.NoErrors();
        }

        // The kollie's throw ------------------------------------------------------------------

        private static EnemyKollie KollieAlone()
        {
            // Duck and spider self-destruct after 0.5 s, leaving the kollie as the only content
            // enemy to watch.
            Play.Start("Level2");
            Play.Do("wait 0.5");
            Enemy<EnemyDuck>().GetComponent<EnemyDamageModel>().SelfDestruct();
            Enemy<EnemySpider>().GetComponent<EnemyDamageModel>().SelfDestruct();
            return Enemy<EnemyKollie>();
        }

        private static GameObject Thrown()
        {
            // Returns null when no debris is flying.
            EnemyThrowableDebris debris = UnityEngine.Object.FindObjectOfType<EnemyThrowableDebris>();
            return debris == null ? null : debris.gameObject;
        }

        [Fact]
        public void TheKollieThreatensThenThrowsTheDebrisItHoldsAndItKillsThePlayerOnContact()
        {
            EnemyKollie kollie = KollieAlone();
            GameObject held = Child(kollie, "DebrisInHand");
            // The debris in hand is hidden until the throw begins.
            Assert.False(held.activeSelf);
            WaitUntil(() => kollie.animator.GetCurrentStateName() == "Threatening", 15f);
            Play.Do("wait 0.5");
            Assert.True(Heard("KollieRoar"));
            WaitUntil(() => held.activeSelf, 15f);
            // The held debris appears as the Throw state runs.
            Assert.Equal("Throw", kollie.animator.GetCurrentStateName());
            // Within a second of that, a separate debris object must exist and the held one must
            // be hidden.
            WaitUntil(() => Thrown() != null, 1f);
            Assert.False(held.activeSelf);
            // The throw must come from between 15 and 30 units away.
            Assert.True(Distance(kollie) > 15f && Distance(kollie) < 30f);
            WaitUntil(() => Sequence() != null, 3f);
            Assert.Equal("DebrisKill", Sequence());
            // Hitting the player starts DebrisKill and removes the flying debris with an
            // explosion.
            Assert.Null(Thrown());
            Assert.True(Heard("DebrisExplosion"));
            Play.NoErrors();
        }

        [Fact]
        public void ThrownDebrisCanBeShotDownAndLosingTheRightArmOrDyingStopsTheThrow()
        {
            KollieAlone();
            WaitUntil(() => Thrown() != null, 15f);
            Shoot(Thrown());
            // A shot destroys the debris in flight with its explosion sound, and a second later no
            // kill sequence has started.
            Assert.Null(Thrown());
            Assert.True(Heard("DebrisExplosion"));
            Play.Do("wait 1");
            Assert.Null(Sequence());

            foreach (string part in new[] { "RightArm", "Head" })
            {
                EnemyKollie kollie = KollieAlone();
                GameObject held = Child(kollie, "DebrisInHand");
                // The wait lets the kollie come into view before it is shot.
                Play.Do("wait 1.1");
                // One shot short of losing the arm, or of dying.
                Shoot(Part(kollie, part), part == "Head" ? 3 : 1);
                WaitUntil(() => held.activeSelf, 15f);
                // The final shot comes once the debris is held, in the middle of the throw.
                Shoot(Part(kollie, part));
                Play.Do("wait 0.5");
                // The held debris must vanish and explode, nothing may be flying, and the
                // animator's Throw bool must be off.
                Assert.False(held.activeSelf);
                Assert.True(Heard("DebrisExplosion"));
                Assert.Null(Thrown());
                Assert.False(kollie.animator.GetBool("Throw"));
            }
            Play.NoErrors();
        }

        // The spider and the duck -------------------------------------------------------------

        [Fact]
        public void TheSpiderDropsFromTheCeilingOverItsLinkAndLandsOnTheFloor()
        {
            Play.Start("Level2");
            Play.Do("wait 0.3");
            EnemySpider spider = Enemy<EnemySpider>();
            Transform body = spider.animator.transform;
            // 0.3 s after the start the spider is on its off-mesh link, playing Jump, with its
            // body under CeilingAnchor.
            Assert.True(spider.nma.isOnOffMeshLink);
            Assert.Equal("Jump", spider.animator.GetCurrentStateName());
            Assert.Equal("CeilingAnchor", body.parent.name);
            Play.Do("wait 0.8");
            Assert.Equal("GroundAnchor", body.parent.name);
            // After 0.8 s the body is under GroundAnchor and stands within 0.01 of height 0.
            Assert.True(Math.Abs(body.position.y) < 0.01f);
            Assert.True(Heard("SpiderLand"));
            Play.NoErrors();
        }

        [Fact]
        public void TheDuckFliesInToItsStartThenHoversAndBlowsItselfUpOnThePlayer()
        {
            Play.Start("Level2");
            Play.Do("wait 0.5");
            EnemyDuck duck = Enemy<EnemyDuck>();
            Transform start = Build.Get<Transform>(duck, "startPosition");
            Transform hover = Build.Get<Transform>(duck, "duckObject");
            // While it flies in, the agent does not drive the position; 0.5 s later the duck must
            // be nearer its start.
            float away = Vector3.Distance(duck.transform.position, start.position);
            Assert.False(duck.nma.updatePosition);
            Play.Do("wait 0.5");
            Assert.True(Vector3.Distance(duck.transform.position, start.position) < away);
            WaitUntil(() => duck.nma.updatePosition, 3f);
            // When updatePosition comes back on, the duck sits exactly at its start position.
            Assert.Equal(start.position, duck.transform.position);
            Play.Do("wait 1");
            Assert.NotEqual(Vector3.zero, hover.localPosition);
            // The hover offset must be non-zero and within 0.5 sideways and 0.3 up or down.
            Assert.True(Math.Abs(hover.localPosition.x) <= 0.5f && Math.Abs(hover.localPosition.y) <= 0.3f);
            WaitUntil(() => duck == null, 10f);
            Assert.True(Heard("EnemyExplosion"));
            Play.Do("wait 0.5");
            // The duck's self-destruct on the player is expected to start DebrisKill.
            Assert.Equal("DebrisKill", Sequence());
            Play.NoErrors();
        }

        [Fact]
        public void TheDuckHoversAboutItsBodysRestingOffset()
        {
            Play.Start("Level2");
            EnemyDuck duck = Enemy<EnemyDuck>();
            Transform hover = Build.Get<Transform>(duck, "duckObject");
            // Setting a resting offset of y -1 before the fly-in checks that the hover stays
            // around that offset and not around zero.
            hover.localPosition = new Vector3(0f, -1f, 0f);
            Play.Do("wait 0.5");
            WaitUntil(() => duck.nma.updatePosition, 4f);
            Play.Do("wait 2");
            // The offset must stay within 0.5 sideways and within 0.3 of -1, that is between -1.3
            // and -0.7.
            Assert.True(Math.Abs(hover.localPosition.x) <= 0.5f && Math.Abs(hover.localPosition.y + 1f) <= 0.3f, "at " + hover.localPosition);
            Play.NoErrors();
        }

        [Fact]
        public void ALostWingBringsTheDuckDownOnThatSide()
        {
            foreach (var (wing, death) in new[] { ("LeftWing", "Death1"), ("RightWing", "Death2") })
            {
                Play.Start("Level2");
                Play.Do("wait 2");
                EnemyDuck duck = Enemy<EnemyDuck>();
                // One shot on a wing destroys the duck. The left wing plays Death1 and the right
                // wing Death2.
                Shoot(Part(duck, wing));
                Assert.Equal(EnemyStates.Destroy, State(duck));
                Assert.Equal(death, duck.animator.GetCurrentStateName());
            }
            Play.NoErrors();
        }
    }
}
