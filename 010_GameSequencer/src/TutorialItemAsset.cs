/*
 * Asset for one tutorial, created from Tutorials/Item: a localized title and body, a video path,
 * and a list of inputs. Each input pairs an action map reference with how its interaction is
 * displayed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "TutorialItem", menuName = "Tutorials/Item")]
public class TutorialItemAsset : ScriptableObject
{
    [Serializable]
    public class InputItem
    {
        public enum InteractionDisplayType
        {
            /// <summary>
            /// NONE is value 0, so a newly added InputItem shows no interaction until one is
            /// chosen.
            /// </summary>
            NONE,
            CLICK,
            HOLD,
            SCROLL,
            VERTICAL,
            HORIZONTAL,
            ROTATION,
            MOVE
        }

        [SerializeField]
        private ActionMapReference action;
        public ActionMapReference Action => action;
        [SerializeField]
        private InteractionDisplayType interaction;
        public InteractionDisplayType Interaction => interaction;
    }
    public LocalizedString Title = new LocalizedString();
    public LocalizedString Content = new LocalizedString();

    public List<InputItem> inputList;
    public string videoPath;
}
