/*
 * MonoBehaviour whose Start and Update callbacks are empty, so it adds no behaviour.
 */
using UnityEngine;

public class UI_HorizontalSplit : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
