/*
 * Rolls its transform around z for a set time and then restores the rotation. Awake publishes the
 * component as Instance, and Start records the starting rotation. Shake stores type, intensity and
 * duration, resets the shared timer and starts DoShake, unless the screenshake setting is Off.
 */
using System.Collections;
using UnityEngine;
using Glade.Actors;
using UnityEngine.UI;
using Glade.Map;

namespace Glade.Cameras
{
    public class ScreenShake : MonoBehaviour
    {

        public enum Setting
        {
            Off,
            On
        }

        public enum Type
        {
            Off,
            Linear,
            Bounce,
            Increase,
            Decrease

        }

        public static ScreenShake Instance;

        Type type;

        Vector2 intensity;
        float duration;

        float timer = 0;

        Quaternion startRotation;

        void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            startRotation = transform.rotation;            
        }

        public void Shake(Type type, Vector2 intensity, float duration)
        {
            if (Client.GameManager.SettingScreenshake == Setting.Off)
            {
                return;
            }
            this.type = type;
            this.intensity = intensity;
            this.duration = duration;
            // The timer is shared, so a shake started while another runs resets it, and both
            // coroutines keep advancing it until it reaches duration.
            this.timer = 0;
            
            StartCoroutine(DoShake());
        }

        private IEnumerator DoShake()
        {
            Vector3 currentPosition = transform.position;
            while (timer < duration)
            {

                timer += Time.deltaTime;

                Vector3 result = transform.position;
                Vector2 newIntensity = new Vector2(UnityEngine.Random.Range(-intensity.x * 0.5f,  intensity.x * 0.5f), UnityEngine.Random.Range(-intensity.y * 0.5f, intensity.y * 0.5f));
                result.x = newIntensity.x;
                result.y = newIntensity.y;
                result.z = 0;

                // The roll adds up frame by frame: each frame turns by timer / duration *
                // intensity.x degrees, so with duration 0.5 and intensity.x 4, a frame at timer
                // 0.25 adds 2 degrees.
                transform.Rotate(new Vector3(0, 0, 1), (1 / duration) * timer * intensity.x);

                yield return null;
            }

            // Restoring the rotation saved in Start undoes the whole accumulated roll.
            transform.rotation = startRotation;
            yield return null;
        }

    }


}
