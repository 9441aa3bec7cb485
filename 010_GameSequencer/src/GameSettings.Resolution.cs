/*
 * Polls the screen every frame from an object that survives scene loads. While the game is
 * windowed and the monitor reports a nonzero resolution, it records that resolution as the native
 * size. When the window's pixel size differs from the last seen size, it stores the new size and
 * raises the static event that Setup subscribed to.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

public class ResolutionWatch : MonoBehaviour
{
    private int2 _currentScreenSize = new int2(0, 0);

    /// <summary>
    /// Static, so callbacks added through Setup on any instance accumulate, and all of them fire
    /// from any instance's Update.
    /// </summary>
    private static event Action<int, int> OnScreenSizeChange;

    public void Setup(Action<int,int> callbackOnScreenSizeChange)
    {
        _currentScreenSize = new int2(Screen.width, Screen.height);
        OnScreenSizeChange += callbackOnScreenSizeChange;
        GameObject.DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        if (Screen.fullScreenMode == FullScreenMode.Windowed)
        {
            if (Screen.currentResolution.width != 0 && Screen.currentResolution.height != 0)
            {
                GameSettings.NativeScreenSize = new int2(Screen.currentResolution.width, Screen.currentResolution.height);
            }
        }

        if (_currentScreenSize.x != Screen.width || _currentScreenSize.y != Screen.height)
        {
            _currentScreenSize = new int2(Screen.width, Screen.height);
            OnScreenSizeChange?.Invoke(_currentScreenSize.x, _currentScreenSize.y);
        }
    }
}
