// Stand-in for UnityEngine.KeyCode (engine core, legacy input): the keys the code names.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Delete = 127,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha8 = 56,
        Alpha9 = 57,
        M = 109,
        P = 112,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        F1 = 282,
        F5 = 286,
        RightShift = 303,
        LeftShift = 304
    }
}
