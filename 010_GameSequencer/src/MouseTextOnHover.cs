/*
 * Shows hover text while the pointer is over this UI element, adding the first binding of an
 * assigned input action, and can add a help-bar entry built from descriptiveText. On exit it
 * passes the plain text with false and clears the help bar's priority slot. On disable it does so
 * only if the mouse text still equals what this element showed, leaving text from other elements
 * alone.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class MouseTextOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
	public string mouseHoverText = "";

	[Multiline, SerializeField] private string descriptiveText;

	[SerializeField] private UnityEngine.InputSystem.InputActionReference inputAction;

	private UI_HelpBar.HelpCollection collection;

	/// <summary>
	/// Without descriptive text the collection stays null and pointer events skip the help bar.
	/// </summary>
	private void Start() {
		if(string.IsNullOrEmpty(descriptiveText))
			return;
		collection = new UI_HelpBar.HelpCollection();
		collection.Add(new UI_HelpBar.HelpAction(descriptiveText, new UI_HelpBar.HelpAction.Action[] { new UI_HelpBar.HelpAction.Action("", false, true, false) }));
	}

	private void OnDisable() {
		if(MouseManager.GetMouseText() == ShownText())
			MouseManager.ShowMouseText(mouseHoverText, false);
	}

	/// <summary>
	/// The hover text with the first binding's display string appended in grey, so the hint follows
	/// any rebinding.
	/// </summary>
	private string ShownText() => inputAction != null
		? mouseHoverText + " <color=grey>[" + inputAction.action.GetBindingDisplayString(0, InputBinding.DisplayStringOptions.DontIncludeInteractions) + "]</color>"
		: mouseHoverText;

	public void OnPointerEnter(PointerEventData eventData) {
		MouseManager.ShowMouseText(ShownText());
		if(collection != null)
			UI_HelpBar.DisplayHelpCollection(collection);
	}

	public void OnPointerExit(PointerEventData eventData) {
		MouseManager.ShowMouseText(mouseHoverText, false);
		if(collection != null)
			UI_HelpBar.ClearPrioritySlot();
	}
}
