using System;
using UnityEngine;

namespace Glade.Map
{
    public class TimeManager : MonoBehaviour
    {
        /// <summary>
        /// Values are distinct bits so spawners can combine several phases in one field and test
        /// them with a bitwise AND.
        /// </summary>
        [Flags]
        public enum  TimeOfDay
        {
            Night = 1,
            Sunrise = 2,
            Day = 4,
            Sunset = 8,
        }

        public static Action<TimeOfDay> OnDayTimeChange;

        public static TimeOfDay DayTime { get; private set; }

        public static float PassedSeconds { get; private set; }

        public static float TimeScale { get; set; }

        private void Update()
        {
            // TimeScale is never set here; while it stays zero the clock does not advance.
            var plusSeconds = UnityEngine.Time.deltaTime * TimeScale;

            SetTime(PassedSeconds + plusSeconds);
        }

        public static void SetTime(float timeInSeconds)
        {
            PassedSeconds = timeInSeconds;  

            UpdateDayTime();
        }

        private static void UpdateDayTime()
        {
            // Shifting by an eighth of a day moves phase boundaries: Night runs from 21:00 to
            // 03:00, Sunrise 03:00 to 09:00, Day 09:00 to 15:00, Sunset 15:00 to 21:00. Example:
            // Time01 0.9 gives (0.9 + 0.125) % 1 = 0.025, so Night.
            var time01 = (Time01 + (1f / 8)) % 1;
            var dayTime = TimeOfDay.Night;

            if (time01 < 0.25f) dayTime = TimeOfDay.Night;
            else if (time01 >= 0.25f && time01 < 0.5f) dayTime = TimeOfDay.Sunrise;
            else if (time01 >= 0.5f && time01 < 0.75f) dayTime = TimeOfDay.Day;
            else dayTime = TimeOfDay.Sunset;

            // Subscribers are only notified on a phase change, not every frame, so the event fires
            // at most once per boundary crossed per update.
            if (dayTime != DayTime)
            {
                DayTime = dayTime;
                OnDayTimeChange?.Invoke(DayTime);
            }
        }

        #region Properties

        /// <summary>
        /// Day runs from morning (0.25) to evening (0.75) of the raw fraction of the day, not by
        /// the shifted phases, so IsDay turns in the middle of Sunrise and of Sunset.
        /// </summary>
        public static bool IsDay => Time01 >= 0.25f && Time01 < 0.75f;

        public static bool IsNight => !IsDay;

        /// <summary>
        /// Indicates the passed time of the current day.
        /// The number is in range of 0 and 1, where 0.5 indicates noon and the other values before and after.
        /// Example: 0 = midnight, 0.25 = morning, 0.5 = noon, 0.75 = evening, 1 = next midnight.
        /// </summary>
        public static float Time01 => SecondsToday / 86400;

        public static float SecondsToday => PassedSeconds % 86400;

        public static int PassedDays => (Mathf.FloorToInt(PassedSeconds / 86400));

        /// <summary>
        /// Time of the current Day
        /// </summary>
        public static float Time => Time01 * 24;

        #endregion
    }
}
