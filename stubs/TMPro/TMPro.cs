// Stand-in for TextMesh Pro (TMPro): text components, input field and dropdown that store what is set; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public abstract class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public FontStyles fontStyle = FontStyles.Normal;

        public void SetText(string sourceText)
        {
            text = sourceText;
        }
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [System.Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        public string text = "";
        public Graphic placeholder;
        public SubmitEvent onEndEdit = new SubmitEvent();

        public void SetTextWithoutNotify(string input)
        {
            text = input;
        }

        public void ActivateInputField()
        {
        }

        /// <summary>Ends the edit, as the user's Enter or click elsewhere does: raises onEndEdit with the text.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            onEndEdit.Invoke(text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public List<OptionData> options = new List<OptionData>();
        public int value;

        public void SetValueWithoutNotify(int input)
        {
            value = input;
        }
    }
}
