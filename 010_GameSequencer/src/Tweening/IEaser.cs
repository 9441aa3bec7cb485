/*
 * Two easing shapes: a three-float delegate and an interface mapping one progress value.
 */
namespace Tweening
{
    public delegate float EasingFunction(float start, float end, float value);

    public interface IEaser
    {
        float ease(float progress);
    }
}
