/*
 * Keeps a sprite one unit from source on the line toward target, rotated to face it. It hides the
 * sprite while the two are closer than minDistance (8 units). Update does nothing until Setup
 * supplies a target, and it needs source set whenever target is.
 */
using UnityEngine;

namespace Glade.UI {
    /// <summary>
    /// Pointing for nearby entrance and exit
    /// </summary>
    public class DirectionPointer : MonoBehaviour {
        Transform source; // caller to point from
        Transform target;
        SpriteRenderer pointer;
        /// <summary>
        /// Caches the sprite state so Toggle runs only when the state changes.
        /// </summary>
        bool isEnabled = true;
        float minDistance = 8f;
        void Awake() {
            pointer = GetComponentInChildren<SpriteRenderer>();
        }

        public void Setup(Transform source, Transform target) {
            this.source = source;
            this.target = target;
        }

        private void Toggle(bool state) {
            pointer.enabled = state;
            isEnabled = state;
        }

        void Update() {
            if (target==null) {
                return;
            }
            if (Vector3.Distance(source.position, target.position) < minDistance) {
                if (isEnabled) {Toggle(false);}
                return;
            }
            else {
                if (!isEnabled) {Toggle(true);}
            }
            // The angle is in radians. A target straight above gives π/2, so the offset is (0, 1),
            // plus 0.5 gives 1.5 units above source.
            var angle = Mathf.Atan2(
                target.position.y - source.position.y,
                target.position.x - source.position.x);
            var offset = new Vector3(
                Mathf.Cos(angle),
                Mathf.Sin(angle),
                0);
            offset.y += 0.5f;
            transform.position = source.position + offset;
            // Converted to degrees for the z rotation, so a sprite drawn facing +x points at the
            // target.
            pointer.transform.rotation = Quaternion.Euler(0, 0, Mathf.Rad2Deg * angle);
        }
    }
}
