/*
 * Adapts a single EasingFunction to IEaser by evaluating it from 0 to 1 at the given progress.
 */
namespace Tweening
{
    public class Easer : IEaser
    {
        protected EasingFunction _ease;

        public Easer(EasingFunction easeFunction)
        {
            _ease = easeFunction;
        }

        public float ease(float progress)
        {
            return _ease(0, 1, progress);
        }
    }
}
