/*
 * Cycles through every FullScreenMode value and, on Apply, switches to the chosen mode while
 * keeping the current width and height. Setup places the cursor on the mode currently in use.
 */
using System;
using Glade.Client;
using Glade.Cameras;
using UnityEngine;
using UnityEngine.UI;

namespace Glade.UI
{
    public class UISettingFullscreen : UISetting
    {
        bool isFullscreen;
        FullScreenMode fullscreenMode;
        FullScreenMode[] modes;
        int index;

        protected override void Setup()
        {
            base.Setup();
            isFullscreen = Screen.fullScreen;
            fullscreenMode = Screen.fullScreenMode;
            // Enum.GetValues returns the values in ascending numeric order, and index walks this
            // array rather than the enum numbers.
            modes = Enum.GetValues(typeof(FullScreenMode)) as FullScreenMode[];
            for (int i = 0; i < modes.Length; i++)
            {
                // If no entry matches, index keeps its previous value, which is 0 on the first
                // setup.
                if (modes[i] == fullscreenMode)
                {
                    index = i;
                    break;
                }
            }
            UpdateValue();
        }

        void UpdateValue()
        {
            SetValue($"{modes[index].ToString()}");
        }

        public override void Increase()
        {
            base.Increase();
            index++;
            // Wraps from the last mode back to the first; Decrease wraps the other way.
            index %= modes.Length;
            UpdateValue();
        }
        public override void Decrease()
        {
            base.Decrease();
            index--;
            if (index < 0)
            {
                index = modes.Length - 1;
            }
            UpdateValue();
        }

        void SetScreen(FullScreenMode mode)
        {
            fullscreenMode = mode;
            // Only the mode changes, because the current screen width and height are passed back
            // unchanged.
            Screen.SetResolution(Screen.width, Screen.height, fullscreenMode);
        }
        public override void Apply()
        {
            base.Apply();
            SetScreen(modes[index]);
        }
    }

}
