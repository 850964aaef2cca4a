using UnityEngine;
using UnityEngine.SceneManagement;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
    /// <summary>
    /// The sky scene's services as the app reads them. The navigator exists from the start; the
    /// scene's scripts set their slots as they wake, and the selection is the scene's ISelection.
    /// </summary>
    public static partial class SkyCore
    {
        public static Navigator navigator = new Navigator();
        public static SkyViewerScript skyViewer;
        public static SolarScript solar;
        public static StarSpotterSwitcher spotterSwitcher;

        public static ISelection selection
        {
            get
            {
                // The selection of a scene since unloaded is looked up again in the new one.
                if (SkyCoreBase.Selection == null || SkyCoreBase.Selection is Object && (Object)SkyCoreBase.Selection == null)
                    SkyCoreBase.Selection = FindInScene<ISelection>();
                return SkyCoreBase.Selection;
            }
            set { SkyCoreBase.Selection = value; }
        }

        public static Objects objects
        {
            get { return Objects.Instance; }
        }

        public static Vector3D NavigatorPosition
        {
            get { return SkyCoreBase.NavigatorPosition; }
        }

        public static double NowJD
        {
            get { return TimeManager.Instance.NowJD; }
        }

        public static bool ProjectionHighQuality
        {
            get { return SkyCoreBase.ProjectionHighQuality; }
        }

        public static bool IsBusy(SkyObject obj)
        {
            return SkyCoreBase.IsBusy(obj);
        }

        public static void UpdateMatrix(ref Matrix4x4 m, Vector3D cameraPosition, Matrix4x4 localToWorld, double near, double farmnear)
        {
            SkyCoreBase.UpdateMatrix(ref m, cameraPosition, localToWorld, near, farmnear);
        }

        /// <summary>
        /// Back to the present, running at the real rate.
        /// </summary>
        public static void SetTimeIsNow()
        {
            StarWalkTimeManager.Instance.NowMode = true;
        }

        static T FindInScene<T>() where T : class
        {
            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                var found = root.GetComponentInChildren<T>(true);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
