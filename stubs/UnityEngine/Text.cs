// Stand-in for the Unity engine (UnityEngine): Font with simple fixed glyph metrics, CharacterInfo and TextMesh as plain data.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum TextAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    // One glyph: its box around the pen position on the baseline, its advance (width) and where it is in the font texture.
    public struct CharacterInfo
    {
        public int index;
        public int size;
        public bool flipped;
        public Rect uv;
        public Rect vert;
        public float width;

        public int minX { get { return (int)vert.x; } }
        public int maxX { get { return (int)(vert.x + vert.width); } }
        public int minY { get { return (int)(vert.y + vert.height); } }
        public int maxY { get { return (int)vert.y; } }

        public Vector2 uvBottomLeft { get { return new Vector2(uv.x, uv.y); } }
        public Vector2 uvBottomRight { get { return new Vector2(uv.x + uv.width, uv.y); } }
        public Vector2 uvTopLeft { get { return new Vector2(uv.x, uv.y + uv.height); } }
        public Vector2 uvTopRight { get { return new Vector2(uv.x + uv.width, uv.y + uv.height); } }
    }

    // Glyphs are measured, not rasterised: every character of size s advances 0.6 s, spans 0.8 s
    // above and 0.2 s below the baseline, and lines are 1.2 s apart. Each character code has a cell
    // of a 16 x 16 grid in the font texture (a blank 512 x 512 texture).
    public sealed class Font : Object
    {
        public delegate void FontTextureRebuildCallback();

        internal const int DefaultSize = 16;

        Material m_Material;

        public Font()
        {
        }

        public FontTextureRebuildCallback textureRebuildCallback { get; set; }

        public Material material
        {
            get
            {
                if (!IsAlive(m_Material))
                {
                    m_Material = new Material(Shader.Find("GUI/Text Shader"));
                    m_Material.m_Name = "Font Material";
                    Texture2D texture = new Texture2D(512, 512, TextureFormat.Alpha8, false);
                    texture.m_Name = "Font Texture";
                    m_Material.mainTexture = texture;
                }
                return m_Material;
            }
            set { m_Material = value; }
        }

        internal static int Size(int size)
        {
            return size > 0 ? size : DefaultSize;
        }

        internal static float Advance(int size)
        {
            return (float)Math.Round(0.6f * Size(size));
        }

        internal static int LineHeight(int size)
        {
            return (int)Math.Round(1.2f * Size(size));
        }

        // The glyphs are always there: nothing is added and textureRebuildCallback is never called.
        public void RequestCharactersInTexture(string characters, int size)
        {
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            int s = Size(size);
            float advance = Advance(s);
            int ascent = (int)Math.Round(0.8f * s), descent = (int)Math.Round(0.2f * s);
            int cell = ch % 256;
            const float step = 1f / 16f;
            info = new CharacterInfo();
            info.index = ch;
            info.size = size;
            info.width = advance;
            info.vert = new Rect(0f, ascent, advance, -(ascent + descent));
            info.uv = new Rect((cell % 16) * step, (cell / 16) * step, step, step);
            return true;
        }
    }

    // Text shown in the world; kept as data, nothing is drawn.
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;

        public Font font { get; set; }

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }

        public TextAlignment alignment { get; set; }

        public TextAnchor anchor { get; set; }

        public float characterSize { get; set; } = 1f;

        public float lineSpacing { get; set; } = 1f;

        public bool richText { get; set; } = true;

        public Color color { get; set; } = Color.white;
    }
}
