/*
 * Drives the intensity of the Light on the same object along curve, from time zero up to the
 * curve's last key time, then stops updating; without a Light it does nothing.
 */
using UnityEngine;

namespace Metro2 {
    public class LightAnimator : MonoBehaviour {
        public AnimationCurve curve;

        Light light;

        float timer;
        float length;
        void Start() {
            light = GetComponent<Light>();
            if(light == null) return;
            timer = 0;
            length = curve.keys[curve.length - 1].time;
        }

        void Update() {
            if(timer > length || light == null) return;
            light.intensity = curve.Evaluate(timer);
            timer += Time.deltaTime;
        }
    }
}
