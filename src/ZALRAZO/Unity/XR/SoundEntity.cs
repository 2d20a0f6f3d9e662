/*
 * Wraps a single AudioSource configured for positional one-shot playback. CreateEntity builds the
 * GameObject, attaches it under a parent and sets the 3D audio settings. Play then moves the
 * entity to a point and starts a clip there. The AudioSource is linked only inside CreateEntity,
 * so an instance created any other way leaves clip null, isPlaying false and Play a no-op.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class SoundEntity : MonoBehaviour
    {
        private AudioSource _audioSource;

        public AudioClip clip
        {
            get { return _audioSource != null? _audioSource.clip : null; }
        }

        public bool isPlaying
        {
            get { return _audioSource != null && _audioSource.isPlaying; }
        }

        public static SoundEntity CreateEntity(Vector3 position, Transform parent, int minDistance = 1, int maxDistance = 20)
        {
            // Creates a new GameObject carrying both an AudioSource and this component.
            SoundEntity soundEntity = new GameObject("SoundEntity", typeof(AudioSource), typeof(SoundEntity)).GetComponent<SoundEntity>();
            soundEntity.transform.SetParent(parent);

            soundEntity._audioSource = soundEntity.GetComponent<AudioSource>();
            soundEntity._audioSource.playOnAwake = false;
            // Fully spatial sound (spatialBlend 1) fading linearly between minDistance and
            // maxDistance, with no Doppler shift.
            soundEntity._audioSource.rolloffMode = AudioRolloffMode.Linear;
            soundEntity._audioSource.minDistance = minDistance;
            soundEntity._audioSource.maxDistance = maxDistance;
            soundEntity._audioSource.spatialBlend = 1;
            soundEntity._audioSource.dopplerLevel = 0;
            soundEntity._audioSource.loop = false;

            return soundEntity;
        }

        public void Play(AudioClip audioClip, Vector3 position)
        {
            if (_audioSource != null)
            {
                _audioSource.clip = audioClip;
                // The entity is moved before playing so the sound starts at the requested point.
                transform.position = position;
                _audioSource.Play();
            }
        }
    }
}
