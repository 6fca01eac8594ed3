// The player prefab the levels' PlayerSpawner spawns, as its prefab file would hold it: the
// PlayersHandler on the root; the riding player (its collider, the head with the main camera, the
// screen fades and the HUD, the loadout with the four guns in the hand the Daydream controller turns,
// the weapon selector below the view and the execution prompt); the action player; and the
// controller models the ControllerHandler shows one set of. Also the projectiles and shells the guns
// fire and eject, and the impact effects.
using System.Collections.Generic;
using Metro2.Player;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Metro2.Example
{
    public static partial class Scenes
    {
        // Where the guns are held, in the player's frame: just below and ahead of the eyes, so that
        // a shot aimed with `aim` at the yaw and pitch `status` gives (seen from the head) lands.
        private static readonly Vector3 PlayerHead = new Vector3(0f, 1.6f, 0f);
        private static readonly Vector3 PlayerHand = new Vector3(0.05f, 1.5f, 0.1f);

        /// <summary>The prefabs the guns and the impacts use (made by the level, pooled by its PoolManager).</summary>
        private sealed class GunAssets
        {
            public GameObject pistolBullet;
            public GameObject carbineBullet;
            public GameObject shotgunPellet;
            public GameObject grenade;
            public GameObject pistolShell;
            public GameObject carbineShell;
            public GameObject shotgunShell;
            public GameObject grenadeExplosion;
            public List<GameObject> impacts = new List<GameObject>();

            public List<GameObject> All()
            {
                List<GameObject> all = new List<GameObject> { pistolBullet, carbineBullet, shotgunPellet, grenade, pistolShell, carbineShell, shotgunShell, grenadeExplosion };
                all.AddRange(impacts);
                return all;
            }
        }

        // Projectiles, shells and impacts ------------------------------------------------------

        private static GunAssets MakeGunAssets()
        {
            GunAssets a = new GunAssets();
            // The impact effects by the tag of what is hit; a close hit on an enemy splashes the view.
            GameObject blood = ImpactEffect("BloodImpact");
            Build.Add<CameraSplatterEffect>(blood, "distance", 2.5f, "chance", 30f, "effectName", "BloodSplatter", "delay", 0.05f);
            GameObject metal = ImpactEffect("MetalImpact");
            GameObject wood = ImpactEffect("WoodImpact");
            GameObject dust = ImpactEffect("DustImpact");
            a.impacts.AddRange(new[] { blood, metal, wood, dust });
            List<ProjectileImpactTypes> impacts = new List<ProjectileImpactTypes>
            {
                new ProjectileImpactTypes { tags = new List<string> { "Enemy" }, audioEffect = "ImpactFlesh", impactEffect = blood, lifeTime = 1f },
                new ProjectileImpactTypes { tags = new List<string> { "Metal" }, audioEffect = "ImpactMetal", impactEffect = metal, lifeTime = 1f },
                new ProjectileImpactTypes { tags = new List<string> { "Wood" }, audioEffect = "ImpactWood", impactEffect = wood, lifeTime = 1f },
                new ProjectileImpactTypes { tags = new List<string> { "Nav", "Untagged" }, audioEffect = "ImpactConcrete", impactEffect = dust, lifeTime = 1f }
            };
            a.pistolBullet = Bullet("PistolBullet", 25, 5f, 150f, 1f, impacts);
            a.carbineBullet = Bullet("CarbineBullet", 20, 5f, 180f, 1f, impacts);
            a.shotgunPellet = Bullet("ShotgunPellet", 12, 3f, 120f, 0.5f, impacts);

            a.grenadeExplosion = EngineHost.Prefab("GrenadeExplosion");
            a.grenadeExplosion.AddComponent<ParticleSystem>();
            Build.Add<Light>(Build.Obj("Flash", a.grenadeExplosion, Vector3.up), "intensity", 3f, "range", 8f);
            a.grenade = EngineHost.Prefab("Grenade");
            Build.Model("GrenadeModel", a.grenade);
            Build.Sphere(a.grenade, 0.1f, true);
            a.grenade.AddComponent<Rigidbody>();
            Build.Add<Grenade>(a.grenade, "lifeTime", 5f, "damage", 150, "force", 10f, "muzzleVelocity", 20f,
                "explosionEffect", a.grenadeExplosion, "explosionAudioEffect", "GrenadeExplosion", "explosionLifetime", 3f,
                "range", 3f, "explosionSpeed", 3f, "trail", a.grenade.AddComponent<TrailRenderer>(),
                "neutralTags", new List<string> { "PathTrigger" });

            a.pistolShell = Shell("PistolShell");
            a.carbineShell = Shell("CarbineShell");
            a.shotgunShell = Shell("ShotgunShell");
            return a;
        }

        private static GameObject ImpactEffect(string name)
        {
            GameObject fx = EngineHost.Prefab(name);
            fx.AddComponent<ParticleSystem>();
            return fx;
        }

        private static GameObject Bullet(string name, int damage, float force, float velocity, float lifeTime, List<ProjectileImpactTypes> impacts)
        {
            GameObject bullet = EngineHost.Prefab(name);
            // The aim skips the player, the execution triggers and the path's triggers.
            int ignored = (1 << Game.PlayerLayer) | (1 << Game.ExecutionLayer) | (1 << 2);
            Build.Add<Projectile>(bullet, "ignoredLayers", ignored, "trail", bullet.AddComponent<TrailRenderer>(), "lifeTime", lifeTime,
                "muzzleVelocity", velocity, "damage", damage, "force", force, "impactTypes", impacts);
            return bullet;
        }

        private static GameObject Shell(string name)
        {
            GameObject shell = EngineHost.Prefab(name);
            shell.AddComponent<MeshRenderer>();
            shell.AddComponent<Rigidbody>();
            // It clinks where it lands; on the Ignore Raycast layer, so that the aim and shots pass it.
            shell.layer = 2;
            Build.Sphere(shell, 0.02f);
            Build.Add<SoundEffect>(shell, "soundEffect", "ShellDrop", "playLocal", true, "playOnCollision", true);
            return shell;
        }

        // The player prefab --------------------------------------------------------------------

        /// <summary>The player prefab of level index.</summary>
        private static GameObject PlayerPrefab(int index, GunAssets assets)
        {
            GameObject root = EngineHost.Prefab("Players");

            // The riding player: the cart puts it on its seat. Its collider is what enemies, thrown
            // debris, grenades and the path's remoted triggers take for the player.
            GameObject player = Build.Obj("Player", root, null, "Player");
            player.layer = Game.PlayerLayer;
            Build.Sphere(player, 0.4f).center = new Vector3(0f, 0.9f, 0f);
            player.AddComponent<Metro2.Player.Player>();

            GameObject head = Build.Obj("Head", player, PlayerHead);
            GameObject cam = Build.Obj("Main Camera", head, null, "MainCamera");
            cam.AddComponent<Camera>();
            cam.AddComponent<AudioListener>();
            // The image effect the level's FSM fades the level in and out with.
            Build.Add<ScreenOverlay>(cam, "intensity", 1f, "texture", Build.Texture("Black"));
            GameObject overlayCanvas = Build.Obj("OverlayCanvas", cam, new Vector3(0f, 0f, 0.3f));
            overlayCanvas.AddComponent<Canvas>();
            Image overlay = Build.Image("Overlay", overlayCanvas.transform);
            Build.Add<ScreenOverlayHandler>(cam,
                "startIntensity", 0f,
                "overlayImage", overlay,
                "comfortModeDeathImage", Build.Sprite("ComfortModeDeath"),
                "fadeCurves", new List<ScreenFadeType>
                {
                    FadeType("FadeIn", "Black", 0f, 1f, 1f, 0f),
                    FadeType("FadeOut", "Black", 0f, 0f, 1f, 1f),
                    FadeType("FadeInFast", "Black", 0f, 1f, 0.3f, 0f),
                    FadeType("FadeOutFast", "Black", 0f, 0f, 0.3f, 1f),
                    FadeType("FadeInOut", "Black", 0f, 0f, 0.5f, 1f, 0.8f, 1f, 1.3f, 0f),
                    FadeType("BloodSplatter", "BloodSplatter", 0f, 0f, 0.1f, 0.8f, 0.8f, 0f),
                    FadeType("BloodSplatter2", "BloodSplatter2", 0f, 0f, 0.2f, 0.6f, 1.2f, 0f)
                });
            // On Gear VR without a remote the head aims: its reticle.
            GameObject touchReticle = Build.Model("TouchReticle", cam, new Vector3(0f, 0f, 2f));

            // The HUD: the ammo count, the crosshairs, the log of pickups and secrets and the
            // message shown while the Daydream controller is away (with a hint to read meanwhile).
            GameObject hud = Build.Obj("HudCanvas", cam, new Vector3(0f, 0f, 1.5f));
            hud.AddComponent<Canvas>();
            Text ammoDisplay = Build.Text("AmmoDisplay", hud.transform);
            Build.Add<LogHandler>(hud, "logText", Build.Text("LogText", hud.transform));
            GameObject controllerMsg = Build.Obj("DaydreamControllerMessage", hud);
            Build.Text("ControllerMessage", controllerMsg.transform);
            Text hint = Build.Text("HintText", controllerMsg.transform);
            Build.Add<HintHandler>(hint.gameObject, "hints", new List<string>
            {
                "Look down to see your weapons.",
                "Shoot the legs to slow an enemy down.",
                "Swipe when an execution is offered.",
                "Grenades hurt you too: keep your distance."
            });
            controllerMsg.SetActive(false);
            GameObject crosshairs = Build.Obj("Crosshairs", hud);
            PistolCrosshair pistolCrosshair = PistolCross(crosshairs);
            Crosshair carbineCrosshair = Build.Add<Crosshair>(CrossObject("CarbineCrosshair", crosshairs));
            ShotgunCrosshair shotgunCrosshair = ShotgunCross(crosshairs);
            GrenadeCrosshair grenadeCrosshair = GrenadeCross(crosshairs);

            // The loadout: the inventory and the hand the Daydream controller turns (its neck and
            // elbow follow the head), with the guns and the pose they pull back to when reloading.
            GameObject neck = Build.Obj("Neck", player, PlayerHead);
            GameObject elbow = Build.Obj("Elbow", neck, PlayerHand - PlayerHead);
            GameObject loadoutObject = Build.Obj("Loadout", player);
            Inventory inventory = Build.Add<Inventory>(loadoutObject,
                "pistol", new WeaponData { type = WeaponTypes.Pistol, magazine = 8, magazineSize = 8, ammo = 8 },
                "carbine", new WeaponData { type = WeaponTypes.Carbine, magazine = 30, magazineSize = 30, ammo = 60 },
                "shotgun", new WeaponData { type = WeaponTypes.Shotgun, magazine = 6, magazineSize = 6, ammo = 12 },
                "grenadelauncher", new WeaponData { type = WeaponTypes.GrenadeLauncher, magazine = 3, magazineSize = 3, ammo = 3 });
            GameObject hand = Build.Obj("Hand", loadoutObject, PlayerHand);
            Build.Add<WeaponMotioncontrol>(hand, "head", cam.transform, "neck", neck.transform, "elbow", elbow.transform,
                "maxDistance", 0.5f, "minDistance", 0.1f, "reposSpeed", 3f);
            Build.Add<WeaponInertia>(hand, "inertia", 10f, "followSpeed", 1f);
            GameObject reloadPose = Build.Obj("ReloadPose", hand, new Vector3(0f, -0.12f, -0.05f));

            Weapon pistol = Gun("Pistol", hand, WeaponTypes.Pistol, pistolCrosshair, assets.pistolBullet, assets.pistolShell, reloadPose,
                "PistolShot", false, 1, 0f, new List<string> { "Magazine" },
                GunController("PistolController", 0.25f, new[] { (0.02f, "AnimShot", (string)null), (0.06f, "AnimSpawnAmmoShell", null) },
                    1.4f, new[] { (0.1f, "AnimPlaySound", "PistolMagOut"), (0.2f, "AnimDisable", "Magazine"), (0.8f, "AnimEnable", "Magazine"),
                        (0.9f, "AnimPlaySound", "PistolMagIn"), (1.1f, "AnimReload", (string)null) }, false));
            Weapon carbine = Gun("Carbine", hand, WeaponTypes.Carbine, carbineCrosshair, assets.carbineBullet, assets.carbineShell, reloadPose,
                "CarbineShot", false, 1, 0f, new List<string> { "Magazine" },
                GunController("CarbineController", 0.12f, new[] { (0.02f, "AnimShot", (string)null), (0.05f, "AnimSpawnAmmoShell", null) },
                    1.8f, new[] { (0.1f, "AnimPlaySound", "CarbineMagOut"), (0.3f, "AnimDisable", "Magazine"), (1.1f, "AnimEnable", "Magazine"),
                        (1.2f, "AnimPlaySound", "CarbineMagIn"), (1.5f, "AnimReload", (string)null) }, false));
            // The shotgun loads one shell at a time and ejects the spent one as it is pumped.
            Weapon shotgun = Gun("Shotgun", hand, WeaponTypes.Shotgun, shotgunCrosshair, assets.shotgunPellet, assets.shotgunShell, reloadPose,
                "ShotgunShot", true, 8, 6f, new List<string> { "Shell" },
                GunController("ShotgunController", 0.8f, new[] { (0.02f, "AnimShot", (string)null), (0.4f, "AnimPlaySound", "ShotgunPump"),
                        (0.5f, "AnimSpawnAmmoShell", null) },
                    0.6f, new[] { (0.1f, "AnimEnable", "Shell"), (0.4f, "AnimPlaySound", "ShotgunShellIn"), (0.45f, "AnimDisable", "Shell"),
                        (0.5f, "AnimReload", (string)null) }, true));
            // The grenade launcher's drum: no shells to eject.
            Weapon launcher = Gun("GrenadeLauncher", hand, WeaponTypes.GrenadeLauncher, grenadeCrosshair, assets.grenade, null, reloadPose,
                "GrenadeLauncherShot", false, 1, 0f, new List<string> { "Drum" },
                GunController("GrenadeLauncherController", 0.6f, new[] { (0.02f, "AnimShot", (string)null) },
                    2f, new[] { (0.2f, "AnimPlaySound", "GrenadeLauncherOpen"), (0.3f, "AnimDisable", "Drum"), (1f, "AnimEnable", "Drum"),
                        (1.1f, "AnimPlaySound", "GrenadeLauncherLoad"), (1.5f, "AnimPlaySound", "GrenadeLauncherClose"), (1.7f, "AnimReload", (string)null) }, false));
            Build.Add<Loadout>(loadoutObject, "pistol", pistol, "carbine", carbine, "shotgun", shotgun, "grenadelauncher", launcher,
                "ammoDisplay", ammoDisplay, "startWeapon", WeaponTypes.Pistol);

            // The controller models: ControllerHandler shows the current controller's set. The
            // Daydream controller's model follows its tracking.
            GameObject gearLeft = Build.Model("GearVrRemoteLeft", hand);
            GameObject gearRight = Build.Model("GearVrRemoteRight", hand);
            GameObject daydreamLeft = Build.Model("DaydreamControllerLeft", loadoutObject, PlayerHand);
            daydreamLeft.AddComponent<TrackedController>();
            GameObject daydreamRight = Build.Model("DaydreamControllerRight", loadoutObject, PlayerHand);
            daydreamRight.AddComponent<TrackedController>();

            // Looking down at it shows the weapons and their ammo.
            GameObject selector = Build.Obj("WeaponSelector", player, new Vector3(0f, 0.75f, 0.3f));
            Build.Sphere(selector, 0.3f);
            GameObject selectorHud = Build.Obj("WeaponHud", selector);
            selectorHud.AddComponent<Canvas>();
            Build.Add<WeaponSelectorHUD>(selector,
                "hud", selectorHud.transform,
                "baseColor", new Color(0.8f, 0.8f, 0.8f, 0.6f),
                "activeColor", new Color(1f, 0.7f, 0.2f, 1f),
                "border", Build.Image("Border", selectorHud.transform),
                "pistolSil", Build.Image("PistolSilhouette", selectorHud.transform),
                "carbineSil", Build.Image("CarbineSilhouette", selectorHud.transform),
                "shotgunSil", Build.Image("ShotgunSilhouette", selectorHud.transform),
                "grenadeSil", Build.Image("GrenadeSilhouette", selectorHud.transform));

            // The execution prompt, shown at the looked-at enemy's execution hook.
            GameObject execution = Build.Obj("ExecutionHUD", player);
            GameObject executionHud = Build.Obj("ExecutionPrompt", execution);
            executionHud.AddComponent<Canvas>();
            Build.Add<ExecutionHUDHandler>(execution,
                "layermask", 1 << Game.ExecutionLayer,
                "deniedColor", new Color(1f, 0.2f, 0.2f, 1f),
                "acceptColor", new Color(0.2f, 1f, 0.2f, 1f),
                "touchSwipeUp", Build.Image("TouchSwipeUp", executionHud.transform),
                "touchSwipeDown", Build.Image("TouchSwipeDown", executionHud.transform),
                "touchSwipeLeft", Build.Image("TouchSwipeLeft", executionHud.transform),
                "touchSwipeRight", Build.Image("TouchSwipeRight", executionHud.transform),
                "contSwipeUp", Build.Image("ControllerSwipeUp", executionHud.transform),
                "contSwipeDown", Build.Image("ControllerSwipeDown", executionHud.transform),
                "contSwipeLeft", Build.Image("ControllerSwipeLeft", executionHud.transform),
                "contSwipeRight", Build.Image("ControllerSwipeRight", executionHud.transform),
                "hudAlpha", 0.5f,
                "executionCooldown", 20f,
                "hud", executionHud);

            GameObject actionPlayer = ActionPlayerRig(root.transform);

            Build.Add<PlayersHandler>(root,
                "touchController", touchReticle,
                "leftController", gearLeft,
                "rightController", gearRight,
                "daydreamLeftController", daydreamLeft,
                "daydreamRightController", daydreamRight,
                "playerObject", player,
                "actionPlayerObject", actionPlayer,
                "inventory", inventory,
                "daydreamControllerMsg", controllerMsg);
            return root;
        }

        private static ScreenFadeType FadeType(string name, string sprite, params float[] curve)
        {
            return new ScreenFadeType { name = name, curve = Build.Curve(curve), texture = Build.Texture(sprite), sprite = Build.Sprite(sprite), affectFlares = !name.StartsWith("Blood") };
        }

        /// <summary>
        /// A gun's animator: holstered until drawn; Idle and Fire show the crosshair; Fire shoots
        /// (AnimShot) and ejects; a full reload by the Reload trigger, or one round at a time while
        /// the Reload bool holds (each loop's AnimReload adds one; the gun clears the bool).
        /// </summary>
        private static AnimatorController GunController(string name, float fire, (float, string, string)[] fireEvents,
            float reload, (float, string, string)[] reloadEvents, bool oneByOne)
        {
            AnimatorController c = new AnimatorController(name, "Holster")
                .State("Draw", 0.5f, "Idle", false, null, (0.1f, "AnimPlaySound", "WeaponDraw"))
                .State("Idle", 0f, null, false, "Crosshair")
                .State("Fire", fire, "Idle", false, "Crosshair", fireEvents)
                .State("Holstering", 0.3f, "Holster", false, null, (0.05f, "AnimPlaySound", "WeaponHolster"))
                .Bool("Draw", true, "Draw", "Holster", "Holstering")
                .Bool("Draw", false, "Holstering", "Idle", "Fire", "Reload", "ReloadEnd", "Draw")
                .Trigger("Fire", "Fire", "Idle");
            if (oneByOne)
            {
                c.State("Reload", reload, null, true, null, reloadEvents)
                    .State("ReloadEnd", 0.5f, "Idle", false, null, (0.2f, "AnimPlaySound", "ShotgunPump"))
                    .Bool("Reload", true, "Reload", "Idle")
                    .Bool("Reload", false, "ReloadEnd", "Reload");
            }
            else
            {
                c.State("Reload", reload, "Idle", false, null, reloadEvents)
                    .Trigger("Reload", "Reload", "Idle");
            }
            return c;
        }

        /// <summary>A gun in the hand: its model and parts, muzzle and flash, shell port, laser and reload motion.</summary>
        private static Weapon Gun(string name, GameObject hand, WeaponTypes type, Crosshair crosshair, GameObject projectile, GameObject shell,
            GameObject reloadPose, string shotSound, bool oneByOne, int pellets, float spread, List<string> parts, AnimatorController controller)
        {
            GameObject gun = Build.Obj(name, hand);
            Build.Model(name + "Model", gun);
            List<WeaponPart> weaponParts = new List<WeaponPart>();
            foreach (string part in parts)
                weaponParts.Add(new WeaponPart { name = part, gameObject = Build.Model(part, gun) });
            GameObject muzzle = Build.Obj("Muzzle", gun, new Vector3(0f, 0f, 0.3f));
            ParticleSystem flash = Build.Obj("MuzzleFlash", muzzle).AddComponent<ParticleSystem>();
            GameObject port = Build.Obj("ShellPort", gun, new Vector3(0.03f, 0.03f, 0.1f));
            Animator animator = gun.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            AudioSource source = gun.AddComponent<AudioSource>();
            LineRenderer laser = gun.AddComponent<LineRenderer>();
            laser.enabled = false;
            Weapon weapon = Build.Add<Weapon>(gun,
                "muzzleFlash", flash,
                "projectile", projectile,
                "shotSound", shotSound,
                "audioSource", source,
                "reloadOneByOne", oneByOne,
                "pelletSpread", spread,
                "type", type,
                "muzzle", muzzle.transform,
                "crosshair", crosshair,
                "weaponParts", weaponParts,
                "emptySound", "EmptyGun",
                "pelletCount", pellets,
                "ammoShellPrefab", shell,
                "ammoShellTransform", shell != null ? port.transform : null,
                "ammoShellThrowForce", new Vector3(1.5f, 1f, 0f),
                "animator", animator);
            Build.Add<ReloadAnimator>(gun, "destination", reloadPose.transform,
                "speedCurve", oneByOne ? Build.Curve(0f, 0.8f, 0.3f, 0.8f) : Build.Curve(0f, 0.6f, 0.7f, 0.6f));
            gun.AddComponent<Lasersight>();
            return weapon;
        }

        private static GameObject CrossObject(string name, GameObject parent)
        {
            GameObject go = Build.Obj(name, parent);
            go.AddComponent<RectTransform>();
            // The centre dot the crosshair FSM shows while the held gun's crosshair is up.
            Image dot = Build.Image("Dot", go.transform);
            dot.color = new Color(1f, 1f, 1f, 0f);
            return go;
        }

        private static RectTransform CrossLine(string name, GameObject parent, Vector2 position, Vector2 size)
        {
            Image line = Build.Image(name, parent.transform);
            RectTransform rect = line.GetComponent<RectTransform>();
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return rect;
        }

        private static PistolCrosshair PistolCross(GameObject parent)
        {
            GameObject go = CrossObject("PistolCrosshair", parent);
            return Build.Add<PistolCrosshair>(go,
                "crosshairLineUp", CrossLine("LineUp", go, new Vector2(0f, 10f), new Vector2(2f, 8f)),
                "crosshairLineDown", CrossLine("LineDown", go, new Vector2(0f, -10f), new Vector2(2f, 8f)),
                "crosshairLineLeft", CrossLine("LineLeft", go, new Vector2(-10f, 0f), new Vector2(8f, 2f)),
                "crosshairLineRight", CrossLine("LineRight", go, new Vector2(10f, 0f), new Vector2(8f, 2f)),
                "maxSize", 60f);
        }

        private static ShotgunCrosshair ShotgunCross(GameObject parent)
        {
            GameObject go = CrossObject("ShotgunCrosshair", parent);
            return Build.Add<ShotgunCrosshair>(go, "crosshair", CrossLine("Circle", go, Vector2.zero, new Vector2(30f, 30f)), "maxSize", 100f);
        }

        private static GrenadeCrosshair GrenadeCross(GameObject parent)
        {
            GameObject go = CrossObject("GrenadeCrosshair", parent);
            return Build.Add<GrenadeCrosshair>(go,
                "crosshairLineLeft", CrossLine("LineLeft", go, new Vector2(-12f, 0f), new Vector2(2f, 16f)),
                "crosshairLineRight", CrossLine("LineRight", go, new Vector2(12f, 0f), new Vector2(2f, 16f)),
                "maxSize", 60f);
        }
    }
}
