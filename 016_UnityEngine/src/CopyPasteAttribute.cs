/*
 * Empty PropertyAttribute subclass that carries no data and serves only as a marker.
 */
using UnityEngine;

public class CopyPasteAttribute : PropertyAttribute
{
}
