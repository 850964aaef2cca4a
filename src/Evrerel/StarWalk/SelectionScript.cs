/*
 * Turns a tap on the sky view into a selected sky object and keeps that selection, the opacity of
 * its on-screen mark and its trajectory line in step. OnClick converts the tap to centred screen
 * coordinates and runs a chain of nearest-object searches: captions, missions, satellites, solar
 * bodies, Santa, constellations, then deep-sky objects and stars. Most later searches replace the
 * candidate only when strictly closer. The searches share SetIfNear and
 * CalcObjectScreenPositionAndDepth, which project an object and drop it when it lies behind the
 * viewer. The winner goes through SetSelectedObject, which logs analytics, plays a sound and shows
 * the trajectory, with the selected field as the state every member reads.
 */
using Evrerel.MathLib;
using Evrerel.Sky;
using UnityEngine;
using System;
using Evrerel.Metrics;
using System.Linq;
using UnityEngine.Assertions;


namespace Evrerel.StarWalk
{
    /// <summary>
    /// Entry point is OnClick; the public fields are the scene components and cameras that the
    /// searches and the selection side effects read.
    /// </summary>
    public class SelectionScript : MonoBehaviour, ISelection
    {
        /// <summary>
        /// All three cameras must be set, since OnClick returns without doing anything while any of
        /// them is null.
        /// </summary>
        public Camera observerCamera;
        public Camera starCamera;
        public Camera hudCamera;
        public SkyViewerScript skyViewer;
        public SolarScript solarScript;
        public ConstellationsScript constellationScript;
        public MeteorsScript meteorsScript;
        public SatellitesScript satellitesScript;
        public StarsScript starsScript;
        public InterfaceScript interfaceScript;
        public CaptionsScript captionsScript;
        public DSOScript dsoScript;
        public InfoCaptions infoCaptions;

        public SelectionMarkScript selectionMarkScript;

        // Кого перебираем, выбирая, и результат отбора
        SearchSelectionObject selected; 

        /// <summary>
        /// Forwards to the mark script; SetSelectedObject sets it to 1, and OnClick sets it to 0
        /// whenever a tap falls back to the previous or info object.
        /// </summary>
        public float MarkAlpha { get { return selectionMarkScript.MarkAlpha; } set { selectionMarkScript.MarkAlpha = value; } }

        // Текущий выбранный объект
        public SkyObject SelectedObject
        {
            // Returns null when nothing is selected.
            get
            {
                return selected == null ? null : selected.Obj;
            }

            set
            {
                // Clearing hides the trajectory of the current object, except in info mode, where
                // the trajectory is left drawn.
                if (value == null)
                {
                    if (selected != null && !InfoState.isInfoMode)
                    {
                        TrajectoryManager.Instance.HideTrajectory(selected.Obj.TrajectoryObject, SkyCore.skyViewer);
                    }
                    
                    selected = null;
                    return;
                }

                // A value set from outside gets distance and depth 0, as no tap produced it.
                SetSelectedObject(new SearchSelectionObject(value));
            }
        }

        /// <summary>
        /// Both properties give neutral values (Undefined and 0) when nothing is selected or the
        /// wrapper holds no object.
        /// </summary>
        public SkyObjectType SelectedObjectType { get { return (selected == null || selected.Obj == null) ? SkyObjectType.Undefined : selected.Obj.type; } }
        public int SelectedId { get { return (selected == null || selected.Obj == null) ? 0 : selected.Obj.id; } }

        /// <summary>
        /// Applies a selection and its side effects. Analytics, the log line and the sound run only
        /// when the wrapped object reference differs from the current one, so re-selecting the same
        /// object stays silent but still resets MarkAlpha.
        /// </summary>
        void SetSelectedObject(SearchSelectionObject obj)
        {
            var selectionChanged = obj != null && (selected == null || selected.Obj != obj.Obj);
            // Checked before selected is replaced, so a trajectory that OnClick hid just before is
            // drawn again even when the same object stays selected.
            var trajectoryNotShown = obj != null && TrajectoryManager.Instance.GetTrajectory(obj.Obj.TrajectoryObject, SkyCore.skyViewer) == null;

            if (selectionChanged)
            {
                Analytics.LogEvent("Object", "Select", obj.Obj.AnalyticsTag);
                Debug.Log("SelectObject: " + obj.Obj.AnalyticsTag + " type: " + ((int)obj.Obj.type) + " id: " + obj.Obj.id);

                Audio.PlayOneOfCategory(GetSoundCategory(obj.Obj));
            }

            selected = obj; 
            MarkAlpha = 1;

            // In info mode the focused object is not given the selection-styled trajectory.
            var isInfoModeWithSelectedTarget = InfoState.isInfoMode && obj.Obj == InfoState.skyObject;

            if (selectionChanged || trajectoryNotShown)
            {
                if (States.isTrajectoryEnabled && !isInfoModeWithSelectedTarget)
                {
                    // Line and dot colours come from the style keys for selected objects.
                    TrajectoryManager.Instance.ShowTrajectory(obj.Obj.TrajectoryObject, SkyCore.skyViewer, obj.Obj.tag, 0.5, Styles.Instance.ColorByKey("lineSelectedColor"), Styles.Instance.ColorByKey("dotSelectedColor"));
                }
            }
        }

        public bool UnselectWhenOffscreen { get { return false; } }

        void Start()
        {
        }

        void Update()
        {
            if (selected != null)
            {
                // When enabled, the selection is dropped once the object's depth is not positive
                // (behind the viewer) or its projected point leaves the screen.
                if (UnselectWhenOffscreen)
            {
                Vector3 SelectedPos;
                float SelectedDepth;
                    CalcObjectScreenPositionAndDepth(selected.Obj, out SelectedPos, out SelectedDepth);
                if (SelectedDepth <= 0 || !MathEx.CheckIsOnScreen(SelectedPos))
                {
                    Debug.Log("SelectionScript.Update: UNSELECT " + selected.Obj.Title);
                    SelectedObject = null;
                }
            }
        }
        }

        /// <summary>
        /// Resolves a tap into a selection. The order of the searches matters: a candidate with
        /// Distance 0 stops most later searches, and the final block below decides between keeping,
        /// toggling off and replacing the selection.
        /// </summary>
        public void OnClick(Vector2 pos)
        {
            if (observerCamera == null || starCamera == null || hudCamera == null)
            {
                return;
            }

            // The current trajectory is hidden up front; SetSelectedObject shows it again if the
            // selection ends up unchanged, through its trajectoryNotShown check.
            if (selected != null && !InfoState.isInfoMode)
            {
                TrajectoryManager.Instance.HideTrajectory(selected.Obj.TrajectoryObject, SkyCore.skyViewer);
            }

            // All projections below work in screen coordinates centred on the view, so the tap is
            // converted once here.
            pos = hudCamera.ScreenToScreenCenteredPoint(pos);
            if (skyViewer.IsTelescopeMirrorModeActive)
            {
                // In telescope mirror mode the image is flipped horizontally, so the tap's x is
                // flipped to match.
                pos.x = -pos.x;
            }

            SearchSelectionObject nearestObj = null;

            #region caption hit test
            if (captionsScript != null)
            {
                foreach (var pair in captionsScript.Captions)
                {
                    // Only captions with alpha above 0.1 can be hit. Planet captions are also
                    // skipped when the planet is not selectable or not visible.
                    if (pair.Value.alpha > 0.1f)
                    {
                        var captionObj = pair.Key as SolarObject;
                        if (pair.Key.type==SkyObjectType.Planet && (!captionObj.IsSelectable || !skyViewer.IsVisible(captionObj)))
                        {
                            continue;
                        }
                        // The caption box is grown by five pixel-scaled units on each side. With
                        // PixelScale 1, a 100 by 20 caption centred at (0,0) gives a rect from
                        // (-55,-15) sized 110 by 30.
                        var delta = pair.Value.PixelScale * 5;
                        var width = pair.Value.size.x;
                        var height = pair.Value.size.y;
                        Rect labelRect = new Rect(pair.Value.position.x - (width / 2) - delta, pair.Value.position.y - (height / 2) - delta, width + delta * 2, height + delta * 2);
                        if (labelRect.Contains(pos))
                        {
                            Debug.Log(pair.Value.Text + " hit");
                            // A later caption that also contains the tap overwrites an earlier
                            // hit. A caption hit has Distance 0, so it blocks the distance-based
                            // searches that follow.
                            nearestObj = new SearchSelectionObject(pair.Key);
                        }                        
                    }
                }
            }
            #endregion

            // Mission targets are searched only in the missions info mode and not during an
            // animation. A caption found by infoCaptions takes precedence over the nearest mission
            // marker.
            if (InfoState.isInfoMode && !InfoState.IsAnimating && InfoProvider.Instance.InfoMode == "MenuMissions")
            {
                if (infoCaptions != null)
                {
                    var missionObj = infoCaptions.FindCaptionedObject(pos);
                    if (missionObj != null)
                    {
                        nearestObj = new SearchSelectionObject(missionObj);
                    }
                }

                if (nearestObj == null)
                {
                    var capturedObj = CalcNearestMissionObject(pos);
                    if (capturedObj != null)
                    {
                        nearestObj = capturedObj;
                    }
                }
            }

            // Calculate objects
            if (nearestObj == null)
            {
                // The satellite search runs only while nothing has been found yet and does not
                // compare distances, so a caption or mission hit always wins over it.
                var capturedObj = CalcNearestSatelliteObject(pos);
                if (capturedObj != null)
                {
                    nearestObj = capturedObj;
                }
            }

            // Distance 0 means the tap is inside an object's disc or caption. That ends the chain;
            // otherwise a solar object replaces the candidate only if strictly closer.
            if (nearestObj == null || nearestObj.Distance > 0)
            {
                var capturedObj = CalcNearestSolarObject(pos);
                if (capturedObj != null)
                {
                    if (nearestObj == null || nearestObj.Distance > capturedObj.Distance)
                    {
                        nearestObj = capturedObj;
                    }
                }
            }

            if (nearestObj == null || nearestObj.Distance > 0)
            {
                var capturedObj = CalcNearestSantaObject(pos);
                if (capturedObj != null)
                {
                    if (nearestObj == null || nearestObj.Distance > capturedObj.Distance)
                    {
                        nearestObj = capturedObj;
                    }
                }
            }

            if (nearestObj == null || nearestObj.Distance > 0)
            {
                var capturedObj = CalcNearestConstellationObject(pos);
                if (capturedObj != null)
                {
                    if (nearestObj == null || nearestObj.Distance > capturedObj.Distance)
                    {
                        nearestObj = capturedObj;
                    }
                }
            }

            // The fallback target: in info mode the selection returns to the info object,
            // otherwise it becomes null.
            var prevSelectedSkyObject = InfoState.isInfoMode ? new SearchSelectionObject(InfoState.skyObject) : null;
            //automatic deselection
            if (nearestObj == null && selected != null)
            {
                Vector3 SelectedPos;
                float SelectedDepth;
                CalcObjectScreenPositionAndDepth(selected.Obj, out SelectedPos, out SelectedDepth);
                if (SelectedDepth > 0 && ScreenDistance(SelectedPos.x, SelectedPos.y, ref pos) < 32 * Utils.PixelScale(1))
                {
                    {
                        SetSelectedObject(prevSelectedSkyObject);
                        MarkAlpha = 0;
                        return;
                    }
                }
            }

            // Deep-sky objects and stars are searched only when no candidate lies within 10
            // pixel-scaled units, and never in info mode or during an animation. Deep-sky objects
            // also require the purchase.
            if (nearestObj == null || (nearestObj.Distance > 10 * Utils.PixelScale(1)))
            {
                if (!InfoState.isInfoMode && !InfoState.IsAnimating)
                {
                    if (dsoScript.IsBought)
                    {
                        var capturedObj = CalcNearestDSOObject(pos);
                        if (capturedObj != null)
                        {
                            if (nearestObj == null || nearestObj.Distance>capturedObj.Distance)
                            {
                                nearestObj = capturedObj;
                            }
                        }
                    }

                    var star_capturedObj = CalcNearestStarObject(pos);
                    if (star_capturedObj != null)
                    {
                        if (nearestObj==null || nearestObj.Distance>star_capturedObj.Distance)
                        {
                            nearestObj = star_capturedObj;
                        }
                    }
                }
            }
            
            // If nothing was hit, the hit is the info object, or the hit is the already selected
            // object, the selection falls back and the mark is hidden. A second tap on the same
            // object therefore deselects it.
            if (nearestObj == null || nearestObj.Obj == InfoState.skyObject || (selected!=null && selected.Obj==nearestObj.Obj))
            {
                SetSelectedObject(prevSelectedSkyObject);
                MarkAlpha = 0;
            }
            else
            {
                SetSelectedObject(nearestObj);
                if (nearestObj != null)
                {
                    // A new selection gives the ads component a chance to show an interstitial
                    // under the "SelectObject" tag.
                    interfaceScript.ads.TryToShowInterstitial("SelectObject");
                }
            }
        }

        /// <summary>
        /// Projects the object's direction into centred screen coordinates using the viewer's
        /// rotation and Tan. Depth is the squared world distance to the viewer while the projected
        /// z is positive, and 0 otherwise, which callers read as "behind the viewer".
        /// </summary>
        public void CalcObjectScreenPositionAndDepth(SkyObject obj, out Vector3 screenPos, out float depth)
        {
            screenPos = (Vector3)MathEx.WorldToScreenCenteredPoint(obj.GetDirection(skyViewer), skyViewer.Rotation, skyViewer.Tan);
            depth = screenPos.z > 0 ? (float)Vector3D.SqrDistance(obj.position, skyViewer.Position) : 0;
        }

        /// <summary>
        /// Search result: Distance is the screen gap from the tap to the object's edge (0 means
        /// inside). Depth breaks ties between several zero-distance hits.
        /// </summary>
        class SearchSelectionObject
        {
            public SkyObject Obj;
            public float Distance;
            public float Depth;

            public SearchSelectionObject(SkyObject obj, float distance = 0, float depth = 0)
            {
                Obj = obj;
                Distance = distance;
                Depth = depth;
            }
        }

        /// <summary>
        /// Keeps nearestObj as the better of itself and obj. A zero-distance hit beats any non-zero
        /// candidate, and among zero hits the smaller depth, the nearer object, wins. Other
        /// distances must be within 10 pixel-scaled units and strictly smaller than the current
        /// one. Example at PixelScale 1: a current candidate at 6 is replaced by one at 4, while
        /// one at 12 is rejected.
        /// </summary>
        void SetIfNear(ref SearchSelectionObject nearestObj, SkyObject obj, DistanceHandle distance)
        {
            Vector3 screenPosition;
            float depth;
            CalcObjectScreenPositionAndDepth(obj, out screenPosition, out depth);
           
            if (depth <= 0)
            {
                return;
            }

            var screenSelectionRadius = 10 * Utils.PixelScale(1);

            var absoluteDist = distance(screenPosition);
            if (absoluteDist == 0)
            {
                if (nearestObj == null ||
                    (nearestObj.Distance > 0 || nearestObj.Depth > depth))
                {
                    nearestObj = new SearchSelectionObject(obj, absoluteDist, depth);
                }
                return;
            }

            if (absoluteDist <= screenSelectionRadius)
            {
                if (nearestObj == null || nearestObj.Distance > absoluteDist)
                {
                    nearestObj = new SearchSelectionObject(obj, absoluteDist, depth);
                }
            }
        }

        SearchSelectionObject CalcNearestSolarObject(Vector2 pos)
        {
            SearchSelectionObject nearestObj = null;

            // Asteroids, comets and dwarf planets are considered only when the small-objects pack
            // is bought. Every other solar object needs only to be selectable and visible.
            SkyCore.objects.solarObjects.ForEach(obj =>
            {
                bool minorPlanet = obj.type == SkyObjectType.Asteroid || obj.type == SkyObjectType.Comet || obj.type == SkyObjectType.Dwarf;
                if (obj.IsSelectable && skyViewer.IsVisible(obj) && (!minorPlanet || (minorPlanet && solarScript.IsSmallSolarObjectsBought)))
                { 
                      SetIfNear(ref nearestObj, obj, (Vector2 screenPosition) =>
                    {
                        //calculating distance to the edge of planet
                        var candidateRadiusToPlace = SkyCore.skyViewer.PixelSize(obj) / 2;

                        // The distance is measured to the disc edge and clamped at zero. A
                        // 40-pixel disc with its centre 25 pixels from the tap gives max(0, 25 -
                        // 20) = 5.
                        return Mathf.Max(0, ScreenDistance(screenPosition.x, screenPosition.y, ref pos) - candidateRadiusToPlace);
                      });                     
                }
            });
            return nearestObj;
        }

        SearchSelectionObject CalcNearestMissionObject(Vector2 pos)
        {
            SearchSelectionObject nearestObj = null;
            // Missions use a fixed 32-unit radius whatever their drawn size, so any tap inside
            // that circle counts as a zero-distance hit.
            float radius = 32f * Utils.PixelScale(1);

            SkyCore.objects.map[SkyObjectType.Mission].ForEach(obj =>
            {
                if (skyViewer.IsVisible(obj))
                {
                    SetIfNear(ref nearestObj, obj, (Vector2 screenPosition) =>
                    {
                        return Mathf.Max(0, ScreenDistance(screenPosition.x, screenPosition.y, ref pos) - radius);
                    });
                }
            });

            return nearestObj;
        }

        SearchSelectionObject CalcNearestConstellationObject(Vector2 pos)
        {
            var nearestObj = null as SearchSelectionObject;

            // Constellations can be picked only while their images or lines are shown and the
            // constellation component is active.
            if (!States.isConstellationImageVisible && !States.isConstellationLinesVisible)
            {
                return null;
            }

            var constellationScript = this.constellationScript;
            if (constellationScript == null || !constellationScript.gameObject.activeInHierarchy)
            {
                return null;
            }

            var maxRadius = Utils.PixelScale(1) * 32f;

            foreach (var obj in constellationScript.gameObjects.Values)
            {
                if (!obj.gameObject.activeInHierarchy)
                {
                    continue;
                }

                var pxSize = SkyCore.skyViewer.PixelSize(obj.SkyObject);
                // The hit radius is half the constellation's pixel size, capped at 32 pixel-scaled
                // units.
                var radius = Mathf.Min(maxRadius, pxSize / 2);

                // Unlike the solar search, this distance is not clamped. A tap inside the radius
                // gives a negative value, which passes the radius test in SetIfNear, beats any
                // positive distance, and makes OnClick's Distance > 0 checks false.
                SetIfNear(
                    ref nearestObj, 
                    obj.SkyObject, 
                    screenPosition => ScreenDistance(screenPosition.x, screenPosition.y, ref pos) - radius);
            }

            return nearestObj;
        }

        SearchSelectionObject CalcNearestDSOObject(Vector2 pos)
        {
            var nearestObj = null as SearchSelectionObject;
            // Deep-sky objects whose half pixel size is under 2 pixel-scaled units return
            // float.MaxValue, so they never pass SetIfNear. Larger ones use an unclamped edge
            // distance that can go negative, as with constellations.
            var minRadius = 2f * Utils.PixelScale(1);

            SkyCore.objects.deepSpaceObjects.ForEach(obj =>
            {
                if (SkyCoreBase.Viewer.IsVisible(obj))
                {
                    SetIfNear(ref nearestObj, obj, screenPosition =>
                    {
                        var pxSize = SkyCore.skyViewer.PixelSize(obj);

                        if (pxSize / 2 < minRadius)
                        {
                            return float.MaxValue;
                        }

                        var objRadius = pxSize / 2;
                        return ScreenDistance(screenPosition.x, screenPosition.y, ref pos) - objRadius;
                    });
                }
            });

            return nearestObj;
        }
        
        SearchSelectionObject CalcNearestSatelliteObject(Vector2 pos)
        {
            var nearestObj = null as SearchSelectionObject;

            // While satellites are hidden, only the currently selected satellite remains tappable,
            // so a tap can still reach it.
            var isSatelliteSelected = selected != null && selected.Obj.type == SkyObjectType.Satellite;

            if (!States.isSatellitesVisible && !isSatelliteSelected)
            {
                return null;
            }

            satellitesScript.satellitesOnScreen.ForEach(obj =>
            {
                // Satellites whose IsValidTime is false are skipped.
                if (!obj.IsValidTime)
                {
                    return;
                }

                if (!States.isSatellitesVisible)
                {
                    if (!isSatelliteSelected || selected.Obj.id != obj.id)
                    {
                        return;
                    }
                }

                SetIfNear(ref nearestObj, obj, (Vector2 screenPosition) =>
                {
                    var pxSize = SkyCore.skyViewer.PixelSize(obj);
                    var candidateRadiusToPlace = pxSize / 2;
                    return Mathf.Max(0, ScreenDistance(screenPosition.x, screenPosition.y, ref pos) - candidateRadiusToPlace);
                });
            });

            return nearestObj;
        }
        
        SearchSelectionObject CalcNearestSantaObject(Vector2 pos)
        {
            // There is at most one such object, and the search returns null when it is absent.
            var obj = SkyCore.objects.santa;
            var nearestObj = null as SearchSelectionObject;

            if (obj != null)
            {
                SetIfNear(ref nearestObj, obj, screenPosition =>
                {
                    var pxSize = SkyCore.skyViewer.PixelSize(obj);

                    var candidateRadiusToPlace = pxSize / 2;
                    return Mathf.Max(0, ScreenDistance(screenPosition.x, screenPosition.y, ref pos) - candidateRadiusToPlace);
                });
            }

            return nearestObj;
        }

        /// <summary>
        /// Plain Euclidean distance between a projected point and the tap. The tap is passed by
        /// ref, so callers must not assign to it.
        /// </summary>
        static float ScreenDistance(float x, float y, ref Vector2 pos2)
        {
            x -= pos2.x;
            y -= pos2.y;
            return Mathf.Sqrt(x * x + y * y);
        }

        
        /// <summary>
        /// Maps an object's projected centred screen position to its distance from the tap;
        /// SetIfNear treats 0 specially.
        /// </summary>
        delegate float DistanceHandle(Vector2 screenPosition);

        /// <summary>
        /// Reads the star meshes directly instead of going through SetIfNear. Star sets are walked
        /// in order until the first inactive set. Sets past index 1 whose radius is below the
        /// minimum end the walk.
        /// </summary>
        SearchSelectionObject CalcNearestStarObject(Vector2 pos)
        {
            var nearestObj = (SearchSelectionObject)null;

            if (starsScript == null || !starsScript.gameObject.activeInHierarchy)
            {
                return null;
            }

            var starSelectionScreenRadius = 16 * Utils.PixelScale(1);

            var starMinimalRadius = StarsScript.MinRadius; // Minimal visible shader radius

            // Convert 2D-position to 3D unit vector:
            Vector3 dir = (Vector3)MathEx.ScreenCenteredToWorldPoint((Vector3D)pos, skyViewer.Rotation, skyViewer.Tan).normalized;

            // Maximum squared distance between unit vectors of stars within selection radius around direction:
            var maxSqrDistance = (float)System.Math.Pow(skyViewer.FieldOfView * starSelectionScreenRadius / Screen.height, 2);

            SkyObject star = null;
            var bestDistance = float.MaxValue;
            for (int si = 0; si != starsScript.stars.Length; ++si)
            {
                // Loop while stars visible
                if (!starsScript.stars[si].gameObject.activeInHierarchy)
                {
                    break;
                }

                var starSetScale = starsScript.stars[si].scale;
                var starRadius = starsScript.RadiusScale(si, States.magnitude, skyViewer.Scale);

                // Skip if other stars are too small:
                if (si>1 && starRadius < starMinimalRadius)
                    break;
                
                // Each star uses four vertices. The first vertex is taken as its position, and for
                // sets 0 and 1 the third vertex's uv2.x holds its size.
                Vector3[] vertices = starsScript.starMeshes[si].vertices;
                Vector2[] uv2 = starsScript.starMeshes[si].uv2;
                int count = starsScript.starCounts[si];
                
                for (int vi = 0; vi != count; ++vi)
                {
                    var currSqrDistance = MathEx.SqrDistance(ref vertices[vi * 4], ref dir);

                    if (currSqrDistance > maxSqrDistance)
                    {
                        continue;
                    }

                    var pos3D = (Vector3D)vertices[vi * 4];
                    var worldToScreenCenteredPoint = skyViewer.WorldToScreenCenteredPoint(ref pos3D);
                    var screenPosition = (Vector3)worldToScreenCenteredPoint;

                    // Stars behind the viewer or outside the screen half-extents are dropped even
                    // when inside the prefilter cone.
                    if (screenPosition.z <= 0 || Mathf.Abs(screenPosition.x) >= Screen.width / 2f ||
                        Mathf.Abs(screenPosition.y) >= Screen.height / 2f)
                    {
                        continue;
                    }
                    var candidateRadiusToPlace = starRadius;
                    //stars in hemisphere have other radius calculations
                    if (si == 0 || si == 1)
                    {
                        // In sets 0 and 1, the first star whose scaled size is below the minimum
                        // ends the scan of that set.
                        var size = uv2[vi * 4 + 2].x * starSetScale;
                        if (size < starMinimalRadius)
                        {
                            break;
                        }

                        candidateRadiusToPlace = starsScript.FirstShaderRadius(size);
                    }

                    // Distance to the star's drawn edge, clamped at zero, and kept only within 16
                    // pixel-scaled units.
                    var newDist = Mathf.Max(0,
                        ScreenDistance(screenPosition.x, screenPosition.y, ref pos) - candidateRadiusToPlace);

                    if (newDist > starSelectionScreenRadius)
                    {
                        continue;
                    }

                    if (nearestObj != null && nearestObj.Distance <= newDist)
                    {
                        continue;
                    }

                    if (newDist < bestDistance)
                    {
                        var candidateStar = starsScript.GetStar(si, vi);
                        // A star fainter than the current magnitude limit is still selectable when
                        // it belongs to the star graph of the nearest constellation.
                        var starIsVisible = StarsScript.Limit(0, States.magnitude, skyViewer.Scale) <= candidateStar.MagnitudeIndex/2f;

                        if (!starIsVisible)
                        {
                            if (!IsStarVisibleInConstellation(candidateStar))
                            {
                                continue;
                            }
                        }
                        
                        star = candidateStar;
                        bestDistance = newDist;
                    }
                    
                }

                if (nearestObj!=null)
                {
                    break;
                }
            }

            if (star != null)
            {
                // The result carries Depth float.MaxValue; OnClick compares only Distance against
                // the other candidates.
                nearestObj = new SearchSelectionObject(star, bestDistance, float.MaxValue);
            }

            return nearestObj;
        }

        bool IsStarVisibleInConstellation(Star star)
        {
            // Returns false when constellation images are shown without lines. Otherwise the
            // answer is membership in the star graph of constellationScript.Nearest, and false
            // when that graph is null.
            var show = !(States.isConstellationImageVisible && !States.isConstellationLinesVisible);
            if (!show)
            {
                return false;
            }

            var nearestConstellation = constellationScript.Nearest;
            var starGraph = constellationScript.ConstellationStarGraph(nearestConstellation);
            if (starGraph == null)
            {
                return false;
            }

            return starGraph.Contains(star);
        }
        
        /// <summary>
        /// Maps an object type to the audio category played on selection. Satellites and missions
        /// are split by id, with two ids getting their own categories. Any type not listed yields
        /// an empty string.
        /// </summary>
        public static string GetSoundCategory(SkyObject obj)
        {
            switch (obj.type)
            {
                case SkyObjectType.Constellation:
                    return "Constellations";
                case SkyObjectType.DeepSpace:
                    return "DSO";
                case SkyObjectType.Planet:
                    return "Planets";
                case SkyObjectType.Satellite:
                case SkyObjectType.Mission:
                    switch (obj.id)
                    {
                        case 25544: return "ISS";
                        case 37820: return "Tiangong";
                        default: return "Satellites";
                    }
                case SkyObjectType.Star:
                case SkyObjectType.MeteorShower:
                case SkyObjectType.Asteroid:
                case SkyObjectType.Dwarf:
                case SkyObjectType.Comet:
                    return "Stars";
            }

            return string.Empty;
        }
    }
}
