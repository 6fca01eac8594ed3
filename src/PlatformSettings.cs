/*
 * Chooses the VR platform in Awake and destroys the scene objects that belong to the other
 * platform, then tracks Daydream controller connection every frame. Awake sets the platform to
 * Daydream, which destroys the GearVR objects and lets the back button leave the app. The GearVR
 * branch instead destroys the Daydream objects and relays OVRManager headset mount and unmount
 * through HMDMounted and HMDUnmounted. On Daydream, Escape quits the app.
 */
using UnityEngine;
using Metro2.Controller;

namespace Metro2
{
    public enum Platform
    {
        Daydream,
        GearVR
    }

    public class PlatformSettings : MonoBehaviour
    {
        private static PlatformSettings _instance;
        public static PlatformSettings instance
        {
            get
            {
                if (_instance == null)
                    _instance = FindObjectOfType<PlatformSettings>();

                return _instance;
            }
        }

        /// <summary>
        /// Read by other scripts; SceneSettings, for example, applies CPU and GPU levels only when
        /// this is GearVR.
        /// </summary>
        public Platform platform { get; private set; }
        public bool daydreamControllerConnected { get; private set; }

        public System.Collections.Generic.List<GameObject> daydreamGameObjects;
        public System.Collections.Generic.List<GameObject> gearvrGameObjects;
        [HideInInspector]
        public bool entitlementCheckPassed;

        /// <summary>
        /// Plain delegate fields rather than events. Each is raised with this component as sender
        /// and null arguments.
        /// </summary>
        public System.EventHandler HMDMounted;
        public System.EventHandler HMDUnmounted;

        private void Awake()
        {
            platform = Platform.Daydream;

            if (platform == Platform.Daydream)
            {
                Input.backButtonLeavesApp = true;
                for (int i = 0; i < gearvrGameObjects.Count; i++)
                    Destroy(gearvrGameObjects[i]);
            }
            else
            {
                for (int i = 0; i < daydreamGameObjects.Count; i++)
                    Destroy(daydreamGameObjects[i]);

                OVRManager.HMDMounted += OnHMDMounted;
                OVRManager.HMDUnmounted += OnHMDUnmounted;
            }
        }

        private void OnHMDMounted()
        {
            if (HMDMounted != null)
                HMDMounted(this, null);
        }

        private void OnHMDUnmounted()
        {
            if (HMDUnmounted != null)
                HMDUnmounted(this, null);
        }        
    
        private void Update()
        {
            if (platform == Platform.Daydream)
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                    Application.Quit();

                // True only while the state is Connected; every other state gives false. The value
                // is refreshed once per frame.
                if (GvrControllerInput.State == GvrConnectionState.Connected)
                    daydreamControllerConnected = true;
                else
                    daydreamControllerConnected = false;
            }
        }
    }
}
