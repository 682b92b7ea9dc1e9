// Stand-in for TextMesh Pro: text components that hold their text (links parsed from <link>
// tags), an input field and a dropdown that hold their values and raise their events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16 }
    public class TMP_FontAsset : ScriptableObject { }

    public struct TMP_LinkInfo
    {
        internal string m_Id;
        public string GetLinkID() => m_Id ?? "";
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public bool enableAutoSizing;
        public FontStyles fontStyle;
        public Vector4 margin;
        public bool extraPadding;
        public Color outlineColor;
        public float outlineWidth;
        public float alpha { get => color.a; set => color = new Color(color.r, color.g, color.b, value); }
        /// <summary>The links of the text as it is now, from its link tags.</summary>
        public TMP_TextInfo textInfo => new TMP_TextInfo
        {
            linkInfo = Regex.Matches(m_Text, "<link=\"?([^\">]*)\"?>").Select(m => new TMP_LinkInfo { m_Id = m.Groups[1].Value }).ToArray()
        };
        public void SetText(string value) => text = value;
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    /// <summary>
    /// The position and camera are ignored in this stub, unlike TMP, which tests the position
    /// against the screen bounds of each link's characters; here only the object and link of the
    /// host's last click decide.
    /// </summary>
    public static class TMP_TextUtilities
    {
        /// <summary>The link the host's pointer is on (its "link" line): the index into that text's links, or -1 when it points elsewhere.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) =>
            text != null && Input.PointedObject == text.gameObject ? Input.PointedLink : -1;
    }

    public class TMP_InputField : Selectable
    {
        public enum InputType { Standard = 0, AutoCorrect = 1, Password = 2 }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public InputType inputType;
        public Color caretColor = Color.black;
        [SerializeField] string m_Text = "";
        public bool isFocused { get; private set; }
        /// <summary>A change raises onValueChanged, as typing and setting the text do in Unity.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == (value ?? "")) return;
                m_Text = value ?? "";
                onValueChanged.Invoke(m_Text);
            }
        }
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() { if (!isFocused) return; isFocused = false; onEndEdit.Invoke(m_Text); }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public TMP_Text captionText;
        public List<OptionData> options = new List<OptionData>();
        [SerializeField] int m_Value;
        public int value
        {
            get => m_Value;
            set
            {
                // With no options, a nonzero value is reset to 0 and onValueChanged is raised
                // here, whereas TMP's dropdown ignores the set while it has no options.
                int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (v == m_Value) return;
                m_Value = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }
        public void AddOptions(List<string> list) { options.AddRange(list.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void AddOptions(List<OptionData> list) { options.AddRange(list); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Value < options.Count ? options[m_Value].text : "";
        }
    }
}
