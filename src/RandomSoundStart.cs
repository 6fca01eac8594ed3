/*
 * Starts this object's AudioSource at a random time within the first half of its clip; a 10-second
 * clip starts somewhere between 0 and 5 seconds.
 */
using UnityEngine;

namespace Metro2
{
    public class RandomSoundStart : MonoBehaviour
    {
        private void Start()
        {
            var source = GetComponent<AudioSource>();
            if(source != null)
            {
                source.time = Random.Range(0f, source.clip.length / 2f);
                source.Play();
            }
        }
    }
}
