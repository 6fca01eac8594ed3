/*
 * Replaces the scene's light probe data at start. Every probe is cleared, given the ambient
 * colour, then given a directional term for each listed light and for the optional foot light. The
 * edited array is then written back to the probe set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Metro2 {
    public class LightProbeControl : MonoBehaviour {
        public Color ambient;

        public float rangeMp = 1;
        public float intensityMp = 1;

        public Transform footLight;
        public float footLightIntensity;
        public float footLightRange;
        public Color footLightColor;

        public List<Light> lights;

        void Start() {
            SphericalHarmonicsL2[] shs = LightmapSettings.lightProbes.bakedProbes;
            Vector3[] positions = LightmapSettings.lightProbes.positions;
            int count = LightmapSettings.lightProbes.count;
            for(int i = 0; i < count; i++) {
                shs[i].Clear();
            }

            for(int i = 0; i < count; i++) {
                shs[i].AddAmbientLight(ambient);
            }

            foreach(Light l in lights) {
                for(int i = 0; i < count; i++) {
                    // Only the listed lights count. Their range and intensity are scaled by
                    // rangeMp and intensityMp, while the foot light uses its own values unscaled.
                    SHAddPointLight(positions[i], l.transform.position, l.range * rangeMp, l.color, l.intensity * intensityMp, ref shs[i]);
                }
            }

            if(footLight != null) {
                // Add lighting for the character
                for(int i = 0; i < count; i++) {
                    SHAddPointLight(positions[i], footLight.position, footLightRange, footLightColor, footLightIntensity, ref shs[i]);
                }
            }

            // Assigning the array back is the step that applies these edits to the probes.
            LightmapSettings.lightProbes.bakedProbes = shs;
        }

        void SHAddPointLight(Vector3 probePosition, Vector3 position, float range, Color color, float intensity, ref SphericalHarmonicsL2 sh) {
            Vector3 toLight = position - probePosition;
            // Falloff is 1/(1 + 25·d²/r²). Example: at d = 0 it is 1, at d = r/5 it is 0.5, and at
            // d = r it is 1/26 ≈ 0.038; it never reaches zero.
            float attenuation = 1.0f / (1.0f + 25.0f * toLight.sqrMagnitude / (range * range));
            sh.AddDirectionalLight(toLight.normalized, color, intensity * attenuation);
        }
    }
}
