// The two levels, as their scene files hold them: the devices, the platform and the scene-wide
// services; the LevelManager and the PlayerSpawner with the player prefab (Player.cs); the cart on
// its PathNode path along +Z with a rail switch; the level's FSM and the other FSMs of the scene
// (the enemy chain's, the tutorial's in Level1, the crosshair's, a trolley's); the enemy chain, the
// completion prompt at the end of the line, and the content (LevelContent.cs).
//
// Level1 starts the progression data and goes on to Level2, which restores the weapons from it
// (the menu and the completed and failed screens destroy that data, so it is kept only when Level2
// follows Level1 directly); Level2 ends in the completed screen. Played on its own, Level2 starts
// mission 2 and so its own record.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Metro2.Controller;
using Metro2.Level;
using Metro2.Player;
using UnityEngine;
using UnityEngine.UI;

namespace Metro2.Example
{
    public static partial class Scenes
    {
        // Where each level's path ends (nodes every 10 m from z = 0).
        private static readonly float[] LevelEnds = { 60f, 80f };

        // The LevelSecrets LevelContent places in each level (a wall safe in each).
        private static readonly int[] LevelSecretCounts = { 1, 1 };

        // The enemy chain of each level, in the tunnel ahead of the end of the line: woken one after
        // another (each once the one before is gone) from when the cart passes "Ambush", 20 m
        // before the end.
        private static readonly (string kind, Vector3 position)[][] AmbushEnemies =
        {
            new[] { ("Zombie", new Vector3(-4f, 0f, 68f)), ("Zombie", new Vector3(4f, 0f, 70f)) },
            new[] { ("Dog", new Vector3(-4f, 0f, 92f)), ("Zombie", new Vector3(4f, 0f, 90f)) }
        };

        // Every voiceover the code plays (AudioHandler.PlayVoiceover).
        private static readonly string[] Voiceovers =
        {
            "Spawn", "Reload", "GrenadeLaunch", "GrenadeLauncherPickup", "AttackCyborg", "DestroyCyborg", "AttackZombie", "KillZombie",
            "Headshot", "HeartExecution", "BrainExecution"
        };

        // The audio bank units the player, the guns and the level's FSMs play (the music is added per level).
        private static readonly string[] LevelSounds =
        {
            "PistolShot", "CarbineShot", "ShotgunShot", "GrenadeLauncherShot", "EmptyGun", "WeaponDraw", "WeaponHolster",
            "PistolMagOut", "PistolMagIn", "CarbineMagOut", "CarbineMagIn", "ShotgunPump", "ShotgunShellIn",
            "GrenadeLauncherOpen", "GrenadeLauncherLoad", "GrenadeLauncherClose", "GrenadeExplosion",
            "ImpactFlesh", "ImpactMetal", "ImpactWood", "ImpactConcrete", "TutorialComplete", "ShellDrop"
        };

        private static void Level(int index)
        {
            float end = LevelEnds[index];
            string music = Levels[index] + "Music";

            // The devices and the platform first, so that their Updates run before the level's.
            GameObject daydream = Build.Obj("DaydreamController");
            daydream.AddComponent<DaydreamController>();
            Build.Obj("GearVrController").AddComponent<GearVrController>();
            Build.Obj("TouchController").AddComponent<TouchController>();
            Build.Add<PlatformSettings>(Build.Obj("PlatformSettings"),
                "daydreamGameObjects", new List<GameObject> { daydream },
                "gearvrGameObjects", new List<GameObject>());
            Build.Obj("GlobalEventsAndFlags").AddComponent<GlobalEventsAndFlags>();
            Build.Obj("SceneSettings").AddComponent<SceneSettings>();
            GameObject dust = Build.Obj("TunnelDust", (Transform)null, new Vector3(0f, 2f, end / 2f));
            dust.AddComponent<ParticleSystem>();
            Build.Add<GraphicsQualityControl>(Build.Obj("GraphicsQualityControl"), "highQualityObjects", new List<GameObject> { dust });
            ControllerHandler controllerHandler = Build.Obj("ControllerHandler").AddComponent<ControllerHandler>();

            GameObject audio = Build.Obj("AudioHandler");
            AudioSource globalSource = audio.AddComponent<AudioSource>();
            AudioSource musicSource = Build.Obj("Music", audio).AddComponent<AudioSource>();
            GameObject localSource = EngineHost.Prefab("LocalAudioSource");
            localSource.AddComponent<AudioSource>();
            Build.Add<AudioHandler>(audio,
                "localAudioSourcePrefab", localSource,
                "globalAudioSource", globalSource,
                "audioBankScriptableObject", LevelAudioBank(index, musicSource),
                "disableVoiceover", false);

            // The pools: the guns' projectiles and shells, the impacts and the local sound sources.
            // Far above the tunnel: each pooled copy is enabled once as it is made.
            GunAssets guns = MakeGunAssets();
            List<ObjectPool> pools = new List<ObjectPool>();
            foreach (GameObject prefab in guns.All())
                pools.Add(new ObjectPool { prefab = prefab, count = prefab == guns.shotgunPellet ? 32 : 12 });
            pools.Add(new ObjectPool { prefab = localSource, count = 8 });
            Build.Add<PoolManager>(Build.Obj("PoolManager", (Transform)null, new Vector3(0f, 100f, -100f)), "pool", pools, "disablePool", false);
            Build.Add<ProjectileImpactSpawner>(Build.Obj("ProjectileImpactSpawner"), "effectCooldown", 0.8f, "effectCount", 3);
            Build.Add<UIEffectsHandler>(Build.Obj("UIEffectsHandler"), "fadeTypes", new List<UIFadeTypes>
            {
                new UIFadeTypes { name = "HintFadeIn", curve = Build.Curve(0f, 0f, 0.5f, 1f) },
                new UIFadeTypes { name = "HintFadeOut", curve = Build.Curve(0f, 1f, 0.5f, 0f) }
            });
            Build.Obj("DelayedMethodCaller").AddComponent<DelayedMethodCaller>();
            Build.Obj("FIFO_SCH").AddComponent<FIFO_SCH>();

            // The level manager, and the spawner that makes the player and initialises both. Level2
            // restores the record Level1 kept; played on its own it starts one.
            GameObject progression = EngineHost.Prefab("LevelProgressionData");
            Build.Add<LevelProgressionData>(progression, "hideHUD", false);
            LevelManager manager = Build.Add<LevelManager>(Build.Obj("LevelManager"),
                "currentLevel", Levels[index],
                "nextLevel", index + 1 < Levels.Length ? Levels[index + 1] : Completed,
                "failScene", Failed,
                "menuScene", Menu,
                "clearWeapons", false,
                "createProgressionData", index == 0 || Object.FindObjectOfType<LevelProgressionData>() == null,
                "progressionData", progression,
                "fadeMaterial", Build.Material("ScreenFade"),
                "forceDisableWeaponHandling", false);
            Build.Add<PlayerSpawner>(Build.Obj("PlayerSpawner"),
                "playerPrefab", PlayerPrefab(index, guns),
                "levelManager", manager,
                "controllerHandler", controllerHandler);

            // The scene's FSMs (what their states do is set up below, once their objects exist).
            PlayMakerFSM levelFsm = Build.Obj("LevelFSM").AddComponent<PlayMakerFSM>();
            FsmString trigger = levelFsm.FsmVariables.Add(new FsmString { Name = "Trigger", Value = "" });

            // The path: a node every 10 m; the switch at node 2 sends the cart either on to node 3
            // or onto the side track, which rejoins at node 4.
            Transform path = Build.Obj("Path").transform;
            PathNode[] nodes = new PathNode[(int)(end / 10f) + 1];
            for (int i = 0; i < nodes.Length; i++)
                nodes[i] = Node(path, "Node" + i, new Vector3(0f, 0f, i * 10f));
            for (int i = 0; i + 1 < nodes.Length; i++)
                nodes[i].nextNode = nodes[i + 1];
            PathNode branch = Node(path, "Node3Branch", new Vector3(2.5f, 0f, 30f));
            branch.nextNode = nodes[4];
            GameObject railSwitch = Build.Obj("RailSwitch", path, new Vector3(-1.2f, 0.5f, 18f), "Metal");
            Build.Sphere(railSwitch, 0.25f);
            Animator switchAnimator = railSwitch.AddComponent<Animator>();
            switchAnimator.runtimeAnimatorController = new AnimatorController("RailSwitchController", "Idle")
                .State("Switch", 0.5f, "Idle")
                .Trigger("Switch", "Switch");
            Build.Add<RailSwitch>(railSwitch, "animator", switchAnimator, "baseNode", nodes[2], "d1Node", nodes[3], "d2Node", branch, "cooldown", 1f);
            // Once the player passes this, the switch stays as it is.
            Build.Add<RemotedTrigger>(PathTrigger("RailSwitchLock", path, 19f),
                "messageList", new List<GameObject> { railSwitch }, "tags", new List<string> { "Player" });
            PathTrigger("Ambush", path, end - 20f);
            PathTrigger("LevelEnd", path, end + 1f);

            // The cart the player rides: its seat, its bumper (which meets the path's triggers), its
            // animator and its path tracker.
            GameObject cart = Build.Obj("Cart");
            Build.Model("CartModel", cart);
            GameObject seat = Build.Obj("Seat", cart);
            Build.Sphere(cart, 0.4f).center = new Vector3(0f, 0.3f, 1f);
            Animator cartAnimator = cart.AddComponent<Animator>();
            cartAnimator.runtimeAnimatorController = new AnimatorController("CartController", "Idle")
                .State("Move", 1f, null, true)
                .Bool("Move", true, "Move", "Idle")
                .Bool("Move", false, "Idle", "Move");
            Build.Add<PathTracker>(cart, "firstNode", nodes[0], "speed", 0f, "angularSpeed", 5f, "trackPath", false, "loop", false);
            CarHandler car = Build.Add<CarHandler>(cart,
                "speed", 3f,
                "acceleration", 1f,
                "breaking", 2f,
                "animator", cartAnimator,
                "playerPosition", seat.transform,
                "animMultiplier", 1f,
                "crashTags", new List<string> { "Obstacle" },
                "levelFSM", levelFsm,
                "startState", CarState.Idle);
            Build.Set(manager, "car", car);

            // The enemy chain, woken by the enemy chain's FSM.
            GameObject eventsObject = Build.Obj("LevelEventHandler");
            PlayMakerFSM chainFsm = eventsObject.AddComponent<PlayMakerFSM>();
            Transform ambushRoot = Build.Obj("AmbushEnemies").transform;
            List<Metro2.Enemies.Enemy> ambush = new List<Metro2.Enemies.Enemy>();
            foreach (var (kind, position) in AmbushEnemies[index])
                ambush.Add(Enemy(kind, ambushRoot, position).GetComponent<Metro2.Enemies.Enemy>());
            LevelEventHandler events = Build.Add<LevelEventHandler>(eventsObject,
                "lehFSM", chainFsm,
                "enemyChains", new List<EnemyChain> { new EnemyChain { name = "Ambush", enemyList = ambush } });

            // The content: enemies and level objects along the path.
            Transform content = Build.Obj("Content").transform;
            LevelContent(index, content);
            // Level1's data covers Level2 as well: its secrets count too.
            int secrets = content.GetComponentsInChildren<LevelSecret>(true).Length;
            for (int i = index + 1; i < LevelSecretCounts.Length; i++)
                secrets += LevelSecretCounts[i];
            Build.Set(manager, "secretCount", secrets);

            // The completion prompt at the end of the line, with the arrow rising over the exit.
            GameObject completionObject = Build.Obj("LevelCompletion", (Transform)null, new Vector3(0f, 0f, end));
            GameObject prompt = Build.Obj("CompletionPrompt", completionObject, new Vector3(0f, 1.6f, 2.5f));
            prompt.AddComponent<Canvas>();
            Text exitText = Build.Text("ExitText", prompt.transform);
            Image swipeImage = Build.Image("SwipeImage", prompt.transform);
            Transform arrowPath = Build.Obj("ArrowPath", completionObject).transform;
            PathNode arrowStart = Node(arrowPath, "ArrowNode0", new Vector3(0f, 2.4f, 2.5f), new Vector3(0f, 0.2f, 0f));
            arrowStart.nextNode = Node(arrowPath, "ArrowNode1", new Vector3(0f, 3f, 2.5f), new Vector3(0f, 0.2f, 0f));
            GameObject arrow = Build.Model("ExitArrow", completionObject, new Vector3(0f, 2.4f, 2.5f));
            PathTracker arrowTracker = Build.Add<PathTracker>(arrow, "firstNode", arrowStart, "speed", 0.5f, "angularSpeed", 0f, "trackPath", false, "loop", true);
            LevelCompletionHandler completion = Build.Add<LevelCompletionHandler>(completionObject,
                "path", arrowTracker,
                "eventObjects", prompt,
                "uiElements", new List<MaskableGraphic> { exitText, swipeImage },
                "fadeCurve", Build.Curve(0f, 0f, 1f, 1f),
                "swipeImage", swipeImage,
                "touchpad", Build.Sprite("SwipeUpTouchpad"),
                "joystick", Build.Sprite("SwipeUpController"),
                "fsm", levelFsm);

            // Level1's tutorial: its hints ride on the cart.
            PlayMakerFSM tutorialFsm = null;
            if (index == 0)
            {
                GameObject board = Build.Obj("TutorialCanvas", cart, new Vector3(0f, 1.8f, 2.5f));
                board.AddComponent<Canvas>();
                Text hint = Build.Text("TutorialHint", board.transform);
                hint.color = new Color(1f, 1f, 1f, 0f);
                GameObject tutorialObject = Build.Obj("Tutorial");
                tutorialFsm = tutorialObject.AddComponent<PlayMakerFSM>();
                List<GameObject> targets = new List<GameObject>();
                foreach (ShootingTarget target in content.GetComponentsInChildren<ShootingTarget>(true))
                    targets.Add(target.gameObject);
                AmmoCrate[] crates = content.GetComponentsInChildren<AmmoCrate>(true);
                TutorialHandler tutorial = Build.Add<TutorialHandler>(tutorialObject,
                    "fsm", tutorialFsm,
                    "fireCounter", 5,
                    "weaponCrate", crates.Length > 0 ? crates[0].gameObject : null,
                    "shootingTargets", targets,
                    "execEnemy", ambush[0].gameObject);
                // The zombie to execute: in comfort mode, which has no executions, it has its lower HP.
                Build.Set(ambush[0].GetComponent<Metro2.Enemies.EnemyDamageModel>(), "forcedExecution", true);
                TutorialFsm(tutorialFsm, tutorial, hint, levelFsm);
            }

            LevelFsm(levelFsm, trigger, music, car, events, chainFsm, completion, tutorialFsm);
            ChainFsm(chainFsm, events);
            CrosshairFsm(Build.Obj("CrosshairFSM").AddComponent<PlayMakerFSM>());

            // A maintenance trolley the level's script rolls down its own track at the start.
            Transform trolleyTrack = Build.Obj("TrolleyTrack").transform;
            PathNode trolleyStart = Node(trolleyTrack, "TrolleyNode0", new Vector3(-2.5f, 0f, 2f));
            trolleyStart.nextNode = Node(trolleyTrack, "TrolleyNode1", new Vector3(-2.5f, 0f, 11f));
            GameObject trolley = Build.Obj("MaintenanceTrolley", (Transform)null, new Vector3(-2.5f, 0f, 2f));
            trolley.AddComponent<MeshRenderer>();
            PlayMakerFSM trolleyFsm = trolley.AddComponent<PlayMakerFSM>();
            trolleyFsm.RunState(new pmcaPathTracker
            {
                gameObject = new FsmOwnerDefault(),
                firstNode = trolleyStart.gameObject,
                speed = 1.5f,
                angularSpeed = 5f,
                trackPath = true,
                finishEvent = new FsmEvent("TrolleyStopped")
            });
            trolleyFsm.On("TrolleyStopped", trolleyFsm.ExitState);
        }

        /// <summary>
        /// The level's FSM. Start: finds the camera and the player, wakes the enemy chains, holds the
        /// input, fades the view in (ScreenOverlay) and starts the music; faded in, it gives the input
        /// back, starts the cart and the tutorial. "Trigger" (the cart entered the trigger named in
        /// the "Trigger" variable): "Ambush" starts the enemy chain, "LevelEnd" arms the completion
        /// prompt once the cart is at rest. "Tutorial" (the tutorial is done): a sound.
        /// "LevelCompleted" (swiped up at the prompt): loads the next level while the view fades out
        /// and the music stops.
        /// </summary>
        private static void LevelFsm(PlayMakerFSM fsm, FsmString trigger, string music, CarHandler car, LevelEventHandler events,
            PlayMakerFSM chainFsm, LevelCompletionHandler completion, PlayMakerFSM tutorialFsm)
        {
            FsmGameObject camera = fsm.FsmVariables.Add(new FsmGameObject { Name = "Camera" });
            FsmGameObject players = fsm.FsmVariables.Add(new FsmGameObject { Name = "Players" });
            FsmFloat fade = fsm.FsmVariables.Add(new FsmFloat { Name = "Fade", Value = 1f });
            FsmOwnerDefault onCamera = new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = camera };
            Texture2D black = Build.Texture("Black");

            fsm.RunState(
                new GetMainCameraAction { storeGameObject = camera },
                new pmcaGetParentByComponent { gameObject = onCamera, componentType = "Metro2.Player.PlayersHandler", result = players, everyFrame = false },
                new CallMethodAction
                {
                    method = () =>
                    {
                        events.InitEnemyChains();
                        events.SetInputState(false);
                        return false;
                    },
                    interval = -1f
                },
                new pmcaScreenOverlay { gameObject = onCamera, resetOnExit = false, everyFrame = true, texture = black, intensity = fade },
                new FloatInterpolateAction { fromFloat = 1f, toFloat = 0f, time = 1.5f, storeResult = fade, finishEvent = new FsmEvent("FadedIn") },
                new pmcaAudioEvent { bankUnit = music, audioEvent = AudioEvent.Play, stopOnExit = false, everyFrame = false });
            fsm.On("FadedIn", () =>
            {
                fsm.ExitState();
                events.SetInputState(true);
                car.SetState(CarState.Accelerate);
                if (tutorialFsm != null)
                    tutorialFsm.SendEvent("Tutorial");
            });
            fsm.On("Trigger", () =>
            {
                switch (trigger.Value)
                {
                    case "Ambush":
                        chainFsm.SendEvent("Ambush");
                        break;
                    case "LevelEnd":
                        DelayedMethodCaller.instance.AddMethod("SetState", completion, new object[] { true }, 0.5f);
                        break;
                }
            });
            fsm.On("Tutorial", () => AudioHandler.instance.PlayOneShot("TutorialComplete"));
            fsm.On("LevelCompleted", () =>
            {
                players.Value.GetComponent<PlayersHandler>().SetInputState(false);
                LevelManager.instance.LevelCompletedAsync(2f);
                fsm.RunState(
                    new pmcaScreenOverlay { gameObject = onCamera, resetOnExit = false, everyFrame = true, texture = black, intensity = fade },
                    new FloatInterpolateAction { fromFloat = 0f, toFloat = 1f, time = 1.5f, storeResult = fade, finishEvent = new FsmEvent("FadedOut") },
                    new pmcaAudioEvent { bankUnit = music, audioEvent = AudioEvent.Stop, stopOnExit = false, everyFrame = false });
            });
        }

        /// <summary>The enemy chain's FSM: "Ambush" wakes the chain's enemies one after another (each
        /// once the one before is gone) until the chain is done ("AmbushCleared").</summary>
        private static void ChainFsm(PlayMakerFSM fsm, LevelEventHandler events)
        {
            fsm.On("Ambush", () => fsm.RunState(new CallMethodAction
            {
                method = () => events.UpdateEnemyChain("Ambush"),
                interval = 0.5f,
                trueEvent = new FsmEvent("AmbushCleared")
            }));
            fsm.On("AmbushCleared", fsm.ExitState);
        }

        /// <summary>
        /// Level1's tutorial FSM, a step on each "Tutorial" (the first from the level's FSM, the rest
        /// from the TutorialHandler or the FSM's own checks): shoot (five shots), the targets, the
        /// crate, reload, look down at the weapons; then it tells the level's FSM.
        /// </summary>
        private static void TutorialFsm(PlayMakerFSM fsm, TutorialHandler tutorial, Text hint, PlayMakerFSM levelFsm)
        {
            int step = 0;
            System.Action<string> show = text =>
            {
                hint.text = text;
                UIEffectsHandler.instance.CreateUIEffect(UIEffectTypes.FadeInOut, hint, text == "" ? "HintFadeOut" : "HintFadeIn", false);
            };
            System.Func<System.Func<bool>, CallMethodAction> until = check => new CallMethodAction { method = check, interval = 0.5f, trueEvent = new FsmEvent("Tutorial") };
            fsm.On("Tutorial", () =>
            {
                fsm.ExitState();
                switch (step++)
                {
                    case 0:
                        show("PULL THE TRIGGER TO SHOOT");
                        tutorial.WaitForFire();
                        break;
                    case 1:
                        show("SHOOT THE TARGETS");
                        fsm.RunState(until(tutorial.GetShootingTargetsState));
                        break;
                    case 2:
                        show("SHOOT THE CRATE");
                        fsm.RunState(until(tutorial.GetWeaponCrateState));
                        break;
                    case 3:
                        show(tutorial.isTouchController ? "SWIPE DOWN TO RELOAD" : "PRESS THE APP BUTTON TO RELOAD");
                        tutorial.WaitForReload();
                        break;
                    case 4:
                        show("LOOK DOWN TO SEE YOUR WEAPONS");
                        tutorial.WaitForWeaponHUD();
                        break;
                    case 5:
                        show("");
                        levelFsm.SendEvent("Tutorial");
                        break;
                }
            });
        }

        /// <summary>
        /// The crosshair FSM: once a gun is held, a state per held gun runs pmcaCrosshairHandler,
        /// which shows the crosshair's centre dot while the gun's animator state has the Crosshair
        /// tag and hides it otherwise; when another gun is held it moves to that gun's state.
        /// </summary>
        private static void CrosshairFsm(PlayMakerFSM fsm)
        {
            FsmEnum held = fsm.FsmVariables.Add(new FsmEnum { Name = "CurrentWeapon", Value = WeaponTypes.None });
            FsmFloat alpha = fsm.FsmVariables.Add(new FsmFloat { Name = "CrosshairAlpha", Value = 0f });
            FsmGameObject dot = fsm.FsmVariables.Add(new FsmGameObject { Name = "Crosshair" });
            FsmEvent changed = new FsmEvent("WeaponChanged");
            CallMethodAction waitForGun = new CallMethodAction { method = () => LevelManager.instance.inventory.currentWeapon != WeaponTypes.None, interval = 0f, trueEvent = changed };
            fsm.RunState(waitForGun);
            fsm.On("WeaponChanged", () =>
            {
                WeaponTypes type = LevelManager.instance.inventory.currentWeapon;
                Loadout loadout = Object.FindObjectOfType<Loadout>();
                Weapon weapon = type == WeaponTypes.Pistol ? loadout.pistol : type == WeaponTypes.Carbine ? loadout.carbine
                    : type == WeaponTypes.Shotgun ? loadout.shotgun : type == WeaponTypes.GrenadeLauncher ? loadout.grenadelauncher : null;
                if (weapon == null)
                {
                    fsm.RunState(new CallMethodAction { method = waitForGun.method, interval = 0f, trueEvent = changed });
                    return;
                }
                dot.Value = weapon.crosshair.transform.Find("Dot").gameObject;
                fsm.RunState(
                    new CallMethodAction
                    {
                        method = () =>
                        {
                            held.Value = LevelManager.instance.inventory.currentWeapon;
                            return false;
                        },
                        interval = 0f
                    },
                    new pmcaCrosshairHandler
                    {
                        weapon = weapon.gameObject,
                        crosshair = dot,
                        weaponType = new FsmEnum { Value = type },
                        currentWeapon = held,
                        crosshairAlpha = alpha,
                        finishEvent = changed,
                        enableCrosshair = new FsmEvent("ShowCrosshair"),
                        disableCrosshair = new FsmEvent("HideCrosshair"),
                        everyFrame = true
                    });
            });
            System.Action<float> setDot = value =>
            {
                alpha.Value = value;
                Image image = dot.Value.GetComponent<Image>();
                image.color = new Color(image.color.r, image.color.g, image.color.b, value);
            };
            fsm.On("ShowCrosshair", () => setDot(1f));
            fsm.On("HideCrosshair", () => setDot(0f));
        }

        /// <summary>The level's audio bank: a unit with a blank clip for every sound the code and the
        /// content play, the level's music on its own source, and the voiceovers.</summary>
        private static AudioBank LevelAudioBank(int index, AudioSource musicSource)
        {
            AudioBank bank = ScriptableObject.CreateInstance<AudioBank>();
            bank.name = Levels[index] + "AudioBank";
            HashSet<string> added = new HashSet<string>();
            System.Action<string, bool, float, AudioSource> unit = (name, loop, length, source) =>
            {
                if (!added.Add(name))
                    return;
                bank.audioBank.Add(new AudioBankUnit
                {
                    name = name, source = source, loop = loop, minVol = 1f, maxVol = 1f, minPitch = 1f, maxPitch = 1f,
                    clips = new List<AudioClip> { Build.Clip(name, length) }
                });
            };
            unit(Levels[index] + "Music", true, 120f, musicSource);
            foreach (string name in LevelSounds)
                unit(name, false, 1f, null);
            foreach (string name in ContentSounds)
                unit(name, System.Array.IndexOf(ContentLoops, name) >= 0, 1f, null);
            foreach (string name in ContentLoops)
                unit(name, true, 1f, null);
            foreach (string name in Voiceovers)
                bank.voiceoverBank.Add(new Voiceover { eventName = name, volumeScale = 1f, clips = new List<AudioClip> { Build.Clip(name, 2f) } });
            return bank;
        }

        /// <summary>A path node with its two Bezier handles a third of the way to the nodes 10 m before and after
        /// along the track (or at the given offset, for a path that runs another way).</summary>
        private static PathNode Node(Transform parent, string name, Vector3 position, Vector3? handle = null)
        {
            Vector3 h = handle ?? new Vector3(0f, 0f, 10f / 3f);
            GameObject node = Build.Obj(name, parent, position);
            GameObject handle1 = Build.Obj("Handle1", node, -h);
            GameObject handle2 = Build.Obj("Handle2", node, h);
            return Build.Add<PathNode>(node, "handle1", handle1.transform, "handle2", handle2.transform, "resolution", 0.01f);
        }

        /// <summary>A trigger on the path that the cart's bumper enters (named for the level's FSM);
        /// on the Ignore Raycast layer and tagged so that shots and grenades pass through it.</summary>
        private static GameObject PathTrigger(string name, Transform parent, float z)
        {
            GameObject go = Build.Obj(name, parent, new Vector3(0f, 0.3f, z), "PathTrigger");
            go.layer = 2;
            Build.Sphere(go, 0.5f, true);
            return go;
        }
    }
}
