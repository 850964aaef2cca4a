// Stand-in for the app's Android image-loading plugin (HDSurfaceLoader): reads the size of PNG and JPEG files; pixels are not uploaded.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SdkStandIns.Android
{
    // LoadImageData(index, path) answers "index width height grayscale" through UnitySendMessage
    // to the object and method given to SetDataLoadedCallback, at the next frame. A file that is
    // missing or not a PNG or JPEG gets no answer (an error is logged and kept in Failures).
    [JavaClass("com.renranix.solarwalk.HDSurfaceLoader")]
    public class HDSurfaceLoaderStandIn
    {
        static HDSurfaceLoaderStandIn s_Instance;

        public readonly HashSet<int> Loaders = new HashSet<int>();
        public readonly List<string> Loaded = new List<string>();
        public readonly List<string> Failures = new List<string>();
        public int TexturesFreed;
        public int TexturesFilled;
        string m_CallbackObject;
        string m_CallbackMethod;

        public static HDSurfaceLoaderStandIn instance()
        {
            if (s_Instance == null)
            {
                s_Instance = new HDSurfaceLoaderStandIn();
            }
            return s_Instance;
        }

        public void CreateImageLoader(int index)
        {
            Loaders.Add(index);
        }

        public void Destroy(int index)
        {
            Loaders.Remove(index);
        }

        public void FreeImageTexture()
        {
            TexturesFreed++;
        }

        public void SetDataLoadedCallback(string gameObjectName, string methodName)
        {
            m_CallbackObject = gameObjectName;
            m_CallbackMethod = methodName;
        }

        public void LoadImageData(int index, string path)
        {
            int width;
            int height;
            bool gray;
            string error = ReadSize(path, out width, out height, out gray);
            if (error != null)
            {
                Failures.Add(path);
                Debug.LogError("HDSurfaceLoader: cannot load " + path + ": " + error);
                return;
            }
            Loaded.Add(path);
            if (m_CallbackObject != null)
            {
                UnityPlayerStandIn.UnitySendMessage(m_CallbackObject, m_CallbackMethod, index + " " + width + " " + height + " " + (gray ? 1 : 0));
            }
        }

        public void LoadImageTexture(int index, int textureId)
        {
            TexturesFilled++;
        }

        // Null when the size was read; else what went wrong.
        public static string ReadSize(string path, out int width, out int height, out bool gray)
        {
            width = 0;
            height = 0;
            gray = false;
            if (string.IsNullOrEmpty(path))
            {
                return "no path";
            }
            if (path.StartsWith("file://", StringComparison.Ordinal))
            {
                path = path.Substring("file://".Length);
            }
            if (!File.Exists(path))
            {
                return "file not found";
            }
            byte[] head;
            using (FileStream fs = File.OpenRead(path))
            {
                head = new byte[Math.Min(fs.Length, 1 << 20)];
                int read = 0;
                while (read < head.Length)
                {
                    int n = fs.Read(head, read, head.Length - read);
                    if (n <= 0)
                    {
                        break;
                    }
                    read += n;
                }
            }
            if (head.Length >= 26 && head[0] == 0x89 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G')
            {
                width = BigEndian(head, 16);
                height = BigEndian(head, 20);
                int colorType = head[25];
                gray = colorType == 0 || colorType == 4;
                return null;
            }
            if (head.Length >= 4 && head[0] == 0xFF && head[1] == 0xD8)
            {
                int p = 2;
                while (p + 9 < head.Length)
                {
                    if (head[p] != 0xFF)
                    {
                        p++;
                        continue;
                    }
                    int marker = head[p + 1];
                    if (marker == 0xFF)
                    {
                        p++;
                        continue;
                    }
                    int length = (head[p + 2] << 8) | head[p + 3];
                    bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (sof)
                    {
                        height = (head[p + 5] << 8) | head[p + 6];
                        width = (head[p + 7] << 8) | head[p + 8];
                        gray = head[p + 9] == 1;
                        return null;
                    }
                    p += 2 + length;
                }
                return "no frame header in the JPEG";
            }
            return "not a PNG or JPEG file";
        }

        static int BigEndian(byte[] b, int offset)
        {
            return (b[offset] << 24) | (b[offset + 1] << 16) | (b[offset + 2] << 8) | b[offset + 3];
        }

        static void ResetStandIn()
        {
            s_Instance = null;
        }
    }
}
