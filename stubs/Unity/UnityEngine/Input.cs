// Stand-in for UnityEngine.Input (engine core, legacy input): keys and mouse, fed by the stand-in (the test or start sets them), nothing pressed otherwise.

namespace UnityEngine
{
    public static class Input
    {
    }
}
