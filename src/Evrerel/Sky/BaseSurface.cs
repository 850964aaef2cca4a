/*
 * Shows and hides a surface GameObject and sends a transformation matrix to its material.
 * Launch(true) runs OnEnableSurface and then Show, which activates the object and raises
 * VisibilityChangeFinished. Launch(false) runs OnDisableSurface and then Hide, which deactivates
 * the object and raises the same event. An override of Show or Hide raises the event only if it
 * calls OnShowDone or OnHideDone. Every Update sends mvp1 to the "mvp1" material property.
 */
using UnityEngine;

namespace Evrerel.Sky
{
    public class BaseSurface : MonoBehaviour
    {
        public MeshFilter meshFilter;
        public MeshRenderer meshRenderer;
        public SolarObject solarObject;
        public Color mainColor;

        /// <summary>
        /// Holds the matrix last passed to UpdateTransformation(Matrix4x4). It stays identity until
        /// then, and Update re-sends it every frame.
        /// </summary>
        protected Matrix4x4 mvp1 = Matrix4x4.identity;

        public float opacity = 1f;

        public static double MagicMissionDistance = 7; // Радиусов тела

        public virtual void Init(SolarObject solarObject)
        {
            // The body is stored before ConfigureLoader runs, so overrides of ConfigureLoader can
            // read solarObject.
            this.solarObject = solarObject;
            ConfigureLoader();
        }

        public System.Action VisibilityChangeFinished;

        public void Launch(bool open)
        {
            if (open)
            {
                OnEnableSurface();
                Show();
            }
            else
            {
                OnDisableSurface();
                Hide();
            }
        }

        protected virtual void Show()
        {
            gameObject.SetActive(true);
            OnShowDone();
        }
        protected virtual void Hide()
        {
            OnHideDone();
        }

        protected void OnShowDone()
        {
            if (VisibilityChangeFinished != null)
                VisibilityChangeFinished();
        }
        protected void OnHideDone()
        {
            // Deactivation happens only here. An override of Hide that delays OnHideDone keeps the
            // object active until it calls this.
            gameObject.SetActive(false);
            if (VisibilityChangeFinished != null)
                VisibilityChangeFinished();
        }
        protected virtual void UpdateMaterial() { }

        protected virtual void ConfigureLoader() { }
        public virtual void LoadResources() { }
        public virtual void UnloadResources() { }

        protected virtual void Update()
        {
            UpdateTransformation();
        }

        public virtual void UpdateTransformation(Matrix4x4 mvp1)
        {
            // The matrix is stored and also applied at once, so the material does not wait for the
            // next Update.
            this.mvp1 = mvp1;
            UpdateTransformation();
        }

        protected virtual void UpdateTransformation()
        {
            meshRenderer.material.SetMatrix("mvp1", mvp1);
        }

        public virtual void OnEnableSurface() { }

        public virtual void OnDisableSurface() { }

        public virtual bool IsReady { get; protected set; }
        public static float infoFade = 1;

        protected int LODNumber()
        {
            return SkyCoreBase.Viewer.LODNumber(solarObject);
        }

    }
}
