// Stand-in helper for the Unity engine (UnityEngine): a small PNG encoder/decoder and JPEG size reader behind Texture2D.LoadImage and EncodeToPNG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static class ImageCodec
    {
        static readonly byte[] s_PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] s_CrcTable;

        internal static bool IsPng(byte[] data)
        {
            if (data == null || data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < 8; i++)
            {
                if (data[i] != s_PngSignature[i])
                {
                    return false;
                }
            }
            return true;
        }

        internal static bool IsJpeg(byte[] data)
        {
            return data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8;
        }

        // Pixels are bottom row first, as textures keep them; null pixels mean only the size is known.
        internal static bool Decode(byte[] data, out int width, out int height, out Color[] pixels, out bool isPng)
        {
            width = height = 0;
            pixels = null;
            isPng = IsPng(data);
            if (isPng)
            {
                return DecodePng(data, out width, out height, out pixels);
            }
            if (IsJpeg(data))
            {
                // Only the size is read, so JPEG data always leaves pixels null here; Unity's
                // Texture2D.LoadImage decodes JPEG pixels.
                return JpegSize(data, out width, out height);
            }
            return false;
        }

        static int ReadInt(byte[] d, int o)
        {
            return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
        }

        // The size from the first start-of-frame marker.
        static bool JpegSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF)
                {
                    i++;
                    continue;
                }
                byte marker = d[i + 1];
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0xFF)
                {
                    i += marker == 0xFF ? 1 : 2;
                    continue;
                }
                int length = (d[i + 2] << 8) | d[i + 3];
                bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (sof)
                {
                    height = (d[i + 5] << 8) | d[i + 6];
                    width = (d[i + 7] << 8) | d[i + 8];
                    return width > 0 && height > 0;
                }
                i += 2 + length;
            }
            return false;
        }

        static bool DecodePng(byte[] d, out int width, out int height, out Color[] pixels)
        {
            width = ReadInt(d, 16);
            height = ReadInt(d, 20);
            pixels = null;
            if (width <= 0 || height <= 0)
            {
                return false;
            }
            int bitDepth = d[24], colorType = d[25], interlace = d[28];
            byte[] palette = null, paletteAlpha = null;
            MemoryStream idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= d.Length)
            {
                int len = ReadInt(d, pos);
                if (len < 0 || pos + 12 + len > d.Length)
                {
                    break;
                }
                string type = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4);
                if (type == "PLTE")
                {
                    palette = new byte[len];
                    Array.Copy(d, pos + 8, palette, 0, len);
                }
                else if (type == "tRNS")
                {
                    paletteAlpha = new byte[len];
                    Array.Copy(d, pos + 8, paletteAlpha, 0, len);
                }
                else if (type == "IDAT")
                {
                    idat.Write(d, pos + 8, len);
                }
                else if (type == "IEND")
                {
                    break;
                }
                pos += 12 + len;
            }
            int channels;
            switch (colorType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 3: channels = 1; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: return true;
            }
            // Any bit depth other than 8, an interlaced image or a palette image without a PLTE
            // chunk gives true with null pixels here, so only the size is known; Unity's
            // Texture2D.LoadImage decodes such PNGs to pixels.
            if (bitDepth != 8 || interlace != 0 || (colorType == 3 && palette == null))
            {
                return true;
            }
            int stride = width * channels;
            byte[] raw = new byte[(stride + 1) * height];
            try
            {
                idat.Position = 0;
                using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    int read = 0;
                    while (read < raw.Length)
                    {
                        int n = z.Read(raw, read, raw.Length - read);
                        if (n <= 0)
                        {
                            break;
                        }
                        read += n;
                    }
                    if (read < raw.Length)
                    {
                        return true;
                    }
                }
            }
            catch (InvalidDataException)
            {
                return true;
            }
            byte[] prev = new byte[stride];
            byte[] cur = new byte[stride];
            Color[] result = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                int rowStart = y * (stride + 1);
                int filter = raw[rowStart];
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= channels ? cur[x - channels] : 0;
                    int b = prev[x];
                    int c = x >= channels ? prev[x - channels] : 0;
                    int v = raw[rowStart + 1 + x];
                    switch (filter)
                    {
                        case 1: v += a; break;
                        case 2: v += b; break;
                        case 3: v += (a + b) >> 1; break;
                        case 4: v += Paeth(a, b, c); break;
                    }
                    cur[x] = (byte)v;
                }
                int row = height - 1 - y;
                for (int x = 0; x < width; x++)
                {
                    int o = x * channels;
                    float r, g, bl, al = 1f;
                    switch (colorType)
                    {
                        case 0:
                            r = g = bl = cur[o] / 255f;
                            break;
                        case 2:
                            r = cur[o] / 255f;
                            g = cur[o + 1] / 255f;
                            bl = cur[o + 2] / 255f;
                            break;
                        case 3:
                            int p = cur[o] * 3;
                            r = p + 2 < palette.Length ? palette[p] / 255f : 0f;
                            g = p + 2 < palette.Length ? palette[p + 1] / 255f : 0f;
                            bl = p + 2 < palette.Length ? palette[p + 2] / 255f : 0f;
                            if (paletteAlpha != null && cur[o] < paletteAlpha.Length)
                            {
                                al = paletteAlpha[cur[o]] / 255f;
                            }
                            break;
                        case 4:
                            r = g = bl = cur[o] / 255f;
                            al = cur[o + 1] / 255f;
                            break;
                        default:
                            r = cur[o] / 255f;
                            g = cur[o + 1] / 255f;
                            bl = cur[o + 2] / 255f;
                            al = cur[o + 3] / 255f;
                            break;
                    }
                    result[row * width + x] = new Color(r, g, bl, al);
                }
                byte[] t = prev;
                prev = cur;
                cur = t;
            }
            pixels = result;
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc)
            {
                return a;
            }
            return pb <= pc ? b : c;
        }

        // An 8-bit RGBA PNG, rows from the top, without filtering.
        internal static byte[] EncodePng(int width, int height, Color[] pixels)
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                byte[] row = new byte[width * 4 + 1];
                for (int y = height - 1; y >= 0; y--)
                {
                    row[0] = 0;
                    for (int x = 0; x < width; x++)
                    {
                        Color c = pixels[y * width + x];
                        row[1 + x * 4] = ToByte(c.r);
                        row[2 + x * 4] = ToByte(c.g);
                        row[3 + x * 4] = ToByte(c.b);
                        row[4 + x * 4] = ToByte(c.a);
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(s_PngSignature, 0, 8);
            byte[] header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte ToByte(float f)
        {
            return (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        }

        static void WriteInt(byte[] b, int o, int v)
        {
            b[o] = (byte)(v >> 24);
            b[o + 1] = (byte)(v >> 16);
            b[o + 2] = (byte)(v >> 8);
            b[o + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] len = new byte[4];
            WriteInt(len, 0, data.Length);
            s.Write(len, 0, 4);
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = Crc(Crc(0xFFFFFFFFu, typeBytes), data) ^ 0xFFFFFFFFu;
            byte[] crcBytes = new byte[4];
            WriteInt(crcBytes, 0, (int)crc);
            s.Write(crcBytes, 0, 4);
        }

        static uint Crc(uint crc, byte[] data)
        {
            if (s_CrcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            foreach (byte b in data)
            {
                crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }
    }
}
