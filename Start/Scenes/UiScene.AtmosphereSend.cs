// The atmosphere panel's sending (see UiScene.Panels.cs): a knob let go or a dropdown's pick sends the shown atmosphere
// to the board only while the panel's OnEditChangeInverted says no GM block's atmosphere is edited; an edit is the GM's
// preview, which AtmosphereManager shows and restores without sending.
using UnityEngine.Events;

namespace Start
{
    public static partial class UiScene
    {
        /// <summary>A control's listener sending the panel's atmosphere, unless an edit is on (the panel tells it when an edit starts or ends and when it shows).</summary>
        static UnityAction<T> SendUnlessEditing<T>(UIAtmosphereSettings settings)
        {
            bool send = true;
            On<bool>(settings, "OnEditChangeInverted", notEditing => send = notEditing);
            return _ => { if (send) settings.ForceNetworkUpdate(); };
        }
    }
}
