using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Glade.Audio;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;

namespace Glade.Audio
{
    public class AudioManager : MonoBehaviour
    {
        private static AudioManager instance;

        public static AudioManager Instance
        {
            get
            {
                return instance;
            }
        }

        public List<SFX> soundEffects;

        public AudioMixerGroup sfxMixerGroup { get; private set; }
        public AudioMixerGroup musicMixerGroup { get; private set; }
        public Dictionary<AudioType, AudioMixerGroup> mixers { get; private set; }

        private List<SFXQueueElement> sfxQueue;

        private AudioSource sfxSource;
        private AudioSource musicSource;

        private Coroutine queuePlayer;
        public int maxQueue = 10;

        public List<AudioPoolInstance> poolInstances;

        private void Awake()
        {
            if(instance != null && instance != this)
            {
                Destroy(this.gameObject);
                return;
            }

            instance = this;

            DontDestroyOnLoad(this.gameObject);

            sfxSource = GetComponents<AudioSource>()[0];
            sfxMixerGroup = sfxSource.outputAudioMixerGroup;

            musicSource = GetComponents<AudioSource>()[1];
            musicMixerGroup = musicSource.outputAudioMixerGroup;

            mixers = new Dictionary<AudioType, AudioMixerGroup>();
            mixers.Add(AudioType.Sfx, sfxMixerGroup);
            mixers.Add(AudioType.Music, musicMixerGroup);

            sfxQueue = new List<SFXQueueElement>();

            poolInstances = new List<AudioPoolInstance>();

            for(int i = 0; i < 10; ++i)
            {
                CreatePoolInstance();
            }
        }

        private AudioPoolInstance CreatePoolInstance()
        {
            GameObject instance = new GameObject("Audio Pool Instance");
            instance.transform.SetParent(transform);

            AudioPoolInstance poolInstance = instance.AddComponent<AudioPoolInstance>();
            poolInstance.Setup(this);
            poolInstances.Add(poolInstance);

            return poolInstance;
        }

        public Transform audioListener;
        public AnimationCurve roloffCurve;

        void Start()
        {
            if (PlayerPrefs.HasKey("VolumeSFX"))
            {
                SetVolume(mixers[AudioType.Sfx], "VolumeSFX", PlayerPrefs.GetFloat("VolumeSFX"));
            }
            if (PlayerPrefs.HasKey("VolumeMusic"))
            {
                SetVolume(mixers[AudioType.Sfx], "VolumeMusic", PlayerPrefs.GetFloat("VolumeMusic"));
            }
        }

        private IEnumerator PlayQueue()
        {
            while(sfxQueue.Count > 0)
            {
                SFXQueueElement element = sfxQueue[0];
                PlayOneShot(element.sfx.clip, element.sfx.volumeScale, element.position, element.maxDistance, element.pitch);

                yield return new WaitForSeconds(0.05f);

                sfxQueue.RemoveAt(0);
            }

            queuePlayer = null;
        }

        private SFX GetSFXByName(string name)
        {
            foreach(var sfx in soundEffects)
            {
                if(sfx.name == name)
                {
                    return sfx;
                }
            }

            Debug.LogError("Soundeffect with name " + name + "not found");
            return null;
        }

        public void PlaySoundByClip(AudioClip clip, Vector2 position, float volume = 1f, float pitch = 1f)
        {
            PlayOneShot(clip, volume, position, 25, pitch, AudioType.Sfx);
        }

        public void PlaySoundByClip(AudioClip clip, Vector2 position, float maxDistance, float volumeScale = 1f, float pitch = 1f)
        {
            PlayOneShot(clip, volumeScale, position, maxDistance, pitch);
        }

        public void PlaySoundByClipQueue(AudioClip clip, Vector2 position, float volumeScale = 1f, float pitch = 1f)
        {
            PlaySoundByClipQueue(clip, position, 25f, volumeScale, pitch);
        }

        public void PlaySoundByClipQueue(AudioClip clip, Vector2 position, float maxDistance, float volumeScale = 1f, float pitch = 1f)
        {
            SFX sfx = new SFX
            {
                name = clip.name,
                clip = clip,
                volumeScale = volumeScale
            };

            SFXQueueElement sfxElement = new SFXQueueElement
            {
                position = position,
                sfx = sfx,
                pitch = pitch,
                maxDistance = maxDistance
            };

            if(Vector2.Distance(audioListener.position, sfxElement.position) < sfxElement.maxDistance)
            {
                if (sfxQueue.Count < maxQueue)
                {
                    sfxQueue.Add(sfxElement);

                    if (queuePlayer == null)
                    {
                        queuePlayer = StartCoroutine(PlayQueue());
                    }
                }
            }
        }

        public void PlaySoundByName(string name, Vector2 position, float maxDistance = 25f, float pitch = 1f)
        {
            SFX sfx = GetSFXByName(name);
            PlayOneShot(sfx.clip, sfx.volumeScale, position, maxDistance, pitch, AudioType.Sfx);
        }

        public void PlaySoundByName(string name, float maxRange = 25f, float pitch = 1f)
        {
            SFX sfx = GetSFXByName(name);
            PlayOneShot(sfx.clip, sfx.volumeScale, pitch, AudioType.Sfx);
        }

        public void PlaySoundByNameQueue(string name, Vector2 position, float maxRange = 25f, float pitch = 1f)
        {
            SFX sfx = GetSFXByName(name);

            SFXQueueElement sfxElement = new SFXQueueElement
            {
                position = position,
                sfx = sfx,
                pitch = pitch,
                maxDistance = maxRange
            };

            if (sfx != null && sfxQueue.Count < maxQueue)
            {
                sfxQueue.Add(sfxElement);

                if (queuePlayer == null)
                {
                    queuePlayer = StartCoroutine(PlayQueue());
                }
            }
        }

        public void SetVolume(AudioMixerGroup mixer, string parameter, float volume)
        {
            float decibels = Mathf.Log10(volume) * 20;
            mixer.audioMixer.SetFloat(parameter, decibels);
        }

        private bool IsCurrentlyPlaying(AudioType type, AudioClip clip)
        {
            return type == AudioType.Music && musicSource.clip == clip;
        }

        private AudioPoolInstance GetAudioPoolInstance()
        {
            AudioPoolInstance availableInstance = poolInstances.Find(i => i.IsAvailable);

            if(availableInstance == null)
            {
                availableInstance = CreatePoolInstance();
            }

            return availableInstance;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale, Vector2 position, float maxDistance = 25f, float pitch = 1f, AudioType type = AudioType.Sfx)
        {
            if (IsCurrentlyPlaying(type, clip))
                return;

            AudioPoolInstance instance = GetAudioPoolInstance();
            instance.PlayPositionalAudio(clip, position, pitch, volumeScale, maxDistance);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale, float pitch = 1f, AudioType type = AudioType.Sfx)
        {
            if (IsCurrentlyPlaying(type, clip))
                return;

            AudioPoolInstance instance = GetAudioPoolInstance();
            instance.PlayGlobalAudio(clip, pitch, volumeScale);
        }

        public void Play(AudioClip clip, float scale, AudioType type = AudioType.Sfx, float fadeDuration = 1f)
        {
            if (IsCurrentlyPlaying(type, clip))
                return;

            AudioSource source;

            switch (type)
            {
                case AudioType.Sfx:
                    source = sfxSource;
#if UNITY_EDITOR
                    Debug.LogWarning("SFX should be played through PlaySound() instead of Play");
#endif
                    break;
                case AudioType.Music:
                    StartCoroutine(FadeOutSource(musicSource, fadeDuration));

                    musicSource = gameObject.AddComponent<AudioSource>();
                    musicSource.outputAudioMixerGroup = musicMixerGroup;
                    musicSource.loop = true;

                    source = musicSource;

                    StartCoroutine(FadeInSource(source, scale, fadeDuration));
                    break;
                default:
                    source = sfxSource;
                    break;
            }

            source.clip = clip;
            source.volume = scale;
            source.Play();
        }

        // Load In Music From File
        public void PlayMusicByFilename(string fileName, float fadeDuration = 1f)
        {
            StartCoroutine(PlayMusicByFilenameCoroutine(fileName, fadeDuration));
        }

        private IEnumerator PlayMusicByFilenameCoroutine(string fileName, float fadeDuration)
        {
            if (fileName == null || fileName == "")
            {
                Debug.LogError("Please Add Night Theme To LightingFader!");
                yield break;
            }

            string filePath = Path.Combine(Application.streamingAssetsPath, "Music", fileName);

            UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(filePath, UnityEngine.AudioType.OGGVORBIS);
            DownloadHandlerAudioClip dlHandler = (DownloadHandlerAudioClip)request.downloadHandler;
            dlHandler.streamAudio = true;
            yield return request.SendWebRequest();

            if (request.isNetworkError)
            {
                Debug.LogWarning(request.error + "\n" + filePath);
            }
            else
            {
                AudioClip clip = DownloadHandlerAudioClip.GetContent(request);

                Play(clip, 0.4f, AudioType.Music, fadeDuration);

                clip.name = fileName;
            }
        }

        private IEnumerator FadeOutSource(AudioSource audioSource, float fadeDuration)
        {
            float startVolume = audioSource.volume;

            for (float i = 0; i < fadeDuration; i += Time.deltaTime)
            {
                audioSource.volume = startVolume * (1 - (i / fadeDuration));
                yield return null;
            }

            audioSource.Stop();
            Destroy(audioSource);
        }

        private IEnumerator FadeInSource(AudioSource audioSource, float scale, float fadeDuration)
        {
            for (float i = 0; i < fadeDuration; i += Time.deltaTime)
            {
                audioSource.volume = scale * (i / fadeDuration);
                yield return null;
            }
        }
    }
}
