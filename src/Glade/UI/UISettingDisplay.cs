/*
 * Picks which display the game uses, shows the choice 1-based, and saves it to PlayerPrefs on
 * Apply. Setup loads the saved index, or stores zero when no value has been saved yet.
 */
using Glade.Client;
using Glade.Cameras;
using UnityEngine;
using UnityEngine.UI;

namespace Glade.UI
{
    public class UISettingDisplay : UISetting
    {
        Display[] displays;
        int index;

        protected override void Setup()
        {
            base.Setup();
            displays = Display.displays;
            if (!PlayerPrefs.HasKey("Display"))
            {
                // index still has its default of 0 here, so the first run stores display 0.
                PlayerPrefs.SetInt("Display", index);
            } else
            {
                index = PlayerPrefs.GetInt("Display");
            }
            UpdateValue();
        }

        public override void Increase()
        {
            base.Increase();
            index++;
            // Wraps around: with two displays, index 1 steps to 2 % 2 = 0.
            index %= displays.Length;
            UpdateValue();
        }
        public override void Decrease()
        {
            base.Decrease();
            index--;
            if (index < 0)
            {
                index = displays.Length - 1;
            }
            UpdateValue();
        }

        void UpdateValue()
        {
            SetValue($"{index + 1}");
        }

        void SetDisplay()
        {
            // The choice is only persisted here; this method does not move the window to another
            // display.
            PlayerPrefs.SetInt("UnitySelectMonitor", index);
            PlayerPrefs.SetInt("Display", index);
        }

        public override void Apply()
        {
            base.Apply();
            SetDisplay();
        }
    }

}
