/*
 * Callback signatures: one receives a Tween, the other takes no arguments.
 */
namespace Tweening
{
    public delegate void TweenDelegate(Tween tween);

    public delegate void VoidDelegate();
}
