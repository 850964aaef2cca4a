// Stand-in for the Unity engine (UnityEngine): the immediate-mode GUI (GUI, GUIStyle, GUIContent, GUISkin), which measures text with Font's metrics and draws nothing.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextClipping
    {
        Overflow = 0,
        Clip = 1
    }

    public class GUIContent
    {
        public GUIContent()
        {
        }

        public string text { get; set; } = string.Empty;
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    // Text is laid out with Font's fixed metrics at fontSize (0: the font's default size): lines
    // break at '\n' and, with wordWrap, before a word that would pass the width.
    public class GUIStyle
    {
        static readonly Regex s_Tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        public GUIStyle()
        {
        }

        public Font font { get; set; }

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }

        public TextAnchor alignment { get; set; }

        public bool wordWrap { get; set; }

        public bool richText { get; set; } = true;

        public TextClipping clipping { get; set; }

        public float fixedWidth { get; set; }

        public float fixedHeight { get; set; }

        public bool stretchWidth { get; set; } = true;

        public bool stretchHeight { get; set; }

        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);

        public float lineHeight { get { return Font.LineHeight(fontSize); } }

        string Plain(string text)
        {
            text = text ?? string.Empty;
            return richText ? s_Tags.Replace(text, string.Empty) : text;
        }

        /// <summary>
        /// Every character gets the same advance for a given fontSize. Unity measures each glyph of
        /// the font instead, so the sizes, line breaks and caret positions computed here differ
        /// from real text.
        /// </summary>
        float CharWidth { get { return Font.Advance(fontSize); } }

        // The lines of the text, each as (start index in the plain text, length).
        List<KeyValuePair<int, int>> Layout(string text, float width)
        {
            List<KeyValuePair<int, int>> lines = new List<KeyValuePair<int, int>>();
            float cw = CharWidth;
            int maxChars = wordWrap && width > 0f && cw > 0f ? Math.Max(1, (int)Math.Floor(width / cw)) : int.MaxValue;
            int start = 0;
            while (true)
            {
                int nl = text.IndexOf('\n', start);
                int end = nl < 0 ? text.Length : nl;
                int lineStart = start;
                while (end - lineStart > maxChars)
                {
                    int cut = lineStart + maxChars;
                    int space = text.LastIndexOf(' ', cut, cut - lineStart);
                    if (space > lineStart)
                    {
                        lines.Add(new KeyValuePair<int, int>(lineStart, space - lineStart + 1));
                        lineStart = space + 1;
                    }
                    else
                    {
                        lines.Add(new KeyValuePair<int, int>(lineStart, cut - lineStart));
                        lineStart = cut;
                    }
                }
                lines.Add(new KeyValuePair<int, int>(lineStart, end - lineStart));
                if (nl < 0)
                {
                    break;
                }
                start = nl + 1;
            }
            return lines;
        }

        // Unwrapped size of the content with the padding; fixedWidth/fixedHeight win when set.
        public Vector2 CalcSize(GUIContent content)
        {
            string text = Plain(content != null ? content.text : null);
            List<KeyValuePair<int, int>> lines = Layout(text, 0f);
            int longest = 0;
            foreach (KeyValuePair<int, int> l in lines)
            {
                longest = Math.Max(longest, l.Value);
            }
            float w = fixedWidth > 0f ? fixedWidth : longest * CharWidth + padding.left + padding.right;
            float h = fixedHeight > 0f ? fixedHeight : lines.Count * lineHeight + padding.top + padding.bottom;
            return new Vector2(w, h);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0f)
            {
                return fixedHeight;
            }
            string text = Plain(content != null ? content.text : null);
            return Layout(text, width - padding.left - padding.right).Count * lineHeight + padding.top + padding.bottom;
        }

        // Top-left corner of the caret before the character at that index (past the end: after the last).
        public Vector2 GetCursorPixelPosition(Rect position, GUIContent content, int cursorStringIndex)
        {
            string text = Plain(content != null ? content.text : null);
            float innerWidth = position.width - padding.left - padding.right;
            List<KeyValuePair<int, int>> lines = Layout(text, innerWidth);
            int index = Mathf.Clamp(cursorStringIndex, 0, text.Length);
            int line = lines.Count - 1;
            for (int i = 0; i < lines.Count; i++)
            {
                if (index <= lines[i].Key + lines[i].Value)
                {
                    line = i;
                    break;
                }
            }
            int column = index - lines[line].Key;
            float cw = CharWidth;
            float lineWidth = lines[line].Value * cw;
            float x = position.x + padding.left + column * cw;
            int h = (int)alignment % 3;
            if (h == 1)
            {
                x += (innerWidth - lineWidth) * 0.5f;
            }
            else if (h == 2)
            {
                x += innerWidth - lineWidth;
            }
            float textHeight = lines.Count * lineHeight;
            float innerHeight = position.height - padding.top - padding.bottom;
            float y = position.y + padding.top + line * lineHeight;
            int v = (int)alignment / 3;
            if (v == 1)
            {
                y += (innerHeight - textHeight) * 0.5f;
            }
            else if (v == 2)
            {
                y += innerHeight - textHeight;
            }
            return new Vector2(x, y);
        }
    }

    public sealed class GUISettings
    {
        public Color cursorColor { get; set; } = Color.white;
    }

    public sealed class GUISkin : Object
    {
        public GUISettings settings { get; } = new GUISettings();
    }

    // Controls draw nothing and take no input: each returns the value it was given.
    public static class GUI
    {
        static GUISkin s_Skin;
        static readonly Stack<Rect> s_Groups = new Stack<Rect>();

        public static GUISkin skin
        {
            // Here the skin can be read from anywhere, while Unity allows GUI.skin only inside
            // OnGUI. A missing or destroyed skin is replaced by a fresh, empty one on each read.
            get
            {
                if (!Object.IsAlive(s_Skin))
                {
                    s_Skin = new GUISkin();
                    s_Skin.m_Name = "GameSkin";
                }
                return s_Skin;
            }
            set { s_Skin = value; }
        }

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Label(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            return Mathf.Clamp(value, Math.Min(leftValue, rightValue), Math.Max(leftValue, rightValue));
        }

        public static string TextField(Rect position, string text, GUIStyle style)
        {
            return text;
        }

        public static void BeginGroup(Rect position)
        {
            // Only records the rectangle. Unlike Unity, later controls are not offset or clipped
            // to the group.
            s_Groups.Push(position);
        }

        public static void EndGroup()
        {
            if (s_Groups.Count == 0)
            {
                Debug.LogError("You are popping more GUIClips than you are pushing. Make sure they are balanced.");
                return;
            }
            s_Groups.Pop();
        }

        internal static void ResetState()
        {
            s_Skin = null;
            s_Groups.Clear();
            matrix = Matrix4x4.identity;
        }
    }

    public static class GUIUtility
    {
        // Scales GUI.matrix by scale around the pivot point.
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            Matrix4x4 m = Matrix4x4.TRS(new Vector3(pivotPoint.x, pivotPoint.y, 0f), Quaternion.identity, Vector3.one)
                * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale.x, scale.y, 1f))
                * Matrix4x4.TRS(new Vector3(-pivotPoint.x, -pivotPoint.y, 0f), Quaternion.identity, Vector3.one);
            GUI.matrix = m * GUI.matrix;
        }
    }
}
