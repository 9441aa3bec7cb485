/*
 * Renders a dice roll as one chat row. The row holds the roller's name, a "Rolled …" caption and
 * either a single die image or a grid of cells. DisplayResult picks the single-die view for a
 * plain one-die roll with no modifier. In every other case it clears the grid and fills it group
 * by group with operator, die-score, modifier, "=" and total cells, all taken from the shared
 * pools. Each group is padded with blank cells to a multiple of 9 cells. UpdateHeight then sizes
 * the row from the caption height plus a fixed block for the single die, or plus the grid's row
 * count times its cell height, so the parent section can stack the row.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameChat.UI
{
    public class UIChatMessageRollResult : UIChatMessage
    {
        [SerializeField, Header("References")] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI rolledText;
        [SerializeField] private GameObject singleDice;
        [SerializeField] private GameObject multipleDice;
        [SerializeField] private UIDiceScoreItem singleDiceScore;
        
        protected override void OnSetup(UIChatMessageManager.MessageReference reference)
        {
            Rect.SetParent(parent);
            Vector2 size = Rect.sizeDelta;
            size.x = parent.sizeDelta.x;
            Rect.sizeDelta = size;
            
            // Any other reference type leaves the texts and the grid as they were, and only the
            // width and the transforms are updated.
            if (reference is UIChatMessageManager.DiceResultsReference result)
            {
                titleText.text = result.PlayerName;
                titleText.ForceMeshUpdate();
                DisplayResult(result.RollResult);

                UpdateHeight();
            }

            Rect.ForceUpdateRectTransforms();
        }

        public override void UpdateHeight()
        {
            // The height is a fixed 35 plus the caption, plus 80 for the single-die view, or the
            // grid rows plus 25. For example, a 30-high caption and a grid of 18 cells with
            // constraintCount 9 and cell height 40 give 35 + 30 + 2×40 + 25 = 170.
            float totalHeight = 35f;
            totalHeight += rolledText.preferredHeight;

            if (singleDice.gameObject.activeSelf)
            {
                totalHeight += 80f;
            }
            if (multipleDice.gameObject.activeSelf)
            {
                GridLayoutGroup gridLayoutGroup = multipleDice.GetComponent<GridLayoutGroup>();
                RectTransform multipleDiceRect = multipleDice.GetComponent<RectTransform>();
                if (multipleDiceRect.childCount > 0)
                {
                    // Whole rows only; the grid is read from its current child count, so
                    // DisplayResult has to run before this for the new result.
                    float rows = Mathf.Floor((float)multipleDiceRect.childCount / gridLayoutGroup.constraintCount);

                    rows *= gridLayoutGroup.cellSize.y;
                    totalHeight += rows;
                }
                totalHeight += 25f;
            }
            
            Vector2 size = Rect.sizeDelta;
            size.y = totalHeight;
            Rect.sizeDelta = size;
            Rect.ForceUpdateRectTransforms();
        }
        
        
        private void OnValidate()
        {
            titleText.ForceMeshUpdate();
            rolledText.ForceMeshUpdate();
            UpdateHeight();
        }

        public void DisplayResult(DiceManager.DiceRollResultData rollResultData)
        {
            DiceManager.DiceGroupResultData[] groupResultDatas = rollResultData.GroupResults;
            // Only the first group's name is used in the caption, even when the roll has several
            // groups.
            if (groupResultDatas != null && !string.IsNullOrWhiteSpace(groupResultDatas[0].Name))
            {
                rolledText.text = "Rolled " + groupResultDatas[0].Name;
            }
            else
            {
                rolledText.text = "Rolled";
            }
            
            rolledText.ForceMeshUpdate();

            // The single-die view is used only for exactly one group holding one die entry with
            // one result, added, with a zero modifier; anything else goes to the grid.
            if (groupResultDatas.Length == 1 
                && groupResultDatas[0].Dice.Length == 1 
                && groupResultDatas[0].Dice[0].Results.Length == 1
                && groupResultDatas[0].Dice[0].DiceOperator == DiceManager.DiceOperator.Add
                && groupResultDatas[0].Dice[0].Modifier == 0)
            {
                singleDice.gameObject.SetActive(true);
                multipleDice.gameObject.SetActive(false);
                DiceManager.DiceResultData diceResult = groupResultDatas[0].Dice[0];
                singleDiceScore.SetResult(
                       diceResult.GetIcon(),
                       diceResult.Results[0]
                   );
            }
            else
            {
                singleDice.gameObject.SetActive(false);
                multipleDice.gameObject.SetActive(true);
                // Cells from a previous result are released first. The loop ends only once each
                // ForceReturnToFactory call has taken the child out of multipleDice.
                while (multipleDice.transform.childCount > 0)
                {
                    multipleDice.transform.GetChild(0).GetComponent<FactoryItemBehaviour>().ForceReturnToFactory();
                }
                for (int h = 0, m = groupResultDatas.Length; h < m; h++)
                {
                    // Each group returns how many cells it added, and blank fillers then bring the
                    // group to a multiple of 9. For example, 8 cells get 1 filler, so the next
                    // group starts on a fresh row of a 9-wide grid.
                    int cellRowAmount = DisplayResult(groupResultDatas[h]); 
                    int rowFiller = 9 - cellRowAmount % 9;
                    for (int i = 0; i < rowFiller; i++)
                    {
                        FactoryItemBehaviour filler = sharedPool.OperatorFactory.Hire(true);
                        filler.transform.SetParent(multipleDice.transform);
                        filler.transform.SetAsLastSibling();
                        filler.GetComponent<TextMeshProUGUI>().text = "";
                    }
                }
            }
            multipleDice.GetComponent<RectTransform>().ForceUpdateRectTransforms();
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Adds one group's cells to the grid in reading order, sums its total and returns the
        /// number of cells added. For example, one d6 entry with results 3 and 5 and modifier +2
        /// yields the cells 3, +, 5, +, 2. That is 5 cells, so a blank pad is added, then "=" and
        /// 10 follow, and the method returns 8. Operators other than Add and Subtract throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private int DisplayResult(DiceManager.DiceGroupResultData groupResultData)
        {
            int cellRowAmount = 0;
            int total = 0;
            for (int j = 0, n = groupResultData.Dice.Length; j < n; j++)
            {
                DiceManager.DiceResultData diceResult = groupResultData.Dice[j];
                foreach (var diceScore in diceResult.Results)
                {
                    switch (diceResult.DiceOperator)
                    {
                        case DiceManager.DiceOperator.Add:
                            total += diceScore;
                            break;
                        case DiceManager.DiceOperator.Subtract:
                            total -= diceScore;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    // An operator cell goes before every score except the group's first one when
                    // it is added, so a roll never starts with "+" but a leading subtraction still
                    // shows "-".
                    if (cellRowAmount != 0 || j > 0 || diceResult.DiceOperator != DiceManager.DiceOperator.Add)
                    {
                        FactoryItemBehaviour logo = sharedPool.OperatorFactory.Hire(true);
                        logo.transform.SetParent(multipleDice.transform);
                        logo.transform.SetAsLastSibling();
                        switch (diceResult.DiceOperator)
                        {
                            case DiceManager.DiceOperator.Add:
                                logo.GetComponent<TextMeshProUGUI>().text = "+";
                                break;
                            case DiceManager.DiceOperator.Subtract:
                                logo.GetComponent<TextMeshProUGUI>().text = "-";
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        cellRowAmount++;
                    }
                    UIDiceScoreItem diceScoreFactory = sharedPool.DiceScoreFactory.Hire(true);
                    diceScoreFactory.SetResult(
                        diceResult.GetIcon(),
                        diceScore
                        );
                    diceScoreFactory.transform.SetParent(multipleDice.transform);
                    diceScoreFactory.transform.SetAsLastSibling();
                    cellRowAmount++;
                }

                // The modifier takes two cells, its sign and its absolute value. Its signed value
                // goes into the total, so -2 shows as "-", "2" and lowers the total by 2.
                if (diceResult.Modifier != 0)
                {
                    var logo = sharedPool.OperatorFactory.Hire(true);
                    logo.transform.SetParent(multipleDice.transform);
                    logo.transform.SetAsLastSibling();
                    logo.GetComponent<TextMeshProUGUI>().text = diceResult.Modifier < 0 ? "-" : "+";
                    cellRowAmount++;
                    total += diceResult.Modifier;
                    var modifierResult = sharedPool.TotalTextFactory.Hire(true);
                    modifierResult.transform.SetParent(multipleDice.transform);
                    modifierResult.transform.SetAsLastSibling();
                    modifierResult.SetResult(Mathf.Abs(diceResult.Modifier));
                    cellRowAmount++;
                }
            }

            // When the count is 5 more than a multiple of 6, one blank cell is added before "=",
            // so "=" and the total start at a count that is a multiple of 6.
            if (cellRowAmount % 6 == 5)
            {
                var overflowLogo = sharedPool.OperatorFactory.Hire(true);
                overflowLogo.transform.SetParent(multipleDice.transform);
                overflowLogo.transform.SetAsLastSibling();
                overflowLogo.GetComponent<TextMeshProUGUI>().text = "";
                cellRowAmount++;
            }
            var eqLogo = sharedPool.OperatorFactory.Hire(true);
            eqLogo.transform.SetParent(multipleDice.transform);
            eqLogo.transform.SetAsLastSibling();
            eqLogo.GetComponent<TextMeshProUGUI>().text = "=";
            cellRowAmount++;
            var totalResult = sharedPool.TotalTextFactory.Hire(true);
            totalResult.SetResult(total);
            totalResult.transform.SetParent(multipleDice.transform);
            totalResult.transform.SetAsLastSibling();
            cellRowAmount++;
            return cellRowAmount;
        }
    }
}
