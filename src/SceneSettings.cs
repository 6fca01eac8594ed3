/*
 * Applies per-scene performance settings in Awake: OVRManager CPU and GPU levels only on GearVR,
 * plus the VR render scale and the quality MSAA sample count when their flags are set.
 */
using UnityEngine;
using Metro2;

namespace Metro2
{
    public class SceneSettings : MonoBehaviour
    {
        public bool useRenderScale = false;
        public int cpuLevel = 2;
        public int gpuLevel = 2;
        public bool useMSAASet = true;

        public float renderScale = 0.7f;
        public int msaaSet = 2;

        private void Awake()
        {
            if(PlatformSettings.instance.platform == Platform.GearVR)
            {
                OVRManager.cpuLevel = cpuLevel;
                OVRManager.gpuLevel = gpuLevel;
            }

            if(useRenderScale)
            {
                UnityEngine.VR.VRSettings.renderScale = renderScale;
            }

            if(useMSAASet)
            {
                QualitySettings.antiAliasing = msaaSet;
            }            
        }
    }
}
