/*
 * Defines an asset, created from the Metro2/AudioBank menu, that groups sound data. It holds named
 * units, each with a source, a mixer group, looping, volume and pitch ranges and clips. It also
 * holds music clips and voiceovers keyed by event name.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

namespace Metro2
{
    [CreateAssetMenu(menuName = "Metro2/AudioBank")]
    public class AudioBank : ScriptableObject
    {
        public List<AudioBankUnit>   audioBank;
        public List<AudioClip>      musicBank;
        public List<Voiceover>      voiceoverBank;
    }
    
    [System.Serializable]
    public class AudioBankUnit
    {
        public string       name;
        public AudioSource  source;
        public AudioMixerGroup mixer;
        public bool         loop;
        [Header("Volume")]
        [Range(0.0f,1.0f)]
        public float        minVol;
        [Range(0.0f,1.0f)]
        public float        maxVol;
        [Header("Pitch")]
        [Range(-3.0f,3.0f)]
        public float        minPitch;
        [Range(-3.0f,3.0f)]
        public float        maxPitch;
        public List<AudioClip> clips;
    }

    [System.Serializable]
    public class Voiceover
    {
        public string eventName;
        /// <summary>
        /// Unlike the unit volumes, this has no range limit in the inspector.
        /// </summary>
        public float volumeScale;
        public List<AudioClip> clips;
    }
}
