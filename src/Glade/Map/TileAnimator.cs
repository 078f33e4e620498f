using System.Collections;
using UnityEngine;

namespace Glade.Map
{
    /// <summary>
    /// Plays the tile asset's damage wobble: the object's scale follows the wobble curves for
    /// wobbleDuration seconds, scaled by the hit's intensity, then returns to its rest scale.
    /// </summary>
    public class TileAnimator : MonoBehaviour
    {
        private Vector3 restScale;
        private Coroutine wobble;

        public void DamageApply(float intensity)
        {
            TileWorld tileWorld = GetComponent<TileWorld>();
            if (tileWorld == null || tileWorld.tile == null || tileWorld.tile.tileAsset == null || tileWorld.tile.tileAsset.damageAnimation == null)
                return;

            if (wobble != null)
                StopCoroutine(wobble);
            else
                restScale = transform.localScale;
            wobble = StartCoroutine(Wobble(tileWorld.tile.tileAsset.damageAnimation, intensity));
        }

        private IEnumerator Wobble(TileAnimationWobble animation, float intensity)
        {
            for (float time = 0f; time < animation.wobbleDuration; time += Time.deltaTime)
            {
                // Each of the wobbleCount repeats runs the curves once from 0 to 1.
                float t = (time / animation.wobbleDuration * Mathf.Max(1, animation.wobbleCount)) % 1f;
                float x = animation.hitWobbleCurveX == null ? 0f : animation.hitWobbleCurveX.Evaluate(t);
                float y = animation.hitWobbleCurveY == null ? 0f : animation.hitWobbleCurveY.Evaluate(t);
                transform.localScale = new Vector3(restScale.x * (1f + x * animation.maxXScale * intensity), restScale.y * (1f + y * animation.maxYScale * intensity), restScale.z);
                yield return null;
            }
            transform.localScale = restScale;
            wobble = null;
        }
    }
}
