/*
 * Chooses the screen-shake setting from the ScreenShake.Setting values. On Apply it saves the
 * choice, hands it to GameManager and reports it as an analytics event. Setup loads the saved
 * choice, or stores the default On the first time. Stepping only changes the displayed value until
 * Apply is called.
 */
using System;
using System.Collections.Generic;
using Glade.Client;
using Glade.Cameras;
using Glade;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

namespace Glade.UI
{
    public class UISettingShake : UISetting
    {
        int index;
        int settingCount;
        ScreenShake.Setting defaultSetting = ScreenShake.Setting.On;

        protected override void Setup()
        {
            base.Setup();
            // index is cast straight to the enum, so stepping from 0 to settingCount - 1 lands on
            // members only when their values run from zero with no gaps.
            settingCount = Enum.GetValues(typeof(ScreenShake.Setting)).Length;
            if (!PlayerPrefs.HasKey("Screenshake"))
            {
                // First run: the default is shown and saved at once, so later loads take the else
                // branch.
                index = (int)defaultSetting;
                PlayerPrefs.SetInt("Screenshake", (int)defaultSetting);
            }
            else
            {
                index = PlayerPrefs.GetInt("Screenshake");
            }   
            UpdateValue();
        }

        public override void Increase()
        {
            base.Increase();

            index++;
            // Wraps from the last setting back to 0.
            index %= settingCount;

            UpdateValue();
        }
        public override void Decrease()
        {
            base.Decrease();
            index--;
            if (index < 0)
            {
                index = settingCount - 1;
            }
            UpdateValue();
        }

        void UpdateValue()
        {
            SetValue($"{((ScreenShake.Setting)index).ToString()}");
        }

        public override void Apply()
        {
            base.Apply();
            PlayerPrefs.SetInt("Screenshake", index);
            GameManager.SettingScreenshake = (ScreenShake.Setting)index;
            // Sends the setting's enum name as the value, for example the string On rather than
            // its number.
            Analytics.CustomEvent("Setting Screenshake", new Dictionary<string, object>()
            {
                {"Setting", "Screenshake"},
                {"value", ((ScreenShake.Setting)index).ToString()},
            });
        }
    }
}
