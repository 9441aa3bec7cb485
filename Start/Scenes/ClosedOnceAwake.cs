// A scene object's part of the start's own: the sequencer's file list it sits on (after the list's own parts), built
// shown so that the list and its pooled items wake, is closed as the list closes itself once they have.
using GameSequencer.FileList;
using UnityEngine;

namespace Start
{
    public class ClosedOnceAwake : MonoBehaviour
    {
        void Awake() => GetComponent<FileList>().Close();
    }
}
