/*
 * Places a deep-sky object on the unit sphere, sizes and orients its mesh, and fades a marker
 * point and the body in and out. Start computes position, scale and rotation from dso, subscribes
 * to style changes and then calls LoadResources. A subclass calls ResourcesLoaded to fade the body
 * in. Update moves opacityAnimation's value into bodyOpacity. While the point is active, Update
 * also rescales the point to dso.MinPixelSize on screen and sends it a fresh mvp1. UpdateColor
 * applies the alphas and switches the point on or off according to whether pointAlpha is zero.
 */
using UnityEngine;

using Evrerel.Astronomy;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class DeepSpaceGameObject : SkyGameObject
    {
        /// <summary>
        /// Scale factor for point/body fade in/out animation
        /// </summary>
        public float fadePointColorRate = 4f;

        /// <summary>
        /// Scale factor for point/body color fade in/out animation
        /// </summary>
        public float fadeColorRate = 4f;

        [HideInInspector]
        public DeepSpaceObject dso;
        public Color color;

        // Opacity state of body from zero (not visible) to one (max visible value).
        protected float bodyOpacity = 0f;

        // Animation object for bodyOpacity variable.
        protected AnimatedFloat opacityAnimation = new AnimatedFloat();

        public GameObject point;
        public MeshFilter pointMeshFilter;
        private Renderer pointRenderer;

        protected Renderer meshRenderer;

        protected Matrix4x4 mvp1 = Matrix4x4.identity;

        public override SkyObject SkyObject { get { return dso; } }

        // Use this for initialization
        protected virtual void Start()
        {
            Vector3 pos = (Vector3)dso.position;
            transform.localPosition = pos.normalized;

            // The position is normalized, so the object sits at distance 1, and the tangent of its
            // angular size gives its linear size there. For example, 1° gives tan(0.01745 rad) ≈
            // 0.0175.
            transform.localScale = Vector3.one * Mathf.Tan(dso.dimension * Mathf.Deg2Rad);

            // Uses the conjugate, which is the inverse of the unit rotation by dso.angle about the
            // dso axis.
            transform.localRotation = Mathfx.Conjugate(Quaternion.AngleAxis(
                                                                            dso.angle,
                                                                            new Vector3(dso.axisX, dso.axisY, dso.axisZ))
                                                                           );

            point.transform.rotation = Quaternion.LookRotation((Vector3)dso.position, // Направление взгляд - на объект
                                                                Vector3.up); // Голова прямо

            bodyOpacity = 0f;
            // Both value arguments are zero, so the animator begins in the hidden state that
            // bodyOpacity holds.
            opacityAnimation.StartAnimation(0, bodyOpacity, Curve.Linear, 0f);

            meshRenderer = GetComponent<Renderer>();
            pointRenderer = point.GetComponent<Renderer>();

            VisualState.OnStyleChanged += ModeChanged;
            ModeChanged(); // mode could be changed before this object was created

            LoadResources();
        }

        protected virtual void Update()
        {
            if (opacityAnimation.Processing)
            {
                // bodyOpacity changes only while an animation is running. Between animations it
                // keeps its last value.
                bodyOpacity = opacityAnimation.Update(Time.deltaTime);
            }

            if (point.activeSelf)
            {
                float size = SkyUtils.RadiusByPixelSize(SkyCoreBase.Viewer.Height, SkyCoreBase.Viewer.Tan, 1, dso.MinPixelSize);
                // Divides out this object's uniform scale, which Start sets. For example, a size
                // of 0.002 with a scale of 0.0175 gives a point scale of about 0.114.
                point.transform.localScale = Vector3.one * size / transform.localScale.x;

                SkyCoreBase.UpdateMatrix(ref mvp1, Vector3D.zero, point.transform.localToWorldMatrix, 0.5, 1);
                UpdateTransform(pointRenderer);

                if (meshRenderer == null)
                {
                    // With no body renderer, the point is forced fully opaque every frame and the
                    // body alpha is 0.
                    UpdateColor(color, 1, 0);
                }
            }
        }

        protected void UpdateTransform(Renderer r)
        {
            // только ТАКАЯ установка матриц работает и на x86 и на x64
            // Я не знаю почему
            // Но если не пользоваться тар образом, то шейдеры перестают работать корректно
            if (SkyCoreBase.ProjectionHighQuality)
            {
                // The matrix is sent only in high-quality projection mode. Otherwise the material
                // keeps whatever mvp1 it already had.
                r.material.SetMatrix("mvp1", mvp1);
            }
        }

        public virtual void UpdateColor(Color color, float pointAlpha, float bodyAlpha)
        {
            // infoFade scales both alphas only for objects that are not busy. A busy object keeps
            // the alphas it was given.
            bool isBusy = SkyCoreBase.IsBusy(dso);
            if (!isBusy)
            {
                var infoFade = InfoState.infoFade;
                bodyAlpha *= infoFade;
                pointAlpha *= infoFade;
            }
            if (point.activeSelf)
            {
                // Color is a struct passed by value, so setting alpha changes only this local
                // copy. The body branch then overwrites it with bodyAlpha.
                color.a = pointAlpha;
                pointRenderer.material.SetColor("_Color", color);
            }

            if (meshRenderer != null)
            {
                color.a = bodyAlpha;
                meshRenderer.material.SetColor("_Color", color);
            }

            // The point's active state follows the final pointAlpha, so an infoFade of exactly 0
            // also hides it. A point that was inactive gets its color on the next call after it is
            // reactivated.
            if (pointAlpha == 0 && point.gameObject.activeSelf)
            {
                point.gameObject.SetActive(false);
            }

            if (pointAlpha != 0 && !point.gameObject.activeSelf)
            {
                point.gameObject.SetActive(true);
            }
        }

        void ModeChanged()
        {
            // Reads the color again on every style change.
            color = VisualState.GetColorByKey("object", null);
        }

        protected virtual void LoadResources() { }

        /// <summary>
        /// Fades from the current bodyOpacity to 1 over 0.5.
        /// </summary>
        protected virtual void ResourcesLoaded() { opacityAnimation.StartAnimation(1, bodyOpacity, Curve.Linear, 0.5f); }

        #region Атавизм - Тот самый атрибут params

        // 'Atavism from HorizontalObject
        public virtual bool ShowVisibily(bool value)
        {
            // Returns true only when no animation is running and the opacity already matches the
            // request. During an animation it retargets to 0 or 1 and reports false.
            if (opacityAnimation.Processing)
            {
                opacityAnimation.target = value ? 1 : 0;
                return false;
            }

            if (!value && bodyOpacity != 0)
            {
                // Fades out from the current opacity over 0.5.
                opacityAnimation.StartAnimation(0, bodyOpacity, Curve.Linear, 0.5f);
                return false;
            }

            // Showing a hidden body starts a fade-in and returns false.
            if (value && bodyOpacity != 1)
            {
                opacityAnimation.StartAnimation(1, bodyOpacity, Curve.Linear, 0.5f);
                return false;
            }

            return true;
        }

        #endregion Атавизм - Тот самый атрибут params

        public virtual void Rotate(QuaternionD rotation)
        {
            transform.rotation = (Quaternion)rotation;
        }

        private void OnDestroy()
        {
            // Removes the handler from the static event so the destroyed object is no longer
            // called on style changes.
            VisualState.OnStyleChanged -= ModeChanged;
        }
    }
}
