/*
 * Drives a full-screen overlay Image whose alpha is the fade intensity, set either directly or by
 * a named curve from fadeCurves. A fade coroutine sets fadeInProgress, which blocks SetIntensity
 * and other fades until it ends, raises OnScreenFadedOut once when intensity passes 0.95, and
 * raises OnFadeFinished at the end. The comfort-mode calls swap in a fixed sprite, and
 * ComfortModeFadeIn leaves the overlay opaque and disables later changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Metro2.Player {
    [Serializable]
    public class ScreenFadeType {
        public string name;
        public AnimationCurve curve;
        public Texture2D texture;
        public Sprite sprite;
        /// <summary>
        /// When set, lens flare strength is driven as the inverse of the overlay intensity during
        /// the fade.
        /// </summary>
        public bool affectFlares = true;
    }

    public class ScreenOverlayHandler : MonoBehaviour {
        public enum FadeScreenArg {
            FadeIn,
            FadeOut
        }

        [SerializeField]
        private float startIntensity;
        [SerializeField]
        private Image overlayImage;
        [SerializeField]
        private Sprite comfortModeDeathImage;

        public List<ScreenFadeType> fadeCurves;
        public bool disable = false;
        /// <summary>
        /// Set only by ComfortModeFadeIn; if that runs before Start, this makes Start skip its
        /// setup so the opaque overlay is kept.
        /// </summary>
        private bool locked = false;

        public event EventHandler OnFadeFinished;
        public event EventHandler OnScreenFadedOut;

        public bool fadeInProgress { get; private set; }

        public float currentIntensity { get; private set; }

        private void Start() {
            if (locked) {
                return;
            }
            if (disable) {
                overlayImage.gameObject.SetActive(false);
            }
            SetIntensity(startIntensity);
        }

        private void Update() {
        }

        /// <summary>
        /// Values outside 0 to 1 are clamped, and calls made while disabled or during a fade are
        /// dropped rather than queued.
        /// </summary>
        public void SetIntensity(float value) {
            if (disable) {
                return;
            }
            if (fadeInProgress) {
                return;
            }
            value = Mathf.Clamp(value, 0f, 1f);
            SetAlpha(value);
        }

        public bool FadeScreen(string fadeType) {
            if (disable) {
                return false;
            }
            if (fadeInProgress) {
                return false;
            }
            // Lookup uses the exact name, and the first match wins if names repeat; an unknown
            // name returns false and changes nothing.
            ScreenFadeType curve = fadeCurves.Find(i => i.name == fadeType);
            if (curve == null) {
                return false;
            }
            overlayImage.sprite = curve.sprite;
            StartCoroutine(FadeScreenRoutine(curve));
            return true;
        }

        private System.Collections.IEnumerator FadeScreenRoutine(ScreenFadeType curve) {
            fadeInProgress = true;
            // The duration is the last key's time, so the curve needs at least one key.
            float length = curve.curve.keys[curve.curve.length - 1].time;
            float time = 0f;
            bool blackEventFired = false;
            while (time < length) {
                // The curve is evaluated before time advances, so the first step shows its value
                // at time 0.
                float newIntensity = curve.curve.Evaluate(time);
                time += Time.fixedDeltaTime;

                currentIntensity = newIntensity;
                SetAlpha(currentIntensity);

                if (curve.affectFlares) {
                    RenderSettings.flareStrength = 1f - currentIntensity;
                }
                // Intensity above 0.95 counts as a black screen; blackEventFired limits the event
                // to one call per fade.
                if (newIntensity > 0.95f && !blackEventFired && OnScreenFadedOut != null) {
                    blackEventFired = true;
                    OnScreenFadedOut(gameObject, null);
                }

                yield return new WaitForFixedUpdate();
            }

            // The final key's value is applied after the loop, because stepping by fixedDeltaTime
            // can stop short of the last key.
            currentIntensity = curve.curve.Evaluate(curve.curve.keys[curve.curve.length - 1].time);
            SetAlpha(currentIntensity);
            if (curve.affectFlares) {
                RenderSettings.flareStrength = 1f - currentIntensity;
            }
            // Raises the faded-out event here when only the final value crosses the threshold.
            if (currentIntensity > 0.95f && !blackEventFired && OnScreenFadedOut != null) {
                blackEventFired = true;
                OnScreenFadedOut(gameObject, null);
            }
            if (OnFadeFinished != null) {
                OnFadeFinished(gameObject, null);
            }

            fadeInProgress = false;
        }

        private void SetAlpha(float alpha) {
            overlayImage.color = new Color(overlayImage.color.r, overlayImage.color.g, overlayImage.color.b, alpha);

            // A near-zero alpha deactivates the image object so a transparent overlay is not
            // drawn.
            if (alpha <= 0.01f) {
                overlayImage.gameObject.SetActive(false);
            } else {
                overlayImage.gameObject.SetActive(true);
            }
        }

        public bool ComfortModeFadeOut(string fadeType) {
            if (disable) {
                return false;
            }
            if (fadeInProgress) {
                return false;
            }
            ScreenFadeType curve = fadeCurves.Find(i => i.name == fadeType);
            if (curve == null) {
                return false;
            }
            // Behaves like FadeScreen but shows the comfort-mode image instead of the curve's
            // sprite.
            overlayImage.sprite = comfortModeDeathImage;
            StartCoroutine(FadeScreenRoutine(curve));
            return true;
        }

        /// <summary>
        /// Skips the disable and fade checks: it shows the comfort-mode image at full alpha at
        /// once, raises OnFadeFinished, then sets disable and locked so later SetIntensity and fade
        /// calls return early.
        /// </summary>
        public void ComfortModeFadeIn() {
            overlayImage.sprite = comfortModeDeathImage;
            SetAlpha(1f);
            if (OnFadeFinished != null) {
                OnFadeFinished(gameObject, null);
            }
            disable = true;
            locked = true;
        }
    }
}
