// Stand-in for the Unity engine (UnityEngine): Input (touches, mouse, keys, sensors, location) fed from the settings and from InputSimulator.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum TouchType
    {
        Direct = 0,
        Indirect = 1,
        Stylus = 2
    }

    public enum DeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        FaceUp = 5,
        FaceDown = 6
    }

    public enum LocationServiceStatus
    {
        Stopped = 0,
        Initializing = 1,
        Running = 2,
        Failed = 3
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Menu = 319,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public TouchType type { get; set; }
        public float radius { get; set; }
    }

    public struct LocationInfo
    {
        internal double m_Timestamp;
        internal float m_Latitude;
        internal float m_Longitude;
        internal float m_Altitude;
        internal float m_HorizontalAccuracy;

        public float latitude { get { return m_Latitude; } }
        public float longitude { get { return m_Longitude; } }
        public float altitude { get { return m_Altitude; } }
        public float horizontalAccuracy { get { return m_HorizontalAccuracy; } }
        // Seconds since 1970-01-01 UTC of the fix.
        public double timestamp { get { return m_Timestamp; } }
    }

    // The position comes from the settings latitude, longitude, altitude and horizontalAccuracy (or
    // InputSimulator.SetLocation); locationEnabled (default true) is isEnabledByUser. Start
    // initialises over locationStartFrames frames (default 1), then runs, or fails when disabled.
    public sealed class LocationService
    {
        internal LocationServiceStatus m_Status = LocationServiceStatus.Stopped;
        internal int m_ReadyFrame;
        internal LocationInfo m_Data;

        internal LocationService()
        {
        }

        public bool isEnabledByUser { get { return EngineSettings.GetBool("locationEnabled", true); } }

        public LocationServiceStatus status
        {
            get
            {
                Update();
                return m_Status;
            }
        }

        public LocationInfo lastData
        {
            get
            {
                Update();
                if (m_Status != LocationServiceStatus.Running)
                {
                    Debug.Log("Location service updates are not enabled. Check LocationService.status before querying last location.");
                }
                return m_Data;
            }
        }

        public void Start()
        {
            Start(10f, 10f);
        }

        public void Start(float desiredAccuracyInMeters)
        {
            Start(desiredAccuracyInMeters, 10f);
        }

        /// <summary>
        /// Both accuracy arguments are ignored here, while Unity passes them on to the device's
        /// location service.
        /// </summary>
        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
        {
            if (m_Status == LocationServiceStatus.Running || m_Status == LocationServiceStatus.Initializing)
            {
                return;
            }
            m_Status = LocationServiceStatus.Initializing;
            m_ReadyFrame = Time.frameCount + Math.Max(0, EngineSettings.GetInt("locationStartFrames", 1));
        }

        public void Stop()
        {
            m_Status = LocationServiceStatus.Stopped;
        }

        void Update()
        {
            if (m_Status == LocationServiceStatus.Initializing && Time.frameCount >= m_ReadyFrame)
            {
                m_Status = isEnabledByUser ? LocationServiceStatus.Running : LocationServiceStatus.Failed;
            }
            if (m_Status == LocationServiceStatus.Running)
            {
                InputSimulator.FillLocation(ref m_Data);
            }
        }
    }

    // Headings come from the settings compassHeading (true heading, degrees), magneticHeading (else the
    // true heading) and headingAccuracy, or InputSimulator.SetCompassHeading; they read 0 while disabled.
    public sealed class Compass
    {
        internal bool m_Enabled;

        internal Compass()
        {
        }

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public float trueHeading { get { return m_Enabled ? InputSimulator.TrueHeading : 0f; } }

        public float magneticHeading { get { return m_Enabled ? InputSimulator.MagneticHeading : 0f; } }

        public float headingAccuracy { get { return m_Enabled ? InputSimulator.HeadingAccuracy : 0f; } }

        // Seconds since 1970-01-01 UTC of the last reading: the start of this frame.
        public double timestamp { get { return m_Enabled ? InputSimulator.FrameTimestamp : 0.0; } }
    }

    // Attitude, rotation rate, gravity and user acceleration come from the settings gyroAttitude
    // ("x,y,z,w"), gyroRotationRate ("x,y,z") and acceleration (InputSimulator can set attitude and acceleration).
    public sealed class Gyroscope
    {
        internal bool m_Enabled;

        internal Gyroscope()
        {
        }

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Quaternion attitude { get { return m_Enabled ? InputSimulator.Attitude : Quaternion.identity; } }

        public Vector3 rotationRate { get { return m_Enabled ? InputSimulator.RotationRate : Vector3.zero; } }

        /// <summary>
        /// The whole acceleration is only normalised here, so any user motion it holds stays in;
        /// Unity's gyro.gravity is the gravity part alone, with user motion split off into
        /// userAcceleration.
        /// </summary>
        public Vector3 gravity { get { return m_Enabled ? InputSimulator.Acceleration.normalized : Vector3.zero; } }
    }

    // Frame-based like the engine: what InputSimulator sets takes effect at the start of the next
    // EngineLoop.Tick, and the Down/Up states last that one frame.
    public static class Input
    {
        internal static readonly LocationService s_Location = new LocationService();
        internal static readonly Compass s_Compass = new Compass();
        internal static readonly Gyroscope s_Gyro = new Gyroscope();

        public static LocationService location { get { return s_Location; } }

        public static Compass compass { get { return s_Compass; } }

        public static Gyroscope gyro { get { return s_Gyro; } }

        // The setting touchPressureSupported; false when unset.
        public static bool touchPressureSupported { get { return EngineSettings.GetBool("touchPressureSupported", false); } }

        public static int touchCount { get { return InputSimulator.s_Touches.Count; } }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= InputSimulator.s_Touches.Count)
            {
                throw new ArgumentException("Index out of bounds.");
            }
            return InputSimulator.s_Touches[index];
        }

        public static Touch[] touches { get { return InputSimulator.s_Touches.ToArray(); } }

        public static Vector3 mousePosition { get { return InputSimulator.s_MousePosition; } }

        public static bool GetMouseButtonDown(int button)
        {
            return InputSimulator.s_MouseDown.Contains(button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return InputSimulator.s_MouseUp.Contains(button);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return InputSimulator.s_KeysDown.Contains(key);
        }

        // The setting acceleration ("x,y,z", in g; default 0,0,-1: lying face up) or InputSimulator.SetAcceleration.
        public static Vector3 acceleration { get { return InputSimulator.Acceleration; } }

        // The setting deviceOrientation (a DeviceOrientation name; default Portrait) or InputSimulator.SetDeviceOrientation.
        public static DeviceOrientation deviceOrientation { get { return InputSimulator.Orientation; } }
    }

    // Stand-in helper, not part of the engine's API: hosts and tests set the input state with it.
    // Changes are queued and take effect at the start of the next EngineLoop.Tick, which also
    // advances touches (Began becomes Stationary, Ended and Canceled are removed) and ends the
    // one-frame Down/Up states. Sensor and location values set here win over the settings until
    // EngineLoop.Reset.
    public static class InputSimulator
    {
        internal static readonly List<Touch> s_Touches = new List<Touch>();
        internal static Vector3 s_MousePosition;
        internal static readonly HashSet<int> s_MouseDown = new HashSet<int>();
        internal static readonly HashSet<int> s_MouseUp = new HashSet<int>();
        internal static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
        internal static double FrameTimestamp;

        static readonly List<Action> s_Pending = new List<Action>();
        static readonly object s_Lock = new object();
        static Vector3? s_Acceleration;
        static float? s_TrueHeading;
        static float? s_MagneticHeading;
        static Quaternion? s_Attitude;
        static DeviceOrientation? s_Orientation;
        static double[] s_Location;

        static void Queue(Action a)
        {
            lock (s_Lock)
            {
                s_Pending.Add(a);
            }
        }

        // A finger touching the screen at a position in pixels (origin bottom left).
        public static void BeginTouch(int fingerId, Vector2 position)
        {
            Queue(() => SetTouch(fingerId, position, TouchPhase.Began));
        }

        public static void MoveTouch(int fingerId, Vector2 position)
        {
            Queue(() => SetTouch(fingerId, position, TouchPhase.Moved));
        }

        public static void EndTouch(int fingerId)
        {
            Queue(() =>
            {
                int i = s_Touches.FindIndex(t => t.fingerId == fingerId);
                if (i >= 0)
                {
                    SetTouch(fingerId, s_Touches[i].position, TouchPhase.Ended);
                }
            });
        }

        static void SetTouch(int fingerId, Vector2 position, TouchPhase phase)
        {
            int i = s_Touches.FindIndex(t => t.fingerId == fingerId);
            Touch touch = i >= 0 ? s_Touches[i] : new Touch();
            Vector2 previous = i >= 0 ? touch.position : position;
            touch.fingerId = fingerId;
            touch.position = position;
            touch.rawPosition = position;
            touch.deltaPosition = position - previous;
            touch.deltaTime = Time.deltaTime;
            // Every touch reports a single tap here; Unity counts quick repeated taps at the same
            // place.
            touch.tapCount = 1;
            touch.phase = phase;
            touch.pressure = 1f;
            touch.maximumPossiblePressure = 1f;
            if (i >= 0)
            {
                s_Touches[i] = touch;
            }
            else
            {
                s_Touches.Add(touch);
            }
        }

        public static void SetAcceleration(Vector3 acceleration)
        {
            Queue(() => s_Acceleration = acceleration);
        }

        // Degrees clockwise from north; the magnetic heading is the true one unless given.
        public static void SetCompassHeading(float trueHeading)
        {
            Queue(() => s_TrueHeading = trueHeading);
        }

        public static void SetCompassHeading(float trueHeading, float magneticHeading)
        {
            Queue(() =>
            {
                s_TrueHeading = trueHeading;
                s_MagneticHeading = magneticHeading;
            });
        }

        // The device's rotation from its axes (x right, y up the screen, z out of it) to east, north, up.
        public static void SetAttitude(Quaternion attitude)
        {
            Queue(() => s_Attitude = attitude);
        }

        public static void SetDeviceOrientation(DeviceOrientation orientation)
        {
            Queue(() => s_Orientation = orientation);
        }

        public static void SetLocation(double latitude, double longitude, double altitude, double horizontalAccuracy)
        {
            Queue(() => s_Location = new[] { latitude, longitude, altitude, horizontalAccuracy });
        }

        // What SetLocation set (latitude, longitude, altitude, horizontal accuracy), else null: the
        // device stand-ins read it before the settings.
        public static double[] SimulatedLocation
        {
            get { return s_Location; }
        }

        internal static Vector3 Acceleration
        {
            get { return s_Acceleration ?? Vector("acceleration", new Vector3(0f, 0f, -1f)); }
        }

        public static Quaternion Attitude
        {
            get
            {
                if (s_Attitude.HasValue)
                {
                    return s_Attitude.Value;
                }
                float[] f = Floats(EngineSettings.Get("gyroAttitude", null));
                return f != null && f.Length >= 4 ? new Quaternion(f[0], f[1], f[2], f[3]) : Quaternion.identity;
            }
        }

        internal static Vector3 RotationRate
        {
            get { return Vector("gyroRotationRate", Vector3.zero); }
        }

        public static float TrueHeading
        {
            get { return s_TrueHeading ?? EngineSettings.GetFloat("compassHeading", 0f); }
        }

        internal static float MagneticHeading
        {
            get
            {
                if (s_MagneticHeading.HasValue)
                {
                    return s_MagneticHeading.Value;
                }
                return s_TrueHeading ?? EngineSettings.GetFloat("magneticHeading", TrueHeading);
            }
        }

        internal static float HeadingAccuracy
        {
            get { return EngineSettings.GetFloat("headingAccuracy", 5f); }
        }

        internal static DeviceOrientation Orientation
        {
            get
            {
                if (s_Orientation.HasValue)
                {
                    return s_Orientation.Value;
                }
                DeviceOrientation o;
                return Enum.TryParse(EngineSettings.Get("deviceOrientation", "Portrait"), true, out o) ? o : DeviceOrientation.Portrait;
            }
        }

        internal static void FillLocation(ref LocationInfo info)
        {
            double[] l = s_Location;
            double lat = l != null ? l[0] : EngineSettings.GetFloat("latitude", 0f);
            double lon = l != null ? l[1] : EngineSettings.GetFloat("longitude", 0f);
            double alt = l != null ? l[2] : EngineSettings.GetFloat("altitude", 0f);
            double acc = l != null ? l[3] : EngineSettings.GetFloat("horizontalAccuracy", 10f);
            if (info.m_Timestamp == 0.0 || info.m_Latitude != (float)lat || info.m_Longitude != (float)lon || info.m_Altitude != (float)alt)
            {
                info.m_Timestamp = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            }
            info.m_Latitude = (float)lat;
            info.m_Longitude = (float)lon;
            info.m_Altitude = (float)alt;
            info.m_HorizontalAccuracy = (float)acc;
        }

        static Vector3 Vector(string key, Vector3 fallback)
        {
            float[] f = Floats(EngineSettings.Get(key, null));
            return f != null && f.Length >= 3 ? new Vector3(f[0], f[1], f[2]) : fallback;
        }

        static float[] Floats(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return null;
            }
            string[] parts = s.Trim('[', ']', ' ').Split(',');
            float[] result = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result[i]))
                {
                    return null;
                }
            }
            return result;
        }

        // Start of a frame: ends last frame's one-frame states, moves touches on, applies what was queued.
        internal static void BeginFrame()
        {
            s_MouseDown.Clear();
            s_MouseUp.Clear();
            s_KeysDown.Clear();
            s_Touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < s_Touches.Count; i++)
            {
                Touch t = s_Touches[i];
                t.phase = TouchPhase.Stationary;
                t.deltaPosition = Vector2.zero;
                s_Touches[i] = t;
            }
            Action[] pending;
            lock (s_Lock)
            {
                pending = s_Pending.ToArray();
                s_Pending.Clear();
            }
            foreach (Action a in pending)
            {
                a();
            }
            FrameTimestamp = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        internal static void ResetState()
        {
            lock (s_Lock)
            {
                s_Pending.Clear();
            }
            s_Touches.Clear();
            s_MousePosition = Vector3.zero;
            s_MouseDown.Clear();
            s_MouseUp.Clear();
            s_KeysDown.Clear();
            s_Acceleration = null;
            s_TrueHeading = null;
            s_MagneticHeading = null;
            s_Attitude = null;
            s_Orientation = null;
            s_Location = null;
            Input.s_Location.m_Status = LocationServiceStatus.Stopped;
            Input.s_Location.m_Data = new LocationInfo();
            Input.s_Compass.m_Enabled = false;
            Input.s_Gyro.m_Enabled = false;
        }
    }
}
