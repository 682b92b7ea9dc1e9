// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle, GUIContent, GUISkin, Event): each
// OnGUI repaint pass records the controls it draws; a button the host pressed answers true once
// and a toggle it flipped its new value, in a pass for the press before the repaint pass; a field
// it typed into returns the new value in the next pass.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class GUIContent
    {
        public string text;
        public GUIContent() { text = ""; }
        public GUIContent(string text) { this.text = text ?? ""; }
    }

    public class GUIStyleState { public Color textColor = Color.black; }

    public class GUIStyle
    {
        public string name = "";
        public Font font;
        public int fontSize;
        public TextAnchor alignment;
        public bool wordWrap;
        public GUIStyleState normal = new GUIStyleState();
        /// <summary>A style named by a string is the current skin's style of that name.</summary>
        public static implicit operator GUIStyle(string styleName) => GUI.skin.GetStyle(styleName);

        float LineHeight => (fontSize > 0 ? fontSize : 12) * 1.2f;
        float CharWidth => (fontSize > 0 ? fontSize : 12) * 0.5f;

        /// <summary>Height of the text at this font size: a character is half the size wide, a line 1.2 times the size high.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            int perLine = Math.Max(1, (int)(width / CharWidth));
            int lines = (content?.text ?? "").Split('\n').Sum(l => wordWrap || name.Length > 0 ? Math.Max(1, (l.Length + perLine - 1) / perLine) : 1);
            return lines * LineHeight;
        }
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content?.text ?? "").Split('\n');
            return new Vector2(lines.Max(l => l.Length) * CharWidth, lines.Length * LineHeight);
        }
    }

    public class GUISkin : ScriptableObject
    {
        readonly Dictionary<string, GUIStyle> m_Styles = new Dictionary<string, GUIStyle>();
        public GUIStyle label = new GUIStyle { name = "label", fontSize = 12 };
        /// <summary>A style the skin names; one it has not got is a word-wrapped style at the skin's font size.</summary>
        public GUIStyle GetStyle(string styleName)
        {
            if (!m_Styles.TryGetValue(styleName, out var s)) m_Styles[styleName] = s = new GUIStyle { name = styleName, fontSize = 12, wordWrap = true };
            return s;
        }
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8 }
    public class Event
    {
        public EventType type = EventType.Repaint;
        public static Event current { get; } = new Event();
    }

    public static class GUI
    {
        static GUISkin s_Skin;
        static List<string> s_Drawn = new List<string>();
        static readonly Queue<string> s_Pressed = new Queue<string>();
        static readonly Dictionary<string, string> s_Typed = new Dictionary<string, string>();
        static string s_NextName, s_Focused = "";
        static int s_Field;

        public static GUISkin skin { get => s_Skin ??= new GUISkin(); set => s_Skin = value; }
        public static bool enabled { get; set; } = true;

        /// <summary>What the last repaint pass drew, one line a control: "button Load", "field 2 = text", "label ...".</summary>
        public static IReadOnlyList<string> LastFrame { get; private set; } = new List<string>();
        /// <summary>The host presses a button, toggle or choice by its label: the next frame answers it. False when the last frame drew none.</summary>
        public static bool Press(string label)
        {
            if (!Pressable(LastFrame, label)) return false;
            s_Pressed.Enqueue(label);
            return true;
        }
        static bool Pressable(IEnumerable<string> frame, string label) =>
            frame.Any(l => l == "button " + label || ((l.StartsWith("toggle [") || l.StartsWith("choice [")) && l.Substring("toggle [x] ".Length) == label));
        /// <summary>The host types into a text field, named by SetNextControlName or by its number in the pass.</summary>
        public static void Type(string field, string text) => s_Typed[field] = text;

        /// <summary>A press waiting is an input event: Unity runs an OnGUI pass for it before the frame's repaint pass, so the
        /// repaint pass (what LastFrame keeps) draws what the press changed.</summary>
        internal static bool StartEventPass()
        {
            if (s_Pressed.Count == 0) return false;
            Event.current.type = EventType.MouseUp;
            return true;
        }
        internal static void EndEventPass()
        {
            s_Drawn = new List<string>();
            s_Field = 0;
            Event.current.type = EventType.Repaint;
        }

        internal static void EndFrame()
        {
            if (s_Drawn.Count > 0 || LastFrame.Count > 0) LastFrame = s_Drawn;
            s_Drawn = new List<string>();
            s_Field = 0;
            // A press waits for a pass that draws its control; one nothing drew in a pass that ran is dropped.
            if (LastFrame.Count > 0 && s_Pressed.Count > 0 && !Pressable(LastFrame, s_Pressed.Peek())) s_Pressed.Dequeue();
        }

        static bool Take(string label)
        {
            if (!enabled || s_Pressed.Count == 0 || s_Pressed.Peek() != label) return false;
            s_Pressed.Dequeue();
            return true;
        }

        public static void Label(Rect position, string text) => s_Drawn.Add("label " + text);
        public static void Label(Rect position, string text, GUIStyle style) => Label(position, text);
        public static void Box(Rect position, string text) => s_Drawn.Add("box " + text);
        public static void Box(Rect position, string text, GUIStyle style) => Box(position, text);

        public static bool Button(Rect position, string text) { s_Drawn.Add("button " + text); return Take(text); }
        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, text);

        public static bool Toggle(Rect position, bool value, string text)
        {
            s_Drawn.Add("toggle " + (value ? "[x] " : "[ ] ") + text);
            return Take(text) ? !value : value;
        }
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) => Toggle(position, value, text);

        public static string TextField(Rect position, string text)
        {
            string index = (s_Field++).ToString(), key = s_NextName ?? index;
            s_NextName = null;
            if (enabled && (s_Typed.Remove(key, out string typed) || s_Typed.Remove(index, out typed))) { text = typed; s_Focused = key; }
            s_Drawn.Add("field " + key + " = " + text);
            return text;
        }
        public static string TextField(Rect position, string text, GUIStyle style) => TextField(position, text);
        public static string TextArea(Rect position, string text) => TextField(position, text);

        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                s_Drawn.Add("choice " + (i == selected ? "[x] " : "[ ] ") + texts[i]);
                if (Take(texts[i])) selected = i;
            }
            return selected;
        }
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style) => SelectionGrid(position, selected, texts, xCount);

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static void EndScrollView() { }
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
        public static void SetNextControlName(string name) => s_NextName = name;
        public static string GetNameOfFocusedControl() => s_Focused;
    }
}
