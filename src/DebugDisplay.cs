/*
 * Shows a frame-rate readout in a UI text, and hides its own object at start unless the DevMode
 * preference is nonzero and isEnable is set. On GearVR the number comes from OVRPlugin; elsewhere
 * it is the smoothed rate that LateUpdate keeps, which it updates only on Daydream.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugDisplay : MonoBehaviour {

    public Text fpsCounter;

    private bool isEnable;
    private float fps = 60;

    private void Start() {
        if(PlayerPrefs.GetInt("DevMode", 0) == 0 || !isEnable) {
            gameObject.SetActive(false);
        }
    }

    private void Update() {
        if(fpsCounter != null) {
            if(Metro2.PlatformSettings.instance.platform == Metro2.Platform.GearVR) {
                fpsCounter.text = (int)OVRPlugin.GetAppFramerate() + "FPS";
            } else {
                fpsCounter.text = (int)fps + "FPS";
            }
        }
    }

    private void LateUpdate() {
        if(Metro2.PlatformSettings.instance.platform == Metro2.Platform.Daydream) {
            float timeDelta = Time.unscaledDeltaTime;
            // The blend weight is dt / (0.5 + dt): at 60 FPS (dt ≈ 0.0167) it is about 0.032, so
            // the average settles over roughly half a second.
            float amount = timeDelta / (0.5f + timeDelta);
            float currfps = 1.0f / timeDelta;
            fps = Mathf.Lerp(fps, currfps, amount);
        }
    }
}
