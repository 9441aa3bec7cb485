/*
 * Caches the Animator hash of the "Show" parameter once for reuse.
 */
using UnityEngine;

public static class AnimHash
{
public static int Show => _show ;

static int _show = Animator.StringToHash("Show");



}
