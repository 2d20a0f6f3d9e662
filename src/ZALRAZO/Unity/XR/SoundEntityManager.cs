/*
 * Plays one-shot sounds at world positions through a single scene instance that keeps a growing
 * pool of SoundEntity objects. The static PlaySound overloads take a clip, a clip array, a name or
 * a name array, pick one entry at random from arrays, and do nothing until an instance has run
 * Awake.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZALRAZO.Unity.XR
{
	public class SoundEntityManager : MonoBehaviour
	{
        /// <summary>
        /// Set by the first instance to wake; every static call goes through it.
        /// </summary>
        private static SoundEntityManager _instance;
        private List<SoundEntity> _entities = new List<SoundEntity>(10);

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else
            {
                // Any later instance removes its whole GameObject, so the first manager stays the
                // one that plays sounds.
                Destroy(gameObject);
            }
        }

        public static void PlaySound(AudioClip audioClip, Vector3 position)
        {
            if (_instance != null)
            {
                _instance.PlaySoundInternal(audioClip, position);
            }
        }

        public static void PlaySound(AudioClip[] audioClips, Vector3 position)
        {
            if (_instance != null && audioClips != null && audioClips.Length > 0)
            {
                // Random.Range with integer bounds excludes the upper bound, so any index from 0
                // to Length - 1 can be chosen.
                _instance.PlaySoundInternal(audioClips[Random.Range(0, audioClips.Length)], position);
            }
        }
        public static void PlaySound(string audioClipName, Vector3 position)
        {
            if (_instance != null)
            {
                // The name is looked up through Pool<AudioClip>; PlaySoundInternal ignores a null
                // clip.
                _instance.PlaySoundInternal(Unity.Pool<AudioClip>.Get(audioClipName), position);
            }
        }
        public static void PlaySound(string[] audioClipNames, Vector3 position)
        {
            if (_instance != null && audioClipNames != null && audioClipNames.Length > 0)
            {
                _instance.PlaySoundInternal(Unity.Pool<AudioClip>.Get(audioClipNames[Random.Range(0, audioClipNames.Length)]), position);
            }
        }

        /// <summary>
        /// Reuses the first entity that has no clip or has stopped; if all of them are busy it adds
        /// one more, e.g. three playing entities lead to a fourth. Nothing here removes entities,
        /// so the list stays at its largest size.
        /// </summary>
        private void PlaySoundInternal(AudioClip audioClip, Vector3 position)
        {
            if (audioClip != null)
            {
                // The first entity is created lazily, so the loop below has one to reuse.
                if (_entities.Count == 0)
                {
                    _entities.Add(SoundEntity.CreateEntity(position, transform, 1, 20));
                }
                bool found = false;

                for (int i = 0; i < _entities.Count; i++)
                {
                    if (_entities[i].clip == null || _entities[i].isPlaying == false)
                    {
                        _entities[i].Play(audioClip, position);
                        found = true;
                        break;
                    }
                }

                if (found == false)
                {
                    _entities.Add(SoundEntity.CreateEntity(position, transform, 1, 20));
                    _entities[_entities.Count - 1].Play(audioClip, position);
                }
            }
        }
    }
}
