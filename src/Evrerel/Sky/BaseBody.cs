/*
 * Manages a set of named surface child objects for one solar object. Init creates the main
 * surfaces and subscribes to style changes. Each Update advances the opacity fade, rebuilds the
 * projection matrix and passes it to every surface, and launches the pending surface action queue
 * once all surfaces report ready. Setting SurfaceMode turns a mode name into a surface list,
 * queues close actions for surfaces outside it and open actions for those in it, then arms the
 * queue. SurfaceActionFinished raises OnSurfaceChanged and, in base mode, destroys each surface
 * that was closed. Init must run before Update, because the surface map and queue are created
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky {
    public abstract class BaseBody : MonoBehaviour {
        public SolarObject solarObject;
        public string[] surfaceNames;
        public string[] mainSurfaceNames;

        /// <summary>
        /// Maps each surface name to its instantiated component. It is created in Init, so members
        /// that read it fail before Init, and HasSurface treats a key mapped to null as absent.
        /// </summary>
        protected Dictionary<string, BaseSurface> surfaces;

        protected bool _isVisible;

        /// <summary>
        /// Rebuilt each frame by CalculateMatrix and handed to every surface; it keeps its last
        /// value (identity at first) while high-quality projection is off.
        /// </summary>
        protected Matrix4x4 mvp1 = Matrix4x4.identity;

        AnimatedFloat animatedOpacity = new AnimatedFloat();
        private float _opacity;

        private Color _mainColor;

        private SurfaceActionQueue actionQueue;
        private string _surfaceMode;
        private bool _baseModeOn;
        /// <summary>
        /// Set by SurfaceMode; Update launches the queue on the first frame IsReady is true and
        /// then clears it.
        /// </summary>
        private bool queueWaitsToLaunch;

        /// <summary>
        /// Local offset added to the eye position when the matrix is built; Init sets it to a
        /// quarter unit up for stationary orbits.
        /// </summary>
        public Vector3 shift = Vector3.zero;

        /// <summary>
        /// Static hook raised with the body and surface name each time a queued surface action
        /// finishes.
        /// </summary>
        public static Action<BaseBody, string> OnSurfaceChanged;

        public virtual void Init(SolarObject solarObject) {
            actionQueue = new SurfaceActionQueue(this);
            this.solarObject = solarObject;
            surfaces = new Dictionary<string, BaseSurface>();

            // Runs before any surface exists so _mainColor is already set when AddSurface copies
            // it to each new surface.
            ColorModeChanged();

            // With no explicit main surfaces, all surfaceNames are treated as main and created
            // active.
            if (mainSurfaceNames == null || mainSurfaceNames.Length == 0)
                mainSurfaceNames = surfaceNames;

            foreach (string name in mainSurfaceNames)
                AddSurface(name, true);

            VisualState.OnStyleChanged += ColorModeChanged;
            if (solarObject.baseObject.OrbitByJD(TimeManager.Instance.JD).orbitType == SolarOrbit.OrbitType.Stationary)
                shift = Vector3.up * 0.25f;
        }

        protected virtual void Start() {
        }

        public void UpdateSolarObject(SolarObject solarObj) {
            solarObject = solarObj;
            foreach (var surface in surfaces.Values)
                surface.solarObject = solarObj;
        }

        protected virtual void Update() {
            TimeLogger.Instance.Start("BaseBody", 300L);
            if (animatedOpacity.Processing) Opacity = animatedOpacity.Update(Time.deltaTime);
            UpdateTransformation();
            // Waiting for IsReady keeps queued actions from running before surfaces added by
            // SurfaceMode are ready.
            if (queueWaitsToLaunch && IsReady) {
                actionQueue.Launch();
                queueWaitsToLaunch = false;
            }
            TimeLogger.Instance.Stop("BaseBody");
        }

        public virtual void UpdateTransformation() {
            UpdateScale();
            // The offset is rotated into the body's orientation and scaled by the length of the
            // local scale vector; for example, shift (0, 0.25, 0) with scale (1, 1, 1) gives about
            // 0.433 along the rotated up axis.
            BaseBody.CalculateMatrix(ref mvp1, solarObject, transform, transform.rotation * shift * transform.localScale.magnitude);
            foreach (var surface in surfaces.Values)
                surface.UpdateTransformation(mvp1);
        }

        void OnEnable() {
            if (solarObject != null)
                UpdateTransformation();
        }
        void OnDisable() {
        }

        /// <summary>
        /// Changes m1 only when high-quality projection is on, and otherwise leaves it as it was.
        /// The eye handed to UpdateMatrix is the viewer position minus the object's offset from
        /// this transform, plus shift. Near and far planes come from GetLocalNearFar at the current
        /// JD, optionally counting neighbouring objects.
        /// </summary>
        public static void CalculateMatrix(ref Matrix4x4 m1, SolarObject obj, Transform tr, Vector3D shift, bool withNeighbors = true) {
            if (SkyCoreBase.ProjectionHighQuality) {
                double near, far;
                Vector3D solarPosition = obj.position - tr.position;
                obj.GetLocalNearFar(TimeManager.Instance.JD, SkyCoreBase.Viewer, out near, out far, withNeighbors);
                SkyCoreBase.UpdateMatrix(ref m1, SkyCoreBase.Viewer.Position - solarPosition + shift, tr.localToWorldMatrix, near, far);
            }
        }

        protected virtual void UpdateScale() {
        }

        public virtual void UnloadResources() {
            foreach (var surface in surfaces.Values)
                surface.UnloadResources();
        }

        public virtual void LoadResources() {
            foreach (var surface in surfaces.Values)
                surface.LoadResources();
        }

        /// <summary>
        /// True when every surface is ready, which includes the case of having no surfaces.
        /// </summary>
        public virtual bool IsReady 
        { 
            get
            { 
                foreach (var surface in surfaces.Values)
                    if (!surface.IsReady)
                        return false;
                return true;
            }
        }

        public virtual bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
            }
        }

        /// <summary>
        /// Reads true unless the animated value is exactly 0, so a fade-out in progress still reads
        /// true. Setting it retargets a running animation to 1 or 0. Otherwise it starts a
        /// nonlinear one from the current Opacity, lasting 0.05 while InfoState.IsAnimating and 0.5
        /// otherwise.
        /// </summary>
        public virtual bool OpacityState {
            get { return animatedOpacity.Current != 0; }
            set {
                float valTo = value ? 1 : 0;
                if (animatedOpacity.Processing) {
                    animatedOpacity.target = valTo;
                } else {
                    animatedOpacity.StartAnimation(valTo, Opacity, Curve.NonLinear, InfoState.IsAnimating ? 0.05f : 0.5f);
                }
            }
        }

        public float Opacity
        {
            get {
                return _opacity;
            }
            protected set
            {
                // Pushes the value to the surfaces only when it actually changes.
                if (_opacity != value)
                {
                    _opacity = value;
                    foreach (var surface in surfaces.Values)
                    {
                        surface.opacity = _opacity;
                    }
                }
            }
        }
        private void ColorModeChanged() {
            // Looks up a per-object color key, falls back to the default key, and pushes the
            // result to every existing surface.
            _mainColor = VisualState.GetColorByKey("objectColor" + solarObject.name, "objectColorDefault");
            foreach (var surface in surfaces.Values)
                surface.mainColor = _mainColor;
        }

        void OnDestroy() {
                VisualState.OnStyleChanged -= ColorModeChanged;
        }

        public bool HasSurface(string surfaceName) {
            return surfaces.ContainsKey(surfaceName) && surfaces[surfaceName] != null;
        }

        public BaseSurface GetSurface(string surfaceName) {
            // The dictionary indexer throws for an unknown name, so callers check HasSurface
            // first.
            return surfaces[surfaceName];
        }

        public bool SurfaceEnabled(string surfaceName) {
            // Same lookup as GetSurface, so it throws for an unknown name.
            return surfaces[surfaceName].gameObject.activeSelf;
        }

        public bool IsMainSurface(string surfaceName) {
            // "Interior" counts as a main surface even when it is not listed.
            return mainSurfaceNames.Contains(surfaceName) || surfaceName == "Interior";
        }

        /// <summary>
        /// Instantiates the prefab under this transform with zero position, unit scale and identity
        /// rotation, so the surface follows the body's transform.
        /// </summary>
        public void AddSurface(string surfaceName, bool active) {
            GameObject obj = SurfaceLoader.Instance.GetSurfacePrefab(surfaceName);

            GameObject surfaceObject = Instantiate(obj);
            surfaceObject.transform.parent = transform;
            surfaceObject.transform.localPosition = Vector3.zero;
            surfaceObject.transform.localScale = Vector3.one;
            surfaceObject.transform.localRotation = Quaternion.identity;
            BaseSurface surface = surfaceObject.GetComponent<BaseSurface>();
            surface.Init(solarObject);
            surfaces[surfaceName] = surface;
            surfaces[surfaceName].gameObject.SetActive(active);
            surface.mainColor = _mainColor;
        }

        public void RemoveSurface(string surfaceName) {
            Debug.Log("Remove surface " + surfaceName);
            BaseSurface surface = surfaces[surfaceName];
            surfaces.Remove(surfaceName);
            Destroy(surface.gameObject);
        }

        /// <summary>
        /// Creates the surface inactive if it is missing. With immediate it opens at once;
        /// otherwise an open action waits in the queue until it is launched.
        /// </summary>
        public void EnableSurface(string surfaceName, bool immediate) {

            if (!HasSurface(surfaceName))
                AddSurface(surfaceName, false);

            if (immediate) {
                surfaces[surfaceName].Launch(true);
            } else {
                actionQueue.Enqueue(new SurfaceAction(surfaceName, true));
            }
        }

        /// <summary>
        /// Does nothing for a surface that does not exist.
        /// </summary>
        public void DisableSurface(string surfaceName, bool immediate) {

            if (!HasSurface(surfaceName))
                return;

            if (immediate) {
                surfaces[surfaceName].Launch(false);
            } else {
                actionQueue.Enqueue(new SurfaceAction(surfaceName, false));
            }
        }

        public string SurfaceMode {
            get { return _surfaceMode; }
            set {
                Debug.Log("Turn Mode " + value + " for " + solarObject.name);
                _surfaceMode = value;

                actionQueue.UpdatePriority();

                String mode = value;
                // The empty string marks base mode, in which finished close actions remove their
                // surfaces. Any mode name without a configured list, including the empty one,
                // falls back to the "BaseMode" list.
                _baseModeOn = (mode == string.Empty);
                if (!SurfaceLoader.Instance.surfaceModes.ContainsKey(mode))
                    mode = "BaseMode";


                List<string> modes = SurfaceLoader.Instance.surfaceModes[mode];
                List<string> surfaceList = new List<string>();
                for (int i = 0; i < modes.Count; i++) {
                    // "Main" expands to this body's main surface names; for example, modes
                    // ["Main", "Orbit"] with main ["Globe"] give ["Globe", "Orbit"].
                    if (modes[i] == "Main") {
                        foreach (var msn in mainSurfaceNames)
                            surfaceList.Add(msn);
                    } else {
                        surfaceList.Add(modes[i]);
                    }
                }

                // With immediate false, DisableSurface only enqueues, so the map is not changed
                // while its keys are enumerated.
                foreach (string surfaceName in surfaces.Keys) {
                    if (!surfaceList.Contains(surfaceName)) {
                        DisableSurface(surfaceName, false);
                    }
                }
                
                // EnableSurface can add entries to the map, so this runs after the Keys loop
                // rather than inside it.
                foreach (var item in surfaceList) {
                    EnableSurface(item, false);
                }

                // Nothing runs here; Update launches the queue once IsReady.
                actionQueue.Optimize(0);
                queueWaitsToLaunch = true;

                Debug.Log("Surface mode changed: " + actionQueue.Description);

            }
        }

        public void SurfaceActionFinished(SurfaceAction surfaceAction) {
            if (OnSurfaceChanged != null)
                OnSurfaceChanged(this, surfaceAction.SurfaceName);

            // In base mode a closed surface is destroyed and dropped from the map, so a later mode
            // recreates it through AddSurface.
            if (_baseModeOn && !surfaceAction.Open)
                RemoveSurface(surfaceAction.SurfaceName);
        }
    }
}
