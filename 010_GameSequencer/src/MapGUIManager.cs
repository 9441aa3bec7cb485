/*
 * Toggles a set of serialized objects on and off with the M key, keeping the current state in
 * mapActive.
 */
using UnityEngine;

public class MapGUIManager : MonoBehaviour
{
    [SerializeField] GameObject[] _mapShowHide = null;

    bool mapActive = false;

    void Start ()
    {
    }

    void Update ()
    {
        if (Input.GetKeyDown(KeyCode.M) && !mapActive)
        {
            SwitchToMapMode();
            mapActive = true;
            // The return stops the second check from seeing the same key press with mapActive now
            // true and switching the map straight back off.
            return;
        }
        if (Input.GetKeyDown(KeyCode.M) && mapActive)
        {
            SwitchOffMapMode();
            mapActive = false;
        }
    }

    public void SwitchToMapMode()
    {
        for (int i = 0; i < _mapShowHide.Length; i++)
        {
            _mapShowHide[i].SetActive(true);
        }
    }

    public void SwitchOffMapMode()
    {
        for (int i = 0; i < _mapShowHide.Length; i++)
        {
            _mapShowHide[i].SetActive(false);
        }
    }   
}
