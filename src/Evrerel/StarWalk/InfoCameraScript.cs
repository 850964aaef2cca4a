/*
 * Drives the close-up "info" camera that flies from the ordinary sky view to an object, orbits it,
 * and flies back out. Show saves the current object as the previous one and snapshots the sky
 * viewer's position, scale and rotation. It then sets up the ObjectViewer for the object's type
 * and starts a sky-viewer flight whose progress callback runs FlyToObject and the scene fades.
 * Once that flight completes, info mode is on: Update copies the ObjectViewer's rotation, distance
 * and field of view into the sky viewer every frame, and LateUpdate advances the viewer from user
 * input. Hide resets the viewer and runs ZoomOut, which replays FlyToObject with reversed progress
 * and clears the shown object at the end.
 */
using System;
using Evrerel.MathLib;
using Evrerel.Sky;
using UnityEngine;

namespace Evrerel.StarWalk
{
    public static partial class SkyCore
    {
        /// <summary>
        /// Set to the live instance in Awake, so it is available to other scripts before any Start
        /// runs.
        /// </summary>
        public static InfoCameraScript infoCamera;
    }

    public class InfoCameraScript : MonoBehaviour
    {
        /// <summary>
        /// Holds the orbit state: base and user rotation, camera distance, field of view and
        /// collider radius. Every object-specific setting is written here first and copied to the
        /// sky viewer afterwards.
        /// </summary>
        private ObjectViewer viewer = new ObjectViewer();

        private SkyViewerScript skyViewer;
        private Evrerel.Sky.ISelection selection;
        private ConstellationsScript constelations;
        private TOD_Sky todSky;
        private GalaScript galaScript;
        public StarSurface starSurface;

        /// <summary>
        /// Scene object that belongs to the shown object. For stars it is always the reused
        /// starSurface. It can be null for types GetGameObject does not map.
        /// </summary>
        private GameObject infoObject;

        /// <summary>
        /// Sky viewer scale saved by Show; ZoomOut flies back to it, and FlyToObject derives the
        /// starting field of view from it.
        /// </summary>
        private float lastScale;

        public GameObject InfoObject
        {
            get { return infoObject; }
        }

        /// <summary>
        /// Angular radius given to the shown star's surface mesh; it sets both the star's collider
        /// radius and its base field of view.
        /// </summary>
        private double fakeStarSize = 0.001; //rad

        /// <summary>
        /// When running, Update writes its value into viewer.CameraDistance each frame, so the
        /// distance change started by ResetDistance is eased in.
        /// </summary>
        private AnimatedDouble animatedDistance = new AnimatedDouble();

        /// <summary>
        /// Sky viewer position and rotation saved by Show: the start point for the object-to-object
        /// flight and the constellation slerp.
        /// </summary>
        private Vector3D lastPos = Vector3D.zero;
        private QuaternionD lastRotation = QuaternionD.identity;

        public Action infoCameraUserAction;
        public Action infoCameraZoomedOut;
        public Action infoCameraZoomedIn;

        /// <summary>
        /// In degrees of viewer.baseFov. At or above this value the galaxy stays fully visible and
        /// stars keep at least 0.6 of their fade.
        /// </summary>
        private const double GalaHidingThreshold = 15.0;

        void Awake()
        {
            SkyCore.infoCamera = this;
        }

        void Start()
        {
            skyViewer = SkyCore.skyViewer;
            selection = SkyCore.selection;

            // Scene lookups by fixed hierarchy path; renaming or moving these objects in the scene
            // makes GetComponent fail here.
            constelations = GameObject.Find("Constellations").GetComponent<ConstellationsScript>();
            todSky = GameObject.Find("/Sky Dome").GetComponent<TOD_Sky>();
            galaScript = GameObject.Find("/Sky/Gala").GetComponent<GalaScript>();

            // Changing the info object while zoomed in: a direct move from a child solar object to
            // its parent first turns the viewer from the child toward the parent, and only then
            // calls Show. Any other change calls Show at once.
            InfoProvider.OnChangeInfoObject = delegate(IInfoObject i)
            {
                var nextSolarObject = i as SolarObject;
                var prevSolarObject = InfoState.skyObject as SolarObject;

                var needAnimation = nextSolarObject != null && prevSolarObject != null &&
                                    prevSolarObject.baseObject.Parent(TimeManager.Instance.JD) ==
                                    nextSolarObject.baseObject;

                if (needAnimation)
                {
                    // Set before the turn so that a mode change arriving meanwhile skips its own
                    // zoom reset (see the last branch of OnInfoModeChanged).
                    InfoState.IsAnimating = true;

                    var q = QuaternionD.LookRotation(
                        (nextSolarObject.position - prevSolarObject.position).normalized,
                        skyViewer.Up);

                    viewer.AnimatedRotationAndZoom(q, 1, viewer.CalcTime(q, 1), delegate
                    {
                        Show(i as SkyObject);
                    });
                }
                else
                {
                    Show(i as SkyObject);
                }
            };

            // Adjusts the viewer after an info sub-mode switch. Only solar objects get distance
            // and rotation changes, but the UserTan minimum is set for every object.
            InfoProvider.OnInfoModeChanged += delegate(string infoMode)
            {
                var solarObject = InfoState.skyObject as SolarObject;

                //NOTE: a little hack, but effective
                if (solarObject == null ||
                    solarObject.baseObject.OrbitByJD(TimeManager.Instance.JD).orbitType !=
                    SolarOrbit.OrbitType.Stationary)
                {
                    viewer.Axis = null;
                }

                if (solarObject != null)
                {
                    if (infoMode != null && infoMode != "Missions")
                    {
                        // A null mode or "Missions" keeps the current distance. Any other mode
                        // eases back to the distance that fits the collider radius on screen.
                        ResetDistance();
                    }

                    if (infoMode == "Interior")
                    {
                        // Interior view: starts from the object's own rotation, tilts it 40
                        // degrees about its right axis, then turns it 20 degrees about its up
                        // axis.
                        var q = InfoObjectRotation();
                        q = QuaternionD.AngleAxis(20 * MathEx.deg2rad, q * Vector3D.up) *
                            QuaternionD.AngleAxis(-40 * MathEx.deg2rad, q * Vector3D.right) * q;

                        viewer.AnimatedRotationAndZoom(q, 1, viewer.CalcTime(q), null);
                    }
                    else if (infoMode == "Atlas")
                    {
                        //center globe
                        var q = solarObject.baseObject.GetLocalRotation(TimeManager.Instance.JD);


                        viewer.AnimatedRotationAndZoom(q, 1, viewer.CalcTime(q, 1), null);
                        viewer.Axis = q * Vector3D.up;
                        viewer.MinCameraLift = null;  
                    }
                    else if (!InfoState.IsAnimating)
                    {
                        // Other modes only zoom UserTan back to 1, and only when no flight is
                        // running, so an animation already in progress is not interrupted.
                        viewer.AnimatedZoom(1, viewer.CalcTime(1), null);
                    }
                }

                // The lowest allowed UserTan is ten times smaller in Atlas mode (0.025) than in
                // every other mode (0.25).
                viewer.MinUserTan = (infoMode == "Atlas") ? 0.025 : 0.25;
            };

            InfoProvider.OnSelectObject = delegate(IInfoObject i)
            {
                OnSelectObject(i as SolarObject);
            };
        }

        void Update()
        {
            // Loading the star surface ahead of time is optional and depends on a feature flag.
            if (FeatureAvailability.SupportPreloadSelectedObject)
            {
                PreloadSelectedStar();
            }

            // While ResetDistance's animation runs, it overrides any other change to
            // CameraDistance for that frame.
            if(animatedDistance.Processing)
            {
                viewer.CameraDistance = animatedDistance.Update(Time.deltaTime);
            }

            // Runs every frame; ApplyViewer itself returns early outside info mode or while the
            // sky viewer is animating.
            ApplyViewer(InfoState.skyObject);
        }

        /// <summary>
        /// Keeps the star surface's resources loaded only while a star is selected. Each call does
        /// at most one load or unload, and only when the state needs to change.
        /// </summary>
        void PreloadSelectedStar()
        {
            var selectedObject = selection.SelectedObject;
            var starSelected = selectedObject != null && selectedObject.type == SkyObjectType.Star;
            if (starSelected && !starSurface.IsReady)
                starSurface.LoadResources();
            if (!starSelected && starSurface.IsReady)
                starSurface.UnloadResources();
        }

        void LateUpdate()
        {
            // The viewer takes input and updates only once the fly-in has finished, so it never
            // competes with a sky-viewer animation.
            if (InfoState.isInfoMode && !skyViewer.IsAnimating)
            {
                viewer.Update();
            }
        }

        /// <summary>
        /// Maps an object type to its scene object by hierarchy path plus the object's tag. A star
        /// instead reuses the single starSurface, resets its size to 0 and positions it. Types that
        /// are not listed return null.
        /// </summary>
        GameObject GetGameObject(SkyObject obj)
        {
            if (obj.type == SkyObjectType.Planet || obj.type == SkyObjectType.Mission ||
                obj.type == SkyObjectType.Asteroid || obj.type == SkyObjectType.Comet || obj.type == SkyObjectType.Dwarf)
                return GameObject.Find("/Sky/Solar/" + obj.tag);
            if (obj.type == SkyObjectType.UFO)
            {
                Debug.Log("Get UFO: /Sky/" + obj.tag);
                return GameObject.Find("/Sky/" + obj.tag);
            }

            if (obj.type == SkyObjectType.Constellation)
                return GameObject.Find("/Sky/Constellations/" + obj.tag);

            if (obj.type == SkyObjectType.DeepSpace)
                return GameObject.Find("/Sky/DeepSpaceObjects/" + obj.tag);

            if (obj.type == SkyObjectType.Star)
            {
                starSurface.skyObject = obj;
                starSurface.color = (obj as Star).color;
                starSurface.Size = 0;
                starSurface.gameObject.SetActive(true);
                SetInfoStar();
                return starSurface.gameObject;
            }

            return null;
        }

        /// <summary>
        /// Point the camera orbits around. For a constellation it is the star graph's rotation
        /// center offset by the navigator position, or the object's own position when there is no
        /// graph. Deep-space objects and stars use their scene object's position, so infoObject
        /// must already be set.
        /// </summary>
        Vector3D RotationCenter(SkyObject obj)
        {
            if (obj.type == SkyObjectType.Constellation)
            {
                var stargraph = constelations.ConstellationStarGraph(obj as Constellation);
                if (stargraph == null)
                {
                    return obj.position;
                }

                return stargraph.rotationCenter + SkyCore.navigator.Position();
            }

            if (obj.type == SkyObjectType.DeepSpace || obj.type == SkyObjectType.Star)
            {
                return infoObject.transform.position;
            }
            return obj.position;
        }

        /// <summary>
        /// Distance at which a sphere of the given radius, enlarged by gap, fills half the field of
        /// view. Example: radius 1, gap 2, fov 90 gives tan(45°) = 1 and a distance of 2.
        /// </summary>
        static double SolarCameraDistance(double radius, double baseFov, double gap)
        {
            return radius * gap / Math.Tan(baseFov / 2 * MathEx.deg2rad);
        }

        /// <summary>
        /// Resets the viewer and then sets its base rotation, field of view, distance and collider
        /// radius by object type. Show calls it after GetGameObject, because the constellation and
        /// deep-space branches read infoObject's rotation.
        /// </summary>
        void InitViewer(SkyObject obj)
        {
            viewer.StopAnimation();
            viewer.Axis = null;

            viewer.UserTan = 1.0;
            viewer.MinUserTan = 0.25;
            viewer.MaxUserTan = 2.5;

            if (obj.type == SkyObjectType.Constellation)
            {
                viewer.baseRotation = (QuaternionD)infoObject.transform.rotation;

                viewer.baseFov = obj.TargetFov(SkyCore.navigator.Position(), TimeManager.Instance.JD);
                // The zoom limit depends on the constellation's field of view and is no longer the
                // default 2.5.
                viewer.MaxUserTan = ObjectViewer.MaxGoodTan(2.5, viewer.baseFov);
                
                viewer.CameraDistance = Vector3D.Distance(RotationCenter(obj), SkyCore.navigator.Position());

                var stargraph = constelations.ConstellationStarGraph(obj as Constellation);
                if (stargraph != null)
                    viewer.ColliderRadius = stargraph.rotationCenter.magnitude - Constellation.MagicDistance;
            }

            var objectGap = InfoState.InfoScreenGap;

            if (obj.type == SkyObjectType.Planet || obj.type == SkyObjectType.Mission ||
                obj.type == SkyObjectType.Asteroid || obj.type == SkyObjectType.Comet || obj.type == SkyObjectType.Dwarf)
            {
                var solarObj = obj as SolarObject;

                viewer.baseRotation = skyViewer.Rotation;
                viewer.ColliderRadius = solarObj.SurfaceRadiusAtMaximalZoom;

                // Moving bodies: the field of view follows the sky viewer, clamped to 3–45
                // degrees. The distance is whichever is larger: the fit-on-screen distance, or 1.5
                // times the distance to the previous object when that object is a child of this
                // one.
                if (solarObj.baseObject.OrbitByJD(TimeManager.Instance.JD).orbitType !=
                    SolarOrbit.OrbitType.Stationary)
                {
                    viewer.baseFov = MathEx.clamp(skyViewer.UniversalFieldOfView, 3.0, 45.0);


                    viewer.CameraDistance = Math.Max(
                        SolarCameraDistance(viewer.ColliderRadius, viewer.baseFov, objectGap),
                        MissionGap(InfoState.prevSkyObject));
                }
                else
                {
                    // Stationary-orbit objects sit at a fixed multiple of their radius. The field
                    // of view is then derived by inverting SolarCameraDistance, so the gap-scaled
                    // radius still fills half of it.
                    viewer.CameraDistance = BaseSurface.MagicMissionDistance*viewer.ColliderRadius;
                    viewer.baseFov = (Math.Atan2(objectGap*viewer.ColliderRadius, viewer.CameraDistance)*2)*
                                     MathEx.rad2deg;
                    // The orbit axis is locked to the direction of the object's ecliptic position,
                    // with at least 3 degrees of camera lift and a lower zoom limit.
                    viewer.Axis =
                        solarObj.baseObject.GetEclipticPosition(TimeManager.Instance.JD).normalized;
                    viewer.MinCameraLift = 3.0*MathEx.deg2rad;
                    viewer.MaxUserTan = 1.5;
                }
            }

            if (obj.type == SkyObjectType.UFO)
            {
                viewer.baseRotation = skyViewer.Rotation;
                viewer.baseFov = obj.TargetFov(SkyCore.navigator.Position(), TimeManager.Instance.JD);
                viewer.ColliderRadius = skyViewer.SurfaceRadius(obj);

                viewer.CameraDistance = Vector3D.Distance(RotationCenter(obj), SkyCore.navigator.Position());
            }

            if (obj.type == SkyObjectType.MeteorShower)
            {
                viewer.baseRotation = skyViewer.Rotation;
                viewer.baseFov = obj.TargetFov(SkyCore.navigator.Position(), TimeManager.Instance.JD);
            }

            if (obj.type == SkyObjectType.Satellite)
            {
                viewer.baseRotation = skyViewer.Rotation;
                viewer.baseFov = MathEx.clamp(skyViewer.UniversalFieldOfView, 0.5, 45.0);
                viewer.ColliderRadius = skyViewer.SurfaceRadius(obj);
                // Same formula as SolarCameraDistance, using the satellite's surface radius and a
                // field of view clamped to 0.5–45 degrees.
                viewer.CameraDistance = viewer.ColliderRadius * objectGap /
                                        Math.Tan(viewer.baseFov / 2 * MathEx.deg2rad);
            }

            if (obj.type == SkyObjectType.DeepSpace)
            {
                // The deep-space object's own rotation, expressed in the sky viewer's frame: its
                // inverse conjugated by the sky rotation. ApplyViewer later rotates the object
                // itself rather than moving the camera.
                viewer.baseRotation = QuaternionD.Inverse(skyViewer.Rotation)*
                                      QuaternionD.Inverse((QuaternionD)infoObject.transform.rotation)*
                                      skyViewer.Rotation;
                viewer.baseFov = obj.TargetFov(SkyCore.navigator.Position(), TimeManager.Instance.JD);
                viewer.CameraDistance = Vector3D.Distance(RotationCenter(obj), skyViewer.Position);

                // Collider radius is half the object's angular dimension in degrees, projected to
                // the camera distance. Example: dimension 2 at distance 100 gives tan(1°)·100 ≈
                // 1.75.
                viewer.ColliderRadius = Math.Tan((obj as DeepSpaceObject).dimension/2*MathEx.deg2rad)*
                                        viewer.CameraDistance;
            }

            if (obj.type == SkyObjectType.Star)
            {
                //the scale of star-mesh changes with distance so we must take this value into account
                viewer.baseRotation = QuaternionD.identity;
                // With gap 2 the field of view is 2·atan(0.002) rad ≈ 0.23 degrees. Distance is
                // fixed at 1 because the star surface is always drawn one unit from the camera.
                viewer.baseFov = Math.Atan(objectGap*fakeStarSize)*2*MathEx.rad2deg;
                viewer.CameraDistance = 1;
                viewer.ColliderRadius = fakeStarSize;
            }

            viewer.userRotation = QuaternionD.identity;

            viewer.baseSpeed = 0f;
            if (obj.type == SkyObjectType.Star)
            {
                // Only stars get an initial spin of 12 degrees. Every other object starts at rest.
                viewer.baseSpeed = 12*MathEx.deg2rad;
            }

            // Spin damping: constellations use 0.9 instead of 0.95.
            viewer.speedDecrease = 0.95;
            if (obj.type == SkyObjectType.Constellation)
            {
                viewer.speedDecrease = 0.9;
            }
        }

        /// <summary>
        /// Copies the viewer state into the sky viewer. Meteor showers take only the field of view.
        /// Deep-space objects and stars are turned in place in front of a fixed camera. Every other
        /// type moves the camera to the rotation center minus CameraDistance along the view
        /// direction.
        /// </summary>
        void ApplyViewer(SkyObject obj)
        {
            if (obj == null || !InfoState.isInfoMode || skyViewer.IsAnimating)
                return;

            skyViewer.UniversalFieldOfView = (float)viewer.FieldOfView;

            if (obj.type == SkyObjectType.MeteorShower)
            {
                return;
            }

            if (obj.type == SkyObjectType.DeepSpace)
            {
                // The inverse of the viewer rotation, conjugated by the sky rotation, is applied
                // to the object itself. This makes dragging look like orbiting while the camera
                // stays put.
                infoObject.GetComponent<DeepSpaceGameObject>().Rotate(skyViewer.Rotation*
                                                                      QuaternionD.Inverse(viewer.Rotation)*
                                                                      QuaternionD.Inverse(skyViewer.Rotation));
            }
            else if (obj.type == SkyObjectType.Star)
            {
                SetInfoStar();
            }
            else
            {
                Vector3D pos = RotationCenter(obj);

                // When the object was entered straight from the sky view, the base rotation is
                // aimed at the object from the navigator every frame.
                if (InfoState.prevSkyObject == null && obj.type != SkyObjectType.Constellation)
                {
                    viewer.baseRotation = QuaternionD.LookRotation(obj.GetDirection(SkyCore.navigator.Position()), SkyCore.navigator.Up());
                }

                Constellation selectedConstellation = InfoState.skyObject as Constellation;
                var stargraph = constelations.ConstellationStarGraph(selectedConstellation);
                if (stargraph != null)
                {
                    // For a constellation the star graph supplies the distance for the current
                    // viewing direction. This overrides CameraDistance every frame.
                    viewer.CameraDistance = stargraph.FunCameraDistance(skyViewer.Rotation*Vector3D.back);
                }

                skyViewer.Rotation = viewer.Rotation;
                skyViewer.Position = pos - skyViewer.Forward*viewer.CameraDistance;
            }
        }

        /// <summary>
        /// One step of the fly-in or fly-out. progress runs 0→1 on the way in and 1→0 on the way
        /// out, because ZoomOut passes 1 - progress. Meteor showers and deep-space objects are not
        /// moved here.
        /// </summary>
        void FlyToObject(SkyObject obj, float progress)
        {
            if (obj.type == SkyObjectType.MeteorShower || obj.type == SkyObjectType.DeepSpace)
                return;

            if (obj.type == SkyObjectType.Constellation)
            {
                var endRot = viewer.baseRotation;

                // Constellations are not flown to; only the rotation is interpolated from the
                // saved sky rotation. The position is set back to the navigator each step.
                skyViewer.Rotation = QuaternionD.Slerp(lastRotation, endRot, progress);
                //fake callback for updating dynamic stars
                skyViewer.Position = SkyCore.navigator.Position();
            }
            else if (obj.type == SkyObjectType.Star)
            {
                // Star size eases from 1e-3 toward fakeStarSize/startTan along progress^10, is
                // scaled by the current tan and is capped at fakeStarSize. Example: at progress
                // 0.5 the weight is about 0.001, so the star barely grows until the end.
                var startTan = Math.Tan(viewer.baseFov/2*MathEx.deg2rad);
                var tanDelta = skyViewer.UniversalTan;
                var fakeSize0 = 1e-3;
                var fakeSize1 = fakeStarSize/startTan;
                var fakeSize2 = Math.Pow(progress, 10);
                var fakeSize = fakeSize0 + (fakeSize1 - fakeSize0)* fakeSize2;
                starSurface.Size = Mathf.Min((float)fakeStarSize, (float)(fakeSize*tanDelta));
                SetInfoStar();
            }
            else if (InfoState.prevSkyObject == null)
            {
                // From the open sky: this branch interpolates the object's apparent scale
                // 1/(tan·distance) and converts it back into a camera distance along the
                // navigator-to-object line.
                var startPos = SkyCore.navigator.Position();
                var endPos = obj.position;
                var forward = (endPos - startPos).normalized;

                var startTan = Math.Tan(SkyViewerScript.FovByScale(lastScale)/2*MathEx.deg2rad);
                var endTan = Math.Tan(viewer.baseFov/2*MathEx.deg2rad);
                var k = skyViewer.UniversalTan;

                var dist = Vector3D.Distance(endPos, startPos);
                var viewerDist = viewer.CameraDistance;

                // Example: startTan 1 and dist 100 give scale0 0.01; endTan 0.1 and viewerDist 5
                // give scale1 2. At progress 0.5 the weight is 0.5^10 ≈ 0.001, so targetScale ≈
                // 0.012 and, with k 1, the camera sits about 84 units before the object.
                var scale0 = 1.0/(startTan*dist);
                var scale1 = 1.0/(endTan*viewerDist);
                // A growing scale uses progress^10, so most of the approach happens at the end. A
                // shrinking scale is linear.
                var scale2 = Math.Pow(progress, (scale0 < scale1) ? 10 : 1);
                var targetScale = scale0 + (scale1 - scale0)*scale2;

                var distance = 1.0/targetScale/k;

                // The camera never moves back past its starting point.
                skyViewer.Position = (distance < dist) ? endPos - forward*distance : startPos;
                // Near clip is at most 0.03 and shrinks to half the camera distance, so close
                // surfaces are not cut off.
                skyViewer.ObserverCamera.nearClipPlane = (float) Math.Min(0.03, distance/2);

                viewer.baseRotation = QuaternionD.LookRotation(forward, SkyCore.navigator.Up());
            }
            else
            {
                // Object to object: dist is how far the saved camera position was from the
                // previous object. distEnd is the final distance, kept at least 1.5 times the
                // previous object's distance from its parent.
                var dist = Vector3D.Distance(InfoState.prevSkyObject.position, lastPos);
                var distEnd = Math.Max(viewer.CameraDistance, MissionGap(InfoState.prevSkyObject));
                // Curve exponent is 1 + |dist − distEnd|/10 clamped to 1–10. Example: dist 60 and
                // distEnd 10 give 5. Moving closer uses ease-out, 1 − (1 − p)^5, which is ≈0.97 at
                // p 0.5. Moving farther uses ease-in, p^5.
                var clampedProgress = MathEx.clamp(Math.Abs(dist - distEnd)/10, 1, 10);
                var progressCurve = (dist > distEnd)
                    ? 1 - Math.Pow(1f - progress, clampedProgress)
                    : Math.Pow(progress, clampedProgress);

                // Both the orbit center and the distance are blended between the previous and the
                // new object with the same curve.
                var pos = InfoState.prevSkyObject.position*(1 - progressCurve) +
                          InfoState.skyObject.position*progressCurve;
                var distance = dist*(1 - progressCurve) + distEnd*progressCurve;
                skyViewer.Position = pos - skyViewer.Forward*distance;

                // Decrease ObserverCamera nearClipPlane in case of SolarObject with stationary orbit
                // so camera doesn't cut off the surface at the end of the zoom to object animation
                SolarObject next = InfoState.skyObject as SolarObject;
                var clipPlaneCorrectingFactor =
                    (next == null || (next.baseObject.OrbitByJD(TimeManager.Instance.JD).orbitType !=
                                      SolarOrbit.OrbitType.Stationary)) ? 2 : 10;
                skyViewer.ObserverCamera.nearClipPlane = (float) Math.Min(0.03, distance/clipPlaneCorrectingFactor);

                var rotation = QuaternionD.LookRotation(obj.GetDirection(SkyCore.navigator.Position()), SkyCore.navigator.Up());

                // The current sky rotation is split into a base rotation facing the new object and
                // the user rotation that remains relative to it.
                viewer.userRotation = skyViewer.Rotation*QuaternionD.Inverse(rotation);
                viewer.baseRotation = rotation;
            }
        }

        /// <summary>
        /// Returns 1.5 times the distance between a and the current info object when a's parent is
        /// that object, and 0 otherwise. Example: a moon 10 units from its planet gives 15.
        /// </summary>
        double MissionGap(SkyObject a)
        {
            var s0 = a as SolarObject;
            var s1 = InfoState.skyObject as SolarObject;
            if (s0 != null && s1 != null &&
                s0.baseObject.Parent(TimeManager.Instance.JD) == s1.baseObject)
            {
                return 1.5*Vector3D.Distance(s0.position, s1.position);
            }

            return 0.0;
        }

        void ResetDistance()
        {
            var objectGap = InfoState.InfoScreenGap;
            // Starts an eased change of CameraDistance, run by Update, between the current
            // distance and the fit-on-screen distance for the collider radius and base field of
            // view.
            var limitDistance = SolarCameraDistance(viewer.ColliderRadius, viewer.baseFov, objectGap);
            animatedDistance.StartAnimation(limitDistance, viewer.CameraDistance, Curve.NonLinear, 1);
        }
        
        /// <summary>
        /// Supplies the sky viewer's rotation for info flights between a parent and its child. It
        /// returns false and leaves rot unchanged in any other case.
        /// </summary>
        public bool FlyRotation(ref QuaternionD rot, Vector3D up)
        {
            if (InfoState.isInfoMode)
            {
                var next = InfoState.skyObject as SolarObject;
                var prev = InfoState.prevSkyObject as SolarObject;

                if (next != null && prev != null)
                {
                    if (next.baseObject.Parent(TimeManager.Instance.JD) == prev.baseObject)
                    {
                        // Parent to child: the rotation faces from the child back toward the
                        // parent. For a stationary-orbit child it is also tilted 72 degrees about
                        // the left axis.
                        rot = QuaternionD.LookRotation((prev.position - next.position).normalized, up);

                        if (next.baseObject.OrbitByJD(TimeManager.Instance.JD).orbitType ==
                            SolarOrbit.OrbitType.Stationary)
                        {
                            rot = QuaternionD.AngleAxis(72*MathEx.deg2rad, rot*Vector3D.left)*rot;
                        }
                        
                        return true;
                    }

                    if (prev.baseObject.Parent(TimeManager.Instance.JD) == next.baseObject)
                    {
                        // Child to parent: the rotation faces from the child toward the parent.
                        rot = QuaternionD.LookRotation((next.position - prev.position).normalized, up);

                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Always returns true. The order of the first steps matters: GetGameObject must run before
        /// InitViewer, and the snapshots of position, scale and rotation must be taken before the
        /// sky viewer starts moving.
        /// </summary>
        public bool Show(SkyObject obj)
        {
            InfoState.prevSkyObject = InfoState.skyObject;
            InfoState.skyObject = obj;
            
            infoObject = GetGameObject(InfoState.skyObject);
            
            InitViewer(InfoState.skyObject);

            animatedDistance.StopAnimation();
            lastPos = skyViewer.Position;
            lastScale = skyViewer.Scale;
            lastRotation = skyViewer.Rotation;

            TrajectoryManager.Instance.HideTrajectories();
            
            ((SelectionScript) selection).MarkAlpha = 0f;
            UpdateSceneObjectsInfoFade(0.0f);
            
            InfoState.IsAnimating = true;

            // The progress callback fades the scene and moves the camera. The completion callback
            // turns info mode on, applies the viewer once and fires infoCameraZoomedIn.
            skyViewer.SetObserverCamera(InfoState.skyObject, SkyViewerScript.ScaleByFov(viewer.baseFov), delegate(float progress)
            {
                // Min keeps the fade from rising again during the fly-in, even if it was already
                // lower.
                InfoState.infoFade = Mathf.Min(InfoState.infoFade, 1 - progress);

                UpdateSceneObjectsInfoFade(progress);
                FlyToObject(InfoState.skyObject, progress);
            }, delegate
            {
                var solar = InfoState.skyObject as SolarObject;
                var prev = InfoState.prevSkyObject as SolarObject;

                // After moving from a child to its parent, the child becomes the selected object.
                if (solar != null && prev != null &&
                    prev.baseObject.Parent(TimeManager.Instance.JD) == solar.baseObject)
                    selection.SelectedObject = prev;

                InfoState.isInfoMode = true;
                UpdateSceneObjectsInfoFade(1);
                ApplyViewer(InfoState.skyObject);

                InfoState.IsAnimating = false;

                if (infoCameraZoomedIn != null) infoCameraZoomedIn();
            });

            return true;
        }

        /// <summary>
        /// Reverse of Show. It applies the viewer one last time and leaves info mode. It then
        /// clears the previous object so FlyToObject takes the open-sky branch, and flies back to
        /// the saved sky scale.
        /// </summary>
        void ZoomOut()
        {
            ApplyViewer(InfoState.skyObject);
            InfoState.isInfoMode = false;
            // The constellation slerp needs a start rotation that faces the object from the
            // navigator.
            lastRotation = QuaternionD.LookRotation(InfoState.skyObject.GetDirection(SkyCore.navigator.Position()), SkyCore.navigator.Up());
            InfoState.prevSkyObject = null;
            UpdateSceneObjectsInfoFade(1);

            skyViewer.SetObserverCamera(InfoState.skyObject, lastScale, delegate(float progress)
            {
                InfoState.infoFade = progress;

                UpdateSceneObjectsInfoFade(1 - progress);
                FlyToObject(InfoState.skyObject, 1 - progress);
            }, delegate
            {
                // After the fly-out the object is selected again and the star surface is
                // deactivated rather than destroyed.
                selection.SelectedObject = InfoState.skyObject;

                // don't destroy starSurface, just hide it because this resource is reusable
                starSurface.gameObject.SetActive(false);

                UpdateSceneObjectsInfoFade(0);

                InfoState.IsAnimating = false;

                if (infoCameraZoomedOut != null) infoCameraZoomedOut();

                // callback must be called earlier
                InfoState.prevSkyObject = null;
                // Cleared only after infoCameraZoomedOut has run, so its handlers can still read
                // the shown object.
                InfoState.skyObject = null;
            });
        }

        /// <summary>
        /// Pushes InfoState.infoFade to the sky dome, stars, surfaces and galaxy, and records the
        /// flight progress. The sky dome uses infoFade^20, so 0.9 already gives about 0.12. Stars
        /// keep 0.6 + 0.4·fade while baseFov is at least 15 degrees.
        /// </summary>
        void UpdateSceneObjectsInfoFade(float progress)
        {
            // Meteor showers keep the whole scene fully visible.
            if(InfoState.skyObject != null && InfoState.skyObject.type == SkyObjectType.MeteorShower)
            {
                // there is a useful particle system beyond the celestial sphere!
                todSky.infoFade = 1f;
                StarMesh.infoFade = 1f;
                BaseSurface.infoFade = 1f;
            }
            else
            {
                todSky.infoFade = Mathf.Pow(InfoState.infoFade, 20);
                StarMesh.infoFade = (viewer.baseFov >= GalaHidingThreshold) ? 0.6f + InfoState.infoFade * (1f - 0.6f) : InfoState.infoFade;
                BaseSurface.infoFade = InfoState.infoFade;
            }
            galaScript.infoFade = (viewer.baseFov >= GalaHidingThreshold) ? 1.0f : InfoState.infoFade;
            InfoState.FlyProgress = progress;
        }

        /// <summary>
        /// Does nothing when no object is shown. It resets the viewer (the flag passed is false
        /// only for stars) and zooms out when the reset finishes.
        /// </summary>
        public void Hide()
        {
            if (InfoState.skyObject == null)
                return;

            InfoState.IsAnimating = true;
            TrajectoryManager.Instance.HideTrajectories();

            viewer.AnimatedReset((InfoState.skyObject.type != SkyObjectType.Star), delegate
            {
                ZoomOut();
            });
        }

        /// <summary>
        /// Turns the viewer to look from the selected solar object toward its parent. The distance
        /// is kept large enough to fit the object and, when the selected object is a child of the
        /// shown one, 1.5 times its distance from it.
        /// </summary>
        public void OnSelectObject(SolarObject solar)
        {
            if (solar == null)
                return;

            var solarPos = solar.position - solar.baseObject.Parent(TimeManager.Instance.JD)
                                  .GetPosition(TimeManager.Instance.JD, SkyCore.navigator.Center(TimeManager.Instance.JD));
            var rotation = QuaternionD.LookRotation(-solarPos.normalized, skyViewer.Up);

            viewer.CameraDistance = Math.Max(SolarCameraDistance(viewer.ColliderRadius, viewer.baseFov, InfoState.InfoScreenGap),
                MissionGap(solar));
            viewer.AnimatedRotationAndZoom(rotation, 1, viewer.CalcTime(rotation, 1), null);
        }
        
        /// <summary>
        /// Reference frame for longitude and latitude: the body's local rotation for solar objects,
        /// otherwise the scene object's rotation, otherwise identity.
        /// </summary>
        QuaternionD InfoObjectRotation()
        {
            var solarObject = InfoState.skyObject as SolarObject;
            
            if (solarObject != null)            
                return solarObject.baseObject.GetLocalRotation(TimeManager.Instance.JD);
            
            if (infoObject != null)
                return (QuaternionD)infoObject.transform.rotation;
            
            return QuaternionD.identity;
        }

        public void SetRotation(double lon, double lat)
        {
            SetRotationAndZoom(lon, lat, viewer.UserTan);
        }

        /// <summary>
        /// Ignored while a flight is running. Turns about the body's up axis by −lon − 90 degrees,
        /// then about its right axis by lat. Example: lon 0 turns −90 degrees. ScreenToLonLat
        /// undoes this with +90.
        /// </summary>
        public void SetRotationAndZoom(double lon, double lat, double tan)
        {
            if (InfoState.IsAnimating)
                return;

            var q = InfoObjectRotation();
            q = QuaternionD.AngleAxis((-lon - 90)*MathEx.deg2rad, q*Vector3D.up)*q;
            q = QuaternionD.AngleAxis(lat*MathEx.deg2rad, q*Vector3D.right)*q;
            viewer.AnimatedRotationAndZoom(q, tan, viewer.CalcTime(q, tan), null);
        }

        /// <summary>
        /// Returns false with lon and lat set to 0 when the screen point hits no vertex.
        /// </summary>
        public bool ScreenToLonLat(Vector3D pos, out double lon, out double lat)
        {
            Vector3D vertex;
            if (viewer.ScreenToVertex(pos, out vertex))
            {
                var q = InfoObjectRotation();
                MathEx.DecartToLonLatDeg(QuaternionD.Inverse(q)*vertex, out lon, out lat);
                lon = lon + 90.0;
                return true;
            }

            lon = lat = 0;
            return false;
        }

        /// <summary>
        /// Places the star surface one unit from the camera in the star's direction, scales it by
        /// Size and turns it by the inverse viewer rotation conjugated by the sky rotation.
        /// </summary>
        void SetInfoStar()
        {
            starSurface.transform.position = 
                (Vector3)starSurface.skyObject.position.normalized + skyViewer.ObserverCamera.transform.position;
            starSurface.transform.localScale = starSurface.Size * Vector3.one;
            starSurface.transform.rotation = (Quaternion)(
                    skyViewer.Rotation *
                    QuaternionD.Inverse(viewer.Rotation) *
                    QuaternionD.Inverse(skyViewer.Rotation));
        }
        
        public void OnBegin(Vector3 pos)
        {
            // With the constellation view fully faded in, a touch stops the running animation.
            // Releasing the touch animates back to the base rotation.
            if (InfoState.infoFade == 0 && InfoState.skyObject.type == SkyObjectType.Constellation)
            {
                viewer.StopAnimation();
            }
            viewer.OnBegin(pos);
        }

        public void OnEnd()
        {
            if (InfoState.infoFade == 0 && InfoState.skyObject.type == SkyObjectType.Constellation)
            {
                viewer.AnimatedRotation(viewer.baseRotation, 10f);
            }
            viewer.OnEnd();
        }

        public void OnMove(Vector3 pos, Vector3 deltaPos)
        {
            // Every user gesture raises infoCameraUserAction before it is passed to the viewer.
            if (infoCameraUserAction != null)
                infoCameraUserAction();
            viewer.OnMove(pos, deltaPos);
        }

        public void OnMove2(Vector2[] pos, Vector2[] deltaPos)
        {
            if (infoCameraUserAction != null) infoCameraUserAction();
            viewer.OnMove2(pos, deltaPos);
        }

        public void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
        {
            if (infoCameraUserAction != null) infoCameraUserAction();
            viewer.OnSlide(pos, deltaPos);
        }

        public void OnWheel(float wheel)
        {
            if (infoCameraUserAction != null) infoCameraUserAction();
            viewer.OnWheel(wheel);
        }

        /// <summary>
        /// Distance from the navigator to the object. While info fade is below 1, the shown object
        /// instead reports at most the viewer's camera distance.
        /// </summary>
        public double TargetDistance(SkyObject obj)
        {
            var dist = Vector3D.Distance(obj.position, SkyCore.navigator.Position());

            if (InfoState.infoFade < 1 && obj == InfoState.skyObject)
            {
                dist = Math.Min(dist, viewer.CameraDistance);
            }
            return dist;
        }
    }
}
