// Stand-in for the Unity engine's audio (UnityEngine.AudioSource, AudioClip, AudioListener and
// UnityEngine.Audio.AudioMixerGroup): own code written from the callers in src/, not the engine.
// Nothing is heard; a source only keeps time so that isPlaying and time answer as they would.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float clipLength;

        // Host's side: the scenes make blank placeholder clips with a name and a length in seconds.
        public AudioClip(string name, float length)
        {
            this.name = name;
            clipLength = length;
        }

        public float length
        {
            get { return clipLength; }
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        private AudioClip currentClip;
        private bool playing;
        private bool paused;
        private float position;     // seconds into the clip; negative while a PlayDelayed delay runs
        private float oneShotLeft;  // seconds until the longest running one-shot ends
        private int seenFrame;      // the last frame in which the source was enabled on an active object

        private float sourceVolume = 1f;

        public float volume
        {
            get { return sourceVolume; }
            set { sourceVolume = Mathf.Clamp01(value); }
        }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Assigning another clip stops what the source was playing.
        public AudioClip clip
        {
            get { return currentClip; }
            set
            {
                if (value == currentClip)
                {
                    return;
                }
                currentClip = value;
                playing = false;
                position = 0f;
            }
        }

        public float time
        {
            get { return position > 0f ? position : 0f; }
            set { position = value < 0f ? 0f : value; }
        }

        public bool isPlaying
        {
            get
            {
                StopIfSwitchedOff();
                return !paused && (playing || oneShotLeft > 0f);
            }
        }

        // Continues a paused clip; otherwise starts the clip from `time` (0 after Stop, or the
        // value set before), or from the start when it was already playing.
        public void Play()
        {
            if (!CanPlay())
            {
                return;
            }
            bool wasPaused = paused;
            paused = false;
            if (currentClip == null || (wasPaused && playing && position >= 0f))
            {
                return;
            }
            if (playing || position < 0f || position >= currentClip.length)
            {
                position = 0f;
            }
            playing = true;
            EngineHost.Report("sound", this, currentClip.name);
        }

        public void PlayDelayed(float delay)
        {
            if (delay <= 0f)
            {
                Play();
                return;
            }
            if (!CanPlay() || currentClip == null)
            {
                return;
            }
            paused = false;
            playing = true;
            position = -delay;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !CanPlay())
            {
                return;
            }
            oneShotLeft = System.Math.Max(oneShotLeft, clip.length / System.Math.Abs(pitch));
            EngineHost.Report("sound", this, clip.name);
        }

        public void Pause()
        {
            if (playing || oneShotLeft > 0f)
            {
                paused = true;
            }
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0f;
            oneShotLeft = 0f;
        }

        // Sound runs in real time, so the unscaled frame time is used.
        internal override void EngineUpdate()
        {
            StopIfSwitchedOff();
            seenFrame = EngineHost.frameCount;
            if (paused)
            {
                return;
            }
            float dt = Time.unscaledDeltaTime;
            if (oneShotLeft > 0f)
            {
                oneShotLeft = System.Math.Max(0f, oneShotLeft - dt);
            }
            if (!playing)
            {
                return;
            }
            if (currentClip == null)
            {
                playing = false;
                position = 0f;
                return;
            }
            if (position < 0f)
            {
                position += dt;
                if (position < 0f)
                {
                    return;
                }
                EngineHost.Report("sound", this, currentClip.name);
                position *= System.Math.Abs(pitch);
            }
            else
            {
                position += dt * System.Math.Abs(pitch);
            }
            float length = currentClip.length;
            if (position >= length)
            {
                if (!loop)
                {
                    playing = false;
                    position = 0f;
                }
                else if (length > 0f)
                {
                    position %= length;
                }
            }
        }

        // As in the engine, a disabled source or one on an inactive object does not start.
        private bool CanPlay()
        {
            if (!enabled || gameObject == null || !gameObject.activeInHierarchy)
            {
                return false;
            }
            StopIfSwitchedOff();
            seenFrame = EngineHost.frameCount;
            return true;
        }

        // Disabling a source or deactivating its object stops it. The host updates only enabled
        // sources on active objects, so a source that missed a frame's update was switched off.
        private void StopIfSwitchedOff()
        {
            if ((playing || oneShotLeft > 0f) && EngineHost.frameCount - seenFrame > 1)
            {
                Stop();
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        // Host's side: a named placeholder group for the audio bank's units.
        public AudioMixerGroup(string name)
        {
            this.name = name;
        }
    }
}
