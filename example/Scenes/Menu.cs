// The logo scene and the main menu, built the way their scene files would hold them.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Metro2.Player;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Metro2.Example
{
    public static partial class Scenes
    {
        // The Daydream pointer's place in the menu (the right hand below the head) and the distance
        // of the menu items from it: each item sits at its yaw and pitch seen from the pointer.
        private static readonly Vector3 MenuPointer = new Vector3(0.2f, 1.2f, 0.2f);
        private const float MenuItemDistance = 3f;
        private const float MenuItemRadius = 0.3f;

        private static void Logo()
        {
            GameObject camera = Build.Obj("Main Camera", (Transform)null, new Vector3(0f, 1.6f, 0f), "MainCamera");
            camera.AddComponent<Camera>();
            camera.AddComponent<AudioListener>();
            GameObject canvas = Build.Obj("LogoCanvas", camera, new Vector3(0f, 0f, 2f));
            canvas.AddComponent<Canvas>();
            Image logo = Build.Image("Logo", canvas.transform);
            logo.color = new Color(1f, 1f, 1f, 0f);

            // On the camera: OnPostRender draws its fade there, and the restart window's "FadeOut"
            // reaches it by SendMessage to the main camera (this scene has no ScreenOverlayHandler).
            Build.Add<LogoScene>(camera,
                "logo", logo,
                "animCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.6f, 1f), new Keyframe(1.4f, 1f), new Keyframe(2f, 0f)),
                "fadeMaterial", Build.Material("ScreenFade"),
                "nextScene", Menu);

            // manualCheck: the windows stay hidden during the logo, LogoScene starts the check after
            // its animation. No restart: the menu loads as soon as the permission is granted.
            MenuPermissionRequester(canvas.transform, true);
        }

        /// <summary>The storage permission requester and its two windows (the logo's and the menu's own:
        /// it is not kept across scene loads).</summary>
        private static void MenuPermissionRequester(Transform ui, bool manualCheck)
        {
            // The windows' wording is art (blank placeholders here): the code only shows and hides them.
            GameObject permissionWindow = Build.Obj("PermissionWindow", ui);
            Build.Text("PermissionText", permissionWindow.transform);
            GameObject restartWindow = Build.Obj("RestartWindow", ui);
            Build.Text("RestartText", restartWindow.transform);
            Build.Add<PermissionRequester>(Build.Obj("PermissionRequester"),
                "disablePermissionRequest", false,
                "useRestart", false,
                "manualCheck", manualCheck,
                "permissionWindow", permissionWindow,
                "restartWindow", restartWindow,
                "bundlerVersionCode", 15);
        }

        private static void MainMenu()
        {
            // Where to aim the Daydream controller (`aim YAW PITCH`) at each menu item; the items sit
            // 3 m from the pointer (0.2, 1.2, 0.2), so the head's `look` doesn't change the aim:
            //   item            yaw  pitch   shown
            //   OriginalMode    -15   10     mode menu (first start)
            //   ComfortMode      15   10     mode menu (first start)
            //   NormalDiff      -15   -5     difficulty menu (first start)
            //   EasyDiff         15   -5     difficulty menu (first start)
            //   Mission           0   10     main menu
            //   Previous        -20  -20     main menu, documents ready and not the first mission
            //   OpenPage          0  -20     main menu, documents ready
            //   Next             20  -20     main menu, documents ready and a further mission unlocked
            //   Play              0  -35     main menu, documents ready
            //   ModeSet         -50   25     main menu
            //   DifficultySet   -50   10     main menu
            //   Voiceover       -50   -5     main menu
            //   Graphics        -50  -20     main menu
            //   Weapon          -50  -35     main menu
            //   Credits          50   25     always
            //   Catapult         45  -10     always
            //   Kollie           60  -10     level6_video seen
            //   Spider           75  -10     level9_video seen
            //   Dog              90  -10     level2_video seen
            //   Duck            105  -10     level1_video seen
            //   DevMode           0   40     always
            List<GameObject> highlights = new List<GameObject>();

            // First, so that its Start gathers the menu items before anything hides one.
            GameObject menuObject = Build.Obj("Menu");

            // The player: the head with the screen fade and the HUD, the Daydream controller and the
            // Gear VR remotes.
            GameObject player = Build.Obj("Player");
            GameObject camera = Build.Obj("Main Camera", player, new Vector3(0f, 1.6f, 0f), "MainCamera");
            camera.AddComponent<Camera>();
            camera.AddComponent<AudioListener>();
            GameObject overlayCanvas = Build.Obj("OverlayCanvas", camera, new Vector3(0f, 0f, 0.3f));
            overlayCanvas.AddComponent<Canvas>();
            Image overlay = Build.Image("Overlay", overlayCanvas.transform);
            Sprite black = Build.Sprite("Black");
            Build.Add<ScreenOverlayHandler>(camera,
                "startIntensity", 1f,
                "overlayImage", overlay,
                "comfortModeDeathImage", Build.Sprite("ComfortModeDeath"),
                "fadeCurves", new List<ScreenFadeType>
                {
                    new ScreenFadeType { name = "FadeIn", curve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f)), sprite = black },
                    new ScreenFadeType { name = "FadeOut", curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)), sprite = black }
                });
            GameObject crosshair = Build.Obj("Crosshair", camera, new Vector3(0f, 0f, 2f));

            // The messages' wording is art (blank placeholders here): the code only shows and hides them.
            GameObject hud = Build.Obj("HudCanvas", camera, new Vector3(0f, 0f, 1.5f));
            hud.AddComponent<Canvas>();
            GameObject alphaMsg = Build.Text("AlphaMessage", hud.transform).gameObject;
            GameObject daydreamMessage = Build.Text("DaydreamMessage", hud.transform).gameObject;
            Text loading = Build.Text("LoadingText", hud.transform);
            loading.gameObject.AddComponent<AudioSource>();
            Build.Add<TypewriterTextAnimator>(loading.gameObject,
                "text", "LOADING...",
                "time", 1.5f,
                "soundEffect", Build.Clip("Typewriter", 0.1f),
                "pitch", new Vector2(0.9f, 1.1f));
            GameObject entitlementMsg = Build.Text("EntitlementMessage", hud.transform).gameObject;
            GameObject debugDisplay = Build.Obj("DebugDisplay", hud);
            Build.Add<DebugDisplay>(debugDisplay, "fpsCounter", Build.Text("FpsText", debugDisplay.transform));
            // The frame time beside it: a developer overlay, hidden with the debug display (which
            // switches its object off at Start), as it rewrites its text every frame.
            Build.Add<FPSCounter>(debugDisplay, "text", Build.Text("FrameTimeText", debugDisplay.transform));
            // The logo's requester is not kept (no DontDestroyOnLoad): the menu has its own, which
            // checks at once (MainMenu's clicks wait for allPermissionGranted).
            MenuPermissionRequester(hud.transform, false);

            GameObject daydreamController = Build.Obj("DaydreamController", player, MenuPointer);
            GameObject daydreamPointer = Build.Obj("Pointer", daydreamController);
            daydreamPointer.AddComponent<TrackedController>();
            MenuMotioncontrol left = MenuRemote("GearVrRemoteLeft", player, new Vector3(-0.2f, 1.2f, 0.2f));
            MenuMotioncontrol right = MenuRemote("GearVrRemoteRight", player, new Vector3(0.2f, 1.2f, 0.2f));

            Build.Add<PlatformSettings>(Build.Obj("PlatformSettings"),
                "daydreamGameObjects", new List<GameObject> { daydreamController, daydreamMessage },
                "gearvrGameObjects", new List<GameObject>());
            Build.Add<EntitlementCheck>(Build.Obj("EntitlementCheck"), "appid", "1234567890123456", "entitlementMsg", entitlementMsg);

            // The first start's choices.
            GameObject modeMenu = Build.Obj("ModeMenu");
            MenuItemAt("OriginalMode", modeMenu, -15f, 10f, highlights);
            MenuItemAt("ComfortMode", modeMenu, 15f, 10f, highlights);
            GameObject diffMenu = Build.Obj("DifficultyMenu");
            MenuItemAt("NormalDiff", diffMenu, -15f, -5f, highlights);
            MenuItemAt("EasyDiff", diffMenu, 15f, -5f, highlights);

            // The main menu: the mission documents on the table, the mission map and the settings.
            GameObject mainMenu = Build.Obj("MainMenuGroup");
            GameObject documents = Build.Obj("Documents", mainMenu, new Vector3(0.2f, 0.8f, 2f));
            Animator documentsAnimator = documents.AddComponent<Animator>();
            documentsAnimator.runtimeAnimatorController = new AnimatorController("Documents", "Closed")
                .State("Opening", 1f, "Idle")
                .State("Idle")
                .State("NextPage", 0.5f, "Idle")
                .State("PreviousPage", 0.5f, "Idle")
                .Trigger("Open", "Opening", "Closed")
                .Trigger("Next", "NextPage")
                .Trigger("Previous", "PreviousPage");
            AudioSource documentsAudio = documents.AddComponent<AudioSource>();
            Text missionText = Build.Text("MissionText", documents.transform);
            GameObject secondPage = Build.Obj("SecondPage", documents);
            GameObject thirdPage = Build.Obj("ThirdPage", documents);
            GameObject pagePivot = Build.Obj("PagePivot", documents);
            Animator pageAnimator = pagePivot.AddComponent<Animator>();
            pageAnimator.runtimeAnimatorController = new AnimatorController("OpenPage", "Base")
                .State("Open", 0.5f)
                .State("Close", 0.5f, "Base")
                .Bool("Open", true, "Open", "Base", "Close")
                .Bool("Open", false, "Close", "Open");
            GameObject openedPage = Build.Obj("OpenedPage", pagePivot);
            List<GameObject> secondPages = new List<GameObject>();
            List<GameObject> thirdPages = new List<GameObject>();
            List<GameObject> openPages = new List<GameObject>();
            foreach (string level in Levels)
            {
                secondPages.Add(MenuDocument(level + "Second", secondPage));
                thirdPages.Add(MenuDocument(level + "Third", thirdPage));
                openPages.Add(MenuDocument(level + "Open", openedPage));
            }
            MenuDocumentHandler documentHandler = Build.Add<MenuDocumentHandler>(documents,
                "animator", documentsAnimator,
                "audioSource", documentsAudio,
                "soundEffect", Build.Clip("PageFlip", 0.6f),
                "missionText", missionText,
                "secondPageElements", secondPages,
                "thirdPageElements", thirdPages,
                "openPageElements", openPages);

            GameObject previousButton = MenuItemAt("Previous", mainMenu, -20f, -20f, highlights);
            GameObject nextButton = MenuItemAt("Next", mainMenu, 20f, -20f, highlights);
            GameObject playButton = MenuItemAt("Play", mainMenu, 0f, -35f, highlights);
            GameObject openPageItem = MenuItemAt("OpenPage", mainMenu, 0f, -20f, highlights);
            OpenPageHandler openPage = Build.Add<OpenPageHandler>(openPageItem,
                "animator", pageAnimator, "page", openedPage, "secondPage", secondPage, "thirdPage", thirdPage);

            GameObject missionMap = MenuItemAt("Mission", mainMenu, 0f, 10f, highlights);
            Animator missionAnimator = missionMap.AddComponent<Animator>();
            missionAnimator.runtimeAnimatorController = new AnimatorController("Mission", "Idle")
                .State("Show", 0.5f)
                .State("Hide", 0.5f, "Idle")
                .Bool("Mission", true, "Show", "Idle", "Hide")
                .Bool("Mission", false, "Hide", "Show");

            MenuSetting<ModeSettings>("ModeSet", mainMenu, 25f, highlights);
            MenuSetting<DifficultySettings>("DifficultySet", mainMenu, 10f, highlights);
            MenuSetting<VoiceoverSettings>("Voiceover", mainMenu, -5f, highlights);
            MenuSetting<GraphicsSettings>("Graphics", mainMenu, -20f, highlights);
            MenuSetting<WeaponSettings>("Weapon", mainMenu, -35f, highlights);

            // The projector with its reel (the credits) and the statues of the enemies met, each
            // playing its video.
            GameObject projector = Build.Obj("Projector", (Transform)null, new Vector3(2f, 2.2f, 1f));
            GameObject beam = Build.Obj("ProjectorBeam", projector);
            GameObject screen = Build.Obj("ProjectorCanvas", (Transform)null, new Vector3(3f, 2f, 3f));
            VideoPlayer videoPlayer = projector.AddComponent<VideoPlayer>();
            List<VideoClipData> videos = new List<VideoClipData>();
            string[] videoNames = { "Credits", "Kollie", "Spider", "Dog", "Duck", "Catapult" };
            float[] videoLengths = { 30f, 12f, 12f, 10f, 10f, 15f };
            for (int i = 0; i < videoNames.Length; i++)
                videos.Add(new VideoClipData { name = videoNames[i], clip = new VideoClip(videoNames[i] + "Video", videoLengths[i]) });
            Build.Add<ProjectorHandler>(projector,
                "projectorBeam", beam,
                "projectorCanvas", screen,
                "projectorBeamMat", Build.Material("ProjectorBeam"),
                "projectorCanvasMat", Build.Material("ProjectorCanvas"),
                "alphaRange", new Vector2(0.5f, 0.9f),
                "effectSpeed", 10f,
                "videoPlayer", videoPlayer,
                "videoClips", videos);
            MenuItemAt("Credits", null, 50f, 25f, highlights);
            GameObject statues = Build.Obj("Statues");
            Build.Add<MenuStatuesHandler>(statues,
                "catapult", MenuItemAt("Catapult", statues, 45f, -10f, highlights),
                "kollie", MenuItemAt("Kollie", statues, 60f, -10f, highlights),
                "spider", MenuItemAt("Spider", statues, 75f, -10f, highlights),
                "dog", MenuItemAt("Dog", statues, 90f, -10f, highlights),
                "duck", MenuItemAt("Duck", statues, 105f, -10f, highlights));

            Build.Add<DevMode>(MenuItemAt("DevMode", null, 0f, 40f, highlights),
                "resetTime", 2f, "clickCount", 5, "menuScene", Menu);

            GameObject music = Build.Obj("BackgroundMusic");
            music.AddComponent<AudioSource>();
            AudioBank bank = ScriptableObject.CreateInstance<AudioBank>();
            bank.name = "MenuAudioBank";
            bank.musicBank.Add(Build.Clip("MenuMusic", 120f));
            BackgroundMusic backgroundMusic = Build.Add<BackgroundMusic>(music,
                "fadeIn", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(2f, 1f)),
                "fadeOut", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(2f, 0f)),
                "audioBank", bank);
            // After the music, so that its source is found before the FSM's start state plays it.
            MenuFsm(Build.Obj("MenuFSM").AddComponent<PlayMakerFSM>(), backgroundMusic, projector.GetComponent<ProjectorHandler>());

            // The menu items' highlights share one pulsing material.
            Build.Add<HighlightEffect>(Build.Obj("HighlightEffect"), "highlightedMaterials", new List<HighlightedMaterial>
            {
                new HighlightedMaterial
                {
                    material = Build.Material("MenuHighlight"),
                    alphaCurve = new AnimationCurve(new Keyframe(0f, 0.3f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0.3f)),
                    relatedObjects = highlights
                }
            });

            menuObject.AddComponent<AudioSource>();
            Build.Add<MainMenu>(menuObject,
                "alphaLevelCount", 3,
                "alphaVersion", false,
                "clearPlayerPrefs", false,
                "alphaMsg", alphaMsg,
                "audioSource", menuObject,
                "menuSelectSound", Build.Clip("MenuSelect", 0.3f),
                "crosshair", crosshair,
                "previousButton", previousButton,
                "nextButton", nextButton,
                "playButton", playButton,
                "leftController", left,
                "rightController", right,
                "daydreamController", daydreamController,
                "daydreamMessage", daydreamMessage,
                "daydreamPointer", daydreamPointer,
                "menuDocumentHandler", documentHandler,
                "projectorHandler", projector,
                "missionAnimator", missionAnimator,
                "openPage", openPage,
                "mainMenu", mainMenu,
                "modeMenu", modeMenu,
                "diffMenu", diffMenu,
                "levelList", new List<string>(Levels));
        }

        /// <summary>The menu's FSM: starts the music (a random track of the bank, faded in); while the
        /// projector shows a film the music fades out ("FilmStarted"), and it starts again once the
        /// film is over ("FilmEnded").</summary>
        private static void MenuFsm(PlayMakerFSM fsm, BackgroundMusic music, ProjectorHandler projector)
        {
            System.Action playMusic = () => fsm.RunState(
                new CallMethodAction
                {
                    method = () =>
                    {
                        music.Play(-1);
                        return false;
                    },
                    interval = -1f
                },
                new CallMethodAction { method = () => projector.isActive, interval = 0f, trueEvent = new FsmEvent("FilmStarted") });
            playMusic();
            fsm.On("FilmStarted", () => fsm.RunState(
                new CallMethodAction
                {
                    method = () =>
                    {
                        music.Stop();
                        return false;
                    },
                    interval = -1f
                },
                new CallMethodAction { method = () => !projector.isActive, interval = 0f, trueEvent = new FsmEvent("FilmEnded") }));
            fsm.On("FilmEnded", playMusic);
        }

        /// <summary>A menu item with its collider and highlight, at its yaw and pitch seen from the pointer.</summary>
        private static GameObject MenuItemAt(string itemName, GameObject parent, float yaw, float pitch, List<GameObject> highlights)
        {
            Vector3 position = MenuPointer + Quaternion.Euler(-pitch, yaw, 0f) * Vector3.forward * MenuItemDistance;
            GameObject go = Build.Obj(itemName, parent != null ? parent.transform : null, position);
            Build.Sphere(go, MenuItemRadius);
            GameObject highlight = Build.Obj("Highlight", go);
            highlights.Add(highlight);
            Build.Add<MenuItem>(go, "itemName", itemName, "highlight", highlight);
            return go;
        }

        /// <summary>A settings item on the left wall with its label and its settings component.</summary>
        private static void MenuSetting<T>(string itemName, GameObject parent, float pitch, List<GameObject> highlights) where T : Component
        {
            GameObject item = MenuItemAt(itemName, parent, -50f, pitch, highlights);
            Build.Add<T>(item, "text", Build.Text(itemName + "Label", item.transform));
        }

        /// <summary>A mission document page with its report text.</summary>
        private static GameObject MenuDocument(string name, GameObject parent)
        {
            GameObject page = Build.Obj(name, parent);
            Build.Text("Report", page.transform);
            return page;
        }

        /// <summary>A Gear VR remote with its pointer and laser.</summary>
        private static MenuMotioncontrol MenuRemote(string name, GameObject parent, Vector3 position)
        {
            GameObject remote = Build.Obj(name, parent, position);
            GameObject pointer = Build.Obj("Pointer", remote);
            LineRenderer laser = Build.Obj("Laser", remote).AddComponent<LineRenderer>();
            return Build.Add<MenuMotioncontrol>(remote, "pointer", pointer.transform, "laser", laser);
        }
    }
}
