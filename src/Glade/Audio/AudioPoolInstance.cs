/*
 * Wraps one added AudioSource as a reusable voice that the manager hands out while IsAvailable is
 * true. Setup must follow Awake so the source exists before it gets the manager's mixer group and
 * rolloff curve. Each play call marks the voice busy, sets up the source, fires a one-shot and
 * schedules ReturnToPool after the clip's length.
 */
using Glade.Audio;
using UnityEngine;

namespace Glade.Audio
{
    public class AudioPoolInstance : MonoBehaviour
    {
        private int index;

        public AudioManager manager { get; private set; }
        public AudioSource audioSource { get; private set; }

        public bool IsAvailable { get; private set; }

        private void Awake()
        {
            IsAvailable = true;
            audioSource = gameObject.AddComponent<AudioSource>();

            // Set audio source defaults
            audioSource.spatialBlend = 0.8f;
            audioSource.dopplerLevel = 0f;
            audioSource.maxDistance = 20f;
        }

        public void Setup(AudioManager manager)
        {
            this.manager = manager;
            // Setup runs before the manager adds this instance to its list, so the count gives a
            // zero-based number: the first instance is named "#0".
            index = manager.poolInstances.Count;
            this.name += " #" + index;

            audioSource.outputAudioMixerGroup = manager.sfxMixerGroup;
            audioSource.rolloffMode = AudioRolloffMode.Custom;
            audioSource.SetCustomCurve(AudioSourceCurveType.CustomRolloff, manager.roloffCurve);
        }

        public AudioSource PlayPositionalAudio(AudioClip clip, Vector2 position, float pitch, float volumeScale, float maxDistance)
        {
            IsAvailable = false;
            transform.position = position;

            audioSource.pitch = pitch;
            // Volume resets to 1 so that only volumeScale, passed to PlayOneShot, sets the
            // loudness.
            audioSource.volume = 1f;
            audioSource.spatialBlend = 1f;
            audioSource.maxDistance = maxDistance;
            audioSource.outputAudioMixerGroup = manager.sfxMixerGroup;
            audioSource.PlayOneShot(clip, volumeScale);

            // Invoke calls ReturnToPool by name, so renaming that method stops this voice from
            // being released.
            Invoke("ReturnToPool", clip.length);

            return audioSource;
        }

        public AudioSource PlayGlobalAudio(AudioClip clip, float pitch, float volumeScale)
        {
            IsAvailable = false;

            audioSource.pitch = pitch;
            audioSource.volume = 1f;
            audioSource.spatialBlend = 0f;
            audioSource.outputAudioMixerGroup = manager.sfxMixerGroup;
            audioSource.PlayOneShot(clip, volumeScale);

            Invoke("ReturnToPool", clip.length);

            return audioSource;
        }

        private void ReturnToPool()
        {
            IsAvailable = true;
        }
    }
}
