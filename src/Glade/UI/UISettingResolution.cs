/*
 * Lets the player step through the screen resolutions that share the current refresh rate and
 * apply one while keeping the current fullscreen mode. Setup builds that filtered list and then
 * places the cursor on the entry matching the current screen width and height. The displayed text
 * has the form width x height. A failure while showing an entry is caught and logged, and a
 * failure while applying one is caught and ignored.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Glade.Client;
using Glade.Cameras;
using UnityEngine;
using UnityEngine.UI;

namespace Glade.UI
{
    public class UISettingResolution : UISetting
    {
        List<Resolution> resolutions;
        Resolution currentResolution;
        int index;

        bool isFullscreen;
        FullScreenMode fullscreenMode;
        int refreshRate;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Setup()
        {
            base.Setup();
            isFullscreen = Screen.fullScreen;
            fullscreenMode = Screen.fullScreenMode;
            refreshRate = Screen.currentResolution.refreshRate;
            // Keeps only entries whose refresh rate equals the current one, so a monitor listing
            // 1920x1080 at both 60 Hz and 144 Hz yields one such entry when running at 60 Hz.
            resolutions = Screen.resolutions.Where(res => res.refreshRate == refreshRate).ToList();
            // Built from Screen.width and Screen.height, the size the game is running at, rather
            // than from the monitor's current mode.
            currentResolution = new Resolution
            {
                width = Screen.width,
                height = Screen.height
            };
            // If no entry has the current size, index stays 0 on the first setup and the first
            // listed resolution is shown.
            for (int i = 0; i < resolutions.Count; i++)
            {
                Resolution res = resolutions[i];
                if (res.width == currentResolution.width && res.height == currentResolution.height)
                {
                    index = i;
                    break;
                }
            }

            UpdateValue();
        }

        void UpdateValue()
        {
            try{
                // Indexing throws when the filtered list is empty; the catch logs the index and
                // the count instead of letting the exception escape.
                SetValue($"{resolutions[index].width}x{resolutions[index].height}");

            }
            catch(Exception)
            {
                Debug.LogError($"Could not Update Resolution Value at index {index}. Resolution count: {resolutions.Count}");
            }
        }

        public override void Increase()
        {
            base.Increase();
            index++;
            index %= resolutions.Count;
            UpdateValue();
        }
        public override void Decrease()
        {
            base.Decrease();
            index--;
            if (index < 0)
            {
                index = resolutions.Count - 1;
            }
            UpdateValue();
        }

        void SetResolution(Resolution resolution)
        {
            currentResolution = resolution;
            // Keeps whatever fullscreen mode is active at this moment.
            Screen.SetResolution(currentResolution.width, currentResolution.height, Screen.fullScreenMode);
        }
        public override void Apply()
        {
            base.Apply();
            try
            {
                SetResolution(resolutions[index]);
            }catch(Exception)
            {

            }
        }
    }

}
