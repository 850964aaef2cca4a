// Stand-in for the Unity engine (UnityEngine): textures as plain data (size, format, settings and a pixel array), with no GPU copy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RGBAHalf = 17,
        RGBAFloat = 20,
        PVRTC_RGB4 = 32,
        PVRTC_RGBA4 = 33,
        ETC_RGB4 = 34,
        ETC2_RGBA8 = 47,
        ASTC_4x4 = 48
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        DefaultHDR = 9,
        ARGBFloat = 11,
        RGFloat = 12,
        RGHalf = 13,
        RFloat = 14,
        RHalf = 15,
        R8 = 16
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        internal Texture()
        {
        }

        public virtual int width
        {
            get { return m_Width; }
            set { throw new InvalidOperationException("The width of this texture can not be set."); }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { throw new InvalidOperationException("The height of this texture can not be set."); }
        }

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public int anisoLevel { get; set; } = 1;

        // There is no graphics device: a number that identifies the texture and nothing more.
        [Obsolete("Use GetNativeTexturePtr instead.")]
        public int GetNativeTextureID()
        {
            return -m_InstanceID;
        }
    }

    // A texture with a pixel array: what SetPixel(s)/LoadImage store, GetPixel(s)/EncodeToPNG give back.
    public class Texture2D : Texture
    {
        internal Color[] m_Pixels;
        Dictionary<int, Color[]> m_Mips;
        TextureFormat m_Format;
        bool m_MipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Init(width, height, textureFormat, mipChain);
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            // The linear flag is ignored here, whereas Unity uses it to choose linear rather than
            // sRGB sampling.
            Init(width, height, textureFormat, mipChain);
        }

        void Init(int width, int height, TextureFormat format, bool mipChain)
        {
            if (width < 0 || height < 0)
            {
                throw new ArgumentException("Texture dimensions must not be negative.");
            }
            m_Width = width;
            m_Height = height;
            m_Format = format;
            m_MipChain = mipChain;
            m_Pixels = new Color[width * height];
            m_Mips = null;
        }

        public TextureFormat format { get { return m_Format; } }

        internal int mipmapCount
        {
            get
            {
                if (!m_MipChain)
                {
                    return 1;
                }
                int n = 1;
                for (int s = Math.Max(m_Width, m_Height); s > 1; s >>= 1)
                {
                    n++;
                }
                return n;
            }
        }

        // Coordinates outside the texture wrap or clamp by wrapMode.
        int Index(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0)
            {
                return -1;
            }
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, m_Width - 1);
                y = Mathf.Clamp(y, 0, m_Height - 1);
            }
            else
            {
                x = ((x % m_Width) + m_Width) % m_Width;
                y = ((y % m_Height) + m_Height) % m_Height;
            }
            return y * m_Width + x;
        }

        public Color GetPixel(int x, int y)
        {
            int i = Index(x, y);
            return i < 0 ? Color.clear : m_Pixels[i];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
            {
                return;
            }
            m_Pixels[y * m_Width + x] = color;
        }

        public Color[] GetPixels()
        {
            return (Color[])m_Pixels.Clone();
        }

        int MipWidth(int level)
        {
            return Math.Max(1, m_Width >> level);
        }

        int MipHeight(int level)
        {
            return Math.Max(1, m_Height >> level);
        }

        // A level set by SetPixels, else the level above halved by averaging 2 x 2 blocks.
        public Color[] GetPixels(int miplevel)
        {
            if (miplevel <= 0)
            {
                return GetPixels();
            }
            Color[] stored;
            if (m_Mips != null && m_Mips.TryGetValue(miplevel, out stored))
            {
                return (Color[])stored.Clone();
            }
            Color[] above = GetPixels(miplevel - 1);
            int aw = MipWidth(miplevel - 1), ah = MipHeight(miplevel - 1);
            int w = MipWidth(miplevel), h = MipHeight(miplevel);
            Color[] result = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    Color sum = new Color(0f, 0f, 0f, 0f);
                    int n = 0;
                    for (int dy = 0; dy < 2; dy++)
                    {
                        for (int dx = 0; dx < 2; dx++)
                        {
                            int sx = Math.Min(aw - 1, x * 2 + dx), sy = Math.Min(ah - 1, y * 2 + dy);
                            sum = sum + above[sy * aw + sx];
                            n++;
                        }
                    }
                    result[y * w + x] = sum * (1f / n);
                }
            }
            return result;
        }

        public void SetPixels(Color[] colors, int miplevel)
        {
            if (miplevel <= 0)
            {
                SetPixels(colors);
                return;
            }
            if (miplevel >= mipmapCount)
            {
                throw new ArgumentException("Invalid mip level");
            }
            if (colors == null || colors.Length != MipWidth(miplevel) * MipHeight(miplevel))
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            if (m_Mips == null)
            {
                m_Mips = new Dictionary<int, Color[]>();
            }
            m_Mips[miplevel] = (Color[])colors.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        // Nothing to upload: the pixels are already what Get* reads. Updating mipmaps drops the
        // levels SetPixels stored, so they are made from level 0 again.
        public void Apply()
        {
            Apply(true, false);
        }

        public void Apply(bool updateMipmaps)
        {
            Apply(updateMipmaps, false);
        }

        /// <summary>
        /// makeNoLongerReadable is ignored, so Get* and EncodeToPNG keep working. In Unity, true
        /// frees the CPU copy and leaves the texture unreadable.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (updateMipmaps)
            {
                m_Mips = null;
            }
        }

        // New size and format; the pixels become blank.
        public bool Resize(int width, int height)
        {
            Init(width, height, m_Format, m_MipChain);
            return true;
        }

        // Copies from RenderTexture.active, whose content is its last clear colour (nothing is drawn).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            // With no active render texture, meaning the screen, every pixel read is black rather
            // than what Unity would find on screen. Only the size of source is used, because the
            // content is one colour.
            Color fill = rt != null ? rt.m_Content : Color.black;
            int w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    SetPixel(destX + i, destY + j, fill);
                }
            }
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            ReadPixels(source, destX, destY);
        }

        // PNG data is decoded (8-bit, not interlaced); for other PNG and for JPEG only the size is
        // read from the header and the texture is blank. False for data that is neither.
        public bool LoadImage(byte[] data)
        {
            return LoadImage(data, false);
        }

        /// <summary>
        /// markNonReadable is ignored, so the pixels stay readable. In Unity, true leaves the
        /// texture unreadable after loading.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            int w, h;
            Color[] pixels;
            bool isPng;
            if (!ImageCodec.Decode(data, out w, out h, out pixels, out isPng))
            {
                return false;
            }
            Init(w, h, isPng ? TextureFormat.RGBA32 : TextureFormat.RGB24, m_MipChain);
            if (pixels != null)
            {
                m_Pixels = pixels;
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            return ImageCodec.EncodePng(m_Width, m_Height, m_Pixels);
        }

        internal override Object CloneAsset()
        {
            Texture2D copy = (Texture2D)base.CloneAsset();
            copy.m_Pixels = (Color[])m_Pixels.Clone();
            if (m_Mips != null)
            {
                copy.m_Mips = new Dictionary<int, Color[]>(m_Mips);
            }
            return copy;
        }

        internal override void OnDestroyedInternal()
        {
            m_Pixels = new Color[0];
        }
    }

    // A texture cameras and Blit render into; nothing is drawn, so its content is one colour,
    // set by clears (GL.Clear, a camera's solid-colour clear) and copied by Blit.
    public class RenderTexture : Texture
    {
        static RenderTexture s_Active;
        static readonly List<RenderTexture> s_Free = new List<RenderTexture>();

        internal Color m_Content = Color.clear;
        bool m_Created;
        bool m_Temporary;

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>
        /// The size can be changed at any time here, even after Create. Unity refuses to resize a
        /// render texture that has already been created.
        /// </summary>
        public override int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public override int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        // The texture that rendering goes to; null is the screen.
        public static RenderTexture active
        {
            get { return Object.IsAlive(s_Active) ? s_Active : null; }
            set { s_Active = value; }
        }

        public bool Create()
        {
            m_Created = true;
            return true;
        }

        // Frees the texture's content; it is made again on its next use.
        public void Release()
        {
            m_Created = false;
            m_Content = Color.clear;
        }

        /// <summary>
        /// The body is empty, so m_Content keeps its colour. In Unity, discarding leaves the
        /// contents undefined.
        /// </summary>
        public void DiscardContents()
        {
        }

        public void MarkRestoreExpected()
        {
        }

        // A released temporary texture of the same size and format is reused.
        public static RenderTexture GetTemporary(int width, int height)
        {
            return GetTemporary(width, height, 0, RenderTextureFormat.Default);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            for (int i = 0; i < s_Free.Count; i++)
            {
                RenderTexture rt = s_Free[i];
                if (Object.IsAlive(rt) && rt.m_Width == width && rt.m_Height == height && rt.depth == depthBuffer && rt.format == format)
                {
                    s_Free.RemoveAt(i);
                    return rt;
                }
            }
            RenderTexture created = new RenderTexture(width, height, depthBuffer, format);
            created.m_Name = "TempBuffer";
            created.m_Temporary = true;
            created.m_Created = true;
            return created;
        }

        /// <summary>
        /// A released texture stays in s_Free until GetTemporary reuses it or ResetState clears the
        /// pool. Unity also destroys pooled textures left unused for a few frames.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (Object.IsAlive(temp) && temp.m_Temporary && !s_Free.Contains(temp))
            {
                s_Free.Add(temp);
            }
        }

        internal static void ResetState()
        {
            s_Active = null;
            s_Free.Clear();
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            return tex.LoadImage(data, false);
        }
    }
}
