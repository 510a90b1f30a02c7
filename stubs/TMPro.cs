// Stand-in for TextMesh Pro (TMPro): text components and TMP_Dropdown with OptionData.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] private string _text = "";

        public virtual string text
        {
            get { return _text; }
            set { _text = value; }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }
    }

    /// <summary>Text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>Text in the 3D world.</summary>
    public class TextMeshPro : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string _text;

            public OptionData() { }

            public OptionData(string text)
            {
                _text = text;
            }

            public string text
            {
                get { return _text; }
                set { _text = value; }
            }
        }

        [SerializeField] private TMP_Text _captionText;
        [SerializeField] private List<OptionData> _options = new List<OptionData>();
        [SerializeField] private int _value;
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        /// <summary>Shows the chosen option's text in RefreshShownValue.</summary>
        public TMP_Text captionText
        {
            get { return _captionText; }
            set { _captionText = value; }
        }

        public List<OptionData> options
        {
            get { return _options; }
            set { _options = value; RefreshShownValue(); }
        }

        /// <summary>
        /// Ignored while there are no options or when unchanged; otherwise clamped to the option
        /// indices, shown, and onValueChanged invoked.
        /// </summary>
        public int value
        {
            get { return _value; }
            set
            {
                if (value == _value || _options.Count == 0) return;
                _value = Mathf.Clamp(value, 0, _options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(_value);
            }
        }

        public void RefreshShownValue()
        {
            if (_captionText == null) return;
            bool valid = _value >= 0 && _value < _options.Count;
            // A null option text goes into the caption as null here, where TMP_Dropdown writes an
            // empty string instead.
            _captionText.text = valid ? _options[_value].text : "";
        }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options)
            {
                _options.Add(new OptionData(s));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            _options.Clear();
            _value = 0;
            RefreshShownValue();
        }
    }
}
