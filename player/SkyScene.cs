/*
 * Builds the "Sky" scene's object tree in code and does nothing for any other scene name. Empty
 * containers and prefab instances come first, then components are added to them, and last the
 * interface prefab and the selection object are instantiated and wired by hand to the cameras and
 * scripts made earlier. The name and type lookups depend on this order:
 * GameObject.Find("Interface") and the GetComponentInChildren calls only find what has already
 * been instantiated above them.
 */
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The "Sky" scene: its objects, by the names the program finds them with, then the program's
    /// scripts on them. Every object exists before the first script wakes; scripts wake in the
    /// order of the list (one line each), and all of them start in the next frame.
    /// </summary>
    public static class SkyScene
    {
        public static void Build(string sceneName)
        {
            // Any other name leaves the scene untouched, so the method can be called for every
            // loaded scene.
            if (sceneName != "Sky")
            {
                return;
            }

            GameObject sky = new GameObject("Sky");
            GameObject solar = Child(sky, "Solar");
            GameObject constellations = Child(sky, "Constellations");
            GameObject deepSpaceObjects = Child(sky, "DeepSpaceObjects");
            // Instances are parented with worldPositionStays false, so each keeps its prefab-local
            // transform under the "Sky" root, as Child does for the empty containers.
            GameObject gala = FromView("Prefabs/Sky/Gala", "Gala");
            gala.transform.SetParent(sky.transform, false);
            FromView("Prefabs/Sky/Meteors", "Meteors").transform.SetParent(sky.transform, false);
            FromView("Prefabs/Sky/Stars", "Stars").transform.SetParent(sky.transform, false);
            GameObject trajectories = Child(sky, "Trajectories");
            GameObject satellites = Child(sky, "Satellites");
            GameObject starSurface = FromView("Prefabs/Sky/StarSurface", "StarSurface");
            starSurface.transform.SetParent(sky.transform, false);
            // The dome and the three cameras stay root objects rather than children of "Sky".
            GameObject skyDome = new GameObject("Sky Dome");
            GameObject observerCamera = new GameObject("ObserverCamera");
            GameObject realityCamera = new GameObject("RealityCamera");
            GameObject horizonMaskCamera = new GameObject("HorizonMaskCamera");

            skyDome.AddComponent<TOD_Sky>();
            // The far clip plane is pushed far out so that distant sky objects are not cut off at
            // the camera's default far plane.
            observerCamera.AddComponent<Camera>().farClipPlane = 1e9f;
            realityCamera.AddComponent<Camera>();
            horizonMaskCamera.AddComponent<Camera>();
            observerCamera.AddComponent<SkyViewerScript>();
            observerCamera.AddComponent<Evrerel.StarWalk.StarSpotterSwitcher>();
            solar.AddComponent<Evrerel.StarWalk.SolarScript>();
            constellations.AddComponent<Evrerel.StarWalk.ConstellationsScript>();
            // The field is assigned after AddComponent has returned, and AddComponent wakes the
            // script at once, so the script can rely on it in Start but not in Awake; it is null
            // if the StarSurface prefab lacks that component.
            observerCamera.AddComponent<Evrerel.StarWalk.InfoCameraScript>().starSurface = starSurface.GetComponent<Evrerel.Sky.StarSurface>();
            sky.AddComponent<Evrerel.StarWalk.CaptionsScript>();
            deepSpaceObjects.AddComponent<Evrerel.StarWalk.DSOScript>();
            // The satellite prefab is loaded from Resources and assigned the same way, after the
            // script has woken.
            satellites.AddComponent<Evrerel.StarWalk.SatellitesScript>().satellitePrefab = Resources.Load<GameObject>("Prefabs/Solar/Satellite");
            observerCamera.AddComponent<UnityStandardAssets.ImageEffects.FastBlurOptimized>();
            observerCamera.AddComponent<Evrerel.StarWalk.SkyBlendManager>();
            // The reality plane is a child of the reality camera and is given that camera's Camera
            // component.
            Child(realityCamera, "RealityPlane").AddComponent<Evrerel.StarWalk.RealityPlane>().realityCamera = realityCamera.GetComponent<Camera>();
            // The ecliptic and horizon lines are left at the root, not under "Sky".
            FromView("Prefabs/Sky/EclipticLine", "EclipticLine");
            FromView("Prefabs/Sky/HorizonLine", "HorizonLine");
            new GameObject("Audio").AddComponent<Audio>();

            // The UI last: its root "Interface" comes from its view.
            FromView("Prefabs/Interface/Interface", "Interface");
            // Find succeeds only because the interface was instantiated on the line before and
            // renamed "Interface".
            FromView("Prefabs/Interface/Buttons/SpotterButton", "SpotterButton").transform.SetParent(GameObject.Find("Interface").transform, false);

            // The selection and its mark on the UI's camera, with the scene's scripts it reads.
            GameObject ui = GameObject.Find("Interface");
            var selection = FromView("Prefabs/Sky/Selection", "Selection").GetComponent<Evrerel.StarWalk.SelectionScript>();
            selection.transform.SetParent(ui.transform, false);
            selection.observerCamera = observerCamera.GetComponent<Camera>();
            selection.starCamera = observerCamera.GetComponent<Camera>();
            selection.hudCamera = ui.GetComponent<Camera>();
            selection.skyViewer = observerCamera.GetComponent<SkyViewerScript>();
            selection.solarScript = solar.GetComponent<Evrerel.StarWalk.SolarScript>();
            selection.constellationScript = constellations.GetComponent<Evrerel.StarWalk.ConstellationsScript>();
            // The true argument also searches inactive children, so the scripts inside the Meteors
            // and Stars instances are found even when those objects start inactive.
            selection.meteorsScript = sky.GetComponentInChildren<Evrerel.StarWalk.MeteorsScript>(true);
            selection.satellitesScript = sky.GetComponentInChildren<Evrerel.StarWalk.SatellitesScript>(true);
            selection.starsScript = sky.GetComponentInChildren<Evrerel.Sky.StarsScript>(true);
            selection.interfaceScript = ui.GetComponent<Evrerel.StarWalk.InterfaceScript>();
            selection.captionsScript = sky.GetComponent<Evrerel.StarWalk.CaptionsScript>();
            selection.dsoScript = deepSpaceObjects.GetComponent<Evrerel.StarWalk.DSOScript>();
            // The PanelManager is searched among the interface's children, inactive ones included.
            selection.GetComponent<Evrerel.StarWalk.SelectionMarkScript>().panelManager = ui.GetComponentInChildren<Evrerel.Interface.PanelManager>(true);
        }

        /// <summary>
        /// Creates an empty object at the parent's local origin.
        /// </summary>
        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // A root object made from a view (prefab) under assets/Resources, named as in the scene.
        static GameObject FromView(string path, string name)
        {
            // The path is relative to a Resources folder and has no extension; the cast requires
            // the loaded asset to be a GameObject prefab.
            GameObject go = (GameObject)Object.Instantiate(Resources.Load(path));
            go.name = name;
            return go;
        }
    }
}
