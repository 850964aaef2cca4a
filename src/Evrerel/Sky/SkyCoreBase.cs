using System;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    /// <summary>
    /// The sky scene's services, set by its scripts as they wake: the viewer (the observer's
    /// camera), the navigator (the observer) and the selection.
    /// </summary>
    public static partial class SkyCoreBase
    {
        public static IViewer Viewer;
        public static INavigator Navigator;
        public static ISelection Selection;

        /// <summary>
        /// A planet's missions surface turning on and off; the app fills and clears its missions.
        /// </summary>
        public static Action<BaseSurface> SurfaceEnabled = delegate { };
        public static Action<BaseSurface> SurfaceDisabled = delegate { };

        /// <summary>
        /// Objects near the camera get a projection of their own depth range (UpdateMatrix).
        /// </summary>
        public static bool ProjectionHighQuality = true;

        public static Vector3D NavigatorPosition
        {
            get { return Navigator.Position(TimeManager.Instance.JD); }
        }

        public static Vector3D NavigatorCenter
        {
            get { return Navigator.Center(TimeManager.Instance.JD); }
        }

        public static SkyObject SelectedObject
        {
            get { return Selection == null ? null : Selection.SelectedObject; }
        }

        /// <summary>
        /// Selected or shown in the info screen.
        /// </summary>
        public static bool IsBusy(SkyObject obj)
        {
            return obj != null && (obj == SelectedObject || obj == InfoState.skyObject);
        }

        /// <summary>
        /// The projection of a body's own depth range: the camera at cameraPosition from the body's
        /// origin, looking along the viewer's rotation, sees depths from near to near + farmnear.
        /// </summary>
        public static void UpdateMatrix(ref Matrix4x4 m, Vector3D cameraPosition, Matrix4x4 localToWorld, double near, double farmnear)
        {
            var view = Matrix4x4.TRS(Vector3.zero, (Quaternion)Viewer.Rotation, Vector3.one).inverse
                * Matrix4x4.TRS(-(Vector3)cameraPosition, Quaternion.identity, Vector3.one);
            var projection = Matrix4x4.Perspective(Viewer.FieldOfView, Screen.width / (float)Screen.height, (float)near, (float)(near + farmnear));
            m = projection * view * localToWorld;
        }
    }
}
