/*
 * Hidden secret that is revealed by shooting it once. Start hides the reward object. If the
 * PlayerPrefs key named by ppVarName already holds "True", it counts the secret for this level at
 * once. ProjectileImpact plays the animation, sound and log message, and counts the secret unless
 * it is already counted. It then saves the flag, disables its collider, shows the reward and hides
 * disableObject.
 */
using UnityEngine;

namespace Metro2.Level
{
    public class LevelSecret : MonoBehaviour
    {
        [SerializeField]
        private string animatorTrigger = "Secret";

        [SerializeField]
        private string secretMsg;

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private string ppVarName;

        [SerializeField]
        private string soundEffect;

        [SerializeField]
        private GameObject secretObject;

        [SerializeField]
        private GameObject disableObject;

        [SerializeField]
        private AudioSource audioSource;

        /// <summary>
        /// fired lets the reveal run only once; counted keeps a secret found in an earlier session
        /// from being reported to LevelManager a second time.
        /// </summary>
        private bool fired;

        private bool counted;

        //--------------------------------------------------------------------------------------------------------------------------------------------

        // Use this for initialization
        private void Start()
        {
            if(secretObject != null)
            {
                secretObject.SetActive(false);
            }

            if (ppVarName != string.Empty)
            {
                // The flag is stored as a string; a missing key defaults to bool.FalseString, so a
                // secret never found parses as false.
                var found = bool.Parse(PlayerPrefs.GetString(ppVarName, bool.FalseString));
                if (found)
                {
                    LevelManager.instance.SecretFound();
                    counted = true;
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public void ProjectileImpact(ProjectileImpactProperties impact)
        {
            if (fired)
            {
                return;
            }

            fired = true;

            if(animator != null)
            {
                animator.SetTrigger(animatorTrigger);
            }

            if(soundEffect != string.Empty)
            {
                AudioHandler.instance.PlayOneShot(soundEffect, audioSource);
            }

            LogHandler.instance.AddMessage(secretMsg, 3f);

            if (!counted)
            {
                LevelManager.instance.SecretFound();
                counted = true;
            }

            if (ppVarName != string.Empty)
            {
                // Save writes the flag to storage right away instead of waiting for the
                // application to quit.
                PlayerPrefs.SetString(ppVarName, bool.TrueString);
                PlayerPrefs.Save();
            }

            // Takes the object out of physics queries once the secret is revealed.
            var col = GetComponent<Collider>();
            if(col != null)
            {
                col.enabled = false;
            }

            if(secretObject != null)
            {
                secretObject.SetActive(true);
            }

            if(disableObject != null)
            {
                disableObject.SetActive(false);
            }
        }
    }
}
