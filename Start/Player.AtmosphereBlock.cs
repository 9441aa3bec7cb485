// The game master's atmosphere block (see Player.cs), when the command line asks for it (--atmosphere-block): on the
// board, Tab (the GM overlay and its tools bar show), the tools bar's atmosphere block button, a left tap at the screen's
// centre (the block placer places the block there, with the board's atmosphere), then, once the block's atmosphere piece
// stands still on the screen, a right tap on it; the player prints the menu that opens and clicks its Apply, closes the
// menu with another right tap and prints the board's time of day and the block's; then right-taps the piece again,
// clicks Edit, closes the menu, turns the atmosphere panel's time of day knob and clicks Apply Edits, and prints the time
// of day it sees, the block's and the board's (the one the other players get). Each press comes a second after the
// last, so that none is a second tap of it.
using System;
using System.Linq;
using TaleSpire.GameMaster.Blocks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace Start
{
    public sealed partial class Player
    {
        public bool AtmosphereBlock;
        int m_AtmosphereStep;
        int m_PressedAt;
        GMDataBlockBase m_Block;
        Vector2 m_PieceAt;

        void PlaceAtmosphereBlock()
        {
            var tab = (ButtonControl)Keyboard.current["tab"];
            var tools = UnityEngine.Object.FindObjectOfType<UI_GMOverlayTools>();
            var items = UnityEngine.Object.FindObjectsOfType(typeof(MapMenuItem)).Cast<MapMenuItem>().ToArray();
            string Title(MapMenuItem item) => SceneBuild.Field<TMP_Text>(item, "_textMesh").text;
            MapMenuItem Item(string title) => items.FirstOrDefault(item => Title(item) == title);
            // A key or button let go on the next frame (1, 4; the right button on the second, 7, 10); any other step a
            // second after the last.
            if (m_AtmosphereStep % 3 != 1 && Time.frameCount - m_PressedAt < 60) return;
            switch (m_AtmosphereStep)
            {
                case 0:
                    Console.WriteLine("[Player] presses Tab");
                    InputState.Change(tab, 1f);
                    break;
                case 1:
                    InputState.Change(tab, 0f);
                    break;
                case 2:
                    if (!GmOverlayManager.IsEnabled || !tools.enabled) return;
                    Console.WriteLine("[Player] sees the GM overlay, clicks the tools bar's: AtmosphereBlock");
                    tools.GetComponentsInChildren<UnityEngine.UI.Button>().Single(b => b.name == "AtmosphereBlock").onClick.Invoke();
                    break;
                case 3:
                    if (!(BoardToolManager.CurrentTool is GMBlockPlacerBoardTool) || !MouseAt(new Vector2(Screen.width / 2f, Screen.height / 2f))) return;
                    Console.WriteLine("[Player] taps the left button at the screen's centre");
                    InputState.Change(Mouse.current.leftButton, 1f);
                    break;
                case 4:
                    InputState.Change(Mouse.current.leftButton, 0f);
                    break;
                case 5:
                    m_Block = SceneBuild.Field<Transform>(GmBlockManager.Instance, "_root").GetComponentsInChildren<GMDataBlockBase>().FirstOrDefault();
                    if (BoardToolManager.CurrentTool is GMBlockPlacerBoardTool || m_Block == null) return;
                    break;
                case 6:
                    // The atmosphere piece, once it stands still on the screen.
                    Vector2 last = m_PieceAt;
                    m_PieceAt = OnScreen(SceneBuild.Field<Transform[]>(m_Block, "_blocks")[1]);
                    if (Vector2.Distance(m_PieceAt, last) >= 0.01f || !MouseAt(m_PieceAt)) return;
                    InputState.Change(Mouse.current.rightButton, 1f);
                    break;
                case 7:
                case 10:
                case 13:
                case 16:
                    if (Time.frameCount - m_PressedAt < 2) return;
                    InputState.Change(Mouse.current.rightButton, 0f);
                    break;
                case 8:
                    if (items.Length == 0) return;
                    Console.WriteLine($"[Player] right-clicks the block's atmosphere piece, menu: {string.Join(", ", items.Select(Title))}");
                    if (Item("Apply") == null) break;
                    Console.WriteLine("[Player] clicks: Apply");
                    Item("Apply").LeftClick();
                    break;
                case 9:
                case 15:
                    Console.WriteLine("[Player] right-clicks to close the menu");
                    InputState.Change(Mouse.current.rightButton, 1f);
                    break;
                case 11:
                    if (!(BoardToolManager.CurrentTool is DefaultBoardTool)) return;
                    Console.WriteLine($"[Player] sees the board's time of day {AtmosphereManager.GetCurrentReferenceData().TimeOfDay} (the block's: {m_Block.AtmosphereBlock.Data.timeOfDay})");
                    break;
                case 12:
                    if (!MouseAt(m_PieceAt)) return;
                    InputState.Change(Mouse.current.rightButton, 1f);
                    break;
                case 14:
                    if (Item("Edit") == null) return;
                    Console.WriteLine("[Player] right-clicks the block's atmosphere piece again, clicks: Edit");
                    Item("Edit").LeftClick();
                    break;
                case 17:
                    if (Panel == null || !ApplyEdits.gameObject.activeInHierarchy) return;
                    // The panel's time of day knob pressed to its right: three quarters of the day.
                    PressKnob(SceneBuild.Field<UI_DailKnob>(Panel, "_daytimeKnob"), 100);
                    Console.WriteLine($"[Player] sees the panel's edit buttons, turns the time of day knob to {AtmosphereManager.GetCurrentReferenceData().TimeOfDay}");
                    break;
                case 18:
                    Console.WriteLine("[Player] clicks: Apply Edits");
                    ApplyEdits.onClick.Invoke();
                    break;
                case 19:
                    if (Time.frameCount - m_PressedAt < 60) return;
                    Console.WriteLine($"[Player] sees the time of day {AtmosphereManager.GetCurrentReferenceData().TimeOfDay} (the block's: {m_Block.AtmosphereBlock.Data.timeOfDay}; the board's, which the players get: {BoardAtmosphere().timeOfDay})");
                    AtmosphereBlock = false;
                    break;
            }
            m_PressedAt = Time.frameCount;
            m_AtmosphereStep++;
        }

        static UIAtmosphereSettings Panel => UnityEngine.Object.FindObjectOfType<UIAtmosphereSettings>();
        static UnityEngine.UI.Button ApplyEdits => Panel.GetComponentsInChildren<UnityEngine.UI.Button>(true).Single(b => b.name == "ApplyEdits");

        /// <summary>A dial taken and let go that far to the right of its centre (to the left where negative).</summary>
        public static void PressKnob(UI_DailKnob knob, float right)
        {
            var at = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { position = (Vector2)knob.transform.position + new Vector2(right, 0) };
            knob.OnPointerDown(at);
            knob.OnPointerClick(at);
        }

        /// <summary>The board's atmosphere as this client last had it from the board: the one every player gets.</summary>
        public static DataModel.AtmosphereData BoardAtmosphere() =>
            (DataModel.AtmosphereData)typeof(AtmosphereManager).GetField("_currentBoardAtmosphere", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);

        /// <summary>Where a GM block's piece is on the screen: the middle of its face toward the camera (the camera looks
        /// down on the stack: a higher piece may cover the middle of a lower one).</summary>
        public static Vector2 OnScreen(Transform piece)
        {
            Camera camera = CameraController.GetCamera();
            return camera.WorldToScreenPoint(piece.position + Vector3.up * 0.26f - Vector3.ProjectOnPlane(camera.transform.forward, Vector3.up).normalized * 0.35f);
        }

        /// <summary>The mouse moved half the way to the screen point a frame (the game's cursor follows its motion), till
        /// the cursor is there.</summary>
        static bool MouseAt(Vector2 point)
        {
            bool there = Vector2.Distance(MouseManager.Position, point) <= 1f;
            InputState.Change(Mouse.current.delta, there ? Vector2.zero : (point - MouseManager.Position) / (Screen.height * 4 * Mathf.Max(Time.deltaTime, 1f / 60)));
            return there;
        }
    }
}
