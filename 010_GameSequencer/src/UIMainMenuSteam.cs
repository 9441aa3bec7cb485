/*
 * A display item whose show and hide do nothing and which always reports not showing;
 * TimelineHasEnded forwards to the backend manager.
 */
using UnityEngine;

public class UIMainMenuSteam : MonoBehaviour, IHandleGUIDisplay
{
    public void TimelineHasEnded()
    {
        BackendManager.Instance.InReasonablePlaceToPesterUser();
    }

    public void GUIShow()
    {
        
    }

    public void GUIHide ()
    {
        
    }

	public bool IsShowing ()
	{
		return false;
	}

    bool _loaded;
}
