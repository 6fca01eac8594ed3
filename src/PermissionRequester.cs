/*
 * Holds the game until Android external-storage read access is settled. It first asks a Java
 * helper plugin whether the expansion file is present, then falls back to the Daydream permission
 * requester. Start checks at once unless manualCheck is set, which waits for StartPermissionCheck,
 * or disablePermissionRequest is set, which marks everything as granted. CheckPermission either
 * sets allPermissionGranted or shows permissionWindow. A controller click in Update hides that
 * window and requests the permission, and every focus regain after init checks again. With
 * useRestart, a grant that follows a denial shows restartWindow instead; a click there fades the
 * screen and, two seconds later, launches VR home and exits through the plugin.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Metro2.Player;

namespace Metro2
{
    public class PermissionRequester : MonoBehaviour
    {
        private static PermissionRequester _instance;
        public static PermissionRequester instance
        {
            get
            {
                if (_instance == null)
                    _instance = FindObjectOfType<PermissionRequester>();

                return _instance;
            }
        }

        /// <summary>
        /// Becomes true when the expansion-file check passes, when the permission is granted with
        /// no restart pending, or when requests are disabled.
        /// </summary>
        public bool allPermissionGranted { get; private set; }

        public bool disablePermissionRequest = false;
        public bool useRestart = false;
        /// <summary>
        /// When set, Start only hides both windows; nothing is checked until StartPermissionCheck
        /// is called.
        /// </summary>
        public bool manualCheck = false;

        static string[] permissionNames = new[]
        {
            "android.permission.READ_EXTERNAL_STORAGE"
        };

        /// <summary>
        /// Filled by the request callback with the latest results. It is static, so every instance
        /// shares it.
        /// </summary>
        static List<GvrPermissionsRequester.PermissionStatus> permissionList =
           new List<GvrPermissionsRequester.PermissionStatus>();

        
        public GameObject permissionWindow;
        public GameObject restartWindow;
        /// <summary>
        /// Passed to the plugin's CheckExpansionFile together with the application context.
        /// </summary>
        public int bundlerVersionCode = 15;

        private bool inited = false;
        /// <summary>
        /// Set when the permission is found missing under useRestart. It makes CheckPermission skip
        /// the expansion-file shortcut, and it turns a later grant into the restart prompt instead
        /// of allPermissionGranted.
        /// </summary>
        private bool requireRestart = false;

        void Start()
        {
            if (manualCheck)
            {
                permissionWindow.SetActive(false);
                restartWindow.SetActive(false);
                allPermissionGranted = false;
                // inited stays false until StartPermissionCheck, so a focus gain before it runs no
                // check.
                inited = false;
                return;
            }

            if (disablePermissionRequest)
            {
                permissionWindow.SetActive(false);
                restartWindow.SetActive(false);
                allPermissionGranted = true;
                inited = false;
                return;
            }

            restartWindow.SetActive(false);
            CheckPermission();
            // Setting inited lets OnApplicationFocus check again, for example after the system
            // permission dialog closes.
            inited = true;
        }

        /// <summary>
        /// Same steps as the non-manual path of Start, for scenes where manualCheck defers the
        /// first check.
        /// </summary>
        public void StartPermissionCheck()
        {
            if(disablePermissionRequest)
            {
                permissionWindow.SetActive(false);
                restartWindow.SetActive(false);
                allPermissionGranted = true;
                inited = false;
                return;
            }

            restartWindow.SetActive(false);
            CheckPermission();
            inited = true;
        }

        void Update()
        {
            // A click counts only while a window is showing. If both windows are up, the
            // permission window is handled first.
            if (GvrControllerInput.ClickButtonDown)
            {
                if (permissionWindow.activeInHierarchy)
                {
                    permissionWindow.SetActive(false);
                    RequestPermissions();
                }
                else if(requireRestart && restartWindow.activeInHierarchy)
                {
                    // Cleared before the fade, so a second click during the two-second wait can't
                    // schedule a second exit.
                    requireRestart = false;
                   
                    ScreenOverlayHandler screenOverlay = FindObjectOfType<ScreenOverlayHandler>();
                    // Without a ScreenOverlayHandler, a FadeOut message goes to the main camera;
                    // no error is raised if nothing receives it.
                    if (screenOverlay != null)
                        screenOverlay.FadeScreen("FadeOut");
                    else
                        Camera.main.gameObject.SendMessage("FadeOut", SendMessageOptions.DontRequireReceiver);

                    // The two-second delay gives the fade time to play before the app leaves.
                    Invoke("ExitGame", 2f);
                }
            }
        }

        /// <summary>
        /// The plugin's ExitApp runs only if launching VR home succeeds; otherwise the app stays
        /// open.
        /// </summary>
        void ExitGame()
        {
            AndroidJavaClass unity;
            AndroidJavaObject activity, context;

            unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            context = activity.Call<AndroidJavaObject>("getApplicationContext");

            AndroidJavaObject doomsdayClassObj = new AndroidJavaObject("com.androidhelper.dalbenix.androidapphelperplugin.AppPlugin");

            // Exit after launch VR home
            GvrDaydreamApi.LaunchVrHomeAsync((bool success) => {
                if (success)
                {
                    doomsdayClassObj.CallStatic("ExitApp", activity);
                }
            });
        }

        /// <summary>
        /// Calls the plugin's static CheckExpansionFile(context, bundlerVersionCode). A true result
        /// lets CheckPermission skip the permission query entirely.
        /// </summary>
        bool CheckExpansionFile()
        {
            AndroidJavaClass unity;
            AndroidJavaObject activity, context;

            unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            context = activity.Call<AndroidJavaObject>("getApplicationContext");
            
            AndroidJavaObject doomsdayClassObj = new AndroidJavaObject("com.androidhelper.dalbenix.androidapphelperplugin.AppPlugin");
            return doomsdayClassObj.CallStatic<bool>("CheckExpansionFile", context, bundlerVersionCode);
        }

        void OnApplicationFocus(bool focus)
        {
            // Regaining focus, for instance when the system dialog closes, runs the check again so
            // the granted state and windows update.
            if (focus)
            {
                if(inited)
                    CheckPermission();
            }
        }

        void CheckPermission()
        {
            // While requireRestart is set the expansion-file shortcut is skipped, so the restart
            // prompt can still appear.
            if(!requireRestart && CheckExpansionFile())
            {
                allPermissionGranted = true;
                return;
            }

            // If no requester instance exists, nothing changes: allPermissionGranted keeps its
            // value and no window is shown.
            GvrPermissionsRequester permissionsRequester = GvrPermissionsRequester.Instance;
            if(permissionsRequester != null)
            {
                // Only the first name is tested; permissionNames holds a single entry.
                bool permGranted = permissionsRequester.IsPermissionGranted(permissionNames[0]);

                if (!permGranted)
                {
                    allPermissionGranted = false;
                    if (useRestart)
                    {
                        requireRestart = true;
                    }

                    permissionWindow.SetActive(true);
                }
                else
                {
                    if (requireRestart)
                    {
                        // Permission is now granted, but a restart was required, so the restart
                        // window shows and allPermissionGranted stays false.
                        restartWindow.SetActive(true);                
                    }
                    else
                    {
                        allPermissionGranted = true;
                    }
                    permissionWindow.SetActive(false);
                }
            }
            
        }

        public void RequestPermissions()
        {
            GvrPermissionsRequester permissionsRequester = GvrPermissionsRequester.Instance;
            if(permissionsRequester == null)
                return;

            // The permission is requested only when not yet granted. The resulting grant state is
            // read again by CheckPermission when focus returns.
            if (!permissionsRequester.IsPermissionGranted(permissionNames[0]))
            {
                if (permissionsRequester.ShouldShowRational(permissionNames[0]))
                {
                }

                permissionsRequester.RequestPermissions(permissionNames, (permissionResults) =>
                {
                    permissionList.Clear();
                    permissionList.AddRange(permissionResults);
                    foreach (var permission in permissionList)
                    {
                    }
                });
            }
        }
    }
}
