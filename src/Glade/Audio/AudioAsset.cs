/*
 * Scriptable audio definition that picks a clip, either the single audioClip or a random entry
 * from audioClips, and plays it for a GameObject. One-shots are handed to AudioManager. Play
 * instead spawns a short-lived holder object whose AudioSource is routed to the mixer group for
 * this asset's audioType.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using Glade.Audio;

namespace Glade.Audio
{
    [CreateAssetMenu(fileName = "New Audio Asset", menuName ="Glade/Audio Asset", order = 1)]
    public class AudioAsset : ScriptableObject
    {
        public AudioClip audioClip;
        public List<AudioClip> audioClips;
        public AudioType audioType;

        public float volume = 1f;

        /// <summary>
        /// Reuses the object's existing AudioSource or adds one, then points its output at the
        /// mixer group AudioManager holds for audioType.
        /// </summary>
        public AudioSource GetAudioSource(GameObject go)
        {
            AudioSource source = go.GetComponent<AudioSource>();

            if(source == null) {
                source = go.AddComponent<AudioSource>();
            }

            source.outputAudioMixerGroup = AudioManager.Instance.mixers[audioType];

            return source;
        }

        AudioClip GetRandomClip()
        {
            // An empty list falls back to the single audioClip field.
            if(audioClips.Count == 0) { return audioClip; }

            int i = Random.Range(0, audioClips.Count);

            return audioClips[i];
        }

        public void PlayOneShot(GameObject go)
        {
            PlayOneShot(go, volume);
        }

        public void PlayOneShot(GameObject go, float volume)
        {
            AudioClip clip = GetRandomClip();

            Vector3 position = go.transform.position;
            // Depth is flattened to zero before the position is passed on.
            position.z = 0;

            // The fixed 25f and 1f arguments and AudioType.Sfx are passed regardless of this
            // asset's audioType.
            AudioManager.Instance.PlayOneShot(clip, volume, position, 25f, 1f, AudioType.Sfx);
        }

        public void Play(GameObject go)
        {
            Play(go, volume);
        }
        public void Play(GameObject go, float volume)
        {
            AudioClip clip = GetRandomClip();

            GameObject soundHolder = new GameObject(audioType.ToString());
            // Destruction is scheduled for clip.length seconds, so the holder lasts one
            // playthrough at the default pitch.
            Destroy(soundHolder, clip.length);

            soundHolder.transform.position = go.transform.position;
            AudioSource source = GetAudioSource(soundHolder);
            source.clip = clip;
            source.volume = volume;

            source.spatialBlend = 0.8f;
            source.dopplerLevel = 0f;
            source.maxDistance = 20f;
            source.Play();
        }

    }
}
