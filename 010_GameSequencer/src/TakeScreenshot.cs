/*
 * Each time 0 is released, saves a screenshot named by seconds since start and scaled by upscale.
 */
using UnityEngine;

public class TakeScreenshot : MonoBehaviour
{
    [SerializeField]
    private int upscale;

    private void Update()
    {
        if ( !Input.GetKeyUp( KeyCode.Alpha0 ) )
            return;
        ScreenCapture.CaptureScreenshot( Time.time.ToString() + ".png", this.upscale );
    }
}
