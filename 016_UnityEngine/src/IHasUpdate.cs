/*
 * Declares one parameterless Update method for implementing types.
 */
using UnityEngine;

public interface IHasUpdate {
    void Update();
}
