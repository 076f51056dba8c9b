// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle). Nothing is drawn: each call
// is recorded in Drawn, and what a button, text field or grid returns is the caller's to set
// through the handlers (by default: not pressed, text unchanged, selection unchanged).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState
    {
        public Color textColor = Color.white;
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontStyle = other.fontStyle;
            fontSize = other.fontSize;
            richText = other.richText;
            alignment = other.alignment;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }

        public FontStyle fontStyle { get; set; }
        public int fontSize { get; set; }
        public bool richText { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new();
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new();
        public GUIStyle button { get; } = new();
        public GUIStyle box { get; } = new();
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption(string kind, float value) { Kind = kind; Value = value; }
        public string Kind { get; }
        public float Value { get; }
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new();

        /// <summary>Every texture and label drawn at a fixed place, in order.</summary>
        public static readonly List<(string Kind, Rect Position, string Text, Texture Image, GUIStyle Style)> Drawn = new();
        public static void DrawTexture(Rect position, Texture image) => Drawn.Add(("DrawTexture", position, null, image, null));
        public static void Label(Rect position, string text, GUIStyle style) => Drawn.Add(("Label", position, text, null, style));
    }

    public static class ColorUtility
    {
        /// <summary>Reads "#RGB", "#RRGGBB" or "#RRGGBBAA".</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = Color.white;
            // Unity also accepts "#RGBA" and named colours such as "red". This stub returns false
            // for both and leaves the colour white.
            string hex = htmlString?.StartsWith("#") == true ? htmlString.Substring(1) : "";
            if (hex.Length == 3) hex = string.Concat(hex[0], hex[0], hex[1], hex[1], hex[2], hex[2]);
            if (hex.Length == 6) hex += "FF";
            if (hex.Length != 8 || !uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out uint v)) return false;
            color = new Color((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
            return true;
        }
    }

    public static class GUILayout
    {
        /// <summary>Every control drawn, as "Kind:text", in order.</summary>
        public static readonly List<string> Drawn = new();
        public static Func<string, bool> ButtonHandler = _ => false;
        public static Func<string, string> TextFieldHandler = text => text;
        public static Func<int, string[], int> SelectionGridHandler = (selected, _) => selected;

        public static GUILayoutOption Width(float width) => new("Width", width);
        public static void BeginHorizontal(params GUILayoutOption[] options) => Drawn.Add("BeginHorizontal");
        public static void BeginHorizontal(string style, params GUILayoutOption[] options) => Drawn.Add("BeginHorizontal");
        public static void EndHorizontal() => Drawn.Add("EndHorizontal");
        public static void BeginVertical(params GUILayoutOption[] options) => Drawn.Add("BeginVertical");
        public static void BeginVertical(string style, params GUILayoutOption[] options) => Drawn.Add("BeginVertical");
        public static void EndVertical() => Drawn.Add("EndVertical");
        /// <summary>
        /// Both spacing calls do nothing and are not recorded in Drawn, so the recorded list shows
        /// no gaps.
        /// </summary>
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void Label(string text, params GUILayoutOption[] options) => Drawn.Add("Label:" + text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Drawn.Add("Label:" + text);

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            Drawn.Add("Button:" + text);
            return ButtonHandler(text);
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            Drawn.Add("TextField:" + text);
            return TextFieldHandler(text);
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            Drawn.Add("SelectionGrid:" + string.Join("|", texts));
            return SelectionGridHandler(selected, texts);
        }
    }
}
