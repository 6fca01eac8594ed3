/*
 * Looks up named sound entries in a shared bank asset and plays them on an AudioSource, picking a
 * random clip and a random volume and pitch within each entry's range. The play methods follow the
 * same steps: return early on an empty bank or an entry with no clips, pick a source, swap the
 * mixer group if needed, set loop, volume and pitch, then play. A source passed in or found on an
 * owner object comes first, then the entry's own source, then the handler's global source, though
 * the owner overloads skip the entry's source when the owner has none. The class also chains two
 * entries, crossfades two sources in a coroutine, and gates voiceover lines with a cooldown timer
 * and the nextVoiceover field, which StartVoiceover reads when it runs, possibly after an Invoke
 * delay.
 */
using System.Collections;
using UnityEngine;

namespace Metro2
{
    public class AudioHandler : MonoBehaviour
    {
        /// <summary>
        /// Cache for the instance getter; null until the first access finds a handler in the scene.
        /// </summary>
        static AudioHandler _instance;
        public GameObject localAudioSourcePrefab;
        public AudioSource globalAudioSource;
        public AudioBank audioBankScriptableObject;
        public bool disableVoiceover;
        /// <summary>
        /// Time.time before which voiceover requests are dropped; starting at zero lets the first
        /// request through.
        /// </summary>
        float voiceoverTimer = 0;
        /// <summary>
        /// Carries the event name from PlayVoiceover to StartVoiceover, because a method started by
        /// Invoke with a string name gets no arguments.
        /// </summary>
        string nextVoiceover;
        /// <summary>
        /// Lazy lookup: when the cache is null, or holds a destroyed handler (Unity's null check
        /// treats it as null), it searches the scene again; with no handler present it returns null
        /// and searches on every access.
        /// </summary>
        public static AudioHandler instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<AudioHandler>();
                }

                return _instance;
            }
        }


        /// <summary>
        /// Also stops one-shots and voiceovers, since every path without a more specific source
        /// falls back to this global source.
        /// </summary>
        public void StopGlobal()
        {
            globalAudioSource.Stop();
        }


        /// <summary>
        /// Assigns the clip to the source instead of layering it, so it replaces what that source
        /// was playing. Lookup is by exact name and Find returns the first match, so with duplicate
        /// names only the first entry plays; a missing name or an entry without clips returns
        /// silently.
        /// </summary>
        public void Play(string name)
        {
            if (audioBankScriptableObject.audioBank == null || audioBankScriptableObject.audioBank.Count == 0)
                return;

            var unit = audioBankScriptableObject.audioBank.Find(i => i.name == name);

            if (unit == null || unit.clips == null || unit.clips.Count == 0)
                return;

            //if unit has source, plays on it, otherwise plays on globalAudiosource of AudioHandler
            AudioSource src = unit.source != null ? unit.source : globalAudioSource;

            //Changes any mixer only if it's not alreayd the correct one
            if (unit.mixer != null && src.outputAudioMixerGroup != unit.mixer)
                src.outputAudioMixerGroup = unit.mixer;

            // Set on every call because the source may be shared and left looping by an earlier
            // entry.
            src.loop = unit.loop;

            //Parameters are random between a min and a max
            float newVol = (unit.minVol != unit.maxVol && unit.minVol < unit.maxVol) ? Random.Range(unit.minVol, unit.maxVol) : unit.maxVol;
            float newPitch = (unit.minPitch != unit.maxPitch && unit.minPitch < unit.maxPitch) ? Random.Range(unit.minPitch, unit.maxPitch) : unit.maxPitch;

            src.volume = newVol;
            src.pitch = newPitch;
            // The int overload of Random.Range excludes its upper bound, so with 3 clips the index
            // is 0, 1 or 2.
            src.clip = unit.clips[Random.Range(0, unit.clips.Count)];

            src.Play();
        }

        /// <summary>
        /// The owner's AudioSource (on the owner object itself, not its children) wins; an owner
        /// without one falls back to the global source, and the entry's own source is used only
        /// when owner is null.
        /// </summary>
        public void Play(string name, GameObject owner)
        {
            if (audioBankScriptableObject.audioBank == null || audioBankScriptableObject.audioBank.Count == 0)
                return;

            var unit = audioBankScriptableObject.audioBank.Find(i => i.name == name);

            if (unit == null || unit.clips == null || unit.clips.Count == 0)
                return;

            AudioSource src = globalAudioSource;

            //If owner is not null, we plays on its source, otherwise we fallback on the source of the unit and finally on the global audiosource of the AudioHandler
            if (owner != null)
            {
                var ownerSource = owner.GetComponent<AudioSource>();
                if (ownerSource != null)
                    src = ownerSource;
            }
            else if (unit.source != null)
                src = unit.source;

            //Changes any mixer only if it's not alreayd the correct one
            if (unit.mixer != null && src.outputAudioMixerGroup != unit.mixer)
                src.outputAudioMixerGroup = unit.mixer;

            src.loop = unit.loop;

            //Parameters are random between a min and a max
            float newVol = (unit.minVol != unit.maxVol && unit.minVol < unit.maxVol) ? Random.Range(unit.minVol, unit.maxVol) : unit.maxVol;
            float newPitch = (unit.minPitch != unit.maxPitch && unit.minPitch < unit.maxPitch) ? Random.Range(unit.minPitch, unit.maxPitch) : unit.maxPitch;

            src.volume = newVol;
            src.pitch = newPitch;
            src.clip = unit.clips[Random.Range(0, unit.clips.Count)];

            src.Play();
        }

        /// <summary>
        /// PlayOneShot leaves the source's clip and loop untouched and layers this clip over
        /// whatever is playing; volume and pitch are set on the source itself, so they also change
        /// sounds already playing from it.
        /// </summary>
        public void PlayOneShot(string name)
        {
            if (audioBankScriptableObject.audioBank == null || audioBankScriptableObject.audioBank.Count == 0)
                return;

            var unit = audioBankScriptableObject.audioBank.Find(i => i.name == name);

            if (unit == null || unit.clips == null || unit.clips.Count == 0)
                return;

            //if unit has source, plays on it, otherwise plays on globalAudiosource of AudioHandler
            AudioSource src = unit.source != null ? unit.source : globalAudioSource;

            //Changes any mixer only if it's not alreayd the correct one
            if (unit.mixer != null && src.outputAudioMixerGroup != unit.mixer)
                src.outputAudioMixerGroup = unit.mixer;

            //Parameters are random between a min and a max
            float newVol = (unit.minVol != unit.maxVol && unit.minVol < unit.maxVol) ? Random.Range(unit.minVol, unit.maxVol) : unit.maxVol;
            float newPitch = (unit.minPitch != unit.maxPitch && unit.minPitch < unit.maxPitch) ? Random.Range(unit.minPitch, unit.maxPitch) : unit.maxPitch;

            src.volume = newVol;
            src.pitch = newPitch;

            src.PlayOneShot(unit.clips[Random.Range(0, unit.clips.Count)]);
        }

        /// <summary>
        /// With an owner and createLocalAudioSource, a pooled prefab is spawned at the owner's
        /// position with no parent, so the sound stays where the owner was instead of following it.
        /// The prefab needs an AudioSource, since the component found on it is used directly.
        /// </summary>
        public void PlayOneShot(string name, GameObject owner, bool createLocalAudioSource = false)
        {
            if (audioBankScriptableObject.audioBank == null || audioBankScriptableObject.audioBank.Count == 0)
                return;

            var unit = audioBankScriptableObject.audioBank.Find(i => i.name == name);

            if (unit == null || unit.clips == null || unit.clips.Count == 0)
                return;

            // Picked before the source because its length also sets when a pooled source is
            // returned.
            AudioClip clip = unit.clips[Random.Range(0, unit.clips.Count)];

            AudioSource src = globalAudioSource;

            //If owner is not null, we plays on its source, otherwise we fallback on the source of the unit and finally on the global audiosource of the AudioHandler
            if (owner != null)
            {
                if (createLocalAudioSource)
                {
                    GameObject obj = PoolManager.instance.InstantiateObject(localAudioSourcePrefab, owner.transform.position, Quaternion.identity, null);
                    src = obj.GetComponent<AudioSource>();
                }
                else
                {
                    var ownerSource = owner.GetComponent<AudioSource>();
                    if (ownerSource != null)
                        src = ownerSource;
                }
            }
            else if (unit.source != null)
                src = unit.source;

            //Changes any mixer only if it's not alreayd the correct one
            if (unit.mixer != null && src.outputAudioMixerGroup != unit.mixer)
                src.outputAudioMixerGroup = unit.mixer;

            //Parameters are random between a min and a max
            float newVol = (unit.minVol != unit.maxVol && unit.minVol < unit.maxVol) ? Random.Range(unit.minVol, unit.maxVol) : unit.maxVol;
            float newPitch = (unit.minPitch != unit.maxPitch && unit.minPitch < unit.maxPitch) ? Random.Range(unit.minPitch, unit.maxPitch) : unit.maxPitch;

            src.volume = newVol;
            // Example for the return delay below: a 2 s clip at pitch 0.5 plays for 4 s, so the
            // pooled source goes back after 4.1 s; Mathf.Abs keeps the delay positive when pitch
            // is negative.
            src.pitch = newPitch;

            // A pooled local source goes back to the pool 0.1 seconds after the clip ends at this
            // pitch.
            if (owner != null && createLocalAudioSource)
                PoolManager.instance.DestroyObject(src.gameObject, clip.length / Mathf.Abs(newPitch) + .1f);

            src.PlayOneShot(clip);
        }

        /// <summary>
        /// The name-based Pause, Resume and Stop only reach an entry's own source; entries without
        /// one, played on the global or an owner's source, are not affected.
        /// </summary>
        public void Pause(string name)
        {
            if (audioBankScriptableObject.audioBank == null || audioBankScriptableObject.audioBank.Count == 0)
                return;

            var unit = audioBankScriptableObject.audioBank.Find(i => i.name == name);

            if (unit == null || unit.source == null)
                return;

            unit.source.Pause();
        }
        public void Resume(string name)
        {
            if (audioBankScriptableObject.audioBank == null || audioBankScriptableObject.audioBank.Count == 0)
                return;

            var unit = audioBankScriptableObject.audioBank.Find(i => i.name == name);

            if (unit == null || unit.source == null)
                return;

            // Resume calls Play on the entry's source, which uses whatever clip that source
            // currently holds.
            unit.source.Play();
        }
        public void Stop(string name)
        {
            if (audioBankScriptableObject.audioBank == null || audioBankScriptableObject.audioBank.Count == 0)
                return;

            var unit = audioBankScriptableObject.audioBank.Find(i => i.name == name);

            if (unit == null || unit.source == null)
                return;

            unit.source.Stop();

        }

        /// <summary>
        /// The owner overloads ignore name and act on the first AudioSource on owner or its
        /// children (the owner itself is checked first); owner must not be null.
        /// </summary>
        public void Pause(string name, GameObject owner)
        {
            var src = owner.GetComponentInChildren<AudioSource>();

            if (src == null)
                return;

            src.Pause();
        }
        public void Resume(string name, GameObject owner)
        {
            var src = owner.GetComponentInChildren<AudioSource>();

            if (src == null)
                return;

            src.Play();
        }
        public void Stop(string name, GameObject owner)
        {
            var src = owner.GetComponentInChildren<AudioSource>();

            if (src == null)
                return;

            src.Stop();
        }

        /// <summary>
        /// Same steps as Play(string), but on the given source; a null source returns before the
        /// lookup.
        /// </summary>
        public void Play(string name, AudioSource source)
        {
            if (audioBankScriptableObject.audioBank == null || audioBankScriptableObject.audioBank.Count == 0 || source == null)
                return;

            var unit = audioBankScriptableObject.audioBank.Find(i => i.name == name);

            if (unit == null || unit.clips == null || unit.clips.Count == 0)
                return;

            //Changes any mixer only if it's not alreayd the correct one
            if (unit.mixer != null && source.outputAudioMixerGroup != unit.mixer)
                source.outputAudioMixerGroup = unit.mixer;

            source.loop = unit.loop;

            //Parameters are random between a min and a max
            float newVol = (unit.minVol != unit.maxVol && unit.minVol < unit.maxVol) ? Random.Range(unit.minVol, unit.maxVol) : unit.maxVol;
            float newPitch = (unit.minPitch != unit.maxPitch && unit.minPitch < unit.maxPitch) ? Random.Range(unit.minPitch, unit.maxPitch) : unit.maxPitch;

            source.volume = newVol;
            source.pitch = newPitch;
            source.clip = unit.clips[Random.Range(0, unit.clips.Count)];

            source.Play();
        }

        /// <summary>
        /// Layers the clip on the given source like PlayOneShot(string), so the source's current
        /// clip keeps playing.
        /// </summary>
        public void PlayOneShot(string name, AudioSource source)
        {
            if (audioBankScriptableObject.audioBank == null || audioBankScriptableObject.audioBank.Count == 0 || source == null)
                return;

            var unit = audioBankScriptableObject.audioBank.Find(i => i.name == name);

            if (unit == null || unit.clips == null || unit.clips.Count == 0)
                return;

            //Changes any mixer only if it's not alreayd the correct one
            if (unit.mixer != null && source.outputAudioMixerGroup != unit.mixer)
                source.outputAudioMixerGroup = unit.mixer;

            //Parameters are random between a min and a max
            float newVol = (unit.minVol != unit.maxVol && unit.minVol < unit.maxVol) ? Random.Range(unit.minVol, unit.maxVol) : unit.maxVol;
            float newPitch = (unit.minPitch != unit.maxPitch && unit.minPitch < unit.maxPitch) ? Random.Range(unit.minPitch, unit.maxPitch) : unit.maxPitch;

            source.volume = newVol;
            source.pitch = newPitch;

            source.PlayOneShot(unit.clips[Random.Range(0, unit.clips.Count)]);
        }

        /// <summary>
        /// These three wrappers act on any source directly, with no bank lookup and only a null
        /// guard.
        /// </summary>
        public void Pause(AudioSource source)
        {
            if (source == null)
                return;

            source.Pause();
        }
        public void Resume(AudioSource source)
        {
            if (source == null)
                return;

            source.Play();
        }
        public void Stop(AudioSource source)
        {
            if (source == null)
                return;

            source.Stop();

        }

        /// <summary>
        /// Plays the first entry once on sourceFirst and schedules the second on sourceSecond to
        /// start when the first clip ends. Both sources must be non-null, as neither is checked.
        /// </summary>
        public void PlayOneAfterAnother(string playFirst, string playSecond, AudioSource sourceFirst, AudioSource sourceSecond)
        {
            if (audioBankScriptableObject.audioBank == null || audioBankScriptableObject.audioBank.Count == 0)
                return;

            AudioBankUnit unit = audioBankScriptableObject.audioBank.Find(i => i.name == playFirst);

            if (unit == null || unit.clips == null || unit.clips.Count == 0)
                return;

            //Changes any mixer only if it's not alreayd the correct one
            if (unit.mixer != null && sourceFirst.outputAudioMixerGroup != unit.mixer)
                sourceFirst.outputAudioMixerGroup = unit.mixer;

            //Parameters are random between a min and a max
            float newVol = (unit.minVol != unit.maxVol && unit.minVol < unit.maxVol) ? Random.Range(unit.minVol, unit.maxVol) : unit.maxVol;

            sourceFirst.volume = newVol;
            // Pitch is forced to 1 because the delay for the second entry is the first clip's
            // length at normal speed; any other pitch would change how long it really plays.
            sourceFirst.pitch = 1;

            AudioClip clip = unit.clips[Random.Range(0, unit.clips.Count)];
            sourceFirst.PlayOneShot(clip);
            // Stopped before the second lookup, so sourceSecond stays silent even if the second
            // entry is missing.
            sourceSecond.Stop();

            unit = audioBankScriptableObject.audioBank.Find(i => i.name == playSecond);

            if (unit == null || unit.clips == null || unit.clips.Count == 0)
                return;

            //Changes any mixer only if it's not alreayd the correct one
            if (unit.mixer != null && sourceSecond.outputAudioMixerGroup != unit.mixer)
                sourceSecond.outputAudioMixerGroup = unit.mixer;

            //Parameters are random between a min and a max
            newVol = (unit.minVol != unit.maxVol && unit.minVol < unit.maxVol) ? Random.Range(unit.minVol, unit.maxVol) : unit.maxVol;

            sourceSecond.loop = unit.loop;
            sourceSecond.volume = newVol;
            sourceSecond.pitch = 1;
            sourceSecond.clip = unit.clips[Random.Range(0, unit.clips.Count)];

            // Example: a 3.2 s first clip starts the second entry 3.2 s later; a looping second
            // entry then keeps going.
            sourceSecond.PlayDelayed(clip.length);
        }

        /// <summary>
        /// Play must run first: it sets newSource's volume from the entry's range, and the
        /// coroutine reads that value as the target before zeroing it. length is in seconds.
        /// </summary>
        public void Crossfade(AudioSource currentSource, AudioSource newSource, string clip, float length)
        {
            Play(clip, newSource);
            StartCoroutine(CrossfadeRoutine(currentSource, newSource, length));
        }

        IEnumerator CrossfadeRoutine(AudioSource currentSource, AudioSource newSource, float length)
        {
            float newVolume = newSource.volume;
            newSource.volume = 0;
            // Rates come from the starting volumes: current 0.8 over length 2 gives 0.4 per
            // second, or 0.008 per 0.02 s fixed step.
            float fadeOutRate = currentSource.volume / length;
            float fadeInRate = newVolume / length;

            // The loop ends once the old source reaches zero and the new one its volume; a length
            // of zero gives an infinite rate.
            while (currentSource.volume > 0 || newSource.volume < newVolume)
            {
                currentSource.volume -= fadeOutRate * Time.fixedDeltaTime;
                newSource.volume += fadeInRate * Time.fixedDeltaTime;

                // Steps are paced by fixed updates, matching the fixedDeltaTime used above; the
                // last step can overshoot the target volume slightly.
                yield return new WaitForFixedUpdate();
            }

            // The old source is stopped only after both fades finish.
            currentSource.Stop();
        }

        /// <summary>
        /// Requests are dropped while voiceover is off globally, disabled here, or the cooldown has
        /// not passed. Example: at Time.time 100 with minCooldown 5, the next request is accepted
        /// after a random time between 115 and 125; this overload does not add the clip's length.
        /// </summary>
        public void PlayVoiceover(string eventName, float minCooldown)
        {
            if (!GlobalEventsAndFlags.instance.isVoiceover || disableVoiceover)
                return;

            if (globalAudioSource == null || voiceoverTimer > Time.time)
                return;

            Voiceover voice = audioBankScriptableObject.voiceoverBank.Find(i => i.eventName == eventName);

            if (voice == null || voice.clips == null || voice.clips.Count == 0)
                return;


            voiceoverTimer = Time.time + minCooldown + Random.Range(10f, 20f);
            nextVoiceover = eventName;

            StartVoiceover();
        }

        /// <summary>
        /// Example: at Time.time 100, a 4 s clip with minCooldown 5 gives a timer between 114 and
        /// 129. The clip picked here only sets the timer, since StartVoiceover draws its own clip;
        /// StartVoiceover runs delay seconds later.
        /// </summary>
        public void PlayVoiceover(string eventName, float minCooldown, float delay)
        {
            if (!GlobalEventsAndFlags.instance.isVoiceover || disableVoiceover)
                return;

            if (globalAudioSource == null || voiceoverTimer > Time.time)
                return;

            Voiceover voice = audioBankScriptableObject.voiceoverBank.Find(i => i.eventName == eventName);

            if (voice == null || voice.clips == null || voice.clips.Count == 0)
                return;

            AudioClip clip = voice.clips[Random.Range(0, voice.clips.Count)];

            voiceoverTimer = Time.time + clip.length + minCooldown + Random.Range(5f, 20f);

            nextVoiceover = eventName;

            Invoke("StartVoiceover", delay);

        }

        /// <summary>
        /// The flags are checked again because they can change during an Invoke delay. The lookup
        /// is not null-checked here and relies on PlayVoiceover having found an entry with clips.
        /// The clip plays as a one-shot on the global source, scaled by volumeScale.
        /// </summary>
        private void StartVoiceover()
        {

            if (!GlobalEventsAndFlags.instance.isVoiceover || disableVoiceover)
                return;

            Voiceover voice = audioBankScriptableObject.voiceoverBank.Find(i => i.eventName == nextVoiceover);
            AudioClip clip = voice.clips[Random.Range(0, voice.clips.Count)];

            globalAudioSource.PlayOneShot(clip, voice.volumeScale);

        }
    }
}
