/*
 * Declares a MonoBehaviour whose Start and Update callbacks have empty bodies.
 */
using Bounce.Unmanaged;
using UnityEngine;

public class EventMessageManager : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
