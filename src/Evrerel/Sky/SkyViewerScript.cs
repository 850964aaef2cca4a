using System;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.StarWalk;

/// <summary>
/// The observer's camera ("ObserverCamera"): where it stands and looks, its field of view and zoom
/// scale, and the size and visibility of objects on the screen. Its position is taken from the
/// navigator's centre like the objects', and it stands at the observer unless moved. Fields of view
/// are in degrees; the universal one spans the longer side of the screen.
/// </summary>
public class SkyViewerScript : MonoBehaviour, IViewer
{
    public const float MaxFov = 90f;
    public const float MinFov = 1e-4f;
    const float FlightTime = 1f;

    Camera observerCamera;
    float universalFieldOfView = 60f;
    SkyObject trackedObject;
    Vector3D? position;
    QuaternionD rotation = QuaternionD.identity;

    SkyObject flightTarget;
    QuaternionD flightFrom;
    float flightFromScale, flightToScale, flightTime;
    Action<float> flightProgress;
    Action flightDone;

    public Camera ObserverCamera
    {
        get { return observerCamera; }
    }

    public bool IsTelescopeMirrorModeActive { get; set; }

    public bool IsAnimating
    {
        get { return flightTarget != null; }
    }

    void Awake()
    {
        observerCamera = GetComponent<Camera>();
        SkyCore.skyViewer = this;
        SkyCoreBase.Viewer = this;
        SkyCoreBase.Navigator = SkyCore.navigator;
        UniversalFieldOfView = universalFieldOfView;
    }

    void Start()
    {
        Rotation = SkyCore.navigator.LookRotation();
    }

    void Update()
    {
        if (flightTarget != null)
        {
            flightTime += Time.deltaTime;
            float t = Mathf.Clamp01(flightTime / FlightTime);
            var to = QuaternionD.LookRotation(flightTarget.GetDirection(Position), SkyCore.navigator.Up());
            Rotation = QuaternionD.Slerp(flightFrom, to, Mathf.SmoothStep(0, 1, t));
            UniversalFieldOfView = FovByScale(Mathf.Lerp(flightFromScale, flightToScale, t));
            if (t >= 1)
            {
                trackedObject = flightTarget;
                flightTarget = null;
            }
            if (flightProgress != null)
                flightProgress(t);
            if (t >= 1 && flightDone != null)
                flightDone();
        }
        else if (trackedObject != null)
        {
            Rotation = QuaternionD.LookRotation(trackedObject.GetDirection(Position), SkyCore.navigator.Up());
        }
    }

    /// <summary>
    /// Turns the camera to the object and zooms to the scale, calling progress with the part
    /// done (0..1) every frame and done at the end; then the camera follows the object.
    /// </summary>
    public void SetObserverCamera(SkyObject obj, float scale, Action<float> progress, Action done)
    {
        flightTarget = obj;
        flightFrom = Rotation;
        flightFromScale = Scale;
        flightToScale = scale;
        flightTime = 0;
        flightProgress = progress;
        flightDone = done;
        trackedObject = null;
    }

    public void SetObserverCamera(SkyObject obj, float scale, Action done)
    {
        SetObserverCamera(obj, scale, null, done);
    }

    public static float FovByScale(float scale)
    {
        return MaxFov / Mathf.Pow(2, scale);
    }

    public static float ScaleByFov(double fov)
    {
        return (float)Math.Log(MaxFov / fov, 2);
    }

    public Vector3D Position
    {
        get { return position ?? SkyCore.navigator.Position(); }
        set { position = value; }
    }

    public Vector3D ObserverCameraPosition
    {
        get { return Position; }
    }

    public Vector3D ZeroPoint
    {
        get { return SkyCore.navigator.Center(TimeManager.Instance.JD); }
    }

    public QuaternionD Rotation
    {
        get { return rotation; }
        set
        {
            rotation = value;
            transform.rotation = (Quaternion)value;
        }
    }

    public Vector3D Forward
    {
        get { return Rotation * Vector3D.forward; }
    }

    public Vector3D Up
    {
        get { return Rotation * Vector3D.up; }
    }

    public float UniversalFieldOfView
    {
        get { return universalFieldOfView; }
        set
        {
            universalFieldOfView = Mathf.Clamp(value, MinFov, MaxFov);
            observerCamera.fieldOfView = FieldOfView;
        }
    }

    public float FieldOfView
    {
        get { return (float)(2 * Math.Atan(Tan) * MathEx.rad2deg); }
    }

    public float Scale
    {
        get { return ScaleByFov(universalFieldOfView); }
    }

    public float MaxFOV
    {
        get { return MaxFov; }
    }

    public double UniversalTan
    {
        get { return Math.Tan(universalFieldOfView / 2 * MathEx.deg2rad); }
    }

    public double Tan
    {
        get { return UniversalTan * Height / UniversalHeight; }
    }

    /// <summary>
    /// The cosine of the angle from the view's centre to a corner of the screen.
    /// </summary>
    public double UniversalCos
    {
        get
        {
            double corner = UniversalTan * Math.Sqrt(Screen.width * (double)Screen.width + Screen.height * (double)Screen.height) / UniversalHeight;
            return 1 / Math.Sqrt(1 + corner * corner);
        }
    }

    public double Near
    {
        get { return observerCamera.nearClipPlane; }
    }

    public double Far
    {
        get { return observerCamera.farClipPlane; }
    }

    public double FarMNear
    {
        get { return Far - Near; }
    }

    public float Height
    {
        get { return Screen.height; }
    }

    public float UniversalHeight
    {
        get { return Math.Max(Screen.width, Screen.height); }
    }

    public SkyObject TrackedObject
    {
        get { return trackedObject; }
    }

    public Vector3D WorldToScreenCenteredPoint(ref Vector3D world)
    {
        return MathEx.WorldToScreenCenteredPoint(world, Rotation, Tan);
    }

    /// <summary>
    /// Whether a direction is within the screen, with a margin of pixelSize.
    /// </summary>
    public bool GetVisibility(Vector3D direction, double pixelSize)
    {
        return SkyUtils.IsVisible(direction, Rotation, Tan, pixelSize);
    }

    /// <summary>
    /// Degrees by which the view's centre lies farther from the horizon than the edge of the view,
    /// so that the zenith or the nadir is in sight.
    /// </summary>
    public double RotationLiftExcess()
    {
        double altitude = Math.Abs(SkyUtils.Altitude(Forward, SkyCore.navigator.Up()));
        return Math.Max(0, altitude + universalFieldOfView / 2 - 90);
    }

    public bool IsNeeded(SkyObject obj)
    {
        return SkyCoreBase.IsBusy(obj) || IsVisible(obj);
    }

    public bool IsVisible(SkyObject obj)
    {
        // A moon shows only once its orbit stands out from its planet on the screen.
        var solar = obj as SolarObject;
        if (solar != null && solar.IsMoon && SkyUtils.PixelSizeByRadius(Height, Tan, solar.baseObject.OrbitSize(TimeManager.Instance.JD),
            Vector3D.Distance(obj.position, Position)) <= solar.MinAllowablePixelSize)
            return false;
        return GetVisibility(obj.GetDirection(this), PixelSize(obj));
    }

    /// <summary>
    /// The object's diameter on the screen in pixels.
    /// </summary>
    public float PixelSize(SkyObject obj)
    {
        var solar = obj as SolarObject;
        if (solar != null)
            return SkyUtils.PixelSizeByRadius(Height, Tan, SurfaceRadius(obj), Vector3D.Distance(obj.position, Position));
        var dso = obj as DeepSpaceObject;
        if (dso != null)
            return dso.dimension * Height / FieldOfView;
        return 0;
    }

    /// <summary>
    /// The radius a solar object is drawn with: its own, scaled up when faked, and never under its
    /// smallest size on the screen; other objects keep their own.
    /// </summary>
    public double SurfaceRadius(SkyObject obj)
    {
        var solar = obj as SolarObject;
        if (solar == null)
            return obj.SurfaceRadius;
        double minimal = SkyUtils.RadiusByPixelSize(Height, Tan, Vector3D.Distance(obj.position, Position), solar.MinAllowablePixelSize / 2);
        return Math.Max(solar.baseObject.Radius * solar.currentRadiusScale, minimal);
    }

    public double TargetFov(SkyObject obj)
    {
        return obj.TargetFov(Position, TimeManager.Instance.JD);
    }

    /// <summary>
    /// 0 below 64 pixels, one more for every doubling, up to 5.
    /// </summary>
    public int LODNumber(SolarObject obj)
    {
        return Mathf.Clamp((int)Math.Log(Math.Max(1, PixelSize(obj) / 64), 2), 0, 5);
    }

    /// <summary>
    /// Where the object's pixel size stands between minLOD and maxLOD pixels, 0..1.
    /// </summary>
    public float LODCoef(SolarObject obj, float minLOD, float maxLOD)
    {
        return Mathf.Clamp01((PixelSize(obj) - minLOD) / (maxLOD - minLOD));
    }

    /// <summary>
    /// Trajectories fade out when the orbit is much larger than the view around it.
    /// </summary>
    public float TrajectoryAlpha(ITrajectoryObject obj)
    {
        double JD = TimeManager.Instance.JD;
        double distance = Vector3D.Distance(obj.TrajectoryFocus(JD, this), Position);
        double seen = 2 * UniversalTan * distance;
        return Mathf.Clamp01((float)(seen / obj.TrajectorySize(JD)));
    }
}
