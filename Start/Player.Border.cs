// The left border's buttons (see Player.cs), when the command line asks for it (--border): on the board, two and a
// half seconds after joining (past the GUI's loading state, at least two seconds, whose end opens the tutorial page on
// a GM's first visit), the player prints the left border's buttons (the page each opens), clicks the atmosphere page's
// button and prints the page the border shows, its width and whether the button is drawn selected; clicks the same
// button again and prints them again; then picks Player in the role dropdown and prints the role and the border's
// buttons. Each step comes a second after the last.
using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Start
{
    public sealed partial class Player
    {
        public bool Border;
        int m_BorderStep;
        int m_BorderAt;

        void LeftBorder()
        {
            if (m_BorderAt == 0) m_BorderAt = Time.frameCount;
            if (Time.frameCount - m_BorderAt < (m_BorderStep == 0 ? 150 : 60)) return;
            var border = SceneBuild.Field<UI_BorderContainer>(GUIManager.Instance, "_leftBornerContainer");
            var atmosphere = SceneBuild.Field<UIContainerContent>(GUIManager.Instance, "_AtmospherePanel");
            UI_BorderContainerButton[] buttons = Shown<UI_BorderContainerButton>().Where(b => b.transform.parent.parent == border.transform)
                .OrderBy(b => b.transform.GetSiblingIndex()).ToArray();
            switch (m_BorderStep)
            {
                case 0:
                case 5:
                    Console.WriteLine($"[Player] sees {(LocalClient.IsInGmMode ? "as the GM" : "as a player")} the left border's buttons: {buttons.Length} ("
                        + string.Join(", ", buttons.Select(b => b.GetComponent<MouseTextOnHover>().mouseHoverText)) + ")");
                    if (m_BorderStep == 5) Border = false;
                    break;
                case 1:
                case 3:
                    if (!ClickBorderButton(atmosphere.transform)) return;
                    Console.WriteLine("[Player] clicks the left border's button: " + atmosphere.PanelName);
                    break;
                case 2:
                case 4:
                    var shown = SceneBuild.Field<Transform>(border, "_contentContainer").GetComponentsInChildren<UIContainerContent>().FirstOrDefault();
                    var button = BorderButton(atmosphere.transform);
                    Console.WriteLine($"[Player] sees the left border on: {(shown == null ? "no page" : shown.PanelName)}, "
                        + $"width {SceneBuild.Field<RectTransform>(border, "_contentMover").sizeDelta.x}, its button {(button != null && button.Selected ? "selected" : "not selected")}");
                    if (m_BorderStep < 4) break;
                    var role = SceneBuild.Field<TMP_Dropdown>(GUIManager.Instance, "_roleDropdown");
                    Console.WriteLine("[Player] picks in the role dropdown: " + role.options[0].text);
                    role.value = 0;
                    break;
            }
            m_BorderAt = Time.frameCount;
            m_BorderStep++;
        }
    }
}
