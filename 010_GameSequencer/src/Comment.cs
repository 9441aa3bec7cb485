/*
 * Holds a free-text string on a GameObject; it adds no behaviour.
 */
using UnityEngine;
[ExecuteInEditMode]
public class Comment : MonoBehaviour
{
    public string Text;
}
