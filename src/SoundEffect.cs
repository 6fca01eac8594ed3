/*
 * Plays a named one-shot through AudioHandler at enable, on a repeating timer, or on each
 * collision, depending on the flags. In OnEnable, a positive repeateTime switches on playOnUpdate,
 * and with neither update nor collision mode the sound plays once right away. The fired flag makes
 * Update play once and lets the timer re-arm it.
 */
using UnityEngine;
using Metro2;

namespace Metro2
{
    public class SoundEffect : MonoBehaviour
    {
        [SerializeField]
        private string soundEffect;
        [SerializeField]
        private bool playLocal;
        [SerializeField]
        private bool playOnUpdate;
        [SerializeField]
        private bool playOnCollision;
        [SerializeField]
        private float repeateTime = 0;

        private bool fired = false;
        private float timer;

        private void OnEnable()
        {
            // This changes the serialized field itself, so update mode stays on for every later
            // enable.
            if (repeateTime > 0)
                playOnUpdate = true;
            fired = false;
            if (!playOnUpdate && !playOnCollision) 
            {
                fired = true;
                AudioHandler.instance.PlayOneShot(soundEffect, gameObject, playLocal);
            }
        }

        private void Update()
        {
            if (playOnCollision)
                return;

            // With repeateTime 2, the first Update arms the timer and plays, then it plays again
            // about every 2 seconds. Collision mode returns earlier, so timing never applies to
            // it.
            if (timer < Time.time && repeateTime > 0)
            {
                timer = Time.time + repeateTime;
                fired = false;
            }

            if (!fired && playOnUpdate)
            {
                fired = true;
                AudioHandler.instance.PlayOneShot(soundEffect, gameObject, playLocal);
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (playOnCollision)
            {
                fired = true;
                AudioHandler.instance.PlayOneShot(soundEffect, gameObject, playLocal);
            }
        }
    }
}
