/*
 * Blend starts a coroutine that steps the overlay's alpha once per frame over the duration. It
 * then snaps the alpha to its end value and runs onDone.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Glade.UI
{
    /// <summary>
    /// Full-screen fade: Out covers the screen, In reveals it again.
    /// </summary>
    public class TransitionBlender : MonoBehaviour
    {
        public static TransitionBlender Instance;

        public enum BlendingState
        {
            In,
            Out
        }

        public Image overlay;

        void Awake()
        {
            Instance = this;
        }

        public void Blend(BlendingState state, float duration, Action onDone = null)
        {
            StartCoroutine(BlendCoroutine(state, duration, onDone));
        }

        IEnumerator BlendCoroutine(BlendingState state, float duration, Action onDone)
        {
            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                // Alpha is linear in elapsed time. For Out with a duration of 2, t = 0.5 gives
                // 0.25, and In gives 0.75.
                SetAlpha(state == BlendingState.Out ? t / duration : 1f - t / duration);
                yield return null;
            }
            // The loop stops before t reaches duration, so this sets the exact end. A duration of
            // 0 or less skips the loop and snaps straight away.
            SetAlpha(state == BlendingState.Out ? 1f : 0f);
            onDone?.Invoke();
        }

        void SetAlpha(float alpha)
        {
            // Without an overlay nothing changes visibly, but onDone still runs.
            if (overlay == null) return;
            Color color = overlay.color;
            color.a = alpha;
            overlay.color = color;
        }
    }
}
