/*
 * Shows one editable animation channel row: a title and a numeric input field that report value
 * edits, key additions and smooth or linear interpolation requests to callbacks supplied by the
 * owner, each tagged with the row's channel index. Setup adds the callbacks and fills the field,
 * and OnReturnToFactory drops them and blanks the row so a pooled instance starts empty.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace GameSequencer.UI
{
    public class UI_ChannelItem : FactoryItemBehaviour
    {
        [Header("References")]
        [SerializeField]
        private TextMeshProUGUI  title;

        [SerializeField]
        private TMP_InputField   input;

        private int   _channel;
        private float _currentValue;

        private event Action<int,float> _onValueChanged;
        private event Action<int>       _onAddKeyFrame;
        private event Action<int>       _onSmoothChannel;
        private event Action<int>       _onLinearChannel;

        /// <summary>
        /// Callbacks are added with +=, so calling Setup again before the item returns to its
        /// factory would make each event fire every handler added so far.
        /// </summary>
        public void Setup(int channel, string title, float startValue, Action<int,float> onValueChanged, Action<int> onAddKeyFrame, Action<int> onSmoothChannel, Action<int> onLinearChannel)
        {
            this.title.SetText(title);
            _channel           =  channel;
            _onValueChanged    += onValueChanged;
            _onAddKeyFrame     += onAddKeyFrame;
            _onSmoothChannel   += onSmoothChannel;
            _onLinearChannel   += onLinearChannel;
            _currentValue      =  startValue;
            input.SetTextWithoutNotify(startValue.ToString(CultureInfo.InvariantCulture));
        }

        public void AddKey()
        {
            _onAddKeyFrame?.Invoke(_channel);
        }

        public void MakeSmoothChannel()
        {
            _onSmoothChannel?.Invoke(_channel);
        }

        public void MakeChannelLinear()
        {
            _onLinearChannel?.Invoke(_channel);
        }

        /// <summary>
        /// Parses with the invariant culture, so "1.5" yields 1.5 while "1,5" or a partly typed "-"
        /// fails to parse and is ignored without notifying anyone.
        /// </summary>
        public void OnInputValueChanged(string s)
        {
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                OnOnValueChanged((float)value);
        }

        /// <summary>
        /// Updates only the displayed text and fires no callback, so the owner can push values from
        /// the data without them being sent back to it.
        /// </summary>
        public void ChangeValueWithoutNotification(float value)
        {
            input.SetTextWithoutNotify(value.ToString(CultureInfo.InvariantCulture));
        }
        
        protected virtual void OnOnValueChanged(float obj)
        {
            _currentValue = obj;
            _onValueChanged?.Invoke(_channel,obj);
        }
        
        protected override void OnReturnToFactory()
        {
            _onValueChanged = null;
            _onAddKeyFrame  = null;
            
            _onSmoothChannel   = null;
            _onLinearChannel   = null;
            
            _currentValue   =  0;
            title.text      = "";
            input.SetTextWithoutNotify("");
        }
    }
}
