/*
 * Abstract common base for state machine node views; it adds no members to BaseNodeView.
 */
using GraphProcessor;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace BrDataFormat
{
    public abstract class StateMachineNodeView : BaseNodeView
    {
    }
}
