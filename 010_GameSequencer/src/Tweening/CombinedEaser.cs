/*
 * Blends two easing curves, using a third curve evaluated at the same progress as the mix weight;
 * all three are evaluated from 0 to 1.
 */
namespace Tweening
{
    public class CombinedEaser : IEaser
    {
        private EasingFunction _ease1;
        private EasingFunction _ease2;
        private EasingFunction _combineEase;

        public CombinedEaser(EasingFunction ease1, EasingFunction ease2, EasingFunction combineEase)
        {
            _ease1 = ease1;
            _ease2 = ease2;
            _combineEase = combineEase;
        }

        public float ease(float progress)
        {
            var outOne = _ease1(0, 1, progress);
            var outTwo = _ease2(0, 1, progress);
            var mix = _combineEase(0, 1, progress);

            // Example: at progress 0.5, outputs 0.25 and 0.75 with mix 0.5 give 0.25 × 0.5 + 0.75
            // × 0.5 = 0.5.
            return outOne * (1 - mix) + outTwo * mix;
        }
    }
}
