/*
 * Plays a looping track from the bank's music list with a volume fade-in, and fades it out on
 * Stop; a coroutine samples the given AnimationCurve each fixed step. The AudioSource is taken
 * from this object in Start, so Play and Stop do nothing before then.
 */
using UnityEngine;
using System.Collections;

namespace Metro2
{
    public class BackgroundMusic : MonoBehaviour
    {
        public AnimationCurve fadeIn;

        public AnimationCurve fadeOut;

        public AudioBank audioBank;

        AudioSource audioSource;

        // Use this for initialization
        void Start()
        {
            audioSource = GetComponent<AudioSource>();
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// A negative number picks a random track; an index past the list returns. Calls are
        /// ignored while a track is playing, including during a fade-out, until that fade stops the
        /// source.
        /// </summary>
        public void Play(int number)
        {
            if (audioSource == null || audioSource.isPlaying || audioBank.musicBank == null || audioBank.musicBank.Count == 0 || number >= audioBank.musicBank.Count)
                return;

            if(number < 0)
            {
                number = Random.Range(0, audioBank.musicBank.Count);
            }



            audioSource.volume = fadeIn.Evaluate(0);
            audioSource.clip = audioBank.musicBank[number];
            audioSource.loop = true;
            audioSource.Play();

            StartCoroutine(SetVolume(fadeIn));

        }

        public void Stop()
        {
            if (audioSource == null || !audioSource.isPlaying)
                return;

            // Starts from the curve's value at its last key.
            audioSource.volume = fadeOut.Evaluate(fadeOut.keys[fadeOut.length - 1].time);
            StartCoroutine(SetVolume(fadeOut));
        }

        /// <summary>
        /// Samples the curve from 0 to its last key time; a 2 s curve with 0.02 s steps takes about
        /// 100 samples. A final value of zero or less stops the source, so fade-out ends playback
        /// while fade-in keeps it.
        /// </summary>
        IEnumerator SetVolume(AnimationCurve curve)
        {
            float time = 0;

            while (time <= curve.keys[curve.length - 1].time)
            {
                audioSource.volume = curve.Evaluate(time);
                time += Time.fixedDeltaTime;

                yield return new WaitForFixedUpdate();
            }

            audioSource.volume = curve.Evaluate(curve.keys[curve.length - 1].time);

            if (audioSource.volume <= 0)
            {
                audioSource.Stop();
            }

        }

    }
}
