/*
 * Ties a slider to one exposed audio mixer parameter, named by Parameter, and saves its value in
 * PlayerPrefs under the same name. The slider holds a linear volume, and SetVolume converts it to
 * decibels for the mixer. Slider changes reach the mixer at once, with no Apply step. Increase and
 * Decrease only move the slider, and the slider's change listener does the rest.
 */
using Glade.Client;
using Glade.Cameras;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;


namespace Glade.UI
{
    public class UISettingVolume : UISetting
    {
        public AudioMixerGroup mixer;
        public string Parameter;
        public Slider volumeSlider;
        float volume;

        float volumeMin;
        float volumeMax;
        float step = 1.0f;

        protected override void Awake()
        {
            // base.Awake runs Setup first, so Setup sets the slider before the listener below
            // exists and that assignment does not call SetVolume; the min and max are also read
            // only after Setup.
            base.Awake();
            volumeMin = volumeSlider.minValue;
            volumeMax = volumeSlider.maxValue;

            volumeSlider.onValueChanged.AddListener(SetVolume);
        }

        protected override void Setup()
        {
            base.Setup();
            if (!PlayerPrefs.HasKey(Parameter))
            {
                // With no saved value, reads the mixer's current decibel level and converts it to
                // linear, so 0 dB gives 1.0 and -20 dB gives 0.1.
                mixer.audioMixer.GetFloat(Parameter, out volume);
                volume = Mathf.Pow(10, volume / 20);
                PlayerPrefs.SetFloat(Parameter, volume);
            }
            else
            {
                volume = PlayerPrefs.GetFloat(Parameter);
                // A saved value is pushed to the mixer here, because the slider assignment below
                // does not reach SetVolume.
                SetVolume(volume);
            }
            volumeSlider.value = volume;
        }

        public override void Increase()
        {
            base.Increase();
            // Steps by 1 and clamps to the slider range; moving the slider applies it through
            // SetVolume, so the next press starts from here.
            float newVolume = Mathf.Min(volumeSlider.value + step, volumeMax);
            volumeSlider.value = newVolume;
        }
        public override void Decrease()
        {
            base.Decrease();
            float newVolume = Mathf.Max(volumeSlider.value - step, volumeMin);
            volumeSlider.value = newVolume;
        }

        void SetVolume(float volume)
        {
            PlayerPrefs.SetFloat(Parameter, volume);

            // Linear to decibels, the inverse of the conversion in Setup: 0.5 gives about -6.02 dB
            // and 1.0 gives 0 dB.
            float logSpace = Mathf.Log10(volume) * 20;


            mixer.audioMixer.SetFloat(Parameter, logSpace);
        }
    }

}
