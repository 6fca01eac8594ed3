/*
 * Fades the logo's alpha along animCurve in fixed-update steps. When the curve ends, it starts the
 * permission check and loads nextScene once all permissions are granted. Escape quits the
 * application at any time. FadeOut separately fades a black overlay in over one second and lowers
 * flare strength. The overlay is drawn with GL in OnPostRender, which Unity calls only when this
 * script is on a camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Metro2 {
    public class LogoScene : MonoBehaviour {
        public Image logo;
        public AnimationCurve animCurve;
        public Material fadeMaterial;

        public string nextScene = "MainMenu";

        bool isFading;

        void Start() {
            StartCoroutine(AnimateLogo());
        }

        void Update() {
            if(Input.GetKeyDown(KeyCode.Escape)) {
                Application.Quit();
            }
        }

        IEnumerator AnimateLogo() {
            float animTimer = 0;

            while(animTimer <= animCurve.keys[animCurve.length - 1].time) {
                logo.color = new Color(logo.color.r, logo.color.g, logo.color.b, animCurve.Evaluate(animTimer));

                // Time advances by fixedDeltaTime once per fixed update, so the curve plays at
                // fixed-step speed regardless of frame rate.
                animTimer += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }

            PermissionRequester.instance.StartPermissionCheck();
            // LoadScene is invoked one second later, and again each second until all permissions
            // are granted.
            Invoke("LoadScene", 1);
        }

        public void FadeOut() {
            StartCoroutine(FadeOutCo());
        }

        void LoadScene() {
            if(PermissionRequester.instance.allPermissionGranted) {
                SceneManager.LoadScene(nextScene);
            } else {
                Invoke("LoadScene", 1);
            }
        }

        IEnumerator FadeOutCo() {
            // Over 1 s, alpha rises from 0 to 1 while the flare strength falls from 1 to 0.
            // Example: at 0.25 s, alpha is 0.25 and flare strength is 0.75.
            Color fadeColor = new Color(0, 0, 0, 0f);
            float fadeTime = 1.0f;
            float elapsedTime = 0.0f;

            fadeMaterial.color = fadeColor;
            Color color = fadeColor;

            // Fade to full, disable flare
            isFading = true;
            while(elapsedTime < fadeTime) {
                yield return new WaitForEndOfFrame();
                elapsedTime += Time.deltaTime;
                color.a = Mathf.Clamp01(elapsedTime / fadeTime);
                RenderSettings.flareStrength = 1 - color.a;
                fadeMaterial.color = color;
            }
        }

        void OnPostRender() {
            // isFading is never cleared, so once a fade starts the quad keeps being drawn at the
            // material's final colour.
            if(isFading) {
                this.fadeMaterial.SetPass(0);
                GL.PushMatrix();
                // LoadOrtho maps 0..1 to the full viewport, so the four vertices below cover the
                // whole screen.
                GL.LoadOrtho();
                GL.Color(this.fadeMaterial.color);
                GL.Begin(GL.QUADS);
                GL.Vertex3(0f, 0f, -12f);
                GL.Vertex3(0f, 1f, -12f);
                GL.Vertex3(1f, 1f, -12f);
                GL.Vertex3(1f, 0f, -12f);
                GL.End();
                GL.PopMatrix();
            }
        }
    }
}
