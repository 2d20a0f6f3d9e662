/*
 * Plays pooled 3D sounds and drives an AudioMixer through a single scene-wide AudioManager.
 * Callers reach it through instance, which spawns the "AudioManager" prefab from Pool<GameObject>
 * on first use in play mode; Awake keeps the first manager and destroys any later copies. Every
 * play call goes through GetFreeAudioSource, which reuses a stopped AudioSource from
 * _audioSourcePool or creates a new child source. SetAudioSourceAttributes then routes that source
 * to the mixer group named after the AudioGroup value. One-shots start a coroutine that sends an
 * "audioclip_played" notice when the source stops, while loops return their source so the caller
 * can stop it, which is what frees it for reuse.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR
{

    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Each name does two jobs: it is the mixer group name that SetAudioSourceAttributes looks
        /// up through ToString, and it selects the exposed volume parameter in
        /// SetAudioGroupVolumeLevel.
        /// </summary>
        public enum AudioGroup
        {
            Master,
            Ambient,
            SFX,
            Voices
        }

        /// <summary>
        /// Set by Awake on the first manager to wake, or by GetOrCreateInstance; because Unity
        /// overloads ==, a destroyed manager reads as null here.
        /// </summary>
        private static AudioManager _instance = null;
        /// <summary>
        /// When no manager exists, each read tries to instantiate the prefab, so even a read that
        /// only checks for a manager can create one.
        /// </summary>
        public static AudioManager instance
        {
            get
            {
                return GetOrCreateInstance();
            }
        }

        [Validator.Required]
        public AudioMixer masterAudioMixer;

        /// <summary>
        /// Grows by one each time no idle source is found and is never trimmed. Destroyed sources
        /// stay in the list and GetFreeAudioSource skips them. The capacity of 10 only sets the
        /// initial allocation.
        /// </summary>
        private List<AudioSource> _audioSourcePool = new List<AudioSource>(10);

        /// <summary>
        /// Returns the live list, not a copy, so callers that add or remove entries change which
        /// sources the manager can reuse.
        /// </summary>
        public List<AudioSource> audioSourcePool
        {
            get
            {
                return _audioSourcePool;
            }
        }

        #region Singleton

        /// <summary>
        /// Returns null outside play mode, once PreDefaultTime.applicationQuit is set, or when
        /// Pool&lt;GameObject&gt; yields nothing for "AudioManager", so callers must check the
        /// result. If the prefab is active, its Awake runs inside Instantiate and already stores
        /// the new component in _instance; the assignment here then stores the same object again.
        /// </summary>
        public static AudioManager GetOrCreateInstance()
        {
            if (!Application.isPlaying)
            {
                return null;
            }

            if (_instance == null && !PreDefaultTime.applicationQuit && Pool<GameObject>.Get("AudioManager"))
            {
                _instance = Instantiate(Pool<GameObject>.Get("AudioManager")).GetComponent<AudioManager>();
            }

            return _instance;
        }

        /// <summary>
        /// The first manager to wake becomes the singleton. Any later one destroys its whole
        /// GameObject, including extra managers placed in scenes.
        /// </summary>
        protected void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        #endregion

        #region Monobehaviours

        protected void Start()
        {
        }

        /// <summary>
        /// Clamps level to 0..1 and maps it linearly onto -80..0, the decibel range of mixer volume
        /// parameters. For example, 0.5 becomes -40, 1.7 is clamped to 1 and becomes 0, and -0.2
        /// becomes -80. The mixer must expose a parameter with the chosen name, or SetFloat changes
        /// nothing.
        /// </summary>
        public void SetAudioGroupVolumeLevel(AudioGroup audioGroup, float level)
        {
            //Default audiomixer logarithmic levels
            string AudioMixerExposedParameter = string.Empty;
            level = Mathf.Min(level, 1f);
            level = Mathf.Max(level, 0f);
            level = Mathf.Lerp(-80f, 0f, level);
            switch (audioGroup)
            {
                case AudioGroup.Master:
                    AudioMixerExposedParameter = "masterVolume";
                    break;
                case AudioGroup.Ambient:
                    AudioMixerExposedParameter = "ambientVolume";
                    break;
                case AudioGroup.SFX:
                    AudioMixerExposedParameter = "sfxVolume";
                    break;
                case AudioGroup.Voices:
                    AudioMixerExposedParameter = "voicesVolume";
                    break;
            }
            // An AudioGroup value without a matching case leaves the name empty, so nothing is
            // set.
            if (!string.IsNullOrEmpty(AudioMixerExposedParameter))
            {
                masterAudioMixer.SetFloat(AudioMixerExposedParameter, level);
            }
        }

        /// <summary>
        /// Level 0 maps to -80, the mixer floor. The previous level is not stored, so restoring it
        /// takes an explicit SetAudioGroupVolumeLevel call.
        /// </summary>
        public void MuteAudioGroup(AudioGroup audioGroup)
        {
            SetAudioGroupVolumeLevel(audioGroup, 0f);
        }

        /// <summary>
        /// For an unknown snapshot name FindSnapshot returns null and the call does nothing.
        /// duration is the blend time in seconds passed to TransitionTo.
        /// </summary>
        public void TransitionToSnapshot(string snapshotName, float duration)
        {
            var snapshot = masterAudioMixer.FindSnapshot(snapshotName);
            if (snapshot)
            {
                snapshot.TransitionTo(duration);
            }
        }

        /// <summary>
        /// Reparents the reused source to the manager before placing it, so a source left on some
        /// target by an earlier call stops following that target.
        /// </summary>
        public void PlayOneShot(AudioClip audioClip, Vector3 position, AudioGroup audioGroup = AudioGroup.SFX,
            float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = false)
        {
            AudioSource audioSource = GetFreeAudioSource();

            audioSource.transform.SetParent(transform);
            audioSource.transform.position = position;
            SetAudioSourceAttributes(ref audioSource, audioGroup, volume, pitch, minDistance, maxDistance);

            audioSource.PlayOneShot(audioClip);
            // The coroutine runs on this manager, so if the manager is destroyed first the notice
            // is never sent.
            StartCoroutine(OnAudioClipPlayed(audioSource));
        }

        /// <summary>
        /// Leaves the source parented to target at its origin, so it follows target while playing.
        /// It stays there after the clip ends until GetFreeAudioSource hands it to another call,
        /// which reparents it. If target is destroyed, the child source is destroyed with it and
        /// remains in the pool list as a dead entry.
        /// </summary>
        public void PlayOneShot(AudioClip audioClip, Transform target, AudioGroup audioGroup = AudioGroup.SFX,
            float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = false)
        {
            AudioSource audioSource = GetFreeAudioSource();

            audioSource.transform.parent = target;
            audioSource.transform.localPosition = Vector3.zero;
            SetAudioSourceAttributes(ref audioSource, audioGroup, volume, pitch, minDistance, maxDistance);

            audioSource.PlayOneShot(audioClip, volume);
            StartCoroutine(OnAudioClipPlayed(audioSource));
        }

        public void PlayOneShot(string audioClipName, Vector3 position, AudioGroup audioGroup = AudioGroup.SFX,
            float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = false)
        {
            // Looks the clip up by name in Pool<AudioClip>; after that it behaves like the
            // AudioClip overload.
            AudioClip audioClip = Pool<AudioClip>.Get(audioClipName);
            PlayOneShot(audioClip, position, audioGroup, volume, pitch, minDistance, maxDistance, sendMessage);
        }

        public void PlayOneShot(string audioClipName, Transform target, AudioGroup audioGroup = AudioGroup.SFX,
            float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = false)
        {
            AudioClip audioClip = Pool<AudioClip>.Get(audioClipName);
            PlayOneShot(audioClip, target, audioGroup, volume, pitch, minDistance, maxDistance, sendMessage);
        }

        public void PlayRandomOneShot(string[] audioClipNames, Vector3 position, AudioGroup audioGroup = AudioGroup.SFX,
            float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = false)
        {
            // A null or empty array plays nothing and never touches the pool. Random.Range with
            // int arguments excludes the upper bound, so for 3 names the index is 0, 1 or 2.
            if (audioClipNames != null && audioClipNames.Length > 0)
            {
                AudioClip audioClip = Pool<AudioClip>.Get(audioClipNames[UnityEngine.Random.Range(0, audioClipNames.Length)]);
                PlayOneShot(audioClip, position, audioGroup, volume, pitch, minDistance, maxDistance, sendMessage);
            }
        }

        public void PlayRandomOneShot(string[] audioClipNames, Transform target, AudioGroup audioGroup = AudioGroup.SFX,
            float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = false)
        {
            if (audioClipNames != null && audioClipNames.Length > 0)
            {
                AudioClip audioClip = Pool<AudioClip>.Get(audioClipNames[UnityEngine.Random.Range(0, audioClipNames.Length)]);
                PlayOneShot(audioClip, target, audioGroup, volume, pitch, minDistance, maxDistance, sendMessage);
            }
        }

        public void PlayRandomOneShot(AudioClip[] audioClips, Vector3 position, AudioGroup audioGroup = AudioGroup.SFX,
            float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = false)
        {
            if (audioClips != null && audioClips.Length > 0)
            {
                // Same random choice as the name-based overloads, but without the pool lookup.
                AudioClip audioClip = audioClips[UnityEngine.Random.Range(0, audioClips.Length)];
                PlayOneShot(audioClip, position, audioGroup, volume, pitch, minDistance, maxDistance, sendMessage);
            }
        }

        public void PlayRandomOneShot(AudioClip[] audioClips, Transform target, AudioGroup audioGroup = AudioGroup.SFX,
            float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = false)
        {
            if (audioClips != null && audioClips.Length > 0)
            {
                AudioClip audioClip = audioClips[UnityEngine.Random.Range(0, audioClips.Length)];
                PlayOneShot(audioClip, target, audioGroup, volume, pitch, minDistance, maxDistance, sendMessage);
            }
        }

        /// <summary>
        /// Play the specified audioClip at the given world position.
        /// Returns the AudioSource on which has been played the AudioClip
        /// (may be useful to stop the loop later)
        /// </summary>
        public AudioSource PlayLoop(AudioClip audioClip, Vector3 position, AudioGroup audioGroup = AudioGroup.SFX,
            float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f)
        {
            AudioSource audioSource = GetFreeAudioSource();

            audioSource.transform.SetParent(transform);
            audioSource.transform.position = position;
            // Passing loop true keeps the source playing, so GetFreeAudioSource will not reuse it
            // until the caller stops it. No completion coroutine is started for loops.
            SetAudioSourceAttributes(ref audioSource, audioGroup, volume, pitch, minDistance, maxDistance, true);

            // Uses clip and Play rather than PlayOneShot, so that the loop flag applies and Stop
            // on the returned source ends the sound.
            audioSource.clip = audioClip;
            audioSource.Play();

            return audioSource;
        }

        /// <summary>
        /// Play the specified audioClip on an AudioSource parented to target.
        /// Returns the AudioSource on which has been played the AudioClip
        /// (may be useful to stop the loop later)
        /// </summary>
        public AudioSource PlayLoop(AudioClip audioClip, Transform target, AudioGroup audioGroup = AudioGroup.SFX,
            float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f)
        {
            AudioSource audioSource = GetFreeAudioSource();

            audioSource.transform.parent = target;
            audioSource.transform.localPosition = Vector3.zero;
            SetAudioSourceAttributes(ref audioSource, audioGroup, volume, pitch, minDistance, maxDistance, true);

            audioSource.clip = audioClip;
            audioSource.Play();

            return audioSource;
        }

        public AudioSource PlayLoop(string audioClipName, Vector3 position, AudioGroup audioGroup = AudioGroup.SFX,
            float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f)
        {
            AudioClip audioClip = Pool<AudioClip>.Get(audioClipName);
            return PlayLoop(audioClip, position, audioGroup, volume, pitch, minDistance, maxDistance);
        }

        public AudioSource PlayLoop(string audioClipName, Transform target, AudioGroup audioGroup = AudioGroup.SFX,
            float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f)
        {
            AudioClip audioClip = Pool<AudioClip>.Get(audioClipName);
            return PlayLoop(audioClip, target, audioGroup, volume, pitch, minDistance, maxDistance);
        }

        /// <summary>
        /// Routes the source to the first mixer group whose path matches the AudioGroup name, so
        /// masterAudioMixer must contain a group for every enum value it is called with. Group,
        /// volume, pitch, distances and loop are rewritten on every use, so none of these carry
        /// over from a reused source's previous call.
        /// </summary>
        private void SetAudioSourceAttributes(ref AudioSource audioSource, AudioGroup audioGroup, float volume,
            float pitch, float minDistance, float maxDistance, bool loop = false)
        {
            audioSource.outputAudioMixerGroup = masterAudioMixer.FindMatchingGroups(audioGroup.ToString())[0];
            audioSource.volume = volume;
            audioSource.pitch = pitch;
            audioSource.minDistance = minDistance;
            audioSource.maxDistance = maxDistance;
            audioSource.loop = loop;
        }

        /// <summary>
        /// Scans the whole list and keeps the last idle entry, not the first. The two null tests
        /// skip entries whose GameObject was destroyed. If every source is busy or the list is
        /// empty, a new source is created, so a source is always returned.
        /// </summary>
        private AudioSource GetFreeAudioSource()
        {
            AudioSource audioSource = null;
            for (int i = 0; i < _audioSourcePool.Count; i++)
            {
                if (_audioSourcePool[i] != null && !_audioSourcePool[i].Equals(null) && !_audioSourcePool[i].isPlaying)
                {
                    audioSource = _audioSourcePool[i];
                }
            }

            if (!audioSource)
            {
                audioSource = CreateAudioSource();
            }

            return audioSource;
        }

        /// <summary>
        /// Creates a child GameObject whose source is fully 3D (spatialBlend 1), uses linear
        /// rolloff and has no Doppler effect. These settings persist because
        /// SetAudioSourceAttributes never touches them, while the distance defaults here are
        /// overwritten on every play.
        /// </summary>
        private AudioSource CreateAudioSource(int minDistance = 1, int maxDistance = 20)
        {
            GameObject gO = new GameObject("AudioSource", typeof(AudioSource));
            gO.transform.SetParent(transform);
            AudioSource audioSource = gO.GetComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.rolloffMode = AudioRolloffMode.Linear;
            audioSource.minDistance = minDistance;
            audioSource.maxDistance = maxDistance;
            audioSource.spatialBlend = 1f;
            audioSource.dopplerLevel = 0f;
            audioSource.loop = false;
            _audioSourcePool.Add(audioSource);
            return audioSource;
        }

        /// <summary>
        /// Polls every frame until the source stops or is destroyed, then notifies listeners. A
        /// looped source would keep this running.
        /// </summary>
        private System.Collections.IEnumerator OnAudioClipPlayed(AudioSource playingAudioSource)
        {
            // A destroyed source compares equal to null, which also ends the wait; the notice then
            // carries that destroyed reference.
            while (playingAudioSource != null && playingAudioSource.isPlaying)
            {
                yield return null;
            }
            NotifyManager.SendMessage(this, "audioclip_played", playingAudioSource);
        }

        #endregion MonoBehaviour


        #region console

        /// <summary>
        /// Resolved lazily on first read. If no ILogging implementation is registered it stays
        /// null, and the lookup is retried on the next read.
        /// </summary>
        static Utils.Log.ILogger _logger;
        public static Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    var logger = Utils.Implementator.Get<Utils.Log.ILogging>();
                    if (logger != null)
                    {
                        _logger = logger.Get("UnityLogger", "AUDIO");
                    }
                }
                return _logger;
            }
        }
        /// <summary>
        /// Because of Conditional, calls to this method and the evaluation of their arguments are
        /// removed unless DEBUG_AUDIO is defined where the call is compiled.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_AUDIO")]
        public static new void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_AUDIO")]
        public static new void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_AUDIO")]
        public static new void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        #endregion
    }
}
