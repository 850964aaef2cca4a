/*
 * Places a marker sprite at the observer's zenith, or at the nadir when _isZenith is false, and
 * hides it when that point leaves the frame. Each frame it projects the navigator's up direction
 * through the sky viewer's rotation and tangent, turns the sprite away from the celestial north
 * pole's screen direction, and fades it by how far the view is lifted and by the info fade.
 * CameraExtensions converts between Unity screen coordinates and coordinates centered on the
 * camera's pixel middle, with viewport and world variants.
 */
using UnityEngine;
using UnityEngine.Extensions;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.StarWalk;
using SystemMath = System.Math;
using Sprite = Evrerel.Interface.Sprite;

public class ZenithNadir : Control
{
    private Sprite _sprite;
    private Navigator _navigator;
    private SkyViewerScript _skyViewer;
    private Camera _camera;

    [SerializeField]
    bool _isZenith;
    public bool IsZenith { get { return _isZenith; } }
    public bool IsNadir { get { return !_isZenith; } }

    // Use this for initialization
    void Start()
    {
        // References are gathered once in Start, which Unity runs before the first Update that
        // uses them.
        _sprite = this.GetChild<Sprite>("Sprite");
        _skyViewer = SkyCore.skyViewer;
        _camera = _skyViewer.ObserverCamera;
        _navigator = SkyCore.navigator;
    }

    // Update is called once per frame
    void Update()
    {
        Vector3D poleDirection = _navigator.NorthPolePosition().normalized;
        Vector3D zenithDirection = _navigator.Up().normalized;
        // The sign flips the up direction to point down for the nadir.
        Vector3D zenithNadirPoint = MathEx.WorldToScreenCenteredPoint(zenithDirection * (IsZenith ? 1 : -1),
                                                                       _skyViewer.Rotation, _skyViewer.Tan);
        double distanceFromScreenBorders = MathEx.DistanceFromScreenBorders(zenithNadirPoint);
        // The point counts as visible only when its border distance is below 1 in magnitude and
        // its z is positive.
        bool isInFrame = SystemMath.Abs(distanceFromScreenBorders) < 1.0 && zenithNadirPoint.z > 0.0;
        if (isInFrame)
        {
            // A point a little toward the pole from the zenith or nadir gives a screen direction; Atan2(dx,
            // dy) measures its angle from screen up.
            Vector3 poleScreenPoint = _camera.WorldToScreenCenteredPoint((Vector3)(zenithDirection * (IsZenith ? 1 : -1) + poleDirection));
            float angle = Mathf.Atan2((float)(poleScreenPoint.x - zenithNadirPoint.x),
                                                (float)(poleScreenPoint.y - zenithNadirPoint.y)) * Mathf.Rad2Deg;

            // Subtracting the angle from 180 turns the sprite's up axis opposite the pole: with
            // the pole straight up the angle is 0 and the sprite turns 180 degrees, and with the
            // pole to the right the angle is 90 and the sprite's up points left.
            _sprite.transform.rotation = Quaternion.AngleAxis(180.0f - angle, Vector3.forward);
            _sprite.transform.position = new Vector3((float)zenithNadirPoint.x, (float)zenithNadirPoint.y, 100f);
            // For example a lift excess of 0.1, a field of view of 60 and full info fade give 300
            // * 0.1 / 60 * 1 = 0.5.
            _sprite.alpha = 300f * (float)_skyViewer.RotationLiftExcess()/_skyViewer.UniversalFieldOfView * InfoState.infoFade;
        }
        // When hidden, the sprite keeps its last rotation, position and alpha.
        _sprite.SetActive(isInFrame);            
    }
}

public static class CameraExtensions
{
    public static Vector2 ScreenToScreenCenteredPoint(this Camera camera, Vector2 position)
    {
        var result = position;
        // Subtracting half the pixel size puts the origin at the camera's middle: on 1920x1080,
        // (960, 540) becomes (0, 0).
        result.x -= camera.pixelWidth * 0.5f;
        result.y -= camera.pixelHeight * 0.5f;
        return result;
    }
    
    public static Vector2 ScreenCenteredToScreenPoint(this Camera camera, Vector2 position)
    {
        // This is the inverse, moving the origin back to the bottom-left corner.
        var result = position;
        result.x += camera.pixelWidth * 0.5f;
        result.y += camera.pixelHeight * 0.5f;
        return result;
    }
    
    public static Vector3 ScreenToScreenCenteredPoint(this Camera camera, Vector3 position)
    {
        var result = position;
        // The Vector3 overload shifts only x and y and leaves z as it is.
        result.x -= camera.pixelWidth * 0.5f;
        result.y -= camera.pixelHeight * 0.5f;
        return result;
    }

    public static Vector3 ScreenCenteredToScreenPoint(this Camera camera, Vector3 position)
    {
        var result = position;
        result.x += camera.pixelWidth * 0.5f;
        result.y += camera.pixelHeight * 0.5f;
        return result;
    }

    public static Vector3 ScreenCenteredViewPortToScreenPoint(this Camera camera, Vector3 p)
    {
        // Maps -1..1 onto corner-origin pixels: x = 0 gives 960 on a 1920-pixel camera and x = -1
        // gives 0, while z is untouched.
        p.x = (p.x + 1) * 0.5f * (float)camera.pixelWidth;
        p.y = (p.y + 1) * 0.5f * (float)camera.pixelHeight;
        return p;
    }
    
    public static Vector3 WorldToScreenCenteredPoint(this Camera camera, Vector3 position)
    {
        // Unity's result keeps depth in z, and the shift changes only x and y.
        var result = camera.WorldToScreenPoint(position);
        result = camera.ScreenToScreenCenteredPoint(result);
        return result;
    }

    public static Vector3 ScreenCenteredToWorldPoint(this Camera camera, Vector3 position)
    {
        // Centered input is shifted back to corner pixels first because ScreenToWorldPoint expects
        // them, with z read as distance from the camera.
        var result = camera.ScreenCenteredToScreenPoint(position);
        result = camera.ScreenToWorldPoint(result);
        return result;
    }

    public static Vector3 ViewportToScreenCenteredPoint(this Camera camera, Vector3 position)
    {
        // Viewport (0.5, 0.5) lands on (0, 0) after the shift.
        var result = camera.ViewportToScreenPoint(position);
        result = camera.ScreenToScreenCenteredPoint(result);
        return result;
    }

    public static Vector3 ScreenCenteredToViewportPoint(this Camera camera, Vector3 position)
    {
        // The shift back to corner pixels must come first, since ScreenToViewportPoint works from
        // corner-origin coordinates.
        var result = camera.ScreenCenteredToScreenPoint(position);
        result = camera.ScreenToViewportPoint(result);
        return result;
    }
}
