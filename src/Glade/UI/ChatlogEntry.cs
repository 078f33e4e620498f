/*
 * A single chat line whose text alpha follows the opacity field. FadeOut waits fadeOutDelay
 * seconds, then lowers opacity by fadeOutSpeed per second until it reaches zero. FadeIn restores
 * full alpha at once. Both first stop any running coroutine, so a fade in progress cannot undo a
 * later call. Visible reports whether opacity is still above zero, and the chat log uses it to
 * decide whether a new item line may replace this one.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Glade.UI {
    /// <summary>
    /// Used only as a UI element that fades after an amount of time
    /// </summary>
    public class ChatlogEntry : MonoBehaviour {
        public TMP_Text UIText;
        private Image UIBackground;
        /// <summary>
        /// Visible compares this to exactly zero. That test works because Hide and the end of the
        /// fade routine both set it to 0 exactly.
        /// </summary>
        private float opacity = 1f;
        public float fadeOutSpeed = 0.5f;
        public float fadeOutDelay = 1f; // How much time passes before fading out

        void Awake() {
            UIBackground = GetComponent<Image>();
        }

        /// <summary>
        /// Whether the chat entry is still visible or not
        /// </summary>
        public bool Visible {
            get {
                if (opacity != 0) {
                    return true;
                } else {
                    return false;
                }
            }
        }

        public void SetText(string message) {
            SetText(message, FontStyles.Normal);
        }

        public void SetText(string message, FontStyles style) {
            UIText.fontStyle = style;
            UIText.SetText(message);
        }

        public void SetTextColor(Color32 color) {
            UIText.color = color;
        }

        public void SetBackgroundColor(Color32 color) {
            UIBackground.color = color;
        }

        public void FadeIn() {
            // Without this stop, a pending or running fade-out would keep lowering alpha after
            // Show.
            StopAllCoroutines();
            Show();
        }

        private IEnumerator FadeInRoutine() {
            yield return null;
        }

        private void Show() {
            opacity = 1;
            var textColor = UIText.color;
            textColor.a = 1;
            UIText.color = textColor;
        }

        public void FadeOut() {
            StopAllCoroutines();
            // Coroutines cannot start on an inactive object, so an inactive entry is hidden at
            // once. Hide is also the fallback if starting the routine throws.
            if (gameObject.activeSelf) {
                try {
                    StartCoroutine(FadeOutRoutine());
                } catch (System.Exception) {
                    Hide();
                }
            } else {
                Hide();
            }
        }

        private void Hide() {
            opacity = 0;
            var textColor = UIText.color;
            textColor.a = opacity;
            UIText.color = textColor;
        }

        private IEnumerator FadeOutRoutine() {
            // With the defaults, a full fade takes 1 / 0.5 = 2 seconds after the 1-second delay.
            yield return new WaitForSeconds(fadeOutDelay);
            // The colour is read once, so each frame writes back these RGB values with the new
            // alpha.
            var textColor = UIText.color;
            while (opacity > 0) {
                opacity -= (Time.deltaTime * fadeOutSpeed);
                textColor.a = opacity;
                UIText.color = textColor;
                yield return null;
            }
            // The last step can take opacity below zero, so it is clamped here.
            opacity = 0f;
            yield return null;
        }

        public void Destroy() {
            // Destroys the whole entry GameObject, not just this component.
            Destroy(gameObject);
        }
    }
}
