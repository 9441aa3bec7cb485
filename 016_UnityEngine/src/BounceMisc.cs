/*
 * Small shared helpers: updating a file's timestamp, joining list items into one delimited string,
 * checking whether a scene is loaded, and a value wrapper that starts coroutines on a given
 * MonoBehaviour.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class BounceMisc {
    /// <summary>
    /// Updates last write time
    /// </summary>
    public static void TouchFile(string fileName) {
        // OpenOrCreate makes an empty file when none exists, and ReadWrite sharing lets the open
        // succeed while other handles are held.
        var fileStream = File.Open(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
        fileStream.Close(); fileStream.Dispose();
        File.SetLastWriteTimeUtc(fileName, DateTime.UtcNow);

    }

    public static string Join<T>(string delimiter, IReadOnlyList<T> arr, Func<T, string> func) {
        if (arr.Count == 0) {
            return "";
        }
        // The capacity is only a first guess, e.g. 3 items with ", " reserve 3 + 6 = 9 chars; the
        // builder grows past it as needed.
        var sb = new StringBuilder(func(arr[0]), arr.Count + arr.Count * delimiter.Length);
        for (int i = 1; i < arr.Count; i++) {
            sb.Append(delimiter);
            sb.Append(func(arr[i]));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Values of V are appended via Append(object); the first goes through ToString directly, so a
    /// null first result throws while later nulls add nothing.
    /// </summary>
    public static string Join<T, V>(string delimiter, IReadOnlyList<T> arr, Func<T, V> func) {
        if (arr.Count == 0) {
            return "";
        }
        var sb = new StringBuilder(func(arr[0]).ToString(), arr.Count + arr.Count * delimiter.Length);
        for (int i = 1; i < arr.Count; i++) {
            sb.Append(delimiter);
            sb.Append(func(arr[i]));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Each element's ToString is called directly, so a null element throws.
    /// </summary>
    public static string Join<T>(string delimiter, IReadOnlyList<T> arr) {
        if (arr.Count == 0) {
            return "";
        }
        var sb = new StringBuilder(arr[0].ToString(), arr.Count + arr.Count * delimiter.Length);
        for (int i = 1; i < arr.Count; i++) {
            sb.Append(delimiter);
            sb.Append(arr[i].ToString());
        }
        return sb.ToString();
    }

    static public bool IsSceneLoaded(string sceneName) {
        var scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName);
        // GetSceneByName returns an invalid scene when no scene of that name is loaded, so IsValid
        // is checked before isLoaded.
        return scene.IsValid() && scene.isLoaded;
    }
}

/// <summary>
/// The implicit conversion lets a MonoBehaviour be passed wherever a dispatcher is expected; every
/// Dispatch starts the coroutine on that behaviour.
/// </summary>
public struct CoroutineDispatcher {
    private readonly MonoBehaviour _behaviour;

    public CoroutineDispatcher(MonoBehaviour behaviour) {
        _behaviour = behaviour;
    }

    public void Dispatch(System.Collections.IEnumerator coroutine) {
        _behaviour.StartCoroutine(coroutine);
    }

    public static implicit operator CoroutineDispatcher(MonoBehaviour behaviour) {
        return new CoroutineDispatcher(behaviour);
    }
}
