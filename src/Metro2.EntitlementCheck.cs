/*
 * Reports the result of a platform ownership check through
 * PlatformSettings.instance.entitlementCheckPassed for other code to read. The flag is left
 * untouched off GearVR. It stays true when the platform core is already initialized, so only a
 * fresh initialization requests the check.
 */
using UnityEngine;

namespace Metro2
{
    /// <summary>
    /// On GearVR, checks store ownership once. On failure it shows a message and quits 5 s later.
    /// </summary>
    public class EntitlementCheck : MonoBehaviour
    {
        public string appid;
        public GameObject entitlementMsg;

        private void Start()
        {
            entitlementMsg.SetActive(false);

            if (PlatformSettings.instance.platform == Platform.GearVR)
            {
                PlatformSettings.instance.entitlementCheckPassed = true;
                if (!Oculus.Platform.Core.IsInitialized())
                {
                    // Marked false until the asynchronous callback answers, so code reading the
                    // flag in between sees a failed check.
                    PlatformSettings.instance.entitlementCheckPassed = false;
                    Oculus.Platform.Core.AsyncInitialize(appid);
                    Oculus.Platform.Entitlements.IsUserEntitledToApplication()
                        .OnComplete(EntitlementsCallback);
                }
            }
        }

        void EntitlementsCallback(Oculus.Platform.Message message)
        {
            // Any error message counts as not entitled.
            if (!message.IsError)
            {
                PlatformSettings.instance.entitlementCheckPassed = true;
            }
            else
            {
                PlatformSettings.instance.entitlementCheckPassed = false;
                entitlementMsg.SetActive(true);
                Invoke("CloseApp", 5.0f);
            }
        }

        void CloseApp()
        {
            Application.Quit();
        }
    }
}
