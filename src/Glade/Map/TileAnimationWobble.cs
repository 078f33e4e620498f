/*
 * Data-only wobble animation asset, created from Unity's asset menu, that holds an x and a y
 * curve, a count, a duration, and x and y scale limits.
 */
using UnityEngine;

namespace Glade.Map
{
    [CreateAssetMenu(fileName = "New Tile Wobble Animation", menuName = "Glade/Tile Animation/Wobble", order = 1)]
    public class TileAnimationWobble : TileAnimation
    {

        public AnimationCurve hitWobbleCurveX;
        public AnimationCurve hitWobbleCurveY;
        public int wobbleCount;
        public float wobbleDuration;
        public float maxXScale;
        public float maxYScale;
    }
}
