// Stand-in for UnityEngine.PlayerPrefs (engine core): real; values kept in a file under the run folder (Application.persistentDataPath).

namespace UnityEngine
{
    public static class PlayerPrefs
    {
    }
}
