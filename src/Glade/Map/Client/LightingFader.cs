using System;
using UnityEngine;
using Glade.Audio;

namespace Glade.Map.Client
{
    /// <summary>
    /// One biome's lighting overlay with its day and night music; MapManager fades between them
    /// when the player changes biome.
    /// </summary>
    public class LightingFader : MonoBehaviour
    {
        public string dayTheme;
        public string nightTheme;
        public float lightIntensityDay = 1f;
        public float lightIntensityNight = 0.5f;

        static string playingTheme;

        public void FadeIn()
        {
            gameObject.SetActive(true);
            TimeManager.OnDayTimeChange += OnDayTimeChange;
            Apply();
        }

        /// <summary>
        /// next, the overlay fading in (or null), turns itself on in its own FadeIn.
        /// </summary>
        public void FadeOut(LightingFader next)
        {
            TimeManager.OnDayTimeChange -= OnDayTimeChange;
            gameObject.SetActive(false);
        }

        void OnDayTimeChange(TimeManager.TimeOfDay timeOfDay)
        {
            Apply();
        }

        void Apply()
        {
            // Sunrise and Day are day, Sunset and Night are night.
            bool day = (TimeManager.DayTime & (TimeManager.TimeOfDay.Sunrise | TimeManager.TimeOfDay.Day)) != 0;
            // A theme already playing, e.g. shared by two biomes, keeps playing.
            string theme = day ? dayTheme : nightTheme;
            if (theme != playingTheme)
            {
                playingTheme = theme;
                AudioManager.Instance.PlayMusicByFilename(theme);
            }
            if (MapManager.Instance.postEffectLightingIntensityScaler != null)
            {
                MapManager.Instance.postEffectLightingIntensityScaler.SetLightIntensity(day ? lightIntensityDay : lightIntensityNight);
            }
        }
    }

    [Serializable]
    public class BiomeLighting
    {
        public Biome.Type biomeType;
        public LightingFader lighting;
    }
}
