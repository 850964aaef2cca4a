/*
 * Base behaviour shared by the point and model satellite views. Init stores the satellite and HUD
 * camera and reparents the object. Each Unity Update then goes through SurfaceUpdate into the
 * virtual UpdateTransformation. Subclasses set rotation and scale first and then call this base
 * version, which, only in high-quality projection mode, builds a matrix for the object and pushes
 * it to every material under the transform.
 */
using System;
using Evrerel.Lib;
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class SatelliteSurface : MonoBehaviour
    {
        #region FIELDS

        protected Satellite satelliteObject;
        protected Camera hudCamera;
        #endregion
        
        #region INIT
        public void Init(Satellite satelliteObject, Transform parent, Camera hudCamera)
        {
            this.satelliteObject = satelliteObject;
            this.hudCamera = hudCamera;

            this.transform.parent = parent;
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// The point view sets this, while the model view overrides it.
        /// </summary>
        public virtual bool IsReady { get; protected set; }

        protected bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        protected float _size = 0f;
        public float Size
        {
            get { return _size; }
            set { _size = value; }
        }

        #endregion

        #region UPDATE

        protected virtual void Update()
        {
            SurfaceUpdate();
        }


        #endregion

        #region COLOR
        public virtual void UpdateColor(Color color)
        {
            // renderer.material gives this renderer its own material instance, so the color does
            // not spread to others sharing the asset.
            renderer.material.SetColor("_Color", color);
        }

        #endregion
        #region UPDATE LOGIC

        private void SurfaceUpdate()
        {
            UpdateTransformation();    
        }

        /// <summary>
        /// Filled in place by reference on each high-quality update and stays identity until the
        /// first one.
        /// </summary>
        protected Matrix4x4 mvp1 = Matrix4x4.identity;

        public virtual void UpdateTransformation()
        {
            if (SkyCore.ProjectionHighQuality)
            {
                Vector3D objToCamera = satelliteObject.position - (Vector3D) transform.position;
                
                Vector3D satPos = satelliteObject.position;
                double dist = Vector3D.Distance(satPos, SkyCore.skyViewer.ObserverCameraPosition);
                
                // Half the field of view in radians, widened by the aspect ratio when the screen
                // is wider than tall. For example, 60° at 1920x1080 gives about 0.524 × 1.78 ≈
                // 0.93.
                double ang = SkyCore.skyViewer.FieldOfView * Math.PI / 360d * Math.Max(1d, Screen.width / (double) Screen.height);
                double dist2 = (double) (dist * Math.Cos(ang));
                
                // The depth span is the gap between the two distances plus ten surface radii of
                // padding.
                double distOffset = dist - dist2 + 10 * satelliteObject.SurfaceRadius;
                // Centres the near plane between dist and dist2, but never closer than the
                // camera's own near clip plane.
                double minNear = Math.Max(SkyCore.skyViewer.ObserverCamera.nearClipPlane, (dist + dist2) / 2 - distOffset / 2);
                
                SkyCore.UpdateMatrix(ref mvp1, SkyCore.skyViewer.ObserverCameraPosition - objToCamera, transform.localToWorldMatrix, minNear, distOffset);
                
                transform.UpdateMaterialRecursively(x => x.SetMatrix("mvp1", mvp1));
            }
        }

        #endregion
    }
}
