/*
 * Base for GUI elements whose visibility the GUI manager evaluates. ShouldShow defaults to always
 * true for subclasses to narrow. UpdateDockOffset slides docked items sideways with a tweener.
 * GUIShow, GUIHide and IsShowing forward to every IHandleGUIDisplay component on the same
 * GameObject, found once and cached.
 */
using UnityEngine;

public class GUIDisplayItemBase : MonoBehaviour
{
    public enum ItemDocking
    {
        NONE,
        LEFT,
        RIGHT,
    }

    public enum Roles
    {
        PLAYER,
        GM
    }

    public enum Modes
    {
        EXPLORER,
        TURNBASED,
        CUTSCENE,
    }

    [Header("Docking")]
    [SerializeField]
    protected RectTransformTweener _tweener;

    [SerializeField]
    protected ItemDocking _docking;

    /// <summary>
    /// This is filled on first use by any of the three forwarding methods and reused afterward, so
    /// handlers added to the GameObject later are not picked up.
    /// </summary>
    private IHandleGUIDisplay[] cached;

    public virtual bool ShouldShow(Roles role, 
        bool isLoading, 
        Modes mode, 
        bool inBoard, 
        bool building, 
        bool expanded, 
        bool leftExpanded, 
        bool rightExpanded,
        bool canGM,
        bool GMOverlay,
        bool UIOverride) 

    {
        return true;
    }

    /// <summary>
    /// Only items docked on the side that matches dock move. Right-docked items slide left and the
    /// others slide right, by up to 400 units. For example, RIGHT with time 0.5 gives x = -200.
    /// </summary>
    public void UpdateDockOffset(ItemDocking dock, float time)
    {
        if (dock != _docking || _tweener == null)
        {
            return;
        }
        
        var x = Mathf.Lerp(0, dock == ItemDocking.RIGHT ? -400 : 400, time);
        
        _tweener.SetPositionOffset(new Vector2(x, 0));
    }

    public virtual void GUIShow()
    {
        if (cached == null)
            cached = GetComponents<IHandleGUIDisplay>();

        if(cached != null)
        {
            for (int i = 0; i < cached.Length; i++)
            {
                cached[i].GUIShow();
            }
        }
    }

    public virtual void GUIHide()
    {
        if (cached == null)
            cached = GetComponents<IHandleGUIDisplay>();

        if (cached != null)
        {
            for (int i = 0; i < cached.Length; i++)
            {
                cached[i].GUIHide();
            }
        }
    }

    /// <summary>
    /// This returns true as soon as any cached handler reports showing.
    /// </summary>
    public virtual bool IsShowing()
    {
        if (cached == null)
            cached = GetComponents<IHandleGUIDisplay>();

        if (cached != null)
        {
            for (int i = 0; i < cached.Length; i++)
            {
                if (cached[i].IsShowing())
                {
                    return true;
                }
            }
        }

        return false;
    }
}
