// The player's weapons in Level1 (and carried on into Level2): shooting each gun, accuracy and the
// crosshairs, empty guns, reloads, switching and the weapon selector, the ammo crate, the grenade
// launcher's blast, and the weapons kept between levels.
using System;
using System.Globalization;
using System.Linq;
using Metro2.Enemies;
using Metro2.Example;
using Metro2.Player;
using UnityEngine;
using Xunit;

namespace Metro2.Tests
{
    public class WeaponTests
    {
        /// <summary>
        /// Looked up again on every use, so after a level load it returns the Loadout in the new
        /// scene.
        /// </summary>
        private static Loadout Guns => Play.Find<Loadout>();

        /// <summary>Level1, built: its inventory (as the player prefab holds it) can still be set.</summary>
        private static Inventory Level(params (string key, int value)[] prefs)
        {
            Play.Start(Scenes.Levels[0], prefs);
            return LevelManager.instance.inventory;
        }

        /// <summary>Runs the level until the pistol is drawn, its enemies held back after the first frame (as the level's FSM could).</summary>
        private static void Ready()
        {
            Play.Do("wait 0.1");
            // The two-second wait that follows is also the time each swipe below waits for a draw
            // to finish.
            GlobalEventsAndFlags.instance.EnemyAgroEnabled = false;
            Play.Do("wait 2");
        }

        private static GameObject Named(string name)
        {
            return Play.Find<Transform>(t => t.name == name).gameObject;
        }

        private static bool Exists(string name)
        {
            // FindObjectsOfType skips inactive objects, so a target that is destroyed or
            // deactivated counts as gone.
            return UnityEngine.Object.FindObjectsOfType<Transform>().Any(t => t.name == name);
        }

        private static string State(Weapon gun)
        {
            // Tests compare this with the state names Idle and Reload.
            return gun.animator.GetCurrentStateName();
        }

        /// <summary>The pooled copies of a prefab in use.</summary>
        private static int Active(string prefab)
        {
            // Pooled copies stay in the list when they are inactive, so only those with activeSelf
            // are counted as in use.
            return PoolManager.instance.pool.Find(p => p.prefab.name == prefab).pool.Count(o => o.activeSelf);
        }

        private static int Count(string line)
        {
            // Only trailing whitespace is trimmed, so a line ending in \r still matches exactly;
            // exact counting tells one sound from two.
            return Play.output.ToString().Split('\n').Count(l => l.TrimEnd() == line);
        }

        private static void Turn(string command, double yaw, double pitch)
        {
            // InvariantCulture keeps the decimal point a dot on every machine, so a yaw of 7.1 is
            // sent as "7.1" and not "7,1".
            Play.Do(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", command, yaw, pitch));
        }

        /// <summary>Aims the grenade launcher so that its grenade (20 m/s, falling) comes down on a point.</summary>
        private static void Lob(Vector3 point)
        {
            Vector3 d = point - Play.Find<TrackedController>().transform.position;
            // x is the horizontal distance in the ground plane; v is the launch speed in m/s and g
            // is gravity in m/s².
            double x = Math.Sqrt(d.x * d.x + d.z * d.z), v = 20, g = 9.81;
            // This is the launch angle for a projectile to reach (x, d.y); the minus sign picks
            // the flatter of the two arcs. For example, x = 10 and d.y = 0 give atan((400 - 387.8)
            // / 98.1), about 7.1°. A point beyond reach makes the square root NaN.
            double pitch = Math.Atan((v * v - Math.Sqrt(v * v * v * v - g * (g * x * x + 2 * d.y * v * v))) / (g * x));
            // Atan2(d.x, d.z) measures yaw from +z towards +x, so a point straight ahead along z
            // gives 0°; both angles are sent in degrees.
            Turn("aim", Math.Atan2(d.x, d.z) * 180 / Math.PI, pitch * 180 / Math.PI);
        }

        [Fact]
        public void EachGunShootsFromIdleAndItsProjectileHitsWhatItAimsAtWithTheImpactOfItsTag()
        {
            Inventory inv = Level();
            Ready();
            Loadout guns = Guns;
            Play.AimAt(Named("ShootingTarget1"));
            // The second click comes while the shot plays: refused.
            Play.Do("click", "click", "wait 0.3");
            // The pistol holds 8 rounds (the counter reads 8/ --), so one accepted shot leaves 7.
            Assert.Equal(7, inv.pistol.magazine);
            Assert.Equal(1, Count("[sound] PistolShot (Pistol)"));
            Assert.True(Build.Get<ParticleSystem>(guns.pistol, "muzzleFlash").isPlaying);
            Assert.False(Exists("ShootingTarget1"));
            // The target takes the wood impact and the rail switch below takes the metal impact,
            // each chosen from the tag of what was hit.
            Assert.Equal(1, Active("WoodImpact"));

            // Swipe left draws the carbine; its first shot takes the magazine from 30 to 29.
            Play.Do("swipe left", "wait 2");
            Play.AimAt(Named("RailSwitch"));
            Play.Do("click", "wait 0.3");
            Assert.Equal(29, inv.carbine.magazine);
            Assert.Equal(1, Active("MetalImpact"));

            // One shell, eight pellets into the floor; at most three dust effects at a time.
            Play.Do("swipe right", "wait 2", "aim 0 -20", "click", "wait 0.05");
            Assert.Equal(5, inv.shotgun.magazine);
            Assert.Equal(8, Active("ShotgunPellet"));
            Play.Do("wait 0.1");
            Assert.Equal(3, Active("DustImpact"));

            // Swipe down draws the grenade launcher; one shot takes its magazine from 3 to 2 and
            // leaves one grenade in flight.
            Play.Do("wait 1", "swipe down", "wait 2", "aim 0 20", "click", "wait 0.3");
            Assert.Equal(2, inv.grenadelauncher.magazine);
            Assert.Equal(1, Active("Grenade"));
            Assert.Contains("[sound] GrenadeLauncherShot (GrenadeLauncher)", Play.output.ToString());
            Play.NoErrors();
        }

        [Fact]
        public void ShotsAndHeadTurnsWidenTheHeldGunsCrosshairUntilAccuracyRecoversAndTheLaserEndsOnTheAimedObject()
        {
            Level();
            Ready();
            Loadout guns = Guns;
            GameObject target = Named("ShootingTarget2");
            Play.AimAt(target);
            LineRenderer laser = guns.pistol.GetComponent<LineRenderer>();
            Assert.True(laser.enabled);
            // The laser starts at the muzzle and must end about 0.3 m from the target's position.
            Assert.Equal(guns.pistol.muzzle.position, laser.GetPosition(0));
            Assert.InRange(Vector3.Distance(laser.GetPosition(1), target.transform.position), 0.29f, 0.31f);

            // The pistol's spread is read as the vertical offset of its upper crosshair line.
            Func<float> pistolWidth = () => Build.Get<RectTransform>(guns.pistol.crosshair, "crosshairLineUp").anchoredPosition.y;
            float rest = pistolWidth();
            // Ten head turns of 10° each, up to 100°, must widen the pistol crosshair by more than
            // 20%.
            for (int yaw = 10; yaw <= 100; yaw += 10)
                Play.Do("look " + yaw + " 0");
            Assert.True(pistolWidth() > rest * 1.2f);
            // After looking back and waiting four seconds the crosshair must be back within 2% of
            // rest.
            Play.Do("look 0 0", "wait 4");
            Assert.InRange(pistolWidth(), rest, rest * 1.02f);

            // Each gun's spread is read from a different crosshair part: the pistol's upper line,
            // the size of the shotgun's crosshair, and the grenade launcher's right line.
            foreach (var (swipe, width) in new (string, Func<float>)[]
            {
                (null, pistolWidth),
                ("swipe right", () => Build.Get<RectTransform>(guns.shotgun.crosshair, "crosshair").sizeDelta.x),
                ("swipe down", () => Build.Get<RectTransform>(guns.grenadelauncher.crosshair, "crosshairLineRight").anchoredPosition.x)
            })
            {
                if (swipe != null)
                    Play.Do(swipe, "wait 2");
                rest = width();
                Play.Do("aim 0 20", "click", "wait 0.1");
                // The swipe is passed as the failure message, so a failing case names its gun; it
                // is null for the pistol.
                Assert.True(width() > rest * 1.15f, swipe);
                Play.Do("wait 4");
                Assert.True(width() < rest * 1.02f, swipe);
            }
            Play.NoErrors();
        }

        [Fact]
        public void AnEmptyGunClicksAndReloadsItselfAndWithoutReserveSwitchesToTheNextGunWithAmmo()
        {
            Inventory inv = Level();
            Ready();
            Loadout guns = Guns;
            Play.Do("swipe down", "wait 2", "aim 0 30");
            // Three shots, 0.7 s apart, empty the three-round magazine; the fourth click gives the
            // empty sound and starts the reload.
            for (int i = 0; i < 3; i++)
                Play.Do("click", "wait 0.7");
            Play.Do("click", "wait 0.1");
            Assert.Equal(1, Count("[sound] EmptyGun (GrenadeLauncher)"));
            Assert.Equal("Reload", State(guns.grenadelauncher));
            Play.Do("wait 2.2");
            // The reload fills 3 and leaves 0, so the launcher starts with 3 rounds in reserve.
            Assert.Equal(3, inv.grenadelauncher.magazine);
            Assert.Equal(0, inv.grenadelauncher.ammo);
            for (int i = 0; i < 3; i++)
                Play.Do("click", "wait 0.7");
            // Emptied again with no reserve, the launcher clicks a second time and the shotgun is
            // drawn in its place.
            Play.Do("click", "wait 2");
            Assert.Equal(2, Count("[sound] EmptyGun (GrenadeLauncher)"));
            Assert.Equal(WeaponTypes.Shotgun, inv.currentWeapon);
            Assert.True(guns.shotgun.isActive);
            Play.NoErrors();
        }

        [Fact]
        public void WithManualWeaponHandlingAnEmptyGunOnlyClicks()
        {
            Inventory inv = Level(("Weapon", 1));
            Ready();
            Play.Do("aim 0 10");
            // Nine clicks against 8 rounds give eight shots and one empty click; with Weapon set
            // to 1 the gun stays Idle afterwards and does not reload.
            for (int i = 0; i < 9; i++)
                Play.Do("click", "wait 0.3");
            Play.Do("wait 1.5");
            Assert.Equal(1, Count("[sound] EmptyGun (Pistol)"));
            Assert.Equal(0, inv.pistol.magazine);
            Assert.Equal("Idle", State(Guns.pistol));
            Play.NoErrors();
        }

        [Fact]
        public void AfterHandednessChangesOnePressIsStillOneEvent()
        {
            Inventory inv = Level(("Weapon", 1));
            // An empty magazine makes the first press an empty click; exactly one EmptyGun line
            // shows that the press after two handedness changes fired once.
            inv.pistol.magazine = 0;
            Ready();
            Play.Do("handedness left", "handedness right", "aim 0 10", "click", "wait 0.5");
            Assert.Equal(1, Count("[sound] EmptyGun (Pistol)"));
            Play.NoErrors();
        }

        [Fact]
        public void ReloadsFillTheMagazineFromReserveAtOnceOrOneShellAtATimeUntilAShotEndsItAndTheGunDipsAndComesBack()
        {
            Inventory inv = Level();
            Ready();
            Loadout guns = Guns;
            Vector3 rest = guns.pistol.transform.localPosition;
            // Two shots leave 6; app then starts the reload, and the pistol must be lowered more
            // than 5 cm while it runs.
            Play.Do("aim 0 10", "click", "wait 0.3", "click", "wait 0.3", "app", "wait 0.2");
            Assert.Equal("Reload", State(guns.pistol));
            Assert.True(Vector3.Distance(guns.pistol.transform.localPosition, rest) > 0.05f);
            Play.Do("wait 1.3");
            Assert.Equal("Idle", State(guns.pistol));
            // The pistol's reserve is always one magazine.
            Assert.Equal((8, 8), (inv.pistol.magazine, inv.pistol.ammo));
            Assert.Equal(rest, guns.pistol.transform.localPosition);

            Play.Do("swipe right", "wait 2");
            // Three shotgun shots take the magazine from 6 to 3 with 12 in reserve; 0.65 s of
            // reloading then loads one shell, giving 4 and 11.
            for (int i = 0; i < 3; i++)
                Play.Do("click", "wait 0.9");
            Play.Do("app", "wait 0.65");
            Assert.Equal((4, 11), (inv.shotgun.magazine, inv.shotgun.ammo));
            Assert.True(Vector3.Distance(guns.shotgun.transform.localPosition, rest) > 0.05f);
            // A shot ends the reload instead of firing.
            Play.Do("click", "wait 1");
            Assert.Equal("Idle", State(guns.shotgun));
            Assert.Equal((4, 11), (inv.shotgun.magazine, inv.shotgun.ammo));
            // Three shots in all, so the click that ended the reload fired nothing.
            Assert.Equal(3, Count("[sound] ShotgunShot (Shotgun)"));
            Assert.Equal(rest, guns.shotgun.transform.localPosition);
            // A full reload loads shells until the magazine is full: from 4 and 11 to 6 and 9.
            Play.Do("app", "wait 2.5");
            Assert.Equal("Idle", State(guns.shotgun));
            Assert.Equal((6, 9), (inv.shotgun.magazine, inv.shotgun.ammo));
            Assert.Equal(rest, guns.shotgun.transform.localPosition);
            Play.NoErrors();
        }

        [Fact]
        public void AReloadIsRefusedWhenTheMagazineIsFullTheGunIsBusyOrTheReserveIsOut()
        {
            Inventory inv = Level();
            // A carbine reserve of 2 leaves less than a full refill for the reload below.
            inv.carbine.ammo = 2;
            Ready();
            Loadout guns = Guns;
            // The pistol is full, so app is refused.
            Play.Do("app", "wait 0.1");
            Assert.Equal("Idle", State(guns.pistol));
            // App right after the click lands while the shot plays, so it is refused and the
            // magazine keeps 7.
            Play.Do("aim 0 10", "click", "app", "wait 0.5");
            Assert.Equal("Idle", State(guns.pistol));
            Assert.Equal(7, inv.pistol.magazine);

            Play.Do("swipe left", "wait 2");
            // Three shots take the carbine from 30 to 27; the reload can only add the 2 in
            // reserve, giving 29 and 0, and a further app is refused.
            for (int i = 0; i < 3; i++)
                Play.Do("click", "wait 0.2");
            Play.Do("app", "wait 2");
            Assert.Equal((29, 0), (inv.carbine.magazine, inv.carbine.ammo));
            Play.Do("app", "wait 0.1");
            Assert.Equal("Idle", State(guns.carbine));
            Play.NoErrors();
        }

        [Fact]
        public void SwipesDrawTheChosenGunWithAmmoTheCounterFollowsItAndLookingDownShowsTheGunsWithAmmo()
        {
            Inventory inv = Level();
            inv.grenadelauncher.magazine = 0;
            inv.grenadelauncher.ammo = 0;
            Ready();
            Loadout guns = Guns;
            Weapon[] all = { guns.pistol, guns.carbine, guns.shotgun, guns.grenadelauncher };
            // The pistol's reserve is shown as "--".
            Assert.Equal("8/ --", guns.ammoDisplay.text);
            // The empty grenade launcher is not drawn.
            foreach (var (swipe, gun, text) in new[] { ("swipe left", guns.carbine, "30/60"), ("swipe right", guns.shotgun, "6/12"),
                ("swipe down", guns.shotgun, "6/12"), ("swipe up", guns.pistol, "8/ --") })
            {
                Play.Do(swipe, "wait 2");
                Assert.Equal(gun.type, inv.currentWeapon);
                // After each swipe exactly one gun is active, the one that is held.
                Assert.Equal(new[] { gun }, all.Where(w => w.isActive));
                Assert.Equal(text, guns.ammoDisplay.text);
            }

            // Looking 70° down opens the selector, which shows a silhouette only for the guns that
            // have ammo.
            Play.Do("look 0 -70", "wait 1");
            WeaponSelectorHUD selector = Play.Find<WeaponSelectorHUD>();
            Assert.True(GlobalEventsAndFlags.instance.WeaponHudEnabled);
            Assert.True(selector.pistolSil.gameObject.activeSelf && selector.carbineSil.gameObject.activeSelf && selector.shotgunSil.gameObject.activeSelf);
            Assert.False(selector.grenadeSil.gameObject.activeSelf);
            // The held pistol in the active colour (blue 0.2), the others in the base colour (blue 0.8).
            Assert.InRange(selector.pistolSil.color.b, 0.15f, 0.25f);
            Assert.InRange(selector.carbineSil.color.b, 0.75f, 0.85f);
            Play.Do("look 0 0", "wait 0.1");
            // Looking straight ahead again closes the selector.
            Assert.False(GlobalEventsAndFlags.instance.WeaponHudEnabled);

            GlobalEventsAndFlags.instance.hideHUD = true;
            Play.Do("wait 0.1");
            // With hideHUD set, the ammo counter fades to full transparency.
            Assert.Equal(0f, guns.ammoDisplay.color.a);
            Play.NoErrors();
        }

        [Fact]
        public void ASwipeIsRefusedWhileAChangeRunsOrAnExecutionIsOffered()
        {
            Inventory inv = Level();
            // Ready is not called, so the enemies keep their aggression and the dog can chase the
            // cart.
            Play.Do("wait 2");
            Loadout guns = Guns;
            Play.Do("swipe left");
            // Steps one frame at a time, at most 120, and stops as soon as the carbine's animator
            // reaches Idle, so the check below sees the gap before the carbine is marked held.
            for (int i = 0; i < 120 && State(guns.carbine) != "Idle"; i++)
                Commands.Frames(1);
            // Drawn, but the change runs on until it marks the carbine held.
            Assert.Equal(WeaponTypes.Pistol, inv.currentWeapon);
            // This swipe comes while the change is still running, so after two seconds the carbine
            // is held and the shotgun was never drawn.
            Play.Do("swipe right", "wait 2");
            Assert.Equal(WeaponTypes.Carbine, inv.currentWeapon);
            Assert.False(guns.shotgun.isActive);

            // The dog chases the cart: looked at within its execution range, it offers an execution.
            Enemy dog = Play.Find<Enemy>(e => e.name == "Dog");
            ExecutionHUDHandler prompt = Play.Find<ExecutionHUDHandler>();
            for (int i = 0; i < 100 && !GlobalEventsAndFlags.instance.ExecutionHUDEnabled; i++)
            {
                // Status.AimAt gives the yaw and pitch towards a point 0.6 m above the dog, and
                // each turn is sent as a look command.
                Vector2 aim = Status.AimAt(dog.transform.position + Vector3.up * 0.6f);
                Turn("look", aim.x, aim.y);
            }
            Assert.True(GlobalEventsAndFlags.instance.ExecutionHUDEnabled);
            // A swipe away from the offered execution direction is chosen, so the test checks a
            // weapon swipe and not the execution; it must still be refused.
            bool offersUp = Build.Get<ExecutionSwipeDirection>(prompt, "swipeDirection") == ExecutionSwipeDirection.Up;
            Play.Do(offersUp ? "swipe right" : "swipe up", "wait 0.1");
            Assert.Equal("Idle", State(guns.carbine));
            Assert.Equal(WeaponTypes.Carbine, inv.currentWeapon);
            Play.NoErrors();
        }

        [Fact]
        public void ShootingTheAmmoCrateAddsItsAmmoLogsItAndBreaksIt()
        {
            Inventory inv = Level();
            Ready();
            Play.AimAt(Named("ShotgunCrate"));
            Play.Do("click", "wait 0.3");
            // The pistol shot breaks the crate, which adds 8 shells: reserve 12 becomes 20 and the
            // magazine stays at 6.
            Assert.Equal((6, 20), (inv.shotgun.magazine, inv.shotgun.ammo));
            Assert.Equal("+8 shotgun shell", Play.Find<LogHandler>().logText.text);
            Assert.False(Exists("ShotgunCrate"));
            Rigidbody[] planks = Named("CrateDebris(Clone)").GetComponentsInChildren<Rigidbody>();
            // The debris holds three planks, and the first one's velocities must have these exact
            // values.
            Assert.Equal((3, -1f, 0.5f), (planks.Length, planks[0].velocity.x, planks[0].velocity.z));
            Assert.Equal(new Vector3(2f, 0f, 0f), planks[0].angularVelocity);
            Assert.Contains("[sound] CrateBreak", Play.output.ToString());
            Play.Do("wait 2");
            // The shotgun already had ammo, so the pistol stays drawn.
            Assert.Equal(WeaponTypes.Pistol, inv.currentWeapon);
            Play.NoErrors();
        }

        [Fact]
        public void OnEasyTheCrateGivesTwiceAsMuchAndAGunWithoutAmmoIsLoadedAndDrawn()
        {
            // Difficulty 1 is the value the menu writes for the easy setting.
            Inventory inv = Level(("Difficulty", 1));
            inv.shotgun.magazine = 0;
            inv.shotgun.ammo = 0;
            Ready();
            Play.AimAt(Named("ShotgunCrate"));
            Play.Do("click", "wait 0.3");
            // On easy the crate adds 16 shells: the empty shotgun loads 6 and keeps 10 in reserve,
            // and the log line starts with the gun's name.
            Assert.Equal("Shotgun\n+16 shotgun shell", Play.Find<LogHandler>().logText.text);
            Assert.Equal((6, 10), (inv.shotgun.magazine, inv.shotgun.ammo));
            Play.Do("wait 2");
            Assert.Equal(WeaponTypes.Shotgun, inv.currentWeapon);
            Assert.True(Guns.shotgun.isActive);
            Play.NoErrors();
        }

        [Fact]
        public void TheCrateAddsToTheRoundsStillLoadedInAGunWithoutReserve()
        {
            Inventory inv = Level();
            // 2 loaded plus 8 from the crate make 10: the magazine is filled to 6 and 4 go to
            // reserve.
            inv.shotgun.magazine = 2;
            inv.shotgun.ammo = 0;
            Ready();
            Play.AimAt(Named("ShotgunCrate"));
            Play.Do("click", "wait 0.3");
            Assert.Equal((6, 4), (inv.shotgun.magazine, inv.shotgun.ammo));
            Play.NoErrors();
        }

        [Fact]
        public void AGrenadeBurstsOnItsFirstContactAndItsBlastHitsWhatItReachesThePlayerIncluded()
        {
            Level();
            Ready();
            Play.Do("swipe down", "wait 2");
            Vector3 target = Named("ShootingTarget1").transform.position;
            // The aim point is on the ground one metre short of the target.
            Lob(new Vector3(target.x, 0f, target.z - 1f));
            Play.Do("click", "wait 0.2");
            GameObject grenade = PoolManager.instance.pool.Find(p => p.prefab.name == "Grenade").pool.Find(o => o.activeSelf);
            // After 0.2 s the grenade must be more than 2 m ahead of the player, so it did not
            // burst at the muzzle.
            Assert.True(grenade.transform.position.z - LevelManager.instance.player.transform.position.z > 2f);
            Play.Do("wait 1.5");
            Assert.Equal(1, Active("GrenadeExplosion"));
            Assert.Equal(1, Count("[sound] GrenadeExplosion (AudioHandler)"));
            // The blast removes ShootingTarget1, but ShootingTarget2 is out of its reach.
            Assert.False(Exists("ShootingTarget1"));
            Assert.True(Exists("ShootingTarget2"));

            // At the player's feet.
            Play.Do("aim 0 -35", "click", "wait 1");
            // The player's own blast activates the action player and then leads to the failed
            // screen.
            Assert.True(LevelManager.instance.actionPlayer.activeInHierarchy);
            Play.Do("wait 5");
            Assert.Equal(Scenes.Failed, EngineHost.sceneName);
            Play.NoErrors();
        }

        [Fact]
        public void AGrenadeFiredBeforeItsPooledCopyWasFiveSecondsOldFliesItsOwnLifetime()
        {
            Level();
            Ready();
            // Aimed 80° up, the grenade flies high; it must still be active at 3.2 s and gone by
            // 5.2 s.
            Play.Do("swipe down", "wait 1", "aim 0 80", "click", "wait 0.2");
            GameObject grenade = PoolManager.instance.pool.Find(p => p.prefab.name == "Grenade").pool.Find(o => o.activeSelf);
            Play.Do("wait 3");
            Assert.True(grenade.activeSelf);
            Play.Do("wait 2");
            Assert.False(grenade.activeSelf);
            Play.NoErrors();
        }

        [Fact]
        public void TheAmmoMagazinesAndTheHeldGunCarryOverIntoTheNextLevel()
        {
            Inventory inv = Level();
            Ready();
            // One pistol shot leaves 7 of 8; two carbine shots leave 28 of 30, and the carbine is
            // held at the end.
            Play.Do("aim 0 10", "click", "wait 0.3", "swipe left", "wait 2", "click", "wait 0.2", "click", "wait 0.2");
            // What the completion prompt's swipe sends.
            Play.Find<PlayMakerFSM>(f => f.name == "LevelFSM").SendEvent("LevelCompleted");
            Play.Do("wait 4");
            Assert.Equal(Scenes.Levels[1], EngineHost.sceneName);
            // The inventory is read again because the loaded level has its own LevelManager.
            inv = LevelManager.instance.inventory;
            Assert.Equal((7, 8), (inv.pistol.magazine, inv.pistol.ammo));
            Assert.Equal((28, 60), (inv.carbine.magazine, inv.carbine.ammo));
            Assert.Equal(WeaponTypes.Carbine, inv.currentWeapon);
            Play.Do("wait 2");
            Assert.True(Guns.carbine.isActive);
            // Once the carbine is drawn, the counter shows the values carried over.
            Assert.Equal("28/60", Guns.ammoDisplay.text);
            Play.NoErrors();
        }
    }
}
