/*
 * Drives the scene object for one satellite: each UpdateVisibility call fades its point sprite,
 * moves it to the satellite's position, picks between the point surface and the 3D model, and
 * draws a short trailing line. Create must run first, since it binds the satellite, initializes
 * both surfaces and seeds the tail buffer. The tail is an eight-slot ring buffer that UpdateTail
 * writes once per update. OnEnable and application resume refill that buffer with a single
 * position and reset alpha to zero, so no stale segment is drawn.
 */
using Evrerel.MathLib;
using Evrerel.Sky;
using UnityEngine;

namespace Evrerel.Sky
{
    public class SatelliteGameObject : SkyGameObject
    {
        public Satellite satellite;
        public SatelliteModelSurface model;
        public SatellitePointSurface point;
        public PlainLineMesh tail;

        private Color    spriteColor;
        private Color    pointColor;
        private Color    tailColor;
        private Color    modelColor;
        /// <summary>
        /// Fade level in 0..1 that UpdateAlpha moves toward 1 while active and toward 0 otherwise;
        /// selection sets it directly to the info fade.
        /// </summary>
        private float    alpha        = 0f;

        /// <summary>
        /// Julian date seen at the end of the previous UpdateVisibility; UpdateTail draws the tail
        /// only when the current date differs, i.e. while time is moving.
        /// </summary>
        private double lastJD;
        
        /// <summary>
        /// Number of ring slots, and also the starting value of the tailWasVisible countdown.
        /// </summary>
        private int tailLength        = 8;

        /// <summary>
        /// Ring of positions keyed 0..tailLength-1; tailStart is the slot written next, so the slot
        /// after it holds the oldest position.
        /// </summary>
        private System.Collections.Generic.SortedDictionary<int, Vector3D> tailPath;
        private int tailStart;
        /// <summary>
        /// Countdown set to tailLength on each visible update and lowered by one per update, which
        /// keeps IsActive true for seven more updates after the satellite leaves view so the tail
        /// can fade.
        /// </summary>
        private int tailWasVisible;

        public SatelliteGameObject()
        {
        }

        override public SkyObject SkyObject
        {
            get
            {
                return satellite;
            }
        }

        public void Create(Satellite satellite)
        {
            this.satellite = satellite;

            name = satellite.tag;

            // The point starts shown and the model hidden; UpdateSurface switches to the model
            // later, once it is loaded and large enough.
            if (null != point)
            {
                point.Init(satellite, this.transform);
                point.gameObject.SetActive(true);
            }

            if (null != model)
            {
                model.Init(satellite, this.transform);
                model.gameObject.SetActive(false);
            }

            if (tailPath == null)
                tailPath = new System.Collections.Generic.SortedDictionary<int, Vector3D>();

            // Every slot starts at the current position, so the first tail drawn is collapsed at
            // the satellite.
            for (int i = 0; i < tailLength; ++i)
            {
                Vector3D point = satellite.position;
                tailPath[i] = point;
            }

            tail.lineWidth = 0.5f * point.PixelSize;
        }

        /// <summary>
        /// Refills the tail on re-enable so the line does not join positions from before the object
        /// was disabled.
        /// </summary>
        void OnEnable()
        {
            if (null != tailPath && null != satellite)
            {
                alpha = 0f; // force tail clear on enable

                for (int i = 0; i < tailLength; ++i)
                {
                    Vector3D point = satellite.position;
                    tailPath[i] = point;
                }
            }
        }
        
        void UpdateTail(bool selected, bool isVisible)
        {
            if (isVisible)
                tailWasVisible = tailLength;

            // The current position goes into the ring even while the tail is hidden, so the
            // history keeps up.
            tailPath[tailStart] = this.transform.localPosition;

            bool nowMode = TimeManager.Instance.NowMode;
            bool totalActive = IsActive;
            // The tail shows only for an unselected, active satellite while not in now mode and
            // when the date changed since the last update; otherwise it is hidden.
            if (!selected && totalActive && !nowMode && lastJD != TimeManager.Instance.JD)
            {
                if (!tail.gameObject.activeSelf)
                {
                    tail.gameObject.SetActive(true);

                    // On first showing, all slots collapse to the current position so points from
                    // the hidden period are not drawn.
                    for (int i = 0; i < tailLength; ++i)
                    {
                        tailPath[i] = this.transform.localPosition;
                    }
                }

                // The start index is the slot after the one just written, the oldest entry: with
                // tailStart 3 the new point lands in slot 3 and 4 is passed.
                tail.GenerateMesh(tailPath, (tailStart + 1) % tailLength, tailLength, satellite.position);
            }
            else
            {
                if (tail.gameObject.activeSelf)
                    tail.gameObject.SetActive(false);
            }

            // Advance and wrap, so 7 becomes 0.
            tailStart = tailStart + 1;
            tailStart = tailStart % tailLength;

            // Clamped at zero so the countdown stays non-negative while the satellite stays out of
            // view.
            tailWasVisible--;
            if (tailWasVisible < 0)
                tailWasVisible = 0;
        }

        /// <summary>
        /// Chooses which surface represents the satellite and writes the chosen one's pixel size
        /// back to the satellite.
        /// </summary>
        void UpdateSurface(bool isVisible)
        {
            float pointPixelSize = point.PixelSize;
            float modelPixelSize = model.PixelSize;
            
            point.IsVisible = isVisible;
            model.IsVisible = isVisible;

            // The point wins when twice its size exceeds the model's or when IsBought is false:
            // point 4 with model 6 gives 8 > 6, so the point is shown; point 4 with model 10 gives
            // the model if bought.
            bool pointHightPriority = pointPixelSize * 2f > modelPixelSize || !IsBought;

            if (pointHightPriority)
            {
                ChangeSurfaceState(false);
            }

            // preload selected object
            if (VisualState.SupportPreloadSelectedObject() && pointHightPriority)
            {
                if (!model.IsReady && SkyCoreBase.IsBusy(satellite))
                {
                    model.Load();
                }

                if (model.IsReady && !SkyCoreBase.IsBusy(satellite))
                {
                    model.Unload();
                }
            }

            if (!pointHightPriority && isVisible)
            {
                // A model that is not yet loaded starts loading, and the point stays and counts as
                // the shown surface for this update's pixel size.
                if (!model.IsReady)
                {
                    model.Load();
                    pointHightPriority = true;
                }
                else
                {
                    ChangeSurfaceState(true);
                }
            }

            satellite.PixelSize = pointHightPriority ? pointPixelSize : modelPixelSize;
        }

        /// <summary>
        /// True shows the model and hides the point; false does the reverse. Each branch acts only
        /// when the target surface is not already active, so repeated calls change nothing.
        /// </summary>
        void ChangeSurfaceState(bool state)
        {
            if (state)
            {
                if (model != null && !model.gameObject.activeSelf)
                {
                    point.gameObject.SetActive(!state);
                    
                    // Color and transform are refreshed before activation so the model appears
                    // with current values.
                    model.UpdateColor(modelColor);
                    model.UpdateTransformation();
                    
                    model.gameObject.SetActive(state);
                }
            }
            else
            {
                if (model != null && model.gameObject.activeSelf)
                {
                    point.UpdateTransformation();
                    point.gameObject.SetActive(!state);
                    model.gameObject.SetActive(state);

                    // Model resources are released on hiding unless the satellite is busy.
                    if (!SkyCoreBase.IsBusy(satellite))
                        model.Unload();
                }
                else if (!point.gameObject.activeSelf)
                {
                    point.UpdateTransformation();
                    point.gameObject.SetActive(!state);
                }
            }
        }

        public void UpdateVisibility()
        {
            bool selected = SkyCoreBase.Viewer.TrackedObject == satellite;

            bool activity = IsActive;

            // The fade runs first, so an object whose alpha has reached zero can switch itself off
            // before position and surfaces are touched.
            UpdateAlpha(selected, activity);

            // When "should show" (alpha above zero, or selected) disagrees with the active state,
            // the state is set from IsActive; an object that is fading out stays active until its
            // alpha reaches 0.
            if ((alpha > 0 || selected) != gameObject.activeSelf)
            {
                gameObject.SetActive(activity);
            }

            if (!gameObject.activeSelf)
            {
                return;
            }

            transform.localPosition = (Vector3)satellite.position;

            bool isVisible = SkyCoreBase.Viewer.IsVisible(satellite);
            
            UpdateSurface(isVisible);
            UpdateTail(selected, isVisible);

            // Stored last, so UpdateTail in this call still compared against the previous date.
            lastJD = TimeManager.Instance.JD;
        }

        bool IsActive
        {
            get 
            {
                // Active when in view or within the tail countdown, and only while the satellite's
                // time is valid.
                return (SkyCoreBase.Viewer.IsVisible(satellite) || tailWasVisible > 0) && satellite.IsValidTime;
            }
        }

        public virtual bool IsBought { get; set; }

        void UpdateAlpha(bool selected, bool activity)
        {
            Color color = pointColor;
            float fade = InfoState.infoFade;

            if(activity)
            {
                if (!selected)
                {
                    // Fading in passes Time.deltaTime / 0.5 to go_to, while fading out passes
                    // Time.deltaTime / 0.1, a five times larger argument. The shown alpha is
                    // cubed, so alpha 0.5 gives 0.125 before the info fade.
                    MathEx.go_to(ref alpha, 1f, Time.deltaTime / 0.5f);
                    color.a = alpha * alpha * alpha * fade;
                }
                else
                {
                    // A selected object skips the fade and takes the info fade directly.
                    alpha = fade;
                    color.a = alpha;
                }
            }
            else
            {
                MathEx.go_to(ref alpha, 0f, Time.deltaTime / 0.1f);
                color.a = alpha * alpha * alpha;
                
                color.a *= fade;
            }

            // Colors are pushed only on change, and the tail gets the same alpha as the point.
            if (spriteColor != color)
            {
                spriteColor = color;

                Color color0 = tailColor;
                color0.a = color.a;
                tail.lineColor = color0;
                
                if (selected) // make it bright without invisible alpha
                    spriteColor.a = 1f;

                point.UpdateColor(spriteColor);
            }
        }

        /// <summary>
        /// Stores the colors for later fades and model switches; only the model color is applied
        /// now, while the point and tail pick theirs up in UpdateAlpha once the resulting color
        /// differs.
        /// </summary>
        public void UpdateColors(UnityEngine.Color pointColor, UnityEngine.Color tailColor, UnityEngine.Color modelColor)
        {
            this.pointColor  = pointColor;
            this.tailColor   = tailColor;
            this.modelColor  = modelColor;

            if (null != model)
            {
                model.UpdateColor(modelColor);
            }
        }

        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus == false)
            {
                // The same refill as OnEnable, but from the transform, so the tail does not span
                // the time spent paused.
                this.alpha = 0; //force tail clear on resume
                
                for (int i = 0; i < tailLength; ++i)
                {
                    tailPath[i] = this.transform.localPosition;
                }
            }
        }
    }
}
