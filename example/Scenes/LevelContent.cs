// The levels' content, as the level scene files hold it: the enemies and level objects of each
// level placed along the cart's path (x = 0, +Z, from z = 0), and the action player that plays the
// kill sequences and the executions. The enemies themselves are in Enemies.cs.
using System.Collections.Generic;
using Metro2.Enemies;
using Metro2.Level;
using Metro2.Player;
using UnityEngine;
using UnityEngine.AI;

namespace Metro2.Example
{
    public static partial class Scenes
    {
        /// <summary>Every audio bank unit and voiceover the content plays.</summary>
        internal static readonly string[] ContentSounds =
        {
            // voiceovers
            "AttackCyborg", "DestroyCyborg", "AttackZombie", "KillZombie", "Headshot", "HeartExecution", "BrainExecution",
            // enemies (the engine sounds loop)
            "DogEngine", "DogBark", "DogJump", "ZombieGroan", "ZombieAttack", "ZombieDeath", "KollieEngine", "KollieRoar",
            "KollieThrow", "SpiderEngine", "SpiderHiss", "SpiderJump", "SpiderLand", "DuckRotor",
            // level objects and effects
            "EnemyExplosion", "DebrisExplosion", "CrateBreak", "TargetHit", "BarrelExplosion", "TrapExplosion", "Lightning",
            "SecretFound", "MetalBreak", "TunnelWind", "GeneratorHum", "DistantRumble",
            // kill sequences and executions (AnimPlaySound)
            "DogBite", "DogYelp", "KollieSmash", "SpiderBite", "ZombieBite", "DebrisHit", "ExecutionStab", "ExecutionSlash",
            "ExecutionTear", "ExecutionHeart", "ExecutionBrain"
        };

        /// <summary>The units among ContentSounds that loop (played with AudioHandler.Play).</summary>
        internal static readonly string[] ContentLoops =
        {
            "DogEngine", "ZombieGroan", "KollieEngine", "SpiderEngine", "DuckRotor", "Lightning", "TunnelWind", "GeneratorHum"
        };

        /// <summary>Every enemy and level object of level index (0 = Level1, 1 = Level2).</summary>
        internal static void LevelContent(int index, Transform root)
        {
            float end = index == 0 ? 60f : 80f;
            // The tunnel floor the enemies align to (the physics stand-in has spheres only: a huge
            // one whose top is the floor at y = 0).
            GameObject floor = Build.Obj("TunnelFloor", root, new Vector3(0f, -20000f, end / 2f), "Nav");
            Build.Sphere(floor, 20000f);
            // The scene's baked light probes, one every 10 m along the path.
            Vector3[] probes = new Vector3[(int)(end / 10f) + 1];
            for (int i = 0; i < probes.Length; i++)
                probes[i] = new Vector3(0f, 1.5f, i * 10f);
            LightmapSettings.lightProbes = new LightProbes(probes);
            if (index == 0)
                Level1Content(root);
            else
                Level2Content(root);
        }

        private static void Level1Content(Transform root)
        {
            // The first shots: three targets, then the shotgun's crate.
            Target(root, "ShootingTarget1", new Vector3(-3f, 1.5f, 14f));
            Target(root, "ShootingTarget2", new Vector3(3f, 1.5f, 14f));
            Target(root, "ShootingTarget3", new Vector3(-1.5f, 2.6f, 17f));
            GameObject crate = Build.Model("ShotgunCrate", root, new Vector3(3f, 0.4f, 20f));
            crate.tag = "Wood";
            Build.Sphere(crate, 0.4f);
            Build.Add<AmmoCrate>(crate, "type", WeaponTypes.Shotgun, "amount", 8, "destructionEffect", CrateDebris());

            // A zombie by two barrels, on its patrol route.
            GameObject waypoints = Build.Obj("Waypoints", root);
            waypoints.AddComponent<WaypointHandler>();
            Build.Add<Waypoint>(Build.Obj("ZombieWaypoint1", waypoints, new Vector3(-4f, 0f, 30f)), "waypointTag", "Level1Zombie");
            Build.Add<Waypoint>(Build.Obj("ZombieWaypoint2", waypoints, new Vector3(-2f, 0f, 27f)), "waypointTag", "Level1Zombie");
            GameObject zombie = Enemy("Zombie", root, new Vector3(-4f, 0f, 34f));
            Build.Set(zombie.GetComponent<Metro2.Enemies.Enemy>(), "startState", EnemyStates.Patrol, "waypointTag", "Level1Zombie", "chaseWithWalk", true);
            Barrel(root, "Barrel1", new Vector3(-5f, 0.5f, 31.5f));
            Barrel(root, "Barrel2", new Vector3(-5.8f, 0.5f, 32.3f));

            // A dog at the end of the line, on the far side of the rail trench, which it jumps.
            GameObject dog = Enemy("Dog", root, new Vector3(5f, 0f, 58f));
            Build.Set(dog.GetComponent<Metro2.Enemies.Enemy>(), "startState", EnemyStates.Chase);
            Link(root, "TrenchJump", new Vector3(5f, 0f, 58f), new Vector3(2.5f, 0f, 54f));

            Safe(root, new Vector3(-7f, 1f, 40f), "level1_safe");
            Lights(root, new Vector3(-6f, 3.2f, 25f), new Vector3(6f, 3.2f, 50f));
            Ambience(root, "TunnelWind", new Vector3(0f, 2f, 30f));
            GameObject fan = Build.Obj("VentFan", root, new Vector3(7f, 3f, 35f));
            AudioSource fanSource = fan.AddComponent<AudioSource>();
            fanSource.clip = Build.Clip("VentFan", 8f);
            fanSource.loop = true;
            fan.AddComponent<RandomSoundStart>();
            // A train rumbling past in a far tunnel, every 15 s.
            GameObject train = Build.Obj("DistantTrain", root, new Vector3(-9f, 2f, 45f));
            train.AddComponent<AudioSource>();
            Build.Add<SoundEffect>(train, "soundEffect", "DistantRumble", "repeateTime", 15f);
        }

        private static void Level2Content(Transform root)
        {
            // A drone comes out of a vent in the wall and lands on its start point.
            GameObject duck = Enemy("Duck", root, new Vector3(7f, 3f, 32f));
            GameObject duckStart = Build.Obj("DuckStart", root, new Vector3(5f, 0f, 28f));
            Build.Set(duck.GetComponent<Metro2.Enemies.Enemy>(), "startState", EnemyStates.Chase, "startPosition", duckStart.transform);

            // A lightning trap across the track, set off by the player passing its trigger; its
            // emitter on the wall can be shot while highlighted.
            GameObject trap = Build.Obj("LightningTrap", root, new Vector3(3.8f, 2.2f, 45f), "Metal");
            Build.Sphere(trap, 0.4f);
            trap.AddComponent<AudioSource>();
            GameObject emitter = Build.Model("TrapEmitter", trap.transform);
            GameObject highlight = Build.Model("TrapHighlight", trap.transform);
            GameObject lightning = Build.Obj("Lightning", trap, new Vector3(-3.8f, -1.2f, 0f));
            Build.Add<LightningTrap>(trap, "explosion", Effect("TrapExplosion", "TrapExplosion", 0.3f), "destroyable", true,
                "soundEffect", "Lightning", "trap", emitter, "highlight", highlight, "lightning", lightning.AddComponent<ParticleSystem>(),
                "playOnStart", true);
            GameObject trigger = Build.Obj("LightningTrigger", root, new Vector3(0f, 1f, 45f));
            Build.Sphere(trigger, 1f, true);
            Build.Add<RemotedTrigger>(trigger, "messageList", new List<GameObject> { trap }, "tags", new List<string> { "Player" });
            GameObject highlights = Build.Obj("HighlightEffect", root);
            Build.Add<HighlightEffect>(highlights, "highlightedMaterials", new List<HighlightedMaterial>
            {
                new HighlightedMaterial { material = Build.Material("TrapHighlight"), alphaCurve = Build.Curve(0f, 0.2f, 0.5f, 1f, 1f, 0.2f), relatedObjects = new List<GameObject> { highlight } }
            });

            // A spider on the ceiling, which drops to the floor over a link.
            GameObject spider = Enemy("Spider", root, new Vector3(5f, 0f, 58f));
            Build.Set(spider.GetComponent<Metro2.Enemies.Enemy>(), "startState", EnemyStates.Chase, "onCeil", true);
            Link(root, "SpiderDrop", new Vector3(5f, 0f, 58f), new Vector3(3.2f, 0f, 54f));

            // A kollie holding debris to throw from 15 to 30 m.
            GameObject kollie = Enemy("Kollie", root, new Vector3(-3f, 0f, 72f));
            Build.Set(kollie.GetComponent<Metro2.Enemies.Enemy>(), "startState", EnemyStates.Chase);

            Safe(root, new Vector3(7f, 1f, 64f), "level2_safe");

            // The wrecked train's head at the end of the line: two lamps to shoot out, the right one
            // behind an armour plate that passes its hits on.
            GameObject boss = Build.Obj("MetroBoss", root, new Vector3(0f, 0f, 79f));
            Build.Model("BossHull", boss.transform);
            BossPart(boss, "LeftLamp", new Vector3(-2.2f, 2.4f, 0f), false);
            BossPart(boss, "RightLamp", new Vector3(2.2f, 2.4f, 0f), true);

            Lights(root, new Vector3(6f, 3.2f, 35f), new Vector3(-6f, 3.2f, 65f));
            Ambience(root, "GeneratorHum", new Vector3(-6f, 1f, 50f));
        }

        private static void Target(Transform root, string name, Vector3 position)
        {
            GameObject target = Build.Model(name, root, position);
            target.tag = "Wood";
            Build.Sphere(target, 0.3f);
            Build.Add<ShootingTarget>(target, "destructionEffect", Effect("TargetShatter", "TargetHit", 0f));
        }

        /// <summary>The broken crate: its sound and three planks pushed apart.</summary>
        private static GameObject CrateDebris()
        {
            return Asset("CrateDebris", () =>
            {
                GameObject debris = EngineHost.Prefab("CrateDebris");
                Build.Add<SoundEffect>(debris, "soundEffect", "CrateBreak", "playLocal", true);
                for (int i = 0; i < 3; i++)
                {
                    GameObject plank = Build.Model("Plank" + (i + 1), debris.transform);
                    plank.AddComponent<Rigidbody>();
                    Build.Add<AddForce>(plank, "mode", ForceMode.Impulse, "force", new Vector3(i - 1f, 3f, 0.5f), "torque", new Vector3(2f, i, 0f));
                }
                return debris;
            });
        }

        /// <summary>An explosive barrel: its model takes the hits (ImpactTransmitter), the blast grows on the barrel itself.</summary>
        private static void Barrel(Transform root, string name, Vector3 position)
        {
            GameObject barrel = Build.Obj(name, root, position, "Metal");
            barrel.AddComponent<AudioSource>();
            SphereCollider blast = Build.Sphere(barrel, 0.5f, true);
            GameObject model = Build.Model(name + "Model", barrel.transform);
            model.tag = "Metal";
            Build.Sphere(model, 0.45f);
            Build.Add<ImpactTransmitter>(model, "target", barrel);
            Build.Add<ExplosiveObject>(barrel, "damage", 100, "force", 10f, "range", 3f, "explosionLifetime", 3f, "explosionSpeed", 3f,
                "explosionEffect", Effect("BarrelExplosion", null, 0.4f), "explosionAudioEffect", "BarrelExplosion",
                "sphereCollider", blast, "explosiveObjects", new List<GameObject> { model });
        }

        private static void Link(Transform root, string name, Vector3 start, Vector3 end)
        {
            GameObject link = Build.Obj(name, root, start);
            Build.Add<OffMeshLink>(link, "startTransform", link.transform, "endTransform", Build.Obj(name + "End", root, end).transform);
        }

        /// <summary>The level's secret: a wall safe that opens when shot and shows the letter inside.</summary>
        private static void Safe(Transform root, Vector3 position, string preference)
        {
            GameObject safe = Build.Model("Safe", root, position);
            safe.tag = "Metal";
            Build.Sphere(safe, 0.4f);
            AudioSource source = safe.AddComponent<AudioSource>();
            Animator animator = safe.AddComponent<Animator>();
            animator.runtimeAnimatorController = new AnimatorController("SafeController", "Closed").State("Open", 1f).Trigger("Secret", "Open", "Closed");
            GameObject locked = Build.Model("SafeLock", safe.transform, new Vector3(0f, 0f, 0.3f));
            GameObject letter = Build.Model("Letter", safe.transform);
            letter.SetActive(false);
            Build.Add<SpawnParticleEffect>(letter, "particleEffect", Effect("Glint", null, 0f), "lifeTime", 2f);
            Build.Add<LevelSecret>(safe, "animatorTrigger", "Secret", "secretMsg", "Secret found: a letter", "animator", animator,
                "ppVarName", preference, "soundEffect", "SecretFound", "secretObject", letter, "disableObject", locked, "audioSource", source);
        }

        private static void BossPart(GameObject boss, string name, Vector3 position, bool armoured)
        {
            GameObject part = Build.Obj(name, boss, position, "Metal");
            GameObject intact = Build.Model(name + "Intact", part.transform);
            GameObject destroyed = Build.Model(name + "Destroyed", part.transform);
            destroyed.SetActive(false);
            Build.Add<SoundEffect>(destroyed, "soundEffect", "MetalBreak", "playLocal", true);
            Build.Add<SpawnParticleEffect>(destroyed, "particleEffect", Effect("Sparks", null, 0f), "lifeTime", 1f);
            if (armoured)
            {
                GameObject armour = Build.Model(name + "Armour", intact.transform, new Vector3(0f, 0f, -0.3f));
                armour.tag = "Metal";
                Build.Sphere(armour, 0.6f);
                Build.Add<ImpactTransmitter>(armour, "target", part);
            }
            else
                Build.Sphere(part, 0.5f);
            Build.Add<MetroBossPart>(part, "hp", 60, "intactPart", intact, "destroyedPart", destroyed);
        }

        /// <summary>Two lamps (the first flickers as it comes on) and the light probes lit from them.</summary>
        private static void Lights(Transform root, Vector3 first, Vector3 second)
        {
            Color warm = new Color(1f, 0.8f, 0.55f, 1f);
            GameObject lamp1 = Build.Obj("Lamp1", root, first);
            Light light1 = Build.Add<Light>(lamp1, "intensity", 1.2f, "range", 10f, "color", warm);
            Build.Add<LightAnimator>(lamp1, "curve", Build.Curve(0f, 0f, 0.1f, 1.2f, 0.2f, 0.1f, 0.35f, 1.2f, 0.45f, 0.3f, 0.6f, 1.2f));
            GameObject lamp2 = Build.Obj("Lamp2", root, second);
            Light light2 = Build.Add<Light>(lamp2, "intensity", 1f, "range", 10f, "color", warm);
            GameObject footLight = Build.Obj("FootLight", root, new Vector3(0f, 0.2f, 12f));
            Build.Add<LightProbeControl>(Build.Obj("LightProbeControl", root), "ambient", new Color(0.08f, 0.08f, 0.1f, 1f),
                "rangeMp", 1f, "intensityMp", 1f, "footLight", footLight.transform, "footLightIntensity", 0.4f, "footLightRange", 3f,
                "footLightColor", warm, "lights", new List<Light> { light1, light2 });
        }

        private static void Ambience(Transform root, string sound, Vector3 position)
        {
            GameObject ambience = Build.Obj("Ambience", root, position);
            ambience.AddComponent<AudioSource>();
            Build.Add<PlaySound>(ambience, "soundEffect", sound, "playOnStart", true);
        }

        // The action player -------------------------------------------------------------------

        /// <summary>The action player as it stands in a level: its head and camera, the kill sequences and the executions.</summary>
        internal static GameObject ActionPlayerRig(Transform parent)
        {
            GameObject rig = Build.Obj("ActionPlayer", parent);
            rig.layer = Game.PlayerLayer;
            GameObject head = Build.Obj("ActionHead", rig, new Vector3(0f, 1.6f, 0f));
            // The main camera while the action player is on (the head tracking turns it then).
            GameObject cam = Build.Obj("ActionCamera", head, null, "MainCamera");
            cam.AddComponent<Camera>();
            cam.AddComponent<AudioListener>();
            GameObject canvas = Build.Obj("ActionOverlay", cam);
            canvas.AddComponent<Canvas>();
            UnityEngine.UI.Image overlay = Build.Image("OverlayImage", canvas.transform);
            Build.Add<ScreenOverlayHandler>(cam, "startIntensity", 0f, "overlayImage", overlay, "comfortModeDeathImage", Build.Sprite("ComfortModeDeath"),
                "fadeCurves", new List<ScreenFadeType>
                {
                    FadeType("FadeOutFast", "Black", 0f, 0f, 0.3f, 1f),
                    FadeType("FadeInFast", "Black", 0f, 1f, 0.3f, 0f),
                    FadeType("FadeOut", "Black", 0f, 0f, 1f, 1f),
                    FadeType("FadeIn", "Black", 0f, 1f, 1f, 0f),
                    FadeType("BloodSplatter", "BloodSplatter", 0f, 0f, 0.1f, 0.8f, 0.8f, 0f),
                    FadeType("BloodSplatter2", "BloodSplatter2", 0f, 0f, 0.2f, 0.6f, 1.2f, 0f),
                    FadeType("DeathRed", "BloodSplatter", 0f, 0f, 1.5f, 1f),
                    FadeType("DeathBlack", "Black", 0f, 0f, 1f, 1f),
                    FadeType("DeathWhite", "White", 0f, 0f, 1f, 1f)
                });

            Transform actions = Build.Obj("Actions", rig).transform;
            List<GameObject> highlights = new List<GameObject>();
            List<ActionSetup> setups = new List<ActionSetup>
            {
                // Kills: the enemy reached the player. In the dog's, looking away from it while
                // the highlight shows (before AnimNoInt) lets the player escape.
                Sequence(actions, highlights, "DogKill", "Dog", "Bitten", 2.8f, new[]
                {
                    (0.1f, "AnimPlaySound", "DogBark"), (1.2f, "AnimNoInt", null), (1.4f, "AnimAttachCamera", "CameraHook"),
                    (1.45f, "AnimDisable", "PlayerGun"), (1.5f, "AnimPlaySound", "DogBite"), (1.6f, "AnimEnable", "Blood"),
                    (2.6f, "AnimPlayerKilled", null)
                }, 1.4f, new[] { (0.2f, "AnimPlaySound", "DogYelp"), (1f, "AnimEnemyKilled", (string)null) }),
                Sequence(actions, highlights, "KollieKill", "Kollie", "Crushed", 2.6f, new[]
                {
                    (0.2f, "AnimPlaySound", "KollieRoar"), (1f, "AnimAttachCamera", "CameraHook"), (1.1f, "AnimDisable", "PlayerGun"),
                    (1.3f, "AnimPlaySound", "KollieSmash"), (1.35f, "AnimEnable", "Blood"), (2.4f, "AnimPlayerKilled", (string)null)
                }),
                Sequence(actions, highlights, "SpiderKill", "Spider", "Bitten", 2.4f, new[]
                {
                    (0.2f, "AnimPlaySound", "SpiderHiss"), (0.9f, "AnimAttachCamera", "CameraHook"), (1f, "AnimDisable", "PlayerGun"),
                    (1.1f, "AnimPlaySound", "SpiderBite"), (1.2f, "AnimEnable", "Blood"), (2.2f, "AnimPlayerKilled", (string)null)
                }),
                Sequence(actions, highlights, "MaleZombieKill", "Zombie", "Bitten", 2.7f, new[]
                {
                    (0.2f, "AnimPlaySound", "ZombieAttack"), (0.8f, "AnimAttachCamera", "CameraHook"), (0.9f, "AnimDisable", "PlayerGun"),
                    (1f, "AnimPlaySound", "ZombieBite"), (1.1f, "AnimEnable", "BloodSlow"), (2.5f, "AnimPlayerKilled", (string)null)
                }),
                // Debris, blasts and lightning: the player is thrown through the air.
                Sequence(actions, highlights, "DebrisKill", null, "Blast", 2f, new[]
                {
                    (0.05f, "AnimPlaySound", "DebrisHit"), (0.6f, "AnimEnable", "Blood"), (1.8f, "AnimPlayerKilled", (string)null)
                }),
                // Executions: the player kills the enemy and gets control back.
                Execution(actions, highlights, "DogExecution1", "Dog", "ExecutionStab"),
                Execution(actions, highlights, "DogExecution2", "Dog", "ExecutionSlash"),
                Execution(actions, highlights, "KollieExecution1", "Kollie", "ExecutionTear"),
                Execution(actions, highlights, "KollieExecution2", "Kollie", "ExecutionTear"),
                Execution(actions, highlights, "KollieExecution3", "Kollie", "ExecutionHeart"),
                Execution(actions, highlights, "SpiderExecution1", "Spider", "ExecutionStab"),
                Execution(actions, highlights, "MaleZombieExecution1", "Zombie", "ExecutionSlash"),
                Execution(actions, highlights, "MaleZombieExecution2", "Zombie", "ExecutionBrain")
            };
            Build.Add<ActionPlayer>(rig, "actionSetups", setups, "deathMethods", new List<PlayerDeathMethod>
            {
                new PlayerDeathMethod { name = "Bitten", time = 1.5f, screenFadeType = "DeathRed" },
                new PlayerDeathMethod { name = "Crushed", time = 1f, screenFadeType = "DeathBlack" },
                new PlayerDeathMethod { name = "Blast", time = 1f, screenFadeType = "DeathWhite" }
            });
            Build.Add<HighlightEffect>(rig, "highlightedMaterials", new List<HighlightedMaterial>
            {
                new HighlightedMaterial { material = Build.Material("ActionHighlight"), alphaCurve = Build.Curve(0f, 0.3f, 0.4f, 1f, 0.8f, 0.3f), relatedObjects = highlights }
            });
            return rig;
        }

        // The body parts (and their phase count) of each enemy kind's model in the sequences, as
        // in the enemy's damage model.
        private static readonly Dictionary<string, (string part, int phases)[]> ActionModels = new Dictionary<string, (string, int)[]>
        {
            { "Dog", new[] { ("Head", 2), ("Body", 2), ("FrontLegs", 1), ("RearLegs", 1) } },
            { "Zombie", new[] { ("Head", 2), ("Torso", 2), ("LeftArm", 1), ("RightArm", 1) } },
            { "Kollie", new[] { ("Head", 2), ("Torso", 2), ("LeftArm", 1), ("RightArm", 1), ("LeftLeg", 1), ("RightLeg", 1) } },
            { "Spider", new[] { ("Head", 1), ("Body", 2), ("Legs", 1) } }
        };

        private static ActionSetup Execution(Transform actions, List<GameObject> highlights, string name, string kind, string sound)
        {
            return Sequence(actions, highlights, name, kind, "", 2f, new[]
            {
                (0.4f, "AnimPlaySound", sound), (0.6f, "AnimEnable", "Blood"), (1.8f, "AnimEnemyKilled", (string)null)
            });
        }

        /// <summary>
        /// One sequence: its camera holder, the enemy's model (an ActionEnemy with its animator, or
        /// the debris one for kind null) and its elements. The animator's trigger (a bool for the
        /// debris) named after the sequence starts it; an escape, if any, follows the Int trigger.
        /// </summary>
        private static ActionSetup Sequence(Transform actions, List<GameObject> highlights, string name, string kind, string deathMethod,
            float length, (float, string, string)[] events, float escapeLength = 0f, (float, string, string)[] escape = null)
        {
            bool killsPlayer = deathMethod != "";
            bool intPossible = escape != null;
            GameObject setup = Build.Obj(name, actions);
            GameObject model = Build.Obj(name + "Enemy", setup, kind == null ? Vector3.zero : new Vector3(0f, 0f, -1.2f));
            model.layer = Game.PlayerLayer;
            GameObject holder;
            if (kind == null)
            {
                // Thrown through the air: the camera rides the tumbling model.
                holder = Build.Obj("CameraHolder", model, new Vector3(0f, 0f, 0f));
            }
            else
            {
                // Facing the enemy, which came from the front (the rig takes the enemy's facing).
                holder = Build.Obj("CameraHolder", setup, new Vector3(0f, 1.6f, 0f));
                holder.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            }

            AnimatorController controller = new AnimatorController(name + "Controller", "Idle")
                .State(name, length, killsPlayer ? null : "Idle", false, null, events);
            if (kind == null)
                controller.Bool(name, true, name, "Idle");
            else
                controller.Trigger(name, name, "Idle");
            if (intPossible)
                controller.State(name + "Escape", escapeLength, "Idle", false, null, escape).Trigger(name + "Int", name + "Escape", name);
            Animator animator = model.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            AudioSource source = model.AddComponent<AudioSource>();
            // What the player's view has to leave for the escape: the enemy leaping at the face.
            SphereCollider sphere = Build.Sphere(model, 0.5f);
            sphere.center = new Vector3(0f, 1.4f, 0f);

            List<ActionElement> elements = new List<ActionElement>
            {
                Element("Blood", "Blood", false, Build.Model("Blood", setup.transform, new Vector3(0f, 1.5f, -0.5f))),
                Element("BloodSlow", "BloodSlow", false, Build.Model("BloodSlow", setup.transform, new Vector3(0f, 1.5f, -0.5f))),
                Element("CameraHook", "", true, Build.Obj("CameraHook", model, new Vector3(0f, 1.2f, 0.6f))),
                // The player's gun, knocked away in the kills.
                Element("PlayerGun", "", true, Build.Model("PlayerGun", setup.transform, new Vector3(0.2f, 1.3f, -0.4f)))
            };
            if (intPossible)
            {
                GameObject highlight = Build.Model("Highlight", setup.transform, new Vector3(1.2f, 1.4f, 0f));
                highlights.Add(highlight);
                elements.Add(Element("Highlight", "Highlighted", true, highlight));
            }

            ActionEnemy enemy;
            if (kind == null)
                enemy = Build.Add<ActionEnemyDebris>(model, "intPossible", false, "audioSource", source, "explosion", EnemyExplosion());
            else
            {
                List<ActionEnemyBodyPart> parts = new List<ActionEnemyBodyPart>();
                foreach (var part in ActionModels[kind])
                {
                    GameObject bone = Build.Obj(part.part, model);
                    List<GameObject> phases = new List<GameObject>();
                    for (int i = 0; i < part.phases; i++)
                        phases.Add(Build.Model(part.part + (i == 0 ? "Intact" : "Damaged" + i), bone.transform));
                    parts.Add(new ActionEnemyBodyPart { name = part.part, phases = phases });
                }
                enemy = Build.Add<ActionEnemy>(model, "intPossible", intPossible, "audioSource", source, "explosion", EnemyExplosion(), "bodyParts", parts);
            }

            return new ActionSetup
            {
                actionName = name,
                animStart = name,
                animInt = intPossible ? name + "Int" : "",
                intPossible = intPossible,
                deathMethod = deathMethod,
                cameraHolder = holder.transform,
                enemy = enemy,
                setupElements = elements
            };
        }

        private static ActionElement Element(string name, string tag, bool defaultState, GameObject go)
        {
            go.SetActive(defaultState);
            return new ActionElement { name = name, tag = tag, defaultState = defaultState, gameObject = go };
        }
    }
}
