/*
 * Shows another client's dice roll as a popup with their portrait and a title naming the first
 * group. One plain die result uses a single-dice layout. Anything else becomes expression rows
 * such as "3 + 5 + 2 = 10", built from three pooled factories under _multipleDice, where sibling
 * order is display order. Each group is padded to a multiple of six cells. The popup hides after
 * five seconds unless a newer display happened in a later frame.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class UIDiceRollResult : MonoBehaviour
{
    [SerializeField]
    private UIClientPortrait _portrait;

    [SerializeField]
    private GameObject _singleDice;

    [SerializeField]
    private GameObject _multipleDice;

    [SerializeField]
    private UIDiceScoreItem _singleDiceScore;

    [SerializeField]
    private FactoryItemBehaviour _operatorPrefab;

    [SerializeField]
    private UIDiceScoreItem _uiDiceScorePrefab;

    [SerializeField]
    private UIDiceTotalItem _totalTextPrefab;

    [SerializeField]
    private CanvasGroup _mainGroup;

    [SerializeField]
    private CanvasGroup _rollGroup;

    [SerializeField]
    private TMP_Text _titleText;

    [SerializeField]
    private Transform _operatorFactoryPool;

    [SerializeField]
    private Transform _scoreFactoryPool;

    [SerializeField]
    private Transform _totalTextFactoryPool;

    private SpawnFactory<FactoryItemBehaviour> _operatorFactory;

    private SpawnFactory<UIDiceScoreItem> _scoreFactory;

    private SpawnFactory<UIDiceTotalItem> _totalTextFactory;

    private int _lastDisplayFrame;

    private void Awake()
    {
        // All three factories place hired items under _multipleDice, so later SetAsLastSibling
        // calls decide the display order.
        _operatorFactory = new SpawnFactory<FactoryItemBehaviour>(_operatorPrefab, _multipleDice.transform, 10, false, _operatorFactoryPool);
        _scoreFactory = new SpawnFactory<UIDiceScoreItem>(_uiDiceScorePrefab, _multipleDice.transform, 10, false, _scoreFactoryPool);
        _totalTextFactory =
            new SpawnFactory<UIDiceTotalItem>(_totalTextPrefab, _multipleDice.transform, 10, false, _totalTextFactoryPool);

        // Starts hidden; DisplayResult activates it.
        gameObject.SetActive(false);
    }

    public void DisplayResult(DiceManager.DiceRollResultData rollResultData, ClientGuid sender)
    {
        _portrait.SetId(sender);

        DiceManager.DiceGroupResultData[] groupResults = rollResultData.GroupResults;

        // Only the first group's name is used in the title.
        if (groupResults != null && !string.IsNullOrWhiteSpace(groupResults[0].Name))
        {
            _titleText.text = $"Rolled {groupResults[0].Name}";
        }
        else
        {
            _titleText.text = "Rolled";
        }

        // The single layout needs exactly one group with one die, one result, the Add operator and
        // no modifier. Anything else uses the expression layout.
        if (groupResults.Length == 1 && groupResults[0].Dice.Length == 1 && groupResults[0].Dice[0].Results.Length == 1 && groupResults[0].Dice[0].DiceOperator == DiceManager.DiceOperator.Add && groupResults[0].Dice[0].Modifier == 0)
        {
            _singleDice.gameObject.SetActive(true);
            _multipleDice.gameObject.SetActive(false);

            DiceManager.DiceResultData diceResultData = groupResults[0].Dice[0];
            _singleDiceScore.SetResult(diceResultData.GetIcon(), diceResultData.Results[0]);
        }
        else
        {
            _singleDice.gameObject.SetActive(false);
            _multipleDice.gameObject.SetActive(true);

            // Keeps returning child 0 until _multipleDice is empty, so each returned item must
            // leave that parent.
            while (_multipleDice.transform.childCount > 0)
            {
                _multipleDice.transform.GetChild(0).GetComponent<FactoryItemBehaviour>().ForceReturnToFactory();
            }

            for (int i = 0, n = groupResults.Length; i < n; i++)
            {
                // number is the count of cells the group used. The padding loop then adds 6 -
                // number % 6 blank cells: 8 cells get 4 blanks to reach 12, and an exact 12 gets 6
                // more, a whole empty row.
                int number = DisplayResult(groupResults[i]);

                // That pads the row
                for (int j = 6 - (number % 6), m = 0; m < j; m++)
                {
                    FactoryItemBehaviour spawnedItem = _operatorFactory.HireItem();
                    spawnedItem.transform.SetAsLastSibling();

                    // Empty text turns an operator cell into a spacer.
                    spawnedItem.GetComponent<TextMeshProUGUI>().text = "";
                }
            }
        }

        gameObject.SetActive(true);

        // Stamps this display so older hide timers can tell they are stale.
        _lastDisplayFrame = Time.frameCount;

        StartCoroutine(HideAfterDelay(5));
    }

    /// <summary>
    /// Hides only if no DisplayResult in a later frame replaced the stamp. Two displays in the same
    /// frame share a stamp, so the first timer hides both. Deactivating the object also stops
    /// pending coroutines.
    /// </summary>
    private IEnumerator HideAfterDelay(float delayInSeconds)
    {
        int displayFrame = _lastDisplayFrame;

        yield return new WaitForSeconds(delayInSeconds);

        if (_lastDisplayFrame == displayFrame)
        {
            Hide();
        }
    }

    /// <summary>
    /// Lays out one group as cells and returns how many it hired. Example: results 3 and 5 with Add
    /// and modifier +2 give 3, +, 5, +, 2. At five cells a blank is inserted, then "=" and 10,
    /// returning 8.
    /// </summary>
    private int DisplayResult(DiceManager.DiceGroupResultData groupResultData)
    {
        int count = 0;
        int total = 0;

        for (int diceIndex = 0, diceCount = groupResultData.Dice.Length; diceIndex < diceCount; diceIndex++)
        {
            DiceManager.DiceResultData diceResult = groupResultData.Dice[diceIndex];

            short[] results = diceResult.Results;
            for (int resultIndex = 0, resultCount = results.Length; resultIndex < resultCount; resultIndex++)
            {
                short diceValue = results[resultIndex];
                var op = diceResult.DiceOperator;
                // Each result is added or subtracted according to its die's operator; any other
                // operator throws.
                switch (op)
                {
                    case DiceManager.DiceOperator.Add:
                        total += diceValue;
                        break;

                    case DiceManager.DiceOperator.Subtract:
                        total -= diceValue;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Every result except the group's very first Add result gets a sign cell before
                // it, so a leading Subtract still shows "-".
                if (diceIndex != 0 || resultIndex != 0 || op != DiceManager.DiceOperator.Add)
                {
                    FactoryItemBehaviour spawnedItem = _operatorFactory.HireItem();
                    spawnedItem.transform.SetAsLastSibling();

                    switch (op)
                    {
                        case DiceManager.DiceOperator.Add:
                            spawnedItem.GetComponent<TextMeshProUGUI>().text = "+";
                            break;

                        case DiceManager.DiceOperator.Subtract:
                            spawnedItem.GetComponent<TextMeshProUGUI>().text = "-";
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    count += 1;
                }

                {
                    UIDiceScoreItem spawnedItem = _scoreFactory.HireItem();
                    spawnedItem.SetResult(diceResult.GetIcon(), diceValue);
                    spawnedItem.transform.SetAsLastSibling();
                    count += 1;
                }
            }

            // The modifier is added to the total with its own sign, whatever the die's operator.
            // It is shown as a sign cell plus its absolute value.
            if (diceResult.Modifier != 0)
            {
                {
                    FactoryItemBehaviour spawnedItem = _operatorFactory.HireItem();
                    spawnedItem.transform.SetAsLastSibling();

                    spawnedItem.GetComponent<TextMeshProUGUI>().text = (diceResult.Modifier < 0) ? "-" : "+";
                    count += 1;
                }

                total += diceResult.Modifier;

                {
                    // The modifier uses the total-text prefab but sets its text directly instead
                    // of calling SetResult.
                    TextMeshProUGUI spawnedItem = _totalTextFactory.HireItem().GetComponent<TextMeshProUGUI>();
                    spawnedItem.transform.SetAsLastSibling();

                    spawnedItem.GetComponent<TextMeshProUGUI>().text = Mathf.Abs(diceResult.Modifier).ToString();
                    count += 1;
                }
            }
        }

        // When five cells fill a row, a blank finishes it so "=" and the total start the next row
        // together.
        if (count % 6 == 5)
        {
            FactoryItemBehaviour spawnedItem = _operatorFactory.HireItem();
            spawnedItem.transform.SetAsLastSibling();

            spawnedItem.GetComponent<TextMeshProUGUI>().text = "";
            count += 1;
        }

        {
            // Every group ends with "=" and its total, so count is at least 2.
            FactoryItemBehaviour spawnedItem = _operatorFactory.HireItem();
            spawnedItem.transform.SetAsLastSibling();

            spawnedItem.GetComponent<TextMeshProUGUI>().text = "=";
            count += 1;
        }

        {
            UIDiceTotalItem spawnedItem = _totalTextFactory.HireItem();
            spawnedItem.SetResult(total);
            spawnedItem.transform.SetAsLastSibling();
            count += 1;
        }

        return count;
    }

    /// <summary>
    /// Deactivation also stops any running HideAfterDelay coroutines.
    /// </summary>
    private void Hide()
    {
        gameObject.SetActive(false);
    }
}
