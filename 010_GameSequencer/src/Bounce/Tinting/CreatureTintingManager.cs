/*
 * Declares a singleton behaviour type that has no members of its own.
 */
using UnityEngine;

namespace Bounce.Tinting
{
    public class CreatureTintingManager : Bounce.Singletons.SimpleSingletonBehaviour<CreatureTintingManager>
    {
    }
}
