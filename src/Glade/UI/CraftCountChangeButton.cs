/*
 * A press-and-hold repeat button. A press fires ChangeCount at once. While held, Update fires it
 * again each time the time since the last fire passes a cooldown, which is re-read from the Speed
 * curve at the current hold time. Releasing or disabling the button stops the repeats and resets
 * the cooldown to the curve's start.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Glade.UI
{
    public class CraftCountChangeButton : EventTrigger
    {
        public UnityEvent ChangeCount;
        public AnimationCurve Speed;

        private float holdTimeStamp;

        private float cooldown;
        private float lastTick;

        public bool holding = false;

        private void Update()
        {
            if (holding)
            {
                lastTick += Time.deltaTime;
                if (lastTick > cooldown)
                {
                    lastTick = 0f;
                    float holdTime = Time.time - holdTimeStamp;
                    // If Speed gives 0.4 at 0 s and 0.1 at 2 s, repeats start slow and quicken the
                    // longer the button is held. Before any release or disable, cooldown is 0, so
                    // the first Update after a press fires at once.
                    cooldown = Speed.Evaluate(holdTime);
                    ChangeCount.Invoke();
                }
            }
        }


        public override void OnPointerDown(PointerEventData data)
        {
            holding = true;
            holdTimeStamp = Time.time;
            Debug.LogWarning("OnPointerDown called.");
            ChangeCount.Invoke();

        }
        public override void OnPointerUp(PointerEventData data)
        {
            lastTick = 0f;
            // Resetting here makes the next hold wait for Speed at time 0 before its first repeat.
            cooldown = Speed.Evaluate(0f);
            holding = false;
            Debug.LogWarning("OnPointerUp called.");
        }

        /// <summary>
        /// Stops repeating while still held and resets the hold time, so a new press starts again
        /// from the start of the curve.
        /// </summary>
        public void StopRepeating()
        {
            holding = false;
            holdTimeStamp = Time.time;
        }

        private void OnDisable()
        {
            holding = false;
            lastTick = 0f;
            cooldown = Speed.Evaluate(0f);
        }
    }
}
