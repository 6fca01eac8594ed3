/*
 * Lets scene events drive AudioHandler for one named sound tied to this object. With playOnStart
 * set, the sound plays in Start instead.
 */
using UnityEngine;
using Metro2;

namespace Metro2
{
    public class PlaySound : MonoBehaviour
    {
        [SerializeField]
        private string soundEffect;
        [SerializeField]
        private bool playOnStart;

        private void Start()
        {
            if (playOnStart)
                AudioHandler.instance.Play(soundEffect, gameObject);
        }

        /// <summary>
        /// Does nothing when playOnStart is set, so a hooked-up event can't start the sound a
        /// second time.
        /// </summary>
        public void Play()
        {
            if (!playOnStart)
                AudioHandler.instance.Play(soundEffect, gameObject);
        }

        public void Pause()
        {
            AudioHandler.instance.Pause(soundEffect, gameObject);
        }

        public void Stop()
        {
            AudioHandler.instance.Stop(soundEffect, gameObject);
        }

        public void PlayOneShot()
        {
            AudioHandler.instance.PlayOneShot(soundEffect, gameObject, false);
        }
    }
}
