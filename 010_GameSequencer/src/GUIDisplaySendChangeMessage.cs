/*
 * Relays GUI show and hide to every IOnOpen or IOnClose component on this GameObject and its
 * children. The children are looked up again on each call. It never reports itself as showing.
 */
using UnityEngine;

public class GUIDisplaySendChangeMessage : MonoBehaviour, IHandleGUIDisplay
{
     public interface IOnOpen
    {
        void OnOpen();                      
    };

    public interface IOnClose
    {
        void OnClose();                    
    };

    public void GUIHide()
    {
        var c = GetComponentsInChildren< IOnClose>();

        foreach (var child in c)
        {
            child.OnClose();
        }
    }

    public void GUIShow()
    {
        var c = GetComponentsInChildren<IOnOpen>();

        foreach(var child in c)
        {
            child.OnOpen();
        }
    }

    /// <summary>
    /// Always false, so this component never makes a base item count as showing.
    /// </summary>
    public bool IsShowing()
    {
        return false;
    }
}
