/*
 * Declares a singleton behaviour with no members beyond its base class.
 */
using Bounce.Singletons;
using UnityEngine;

public class DevMode : SimpleSingletonBehaviour<DevMode>
{
}
