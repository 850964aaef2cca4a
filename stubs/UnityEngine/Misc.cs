// Stand-in for the Unity engine (UnityEngine): ParticleSystem, Handheld, WebCamTexture, Display, LayerMask, Collider/BoxCollider and CreateAssetMenu as plain data.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Settings only; no particles are simulated.
    public sealed class ParticleSystem : Component
    {
        internal Color m_StartColor = Color.white;
        internal int m_MaxParticles = 1000;
        internal float m_RateOverTimeMultiplier = 10f;

        public MainModule main { get { return new MainModule(this); } }

        public EmissionModule emission { get { return new EmissionModule(this); } }

        /// <summary>
        /// This struct holds only one color, unlike Unity's MinMaxGradient, which can also hold two
        /// colors or gradients, selected by its mode.
        /// </summary>
        public struct MinMaxGradient
        {
            public Color color { get; set; }

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public MinMaxGradient startColor
            {
                get { return new MinMaxGradient(m_System.m_StartColor); }
                set { m_System.m_StartColor = value.color; }
            }

            public int maxParticles
            {
                get { return m_System.m_MaxParticles; }
                set { m_System.m_MaxParticles = value; }
            }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system)
            {
                m_System = system;
            }

            public float rateOverTimeMultiplier
            {
                get { return m_System.m_RateOverTimeMultiplier; }
                set { m_System.m_RateOverTimeMultiplier = value; }
            }
        }
    }

    public enum FullScreenMovieControlMode
    {
        Full = 0,
        Minimal = 1,
        CancelOnInput = 2,
        Hidden = 3
    }

    public enum FullScreenMovieScalingMode
    {
        None = 0,
        AspectFit = 1,
        AspectFill = 2,
        Fill = 3
    }

    // Nothing plays or vibrates; the calls are counted and the last movie path is kept.
    public static class Handheld
    {
        internal static string s_LastMovie;
        internal static int s_Vibrations;

        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            s_LastMovie = path;
            return true;
        }

        public static void Vibrate()
        {
            s_Vibrations++;
        }

        internal static void ResetState()
        {
            s_LastMovie = null;
            s_Vibrations = 0;
        }
    }

    public struct WebCamDevice
    {
        internal string m_Name;
        internal bool m_FrontFacing;

        public string name { get { return m_Name; } }

        public bool isFrontFacing { get { return m_FrontFacing; } }
    }

    // Devices come from the setting webCamDevices, a comma list of names ("front:" before a name
    // makes it front facing); none when unset. Frames are blank: the texture has the requested size
    // while playing (16 x 16 before, as the engine reports).
    public sealed class WebCamTexture : Texture
    {
        readonly int m_RequestedWidth;
        readonly int m_RequestedHeight;
        bool m_Playing;

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            this.deviceName = deviceName;
            m_RequestedWidth = requestedWidth > 0 ? requestedWidth : 640;
            m_RequestedHeight = requestedHeight > 0 ? requestedHeight : 480;
            m_Width = 16;
            m_Height = 16;
        }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
            : this(deviceName, requestedWidth, requestedHeight)
        {
            this.requestedFPS = requestedFPS;
        }

        public static WebCamDevice[] devices
        {
            get
            {
                List<WebCamDevice> result = new List<WebCamDevice>();
                string raw = EngineSettings.Get("webCamDevices", null);
                if (!string.IsNullOrWhiteSpace(raw))
                {
                    foreach (string item in raw.Split(','))
                    {
                        string n = item.Trim();
                        if (n.Length == 0)
                        {
                            continue;
                        }
                        WebCamDevice d = new WebCamDevice();
                        d.m_FrontFacing = n.StartsWith("front:", StringComparison.OrdinalIgnoreCase);
                        d.m_Name = d.m_FrontFacing ? n.Substring(6).Trim() : n;
                        result.Add(d);
                    }
                }
                return result.ToArray();
            }
        }

        public string deviceName { get; set; }

        public float requestedFPS { get; set; }

        public bool isPlaying { get { return m_Playing; } }

        /// <summary>
        /// This is always 0, whereas Unity reports the clockwise rotation the camera image needs on
        /// devices that deliver rotated frames.
        /// </summary>
        public int videoRotationAngle { get { return 0; } }

        /// <summary>
        /// This is always false, whereas Unity reports true on devices that deliver vertically
        /// flipped frames.
        /// </summary>
        public bool videoVerticallyMirrored { get { return false; } }

        public void Play()
        {
            m_Playing = true;
            m_Width = m_RequestedWidth;
            m_Height = m_RequestedHeight;
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }

    // The one display: the screen.
    public sealed class Display
    {
        static readonly Display s_Main = new Display();

        Display()
        {
        }

        public static Display main { get { return s_Main; } }

        /// <summary>
        /// All four sizes here are the screen size, whereas Unity gives the display's native
        /// resolution in systemWidth/systemHeight and the resolution being rendered in
        /// renderingWidth/renderingHeight, and the two can differ.
        /// </summary>
        public int systemWidth { get { return Screen.width; } }

        public int systemHeight { get { return Screen.height; } }

        public int renderingWidth { get { return Screen.width; } }

        public int renderingHeight { get { return Screen.height; } }
    }

    // Layer names: the built-in ones (Default 0, TransparentFX 1, Ignore Raycast 2, Water 4, UI 5),
    // those of the setting layers ("Name=8,Other=9" or a JSON object), and any other name asked for
    // gets the next free user layer from 8 up, so that every name has a layer.
    public struct LayerMask
    {
        static Dictionary<string, int> s_Layers;

        static Dictionary<string, int> Layers
        {
            get
            {
                if (s_Layers != null)
                {
                    return s_Layers;
                }
                Dictionary<string, int> layers = new Dictionary<string, int>();
                layers["Default"] = 0;
                layers["TransparentFX"] = 1;
                layers["Ignore Raycast"] = 2;
                layers["Water"] = 4;
                layers["UI"] = 5;
                string raw = EngineSettings.Get("layers", null);
                if (!string.IsNullOrWhiteSpace(raw))
                {
                    raw = raw.Trim().Trim('{', '}');
                    foreach (string item in raw.Split(','))
                    {
                        string[] kv = item.Split(new[] { '=', ':' }, 2);
                        int index;
                        if (kv.Length == 2 && int.TryParse(kv[1].Trim().Trim('"'), out index) && index >= 0 && index < 32)
                        {
                            layers[kv[0].Trim().Trim('"')] = index;
                        }
                    }
                }
                s_Layers = layers;
                return layers;
            }
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            Dictionary<string, int> layers = Layers;
            int index;
            if (layers.TryGetValue(layerName, out index))
            {
                return index;
            }
            // Unity returns -1 for a name not defined in the project's layer settings; this stub
            // gives an unknown name the first free user layer from 8 to 31, and returns -1 only
            // when all of those layers are taken.
            for (int i = 8; i < 32; i++)
            {
                if (!layers.ContainsValue(i))
                {
                    layers[layerName] = i;
                    return i;
                }
            }
            return -1;
        }

        internal static void ResetState()
        {
            s_Layers = null;
        }
    }

    // Only required by scripts (RequireComponent): there is no physics.
    public class Collider : Component
    {
    }

    public sealed class BoxCollider : Collider
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }

        public string fileName { get; set; }
    }
}
