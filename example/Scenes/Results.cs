// The level-completed and level-failed screens, built the way their scene files would hold them.
// Both read the LevelProgressionData the finished level kept (DontDestroyOnLoad) and destroy it.
using System.Collections.Generic;
using Metro2.Player;
using UnityEngine;
using UnityEngine.UI;

namespace Metro2.Example
{
    public static partial class Scenes
    {
        // The Daydream pointer's place on the result screens (the right hand below the head) and the
        // distance of the menu items from it: each item sits at its yaw and pitch seen from the pointer.
        private static readonly Vector3 ResultsPointer = new Vector3(0.2f, 1.2f, 0.2f);
        private const float ResultsItemDistance = 3f;
        private const float ResultsItemRadius = 0.3f;

        /// <summary>What the two screens share: the player's rig and the objects their scripts are given.</summary>
        private sealed class ResultsRig
        {
            public Transform cameraHolder;
            public Transform hud;
            public GameObject crosshair;
            public GameObject daydreamController;
            public GameObject daydreamPointer;
            public GameObject daydreamMessage;
            public MenuMotioncontrol left;
            public MenuMotioncontrol right;
            public List<GameObject> highlights = new List<GameObject>();
        }

        private static void LevelCompleted()
        {
            // Where to aim the Daydream controller (`aim YAW PITCH`) at each menu item:
            //   item      yaw  pitch   shown
            //   Restart   -20    0     always: loads the level just played
            //   Next       20    0     always: loads the next level (the menu after the last one)
            //   Menu        0  -15     always: loads the menu
            //   Report    -12  -35     always: opens the level's report (a click anywhere closes it)
            //   Letter     12  -35     the level's letter found (PlayerPrefs level1_safe/level2_safe "True")
            // Clicks are taken once the typewriter sounds end (2 to 7 s) and the screen fades in.
            ResultsRig rig = ResultsPlayer();
            Text levelText = Build.Text("LevelText", rig.hud, "Level Completed");
            GameObject alphaMsg = Build.Text("AlphaMessage", rig.hud).gameObject;

            ResultsItem("Restart", null, -20f, 0f, rig);
            ResultsItem("Next", null, 20f, 0f, rig);
            ResultsItem("Menu", null, 0f, -15f, rig);

            // The secrets: the count on the table, the report and the letter (found in the level)
            // to pick up, and the paper the code opens before the eyes.
            GameObject table = Build.Obj("Table", (Transform)null, new Vector3(0f, 0.8f, 1.5f));
            Text secretText = Build.Text("SecretText", table.transform);
            ResultsItem("Report", table, -12f, -35f, rig);
            GameObject letterItem = ResultsItem("Letter", table, 12f, -35f, rig);
            GameObject paper = Build.Obj("Paper", rig.cameraHolder, new Vector3(0f, 1.5f, 0.6f));
            Animator paperAnimator = paper.AddComponent<Animator>();
            paperAnimator.runtimeAnimatorController = new AnimatorController("Paper", "Closed")
                .State("Report")
                .State("Letter")
                .Bool("Report", true, "Report")
                .Bool("Letter", true, "Letter")
                .Bool("Report", false, "Closed", "Report")
                .Bool("Letter", false, "Closed", "Letter");
            Build.Obj("ReportPage", paper);
            GameObject letter = Build.Obj("LetterPage", paper);
            List<LevelCompletedItems> items = new List<LevelCompletedItems>();
            for (int i = 0; i < Levels.Length; i++)
            {
                items.Add(new LevelCompletedItems
                {
                    level = Levels[i],
                    safeVar = "level" + (i + 1) + "_safe",
                    letterTexture = Build.Texture(Levels[i] + "Letter"),
                    reportTexture = Build.Texture(Levels[i] + "Report")
                });
            }
            LevelCompletedSecrets secrets = Build.Add<LevelCompletedSecrets>(table,
                "paperAnimator", paperAnimator,
                "secretText", secretText,
                "letterMenuItem", letterItem,
                "letter", letter,
                "letterMat", Build.Material("Letter"),
                "reportMat", Build.Material("Report"),
                "levelCompletedItems", items);

            ResultsHighlight(rig);
            GameObject screen = Build.Obj("LevelCompleted");
            screen.AddComponent<AudioSource>();
            Build.Set(ScreenFields(Build.Add<LevelCompleted>(screen), rig),
                "typewriterSound", Build.Clip("Typewriter", 0.1f),
                "levelText", levelText,
                "levelCompletedSecrets", secrets,
                "levelList", new List<string>(Levels),
                "alphaMsg", alphaMsg,
                "alphaLevelCount", 3);
        }

        /// <summary>The fields both result screens have: their sound, the player's rig and the menu.</summary>
        private static MonoBehaviour ScreenFields(MonoBehaviour screen, ResultsRig rig)
        {
            Build.Set(screen,
                "audioSource", screen.gameObject,
                "menuSelectSound", Build.Clip("MenuSelect", 0.3f),
                "cameraHolder", rig.cameraHolder,
                "crosshair", rig.crosshair,
                "leftController", rig.left,
                "rightController", rig.right,
                "daydreamController", rig.daydreamController,
                "daydreamMessage", rig.daydreamMessage,
                "daydreamPointer", rig.daydreamPointer,
                "menuScene", Menu,
                "resetHeadOnStart", true);
            return screen;
        }

        private static void LevelFailed()
        {
            // Where to aim the Daydream controller (`aim YAW PITCH`) at each menu item:
            //   item      yaw  pitch
            //   Restart   -15    0     loads the level just played
            //   Menu       15    0     loads the menu
            ResultsRig rig = ResultsPlayer();
            Build.Text("LevelFailedText", rig.hud, "Level Failed");
            ResultsItem("Restart", null, -15f, 0f, rig);
            ResultsItem("Menu", null, 15f, 0f, rig);

            ResultsHighlight(rig);
            GameObject screen = Build.Obj("LevelFailed");
            screen.AddComponent<AudioSource>();
            ScreenFields(Build.Add<LevelFailed>(screen), rig);
        }

        /// <summary>The platform settings and the player: the head with the screen fade, the crosshair and
        /// the HUD (the controller message and the loading text), the Daydream controller and the Gear VR remotes.</summary>
        private static ResultsRig ResultsPlayer()
        {
            ResultsRig rig = new ResultsRig();
            // First, so that the platform knows the controller's state before the screen's Update asks.
            GameObject platform = Build.Obj("PlatformSettings");

            GameObject holder = Build.Obj("CameraHolder");
            rig.cameraHolder = holder.transform;
            GameObject player = Build.Obj("Player", holder);
            GameObject camera = Build.Obj("Main Camera", player, new Vector3(0f, 1.6f, 0f), "MainCamera");
            camera.AddComponent<Camera>();
            camera.AddComponent<AudioListener>();
            GameObject overlayCanvas = Build.Obj("OverlayCanvas", camera, new Vector3(0f, 0f, 0.3f));
            overlayCanvas.AddComponent<Canvas>();
            Sprite black = Build.Sprite("Black");
            Build.Add<ScreenOverlayHandler>(camera,
                "startIntensity", 1f,
                "overlayImage", Build.Image("Overlay", overlayCanvas.transform),
                "comfortModeDeathImage", Build.Sprite("ComfortModeDeath"),
                "fadeCurves", new List<ScreenFadeType>
                {
                    new ScreenFadeType { name = "FadeIn", curve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f)), sprite = black },
                    new ScreenFadeType { name = "FadeOut", curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)), sprite = black }
                });
            rig.crosshair = Build.Obj("Crosshair", camera, new Vector3(0f, 0f, 2f));

            // The messages' wording is art (blank placeholders here): the code only shows and hides them.
            GameObject hud = Build.Obj("HudCanvas", camera, new Vector3(0f, 0f, 1.5f));
            hud.AddComponent<Canvas>();
            rig.hud = hud.transform;
            rig.daydreamMessage = Build.Text("DaydreamMessage", rig.hud).gameObject;
            Text loading = Build.Text("LoadingText", rig.hud);
            loading.gameObject.AddComponent<AudioSource>();
            Build.Add<TypewriterTextAnimator>(loading.gameObject,
                "text", "LOADING...",
                "time", 1.5f,
                "soundEffect", Build.Clip("Typewriter", 0.1f),
                "pitch", new Vector2(0.9f, 1.1f));

            rig.daydreamController = Build.Obj("DaydreamController", player, ResultsPointer);
            rig.daydreamPointer = Build.Obj("Pointer", rig.daydreamController);
            rig.daydreamPointer.AddComponent<TrackedController>();
            rig.left = ResultsRemote("GearVrRemoteLeft", player, new Vector3(-0.2f, 1.2f, 0.2f));
            rig.right = ResultsRemote("GearVrRemoteRight", player, new Vector3(0.2f, 1.2f, 0.2f));

            // The remotes are not listed for the other platform: the screen's Start switches them
            // off, which a destroyed remote would not allow.
            Build.Add<PlatformSettings>(platform,
                "daydreamGameObjects", new List<GameObject> { rig.daydreamController, rig.daydreamMessage },
                "gearvrGameObjects", new List<GameObject>());
            return rig;
        }

        /// <summary>A menu item with its collider and highlight, at its yaw and pitch seen from the pointer.</summary>
        private static GameObject ResultsItem(string itemName, GameObject parent, float yaw, float pitch, ResultsRig rig)
        {
            Vector3 position = ResultsPointer + Quaternion.Euler(-pitch, yaw, 0f) * Vector3.forward * ResultsItemDistance;
            GameObject go = Build.Obj(itemName, (Transform)null, position);
            if (parent != null)
                go.transform.SetParent(parent.transform, true);
            Build.Sphere(go, ResultsItemRadius);
            GameObject highlight = Build.Obj("Highlight", go);
            rig.highlights.Add(highlight);
            Build.Add<MenuItem>(go, "itemName", itemName, "highlight", highlight);
            return go;
        }

        /// <summary>The menu items' highlights share one pulsing material.</summary>
        private static void ResultsHighlight(ResultsRig rig)
        {
            Build.Add<HighlightEffect>(Build.Obj("HighlightEffect"), "highlightedMaterials", new List<HighlightedMaterial>
            {
                new HighlightedMaterial
                {
                    material = Build.Material("MenuHighlight"),
                    alphaCurve = new AnimationCurve(new Keyframe(0f, 0.3f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0.3f)),
                    relatedObjects = rig.highlights
                }
            });
        }

        /// <summary>A Gear VR remote with its pointer and laser.</summary>
        private static MenuMotioncontrol ResultsRemote(string name, GameObject parent, Vector3 position)
        {
            GameObject remote = Build.Obj(name, parent, position);
            GameObject pointer = Build.Obj("Pointer", remote);
            LineRenderer laser = Build.Obj("Laser", remote).AddComponent<LineRenderer>();
            return Build.Add<MenuMotioncontrol>(remote, "pointer", pointer.transform, "laser", laser);
        }
    }
}
