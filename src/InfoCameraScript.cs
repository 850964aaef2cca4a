/*
 * Drives the camera that shows one sky object up close in info mode. Show resolves the scene
 * object, sets up the ObjectViewer for the object's type and asks the sky viewer to fly there,
 * calling FlyToObject each frame with a progress value and entering info mode when the flight
 * completes. Once in info mode, LateUpdate lets the viewer apply user motion and Update copies the
 * viewer's rotation, distance and field of view back to the sky viewer through ApplyViewer. Hide
 * animates the viewer back, then ZoomOut flies in reverse and clears the objects. skyObject and
 * prevSkyObject decide how moves between a body and its parent are flown, and _isAnimating guards
 * rotation requests during flights.
 */
using UnityEngine;
using System;
using Evrerel.Lib;
using Evrerel.StarWalk;

public class InfoCameraScript : MonoBehaviour {

    /// <summary>
    /// Base field of view in degrees at or above which the gala keeps full infoFade and stars fade
    /// only down to 0.6 (see UpdateSceneObjectsInfoFade).
    /// </summary>
    private const double GalaHidingThreshold = 15;

    /// <summary>
    /// Holds the orbit state (base and user rotation, distance, fov and tan limits) that
    /// ApplyViewer copies into the sky viewer.
    /// </summary>
    private ObjectViewer viewer = new ObjectViewer();

    private SkyViewerScript skyViewer;
    private SelectionScript selection;
    private ConstellationsScript constelations;

    private TOD_Sky todSky;
    private GalaScript galaScript;

    public SkyObject skyObject;
    /// <summary>
    /// Object shown before the current one. It is null on the first Show after a zoom out, and
    /// FlyToObject then flies from the observer rather than from another object.
    /// </summary>
    public SkyObject prevSkyObject;

    public StarSurface starSurface;

    /// <summary>
    /// Radius given to the star surface. With the star camera distance fixed at 1, the star's base
    /// fov comes from this size alone.
    /// </summary>
    private double fakeStarSize = 0.001;

    /// <summary>
    /// Resolved by GetGameObject in Show. It is null for types GetGameObject has no path for, such
    /// as MeteorShower and Satellite.
    /// </summary>
    private GameObject infoObject;

    /// <summary>
    /// Sky viewer scale captured in Show. ZoomOut flies back to it, and FlyToObject derives the
    /// starting fov from it.
    /// </summary>
    private float lastScale;

	/// <summary>
	/// Caches scene references and registers the InfoProvider handlers. OnChangeInfoObject and
	/// OnSelectObject are assigned, replacing any earlier handler, while OnInfoModeChanged is added
	/// to.
	/// </summary>
	void Start () {
        skyViewer = SkyCore.skyViewer;
        selection = SkyCore.selection;
        constelations = GameObject.Find("Constellations").GetComponent<ConstellationsScript>();
        todSky = GameObject.Find("/Sky Dome").GetComponent<TOD_Sky>();
        galaScript = GameObject.Find("/Sky/Gala").GetComponent<GalaScript>();

        InfoProvider.OnChangeInfoObject = delegate(IInfoObject i) {

            SolarObject iSolar = i as SolarObject;
            SolarObject currentSolar = skyObject as SolarObject;

            // Moving from a child body to its parent: turn toward the parent first, and call Show
            // only when that rotation finishes.
            if (iSolar != null && currentSolar != null && currentSolar.baseObject.parent == iSolar.baseObject) {

                // Если перелетаем из спутника на планету, делаем там разворот
                _isAnimating = true;

                // direction from satellite to planet
                var drv = iSolar.position - currentSolar.position;
                var dir = drv.normalized;

                var rot = QuaternionD.LookRotation(dir, skyViewer.ObserverUp);
                viewer.AnimatedRotationAndZoom(rot, 1, viewer.CalcTime(rot, 1), delegate {
                    Show(i as SkyObject);
                });

            } else {
                Show(i as SkyObject);
            }

        };

        InfoProvider.OnInfoModeChanged += delegate(string infoMode) {

            var sonce = skyObject as SolarObject;

            // A locked orbit axis survives a mode change only for landing missions; the Atlas
            // branch below sets it again.
            if (sonce == null || !(sonce.baseObject is BaseLandingMissionObject)) {
                viewer.Axis = null;
            }

            if (sonce != null) {
                
                // Every non-null mode except Missions animates the distance back to the default
                // framing distance.
                if (infoMode != null && infoMode != "Missions") {
                    ResetDistance();
                }
                
                if (infoMode == "Interior") {
                    // Starts from the body's own rotation and turns PI/9 (20°) about its up axis
                    // and -2PI/9 (-40°) about its right axis, giving an oblique view.
                    var rot = InfoObjectRotation();
                    rot = QuaternionD.AngleAxis(Math.PI / 9, rot * Vector3D.up) * 
                        QuaternionD.AngleAxis(-2 * Math.PI / 9, rot * Vector3D.right) * rot;

                    viewer.AnimatedRotationAndZoom(rot, 1, viewer.CalcTime(rot));

                } else if (infoMode == "Atlas") {
                    // Aligns with the body's local rotation at the navigator's JD and locks the
                    // orbit axis to that rotation's up direction.
                    var rot = sonce.baseObject.GetLocalRotation(SkyCore.navigator.JD);
                    viewer.AnimatedRotationAndZoom(rot , 1, viewer.CalcTime(rot, 1));
                    viewer.Axis = rot * Vector3D.up;
                    viewer.MinCameraLift = null;


                } else if (!IsAnimating) {
                    viewer.AnimatedZoom(1, viewer.CalcTime(1));
                }
            } 

            // Atlas lets the user zoom to a tan of 0.025, ten times closer than the 0.25 used in
            // other modes.
            viewer.MinUserTan = infoMode == "Atlas" ? 0.025 : 0.25;
        };

        InfoProvider.OnSelectObject = delegate(IInfoObject i) {
            OnSelectObject(i as SolarObject);
        };
    }

    /// <summary>
    /// Set when Show, Hide or the parent turn in Start begins, and cleared by the completion
    /// delegate of Show or ZoomOut. SetRotationAndZoom ignores requests while it is set.
    /// </summary>
    private bool _isAnimating;

    /// <summary>
    /// Camera position and rotation captured in Show as the starting point of FlyToObject. ZoomOut
    /// overwrites lastRotation.
    /// </summary>
    private Vector3D lastPos = Vector3D.zero;
	private QuaternionD lastRotation = QuaternionD.identity;

    /// <summary>
    /// Drives CameraDistance from Update while running. ResetDistance starts it, and every Show
    /// stops it.
    /// </summary>
    AnimatedDouble animatedDistance = new AnimatedDouble();

    /// <summary>
    /// Landing missions are viewed from this many collider radii away.
    /// </summary>
    public static double MagicMissionDistance = 7;

	/// <summary>
	/// Advances the distance animation before ApplyViewer, so the new distance reaches the sky
	/// viewer in the same frame.
	/// </summary>
	void Update () {
        if (FeatureAvailability.SupportPreloadSelectedObject) {
            PreloadSelectedStar();
        }
        if (animatedDistance.Processing) {
            viewer.CameraDistance = animatedDistance.Update(Time.deltaTime);
        }
        ApplyViewer(skyObject);
	}

    /// <summary>
    /// Keeps star surface resources loaded only while a star is selected. It loads them when needed
    /// and not ready, unloads them when ready and not needed, and otherwise does nothing.
    /// </summary>
    private void PreloadSelectedStar() {
        var shot = selection.GetSelectedObject;
        bool needPreload = shot != null && shot.type == SkyObjectType.Star;

        if (needPreload && !starSurface.IsReady) {
            // Preload stars if required
            starSurface.LoadResources();
        }
        if (!needPreload && starSurface.IsReady) {
            // Unload stars if not required
            starSurface.UnloadResources();
        }
    }

    private void LateUpdate() {
        // Runs only after info mode is entered and the sky viewer's flight has ended, so it does
        // not compete with FlyToObject.
        if (States.isInfoMode && !skyViewer.IsAnimating) {
            viewer.Update();
        }
    }

    /// <summary>
    /// Finds the scene object by a type-specific path plus the object's tag. For a star it instead
    /// reuses the shared starSurface: it resets the size to 0 so FlyToObject can grow it, then
    /// activates and positions it. Other types return null.
    /// </summary>
    private GameObject GetGameObject(SkyObject obj) {
        if (obj.type == SkyObjectType.Planet || obj.type == SkyObjectType.Mission || obj.type == SkyObjectType.Asteroid ||
            obj.type == SkyObjectType.Comet || obj.type == SkyObjectType.Dwarf) {
            return GameObject.Find("/Sky/Solar/" + obj.tag);
        }

        if (obj.type == SkyObjectType.UFO) {
            Debug.Log("Get UFO: /Sky/" + obj.tag);
            return GameObject.Find("/Sky/" + obj.tag);
        }

        if (obj.type == SkyObjectType.Constellation) {
            return GameObject.Find("/Sky/Constellations/" + obj.tag);
        }

        if (obj.type == SkyObjectType.DeepSpace) {
            return GameObject.Find("/Sky/DeepSpaceObjects/" + obj.tag);
        }

        if (obj.type == SkyObjectType.Star) {
            starSurface.skyObject = obj;
            starSurface.color = (obj as Star).color;
            starSurface.Size = 0;
            starSurface.gameObject.SetActive(true);

            // Set star position ...
            SetInfoStar();

            // Show star
            return starSurface.gameObject;
        }

        return null;
    }

    /// <summary>
    /// Constellations orbit their graph's rotation center offset by the observer position.
    /// Deep-space objects and stars orbit the scene transform, so infoObject must be resolved
    /// first. Every other type orbits its own position.
    /// </summary>
    private Vector3D RotationCenter(SkyObject obj) {
        if (obj.type == SkyObjectType.Constellation) {
            return constelations.starGraphs[obj as Constellation].rotationCenter + SkyCore.navigator.GetObserverPosition();

        } else if (obj.type == SkyObjectType.DeepSpace || obj.type == SkyObjectType.Star) {
            return (Vector3D)infoObject.transform.position;

        } else {
            return obj.position;
        }
    }

    public InfoCameraScript() {
    }

    /// <summary>
    /// Returns 1.5 times the long-to-short screen ratio. For 1920x1080 that is 1.5 × 1.78 ≈ 2.67.
    /// It scales the radius used when framing an object.
    /// </summary>
    public static double ScreenGap() {
        return 1.5 * Math.Max(Screen.width, Screen.height) / Math.Min(Screen.width, Screen.height);
    }

    /// <summary>
    /// Gives the distance at which radius × gap spans half the fov: radius × gap / tan(fov/2). For
    /// example, radius 1, fov 90° and gap 2 give 2 / tan 45° = 2.
    /// </summary>
    public static double SolarCameraDistance(double radius, double baseFov, double gap) {
        return radius * gap / Math.Tan(baseFov / 2 * (Math.PI / 180));
    }

    /// <summary>
    /// Resets the viewer's limits, then sets base rotation, fov, distance and collider radius by
    /// object type. infoObject must already be resolved, because the constellation and deep-space
    /// branches read its transform. Fields a branch does not set keep their earlier values; meteor
    /// showers, for example, leave distance and collider radius unchanged.
    /// </summary>
    private void InitViewer(SkyObject obj) {

        viewer.StopAnimation();

        viewer.Axis = null;
        viewer.UserTan = 1;
        viewer.MinUserTan = 0.25;
        viewer.MaxUserTan = 2.5;

        // Constellations fov and distance is always computed from funs
        if (obj.type == SkyObjectType.Constellation) {
            viewer.baseRotation = (QuaternionD)infoObject.transform.rotation;
            viewer.baseFov = obj.TargetFov;
            viewer.MaxUserTan = ObjectViewer.MaxGoodTan(2.5, viewer.baseFov);

            viewer.CameraDistance = Vector3D.Distance(RotationCenter(obj), SkyCore.navigator.GetObserverPosition());
            viewer.ColliderRadius = constelations.starGraphs[obj as Constellation].rotationCenter.magnitude - ConstellationGameObject.MagicDistance;
        }

        double gap = ScreenGap();

        // Solar objects
        if (obj.type == SkyObjectType.Planet || obj.type == SkyObjectType.Mission || obj.type == SkyObjectType.Asteroid ||
            obj.type == SkyObjectType.Comet || obj.type == SkyObjectType.Dwarf) {

            var obp = obj as SolarObject;

            viewer.baseRotation = skyViewer.Rotation;
            viewer.ColliderRadius = obp.SurfaceRadiusAtMaximalZoom;

            // Ordinary bodies take the current fov clamped to 3–45° and stand back far enough to
            // frame the body. When the previous object is a child, they stand at least 1.5 times
            // the child's distance away.
            if (!(obp.baseObject is BaseLandingMissionObject)) {
                viewer.baseFov = MathEx.clamp(skyViewer.UniversalFieldOfView, 3, 45);

                viewer.CameraDistance = Math.Max(SolarCameraDistance(viewer.ColliderRadius, viewer.baseFov, gap), MissionGap(prevSkyObject));
            } else {
                // Landing missions fix the distance and derive the fov from it. With gap 2.67 and
                // 7 radii, fov = 2·atan(2.67/7) ≈ 41.8°. The orbit axis follows the mission's
                // ecliptic direction, with a minimum lift of PI/60 (3°).
                viewer.CameraDistance = MagicMissionDistance * viewer.ColliderRadius;
                viewer.baseFov = Math.Atan2(gap * viewer.ColliderRadius, viewer.CameraDistance) * 2 * (180 / Math.PI);
                viewer.Axis = obp.baseObject.GetEclipticPosition(SkyCore.navigator.JD).normalized;
                viewer.MinCameraLift = Math.PI / 60;
                viewer.MaxUserTan = 1.5;
            }

        }

        // UFO
        if (obj.type == SkyObjectType.UFO) {
            viewer.baseRotation = skyViewer.Rotation;
            viewer.baseFov = obj.TargetFov;

            viewer.ColliderRadius = obj.SurfaceRadius;
            viewer.CameraDistance = Vector3D.Distance(RotationCenter(obj), SkyCore.navigator.GetObserverPosition());
        }

        // Meteoshowers
        if (obj.type == SkyObjectType.MeteorShower) {
            viewer.baseRotation = skyViewer.Rotation;
            viewer.baseFov = obj.TargetFov;
        }

        // Artificials
        if (obj.type == SkyObjectType.Satellite) {
            viewer.baseRotation = skyViewer.Rotation;
            viewer.baseFov = MathEx.clamp(skyViewer.UniversalFieldOfView, 0.5, 45);

            viewer.ColliderRadius = obj.SurfaceRadius;
            viewer.CameraDistance = viewer.ColliderRadius * gap / Math.Tan(viewer.baseFov / 2 * (Math.PI / 180));
        }

        // Deep space
        if (obj.type == SkyObjectType.DeepSpace) {
            // Deep-space objects are rotated in place rather than orbited (see ApplyViewer). Their
            // base rotation is the inverse of the object's transform rotation, conjugated by the
            // sky rotation.
            viewer.baseRotation = QuaternionD.Inverse(skyViewer.Rotation) *
                QuaternionD.Inverse((QuaternionD)infoObject.transform.rotation) *
                skyViewer.Rotation;

            viewer.baseFov = obj.TargetFov;

            viewer.CameraDistance = Vector3D.Distance(RotationCenter(obj), skyViewer.ObserverCameraPosition);
            // Converts half the angular dimension, in degrees, to a length at the camera distance:
            // tan(dimension/2) × distance.
            viewer.ColliderRadius = Math.Tan(((obj as DeepSpaceObject).dimension / 2f) * (Math.PI / 180)) * viewer.CameraDistance;
        }

        // Star
        if (obj.type == SkyObjectType.Star) {
            viewer.baseRotation = QuaternionD.identity;
            // Chooses the fov so that gap × fakeStarSize fills it at distance 1. With gap 2.67
            // this gives 2·atan(0.00267) ≈ 0.31°.
            viewer.baseFov = Math.Atan(gap * fakeStarSize) * 2 * (180 / Math.PI);
            viewer.CameraDistance = 1;

            viewer.ColliderRadius = (double)fakeStarSize;
        }

        viewer.userRotation = QuaternionD.identity;

        viewer.baseSpeed = 0;

        // Only stars get a nonzero base speed: 12° expressed in radians.
        if (obj.type == SkyObjectType.Star) {
            viewer.baseSpeed = 12 * (Math.PI / 180);
        }

        viewer.speedDecrease = 0.95;
        if (obj.type == SkyObjectType.Constellation) {
            viewer.speedDecrease = 0.9;
        }
    }

    /// <summary>
    /// Pushes viewer state to the sky in info mode. The fov is copied for every type, and meteor
    /// showers stop there. Deep-space objects and stars are turned themselves while the camera
    /// stays put. Other types place the camera at RotationCenter, backed off along the viewing
    /// direction by the camera distance.
    /// </summary>
    private void ApplyViewer(SkyObject obj) {

        // Avoid call GetComponent <=> we are in animation
        if (obj == null || !States.isInfoMode || skyViewer.IsAnimating) {
            return;
        }

        skyViewer.UniversalFieldOfView = (float)viewer.FieldOfView;

        if (obj.type == SkyObjectType.MeteorShower)
            return;

        if (obj.type == SkyObjectType.DeepSpace) {
            infoObject.GetComponent<DeepSpaceGameObject>().Rotate(
                skyViewer.Rotation * QuaternionD.Inverse(viewer.Rotation) * QuaternionD.Inverse(skyViewer.Rotation)
            );
            
        } else if (obj.type == SkyObjectType.Star) {
            SetInfoStar();
        } else {

            var rotCenter = RotationCenter(obj);

            // If it is first object, set the rotation from nearest star
            if (prevSkyObject == null && obj.type != SkyObjectType.Constellation) {
                viewer.baseRotation = QuaternionD.LookRotation(obj.directionFromEarth, SkyCore.navigator.GetObserverUpDirection());
            }

            var constObj = skyObject as Constellation;
            // A constellation's distance is recomputed every frame from the current viewing
            // direction, which replaces any distance set elsewhere.
            if (constObj != null && constelations.starGraphs.ContainsKey(constObj)) {
                viewer.CameraDistance = constelations.starGraphs[constObj].FunCameraDistance(skyViewer.Rotation * Vector3D.back);
            }

            skyViewer.Rotation = (QuaternionD)viewer.Rotation;
            skyViewer.ObserverCameraPosition = rotCenter - skyViewer.ObserverDirection * viewer.CameraDistance;
        }

    }

    /// <summary>
    /// Runs once per frame of the sky viewer's flight. Progress goes from 0 to 1 in Show and from 1
    /// to 0 in ZoomOut. Meteor showers and deep-space objects are left unmoved here.
    /// </summary>
    private void FlyToObject(SkyObject obj, float progress) {

        if (obj.type == SkyObjectType.MeteorShower || obj.type == SkyObjectType.DeepSpace)
            return;

        if (obj.type == SkyObjectType.Constellation) {
            // Bring observer to center

            var tx = viewer.baseRotation;
            
            // Fast and beautiful!!
            skyViewer.Rotation = QuaternionD.Slerp(lastRotation, tx, progress); 

            // Animate glide scope back to normal position
            skyViewer.ObserverCameraPosition = SkyCore.navigator.GetObserverPosition();

        } else if (obj.type == SkyObjectType.Star) {

            // Remains the star size unchanged!

            double obserTan = Math.Tan(viewer.baseFov / 2 * (Math.PI / 180));

            // The star's size grows from fakeStarSize to fakeStarSize / tan(baseFov/2) along
            // progress^10, so almost all growth comes at the end; at progress 0.5 the coefficient
            // is about 0.001. The size is then scaled by the current tan so it tracks the zoom.
            double currTan = skyViewer.UniversalTan;

            double start = fakeStarSize;
            double finish = fakeStarSize / obserTan;

            var coef = Math.Pow(progress, 10);

            var size = start + (finish - start) * coef;

            starSurface.Size = (float)(size * currTan);
            
            // Set star position ...
            SetInfoStar();

        } else {

            // Flying from the observer: interpolates the apparent half size (1 / tan / distance)
            // between the starting view and the target view. The camera is then placed at the
            // distance that gives that size.
            if (prevSkyObject == null) {
                var observerPos = SkyCore.navigator.GetObserverPosition();
                var itemPos = obj.position;

                var observerToItemDir = (itemPos - observerPos).normalized;

                double startTan = Math.Tan(SkyViewerScript.FovByScale(lastScale) / 2 * (Math.PI / 180));
                double finishTan = Math.Tan(viewer.baseFov / 2 * (Math.PI / 180));

                double currTan = skyViewer.UniversalTan;
                
                // Теперь аккуратно ищем кратчайшее расстояние
                var observerToItem = Vector3D.Distance(itemPos, observerPos);

                // Perpendicular size to viewer axis in meters
                double startHalfSize = 1 / startTan / observerToItem;
                
                double restrictedHalfSize = 1 / finishTan / viewer.CameraDistance;

                // If the object must grow on screen, progress^10 holds the growth back until late;
                // if it must shrink, the interpolation is linear.
                var coef = startHalfSize < restrictedHalfSize ? 10 : 1;

                var halfSize = startHalfSize + (restrictedHalfSize - startHalfSize) * Math.Pow(progress, coef);
                var goodDistance = 1 / halfSize / currTan;

                // When the computed distance would reach past the observer, the camera stays at
                // the observer.
                if (goodDistance < observerToItem) {
                    skyViewer.ObserverCameraPosition = itemPos - (observerToItemDir * goodDistance);
                } else {
                    skyViewer.ObserverCameraPosition = observerPos;
                }

                // The near plane is at most 0.03 and at most half the distance, so a close object
                // is not clipped.
                skyViewer.ObserverCamera.nearClipPlane = (float)Math.Min(0.03, goodDistance / 2);

                viewer.baseRotation = QuaternionD.LookRotation(observerToItemDir, SkyCore.navigator.GetObserverUpDirection());

            } else {

                // Flying between objects: the position moves from the previous object to the
                // current one while the distance eases from its start value to the target.
                // flyParam is |distance − target| / 10, clamped to 1–10; for example, 50 and 5
                // give 4.5. Approaching uses ease-out and backing away uses ease-in.
                var distance = Vector3D.Distance(prevSkyObject.position, lastPos);
                var target = Math.Max(viewer.CameraDistance, MissionGap(prevSkyObject));
                var flyParam = MathEx.clamp(Math.Abs(distance - target) / 10, 1, 10);
                var gotoP = distance > target ? 1 - Math.Pow(1 - progress, flyParam) : Math.Pow(progress, flyParam);

                var position = (1 - gotoP) * prevSkyObject.position + gotoP * skyObject.position;
                var destDistacne = (1 - gotoP) * distance + gotoP * target;

                skyViewer.ObserverCameraPosition = position - skyViewer.ObserverDirection * destDistacne;

                var mull = (skyObject as SolarObject) != null && (skyObject as SolarObject).baseObject is BaseLandingMissionObject ? 10 : 2;

                skyViewer.ObserverCamera.nearClipPlane = (float)Math.Min(0.03, destDistacne / mull);

                var dir = obj.directionFromEarth;
                var rot = QuaternionD.LookRotation(dir, SkyCore.navigator.GetObserverUpDirection());
                // userRotation keeps the current sky rotation relative to the new base rotation,
                // so the view does not jump.
                viewer.userRotation = (QuaternionD)skyViewer.Rotation * QuaternionD.Inverse(rot);
                viewer.baseRotation = rot;
            }
        }
    }

    /// <summary>
    /// Returns 1.5 times the distance between a and the current object when a's base object is a
    /// child of the current one. This keeps the camera beyond the child. Otherwise, including when
    /// a is null, it returns 0.
    /// </summary>
    private double MissionGap(SkyObject a) {
        var p1 = a as SolarObject;
        var p2 = skyObject as SolarObject;
        if (p1 != null && p2 != null && p1.baseObject.parent == p2.baseObject) {
            return 1.5 * Vector3D.Distance(p1.position, p2.position);
        }
        return 0;
    }

    /// <summary>
    /// Animates CameraDistance, through Update, to the default framing distance for the current
    /// radius and fov.
    /// </summary>
    private void ResetDistance() {
        var restored = SolarCameraDistance(viewer.ColliderRadius, viewer.baseFov, ScreenGap());
        animatedDistance.StartAnimation(restored, viewer.CameraDistance, Curve.NonLinear, 1);
    }

    /// <summary>
    /// In info mode, when the move is between a body and its parent, sets rot and returns true.
    /// Going to a child, the rotation looks from the child toward the parent, and landing missions
    /// are tilted 0.4·PI (72°) about the left axis. Going to the parent, it looks from the child
    /// toward the parent. Otherwise rot is left untouched.
    /// </summary>
    public bool FlyRotation(ref QuaternionD rot, Vector3D up) {
        if (States.isInfoMode) {
            var iSolar = skyObject as SolarObject;
            var prSolar = prevSkyObject as SolarObject;
            if (iSolar != null && prSolar != null) {
                if (iSolar.baseObject.parent == prSolar.baseObject) {
                    rot = QuaternionD.LookRotation((prSolar.position - iSolar.position).normalized, up);
                    var m = iSolar.baseObject as BaseLandingMissionObject;
                    if (m != null) {
                        rot = QuaternionD.AngleAxis(Math.PI * 0.4, rot * Vector3D.left) * rot;
                    }
                    return true;
                } else if (prSolar.baseObject.parent == iSolar.baseObject) {
                    rot = QuaternionD.LookRotation((iSolar.position - prSolar.position).normalized, up);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The steps run in a fixed order. The objects are swapped first, because InitViewer and
    /// MissionGap read both. The scene object is resolved before InitViewer, which reads its
    /// transform. The starting camera state is captured before the flight, which interpolates from
    /// it.
    /// </summary>
    public bool Show(SkyObject obj) {
        prevSkyObject = skyObject;
        skyObject = obj;

        infoObject = GetGameObject(skyObject);

        InitViewer(skyObject);
        animatedDistance.StopAnimation();

        lastPos = skyViewer.ObserverCameraPosition;
        lastScale = skyViewer.Scale;

        lastRotation = skyViewer.Rotation;

        SkyCore.HideTrajectories();

        selection.MarkAlpha = 0;
        UpdateSceneObjectsInfoFade(0);

        _isAnimating = true;

        skyViewer.SetObserverCamera(skyObject, SkyViewerScript.ScaleByFov(viewer.baseFov), 
            delegate(float progress) {
                // infoFade only decreases during the flight and reaches 0 at progress 1.
                States.infoFade = Mathf.Min(States.infoFade, 1 - progress);
                UpdateSceneObjectsInfoFade(progress);

                FlyToObject(skyObject, progress);
            },
            delegate {
                var rex = skyObject as SolarObject;
                var uzi = prevSkyObject as SolarObject;

                // If Next==S, Prev==P => P->S is translate from S to P => Select P
                if (rex != null && uzi != null && uzi.baseObject.parent == rex.baseObject) {
                    selection.SetSelectedObject(uzi);
                }

                // Info mode is set before ApplyViewer, which otherwise returns early.
                States.isInfoMode = true;
                UpdateSceneObjectsInfoFade(1);
                ApplyViewer(skyObject);

                _isAnimating = false;

                if (infoCameraZoomedIn != null) {
                    infoCameraZoomedIn();
                }
            }
        );

        return true;
    }

    /// <summary>
    /// Calls ApplyViewer while still in info mode to sync the final viewer state. Clearing
    /// prevSkyObject makes FlyToObject use the observer branch, with progress reversed. The
    /// completion delegate clears both objects.
    /// </summary>
    private void ZoomOut() {
        ApplyViewer(skyObject);
        States.isInfoMode = false;

        // Constellation flights slerp from lastRotation, so with reversed progress they end facing
        // the constellation as seen from Earth.
        lastRotation = QuaternionD.LookRotation(skyObject.directionFromEarth, SkyCore.navigator.GetObserverUpDirection());

        prevSkyObject = null;
        UpdateSceneObjectsInfoFade(1);

        skyViewer.SetObserverCamera(skyObject, lastScale, 
            delegate (float progress) {
                States.infoFade = progress;
                UpdateSceneObjectsInfoFade(1 - progress);

                FlyToObject(skyObject, 1 - progress);
            }, 
            delegate {
                selection.SetSelectedObject(skyObject);
                starSurface.gameObject.SetActive(false);

                UpdateSceneObjectsInfoFade(0);

                _isAnimating = false;

                if (infoCameraZoomedOut != null) {
                    infoCameraZoomedOut();
                }

                skyObject = prevSkyObject = null;
            }
        );
    }

    /// <summary>
    /// Meteor showers keep the sky, stars and solar objects at full. Otherwise the sky dome fades
    /// as infoFade^20, so 0.9 gives about 0.12. Stars stay at 0.6 or above, and the gala stays at
    /// 1, whenever baseFov is 15° or more.
    /// </summary>
    private void UpdateSceneObjectsInfoFade(float progress) {

        // HACK: Для звездного дождя затухание не нужно

        if (skyObject != null && skyObject.type == SkyObjectType.MeteorShower) {

            todSky.infoFade = 1;
            StarsScript.infoFade = 1;
            SolarScript.infoFade = 1;

        } else {

            todSky.infoFade = Mathf.Pow(States.infoFade, 20);
            StarsScript.infoFade = viewer.baseFov >= GalaHidingThreshold ? 0.6f + States.infoFade * (1 - 0.6f) : States.infoFade;
            SolarScript.infoFade = States.infoFade;
        }

        galaScript.infoFade = viewer.baseFov >= GalaHidingThreshold ? 1 : States.infoFade;
        States.flyProgress = progress;
    }

    /// <summary>
    /// Does nothing without a current object. Otherwise it resets the viewer, passing false for
    /// stars, and then calls ZoomOut.
    /// </summary>
    public void Hide() {
        if (skyObject == null) {
            return;
        }
        _isAnimating = true;

        SkyCore.HideTrajectories();

        viewer.AnimatedReset(skyObject.type != SkyObjectType.Star, delegate {
            ZoomOut();
        });
    }

    /// <summary>
    /// Faces from the body toward its parent. The distance is set at once to the framing distance,
    /// or beyond the body if it is a child of the current object, and the rotation is then
    /// animated.
    /// </summary>
    public void OnSelectObject(SolarObject solar) {
        if (solar == null) {
            return;
        }
        var skPr = solar.position - solar.baseObject.parent.GetPosition(SkyCore.navigator);
        var dir = -skPr.normalized;

        var rot = QuaternionD.LookRotation(dir, skyViewer.ObserverUp);

        viewer.CameraDistance = Math.Max(SolarCameraDistance(viewer.ColliderRadius, viewer.baseFov, ScreenGap()), MissionGap(solar));
        viewer.AnimatedRotationAndZoom(rot, 1, viewer.CalcTime(rot, 1));
    }

    /// <summary>
    /// Solar objects use the body's local rotation at the navigator's JD; other objects use the
    /// scene transform, or identity when there is none.
    /// </summary>
    private QuaternionD InfoObjectRotation() {
        var sObj = skyObject as SolarObject;

        if (sObj != null) {
            return sObj.baseObject.GetLocalRotation(SkyCore.navigator.JD);
        } else if (infoObject != null) {
            return (QuaternionD)infoObject.transform.rotation;
        } else {
            return QuaternionD.identity;
        }
    }

    public void SetRotation(double lon, double lat) {
        SetRotationAndZoom(lon, lat, viewer.UserTan);
    }

    /// <summary>
    /// Ignored while animating. It turns -lon-90° about the body's up axis and then lat° about its
    /// right axis; lon 0, lat 0 gives -90° about up.
    /// </summary>
    public void SetRotationAndZoom(double lon, double lat, double tan) {
        if (IsAnimating) {
            return;
        }
        var rot = InfoObjectRotation();

        rot = QuaternionD.AngleAxis((-lon - 90) * (Math.PI / 180), rot * Vector3D.up) * rot;
        rot = QuaternionD.AngleAxis(lat * (Math.PI / 180), rot * Vector3D.right) * rot;

        viewer.AnimatedRotationAndZoom(rot, tan, viewer.CalcTime(rot, tan));
    }

    /// <summary>
    /// Inverts the mapping of SetRotationAndZoom: the hit vertex is taken into the body frame and
    /// converted to degrees, and the +90 undoes the -90 there. On a miss both values are 0 and the
    /// result is false.
    /// </summary>
    public bool ScreenToLonLat(Vector3D pos, out double lon, out double lat) {
        Vector3D vertex;
        if (viewer.ScreenToVertex(pos, out vertex)) {
            var rot = InfoObjectRotation();

            MathEx.DecartToLonLatDeg(QuaternionD.Inverse(rot) * vertex, out lon, out lat);
            lon = lon + 90;

            return true;
        } else {
            lon = lat = 0;
            return false;
        }
    }

    public GameObject InfoObject {
        get { return infoObject; }
    }

    /// <summary>
    /// Places the star relative to the observer camera and scales it by Size. It is rotated by the
    /// inverse viewer rotation conjugated by the sky rotation, so the star turns instead of the
    /// camera.
    /// </summary>
    private void SetInfoStar() {
        starSurface.transform.position = (Vector3)starSurface.skyObject.position + skyViewer.ObserverCamera.transform.position;
        starSurface.transform.localScale = starSurface.Size * Vector3.one;
        starSurface.transform.rotation = (Quaternion)(skyViewer.Rotation * QuaternionD.Inverse(viewer.Rotation) * QuaternionD.Inverse(skyViewer.Rotation));
    }

    public Action infoCameraUserAction;
    public Action infoCameraZoomedOut;
    public Action infoCameraZoomedIn;

    /// <summary>
    /// For a constellation, once the fade-in is complete (infoFade 0), a touch stops any running
    /// animation; OnEnd then animates back to the base rotation.
    /// </summary>
    public void OnBegin(Vector3 pos) {

        if (States.infoFade == 0 && skyObject.type == SkyObjectType.Constellation) {
            viewer.StopAnimation();
        }

        viewer.OnBegin(pos);
    }

    public void OnEnd() {
        if (States.infoFade == 0 && skyObject.type == SkyObjectType.Constellation) {
            viewer.AnimatedRotation(viewer.baseRotation, 10);
        }

        viewer.OnEnd();
    }

    /// <summary>
    /// Each input handler notifies infoCameraUserAction before forwarding to the viewer. OnSlide
    /// does not pass deltaTime on.
    /// </summary>
    public void OnMove(Vector3 pos, Vector3 deltaPos) {
        if (infoCameraUserAction != null) {
            infoCameraUserAction();
        }
        viewer.OnMove(pos, deltaPos);
    }

    public void OnMove2(Vector2[] pos, Vector2[] deltaPos) {
        if (infoCameraUserAction != null) {
            infoCameraUserAction();
        }
        viewer.OnMove2(pos, deltaPos);
    }

    public void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime) {
        if (infoCameraUserAction != null) {
            infoCameraUserAction();
        }
        viewer.OnSlide(pos, deltaPos);
    }

    public void OnWheel(float wheel) {
        if (infoCameraUserAction != null) {
            infoCameraUserAction();
        }
        viewer.OnWheel(wheel);
    }

    public bool IsAnimating {
        get { return _isAnimating; }
    }

    /// <summary>
    /// Returns the distance from the observer. For the current object, while infoFade is below 1,
    /// it is capped at the camera distance.
    /// </summary>
    public double TargetDistance(SkyObject obj) {
        var distance = Vector3D.Distance(obj.position, SkyCore.navigator.GetObserverPosition());
        if (States.infoFade < 1 && obj == skyObject) {
            distance = Math.Min(distance, viewer.CameraDistance);
        }
        return distance;
    }

    /// <summary>
    /// Multiplies tan(baseFov/2) by the clamped user tan raised to userCoef. For example, fov 90°,
    /// user tan 2 and coef 0.5 give 1 × √2 ≈ 1.41.
    /// </summary>
    public double SmartTan(double userCoef) {
        var initTan = Math.Tan(viewer.baseFov / 2 * (Math.PI / 180));
        var resultUserTan = MathEx.clamp(viewer.UserTan, viewer.MinUserTan, viewer.MaxUserTan);
        var resultTan = initTan * Math.Pow(resultUserTan, userCoef);
        return resultTan;
    }
}
