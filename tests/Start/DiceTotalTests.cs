using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Start.SceneBuild;
using static Tests.Start.BoardToolTests;

namespace Tests.Start
{
    /// <summary>
    /// A roll of several dice from a joined board, thrown with the dice tool as the player throws them: the result panel
    /// shows the dice, the operators between them and the total.
    /// </summary>
    public class DiceTotalTests
    {
        [Fact]
        public void AThreeDiceRollShowsItsTotalInTheResultPanel() { using var world = new GameWorld(); world.Run(typeof(DiceTotalTests), nameof(ThreeDice)); }

        static void ThreeDice()
        {
            Game.JoinNewCampaign("Dice Total");
            var d6 = Shown<UIAddDiceButton>().Single(b => Field<string>(b, "_resourceName") == "numbered1D6");
            var roll = GameObject.Find("GUI/DiceTray/Roll").GetComponent<EventTrigger>();
            for (int i = 0; i < 3; i++)
            {
                Game.LeftButton(true);
                d6.GetComponent<EventTrigger>().OnPointerDown(new PointerEventData(EventSystem.current));
                Game.LeftButton(false);
            }
            Game.LeftButton(true);
            roll.OnPointerDown(new PointerEventData(EventSystem.current));
            Game.LeftButton(false);
            roll.OnPointerClick(new PointerEventData(EventSystem.current));
            Game.Until(() => BoardToolManager.CurrentTool is DiceBoardTool && Shown<Die>().Length == 3, "the dice are out");

            Game.MoveMouseTo(new Vector2(Screen.width / 2f, Screen.height / 2f));
            Game.LeftButton(true);
            Game.Frames(30);
            Game.LeftButton(false);
            Game.Until(() => BoardToolManager.CurrentTool is DefaultBoardTool, "the dice are thrown");

            var result = GUIManager.DiceRollResult;
            Game.Until(() => result.gameObject.activeSelf, "the result shows", 1200);
            // The texts the panel shows, in its order: "a + b + c = total" (the blanks padding the row show nothing).
            string[] shown = Field<GameObject>(result, "_multipleDice").GetComponentsInChildren<TMP_Text>()
                .Select(t => t.text).Where(t => t != "").ToArray();
            Assert.Equal(7, shown.Length);
            Assert.Equal(new[] { "+", "+", "=" }, new[] { shown[1], shown[3], shown[5] });
            int[] dice = { int.Parse(shown[0]), int.Parse(shown[2]), int.Parse(shown[4]) };
            // The dice shown are the faces up of the dice thrown, and the total is their sum.
            Assert.Equal(Shown<Die>().Select(d => d.HighlitIcon._value).OrderBy(v => v), dice.OrderBy(v => v));
            Assert.Equal(dice.Sum().ToString(), shown[6]);
        }
    }
}
