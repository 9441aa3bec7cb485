/*
 * Holds references to a creature parent, photo transform and scene tools.
 */
using UnityEngine;

public class ThumbnailCamTool : MonoBehaviour
{
    public Transform CreatureParent;
    public Transform PhotoTransform;
    public CreatureModSceneTools Tools;
}
