/*
 * Types a string into a UI Text one character at a time, playing a click with random pitch for
 * each character, and can fade the text out. PlayAnimation starts typing; Update adds a character
 * whenever Time.time passes timer, spacing characters so the whole text takes about time seconds.
 * HideAnimation fades the alpha toward 0 every frame until it snaps to 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Metro2
{
    [RequireComponent(typeof(AudioSource))]
    [RequireComponent(typeof(Text))]
    public class TypewriterTextAnimator : MonoBehaviour
    {
        [SerializeField]
        private string text;
        [SerializeField]
        private float time;
        [SerializeField]
        private AudioClip soundEffect;
        [SerializeField]
        private Vector2 pitch;

        private Text uiText;
        private AudioSource audioSource;

        /// <summary>
        /// Set by the typing and hiding steps. While true, ResetAnimation and PlayAnimation return
        /// without doing anything.
        /// </summary>
        private bool animationInProgress;

        private bool animType;
        private bool animHide;

        private int typeIndex;
        private float timer;

        private void Start()
        {
            uiText = GetComponent<Text>();
            audioSource = GetComponent<AudioSource>();
            ResetAnimation();
        }

        private void Update()
        {
            if(animType && Time.time > timer)
            {
                AnimationType();
            }

            if(animHide)
            {
                AnimationHide();
            }
        }

        public void ResetAnimation()
        {
            if (animationInProgress)
                return;

            uiText.text = string.Empty;            
            animationInProgress = false;
        }

        public void PlayAnimation()
        {
            if (animationInProgress)
                return;

            ResetAnimation();
            animType = true;
            typeIndex = 0;
        }

        public void HideAnimation()
        {
            animHide = true;
        }

        private void AnimationType()
        {
            if (!animType)
                return;

            animationInProgress = true;

            audioSource.pitch = UnityEngine.Random.Range(pitch.x, pitch.y);
            audioSource.PlayOneShot(soundEffect);
            uiText.text += text[typeIndex];
            typeIndex++;
            if (typeIndex >= text.Length)
            {
                animType = false;
                animationInProgress = false;
            }
            // The interval is time divided by the text length; for 2 seconds and 20 characters,
            // that is one character every 0.1 seconds.
            timer = Time.time + time / text.Length;
        }

        private void AnimationHide()
        {
            if (!animHide)
                return;

            animationInProgress = true;

            // A lerp factor of deltaTime times 5 gives a quick fade, and alpha snaps to 0 once it
            // falls below 0.01.
            uiText.color = new Color(uiText.color.r, uiText.color.g, uiText.color.b, Mathf.Lerp(uiText.color.a, 0, Time.deltaTime * 5f));
            if(uiText.color.a < 0.01f)
            {
                uiText.color = new Color(uiText.color.r, uiText.color.g, uiText.color.b, 0);
                animHide = false;
                animationInProgress = false;
            }
        }
    }
}
