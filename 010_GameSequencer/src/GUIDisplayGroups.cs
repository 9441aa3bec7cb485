/*
 * Holds an inspector-assigned list of GUI display items.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIDisplayGroups : MonoBehaviour
{
    public List<GUIDisplayItemBase> _displayItem;
}
