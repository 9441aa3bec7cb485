/*
 * Empty component with no fields or methods; it only tags GameObjects.
 */
using UnityEngine;

public class PixelPickable : MonoBehaviour
{

}
