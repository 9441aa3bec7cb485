/*
 * Adds no behaviour of its own; everything comes from BoardTool.
 */
using UnityEngine;

public class DefaultCameraBoardTool : BoardTool
{
}
