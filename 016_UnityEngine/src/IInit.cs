/*
 * Declares one parameterless Init method for implementing types.
 */
using UnityEngine;

public interface IInit {
    void Init();
}
