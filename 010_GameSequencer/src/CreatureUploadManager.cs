/*
 * Tracks in-progress creature uploads and completion handles in static lists. Each frame Update
 * advances every unfinished upload and disposes finished ones. Once no upload remains, every
 * waiting handle is signalled and the list cleared. IsSyncing stays true while either list holds
 * entries.
 */
using Bounce.Singletons;
using Bounce.ManagedCollections;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

public class CreatureUploadManager : SimpleSingletonBehaviour<CreatureUploadManager>
{
    private static readonly List<IUpload> _ongoing = new List<IUpload>(8);

    private static readonly BList<SyncCompleteNotifier.Handle> _waitingOnCompletion = new BList<SyncCompleteNotifier.Handle>(4);

    public static bool IsSyncing => _ongoing.Count > 0 || _waitingOnCompletion.Length > 0;

    public static void AddCompletionNotifier(SyncCompleteNotifier.Handle handle)
    {
        // A handle that is not created is dropped here and so is never signalled.
        if (handle.IsCreated)
        {
            _waitingOnCompletion.Add(handle);
        }
    }

    public static void AddUpload(IUpload upload)
    {
        Debug.Log($"~{nameof(CreatureUploadManager)}: add upload");
        _ongoing.Add(upload);
    }

    private void Update()
    {
        // Iterating backwards matters because RemoveAtSwapBack moves the last element into slot i,
        // and that element has already been visited this frame.
        for (int i = _ongoing.Count - 1; i >= 0; i--)
        {
            IUpload upload = _ongoing[i];
            if (upload.HasCompleted)
            {
                Debug.Log($"~{nameof(CreatureUploadManager)}: upload completed success:{upload.HasSucceeded}");
                // A completed upload is removed and disposed without another Update call.
                _ongoing.RemoveAtSwapBack(i);
                upload.Dispose();
            }
            else
            {
                upload.Update();
            }
        }

        UpdateHandlesWaitingOnCompletion();
    }

    private static void UpdateHandlesWaitingOnCompletion()
    {
        // Handles wait as long as any upload is ongoing; a handle added while nothing uploads is
        // signalled on the next frame.
        if (_waitingOnCompletion.Length > 0 && _ongoing.Count == 0)
        {
            // Only the first count entries of the raw buffer are valid.
            SyncCompleteNotifier.Handle[] buffer = _waitingOnCompletion.GetBufferUnsafe(out int count);
            for (int i = 0; i < count; i++)
            {
                buffer[i].SignalCompletion();
            }

            _waitingOnCompletion.Clear();
        }
    }

    public interface IUpload : System.IDisposable
    {
        bool HasCompleted { get; }

        bool HasSucceeded { get; }

        void Update();
    }
}
