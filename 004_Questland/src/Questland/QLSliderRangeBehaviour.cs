/*
 * Maps an integer range with a step onto a whole-number Unity slider: slider positions are values
 * divided by the step, and Value multiplies them back. Setup must receive a config before the
 * slider reflects the range. It sets the bounds and the default value, then refreshes the label
 * without firing the change callback. Each later slider change, from dragging or from Increment
 * and Decrement, passes the stepped value to the callback and shows a min or max lexicon text or
 * the value times LabelMultiplier.
 */
using System;
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLSliderRangeBehaviour : MonoBehaviour
    {        
        [SerializeField]
        private TextMeshProUGUI _value;
        [SerializeField]
        private Slider _slider;
        [SerializeField]
        private string _minValueTextTag;
        [SerializeField]
        private string _maxValueTextTag;

        private Config _config;
        private bool _executeOnChange;

        public int MinValue
        {
            get
            {
                return _config != null ? _config.MinValue : 0;
            }
        }

        public int MaxValue
        {
            get
            {
                return _config != null ? _config.MaxValue : 0;
            }
        }

        private void Awake()
        {
            _slider.onValueChanged.AddListener(OnSliderValueChange);
        }

        public int Value
        {
            get
            {
                // For example, step 5 at slider position 3 gives 15; a missing config or a step of
                // 0 uses 1.
                return GMath.Round(_slider.value * (_config != null && _config.Step != 0 ? _config.Step : 1));
            }
        }

        public void Increment()
        {
            // Moves one slider position, which is one step; the slider clamps the result to its
            // bounds.
            _slider.value++;
        }

        public void Decrement()
        {
            _slider.value--;
        }

        public void Setup(Config config)
        {
            _config = config;
            if (_config == null)
                return;

            int step = _config.Step != 0 ? _config.Step: 1; //cannot be 0

            // For example, min 10, max 100, step 10 and default 30 give slider bounds 1..10 and a
            // start position of 3.
            _slider.minValue = (float)_config.MinValue / step;
            _slider.maxValue = (float)_config.MaxValue / step;
            _slider.value = (float)_config.DefaultValue / step;

            _slider.wholeNumbers = true;

            // The flag is cleared so this first label refresh does not report the default to
            // OnValueChanged.
            _executeOnChange = false;
            OnSliderValueChange(_slider.value);
            _executeOnChange = true;
        }

        private void OnSliderValueChange(float value)
        {
            if (_config == null)
                return;

            int intValue = Value;

            if (_executeOnChange && _config.OnValueChanged != null)
                _config.OnValueChanged(intValue);

            // The min or max text replaces the number only when Value equals the bound exactly and
            // a tag is set. Otherwise the number is scaled for display, e.g. 15 with multiplier
            // 1000 is formatted from 15000.
            if (intValue == _config.MinValue && !string.IsNullOrEmpty(_minValueTextTag))
                _value.text = Lexicon.GetByTextTag(_minValueTextTag);
            else if (intValue == _config.MaxValue && !string.IsNullOrEmpty(_maxValueTextTag))
                _value.text = Lexicon.GetByTextTag(_maxValueTextTag);
            else
                _value.text = (intValue * _config.LabelMultiplier).BigNumberSymbolicated();
        }

        public class Config
        {
            public int MinValue;
            public int MaxValue;
            /// <summary>
            /// A Step of 0 is treated as 1 both in Setup and in Value.
            /// </summary>
            public int Step = 1;
            public int LabelMultiplier = 1;
            public int DefaultValue;
            public Action<int> OnValueChanged;
        }
    }
}
