/*
 * A component whose Start and Update are empty, so it does nothing each frame.
 */
using UnityEngine;

public class UITabbing : MonoBehaviour
{  
    void Start()
    {
           
    }

    

    void Update()
    {
        
    }
}
