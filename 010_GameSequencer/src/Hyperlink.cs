/*
 * Opens the serialized URL through Unity's Application.OpenURL whenever Open is called.
 */
using UnityEngine;

public class Hyperlink : MonoBehaviour
{
    [SerializeField]
    private string _url;

    public void Open() {
        Application.OpenURL(_url);
    }
}
