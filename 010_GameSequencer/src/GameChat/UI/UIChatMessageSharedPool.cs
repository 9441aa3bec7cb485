/*
 * Holds the three cell pools that dice-result rows draw grid cells from: operator and blank text
 * cells, die scores, and number cells for modifiers and totals. It hands each pool to the rows
 * unchanged.
 */
using UnityEngine;

namespace GameChat.UI
{
    public class UIChatMessageSharedPool : MonoBehaviour
    {
        [SerializeField] private FactoryInspectorSetup<FactoryItemBehaviour> operatorFactory;
        [SerializeField] private FactoryInspectorSetup<UIDiceScoreItem> diceScoreFactory;
        [SerializeField] private FactoryInspectorSetup<UIDiceTotalItem> totalTextFactory;
        
        public FactoryInspectorSetup<FactoryItemBehaviour> OperatorFactory => operatorFactory;

        public FactoryInspectorSetup<UIDiceScoreItem> DiceScoreFactory => diceScoreFactory;

        public FactoryInspectorSetup<UIDiceTotalItem> TotalTextFactory => totalTextFactory;
    }
}
