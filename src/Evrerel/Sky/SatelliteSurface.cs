/*
 * Base visual for a satellite. Init binds the satellite and parents the surface, and every Update
 * recomputes the transformation. In high-quality projection mode, it builds an mvp1 matrix with a
 * near/far range fitted around the satellite and pushes it to every material under the transform.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky {
public class SatelliteSurface : MonoBehaviour {
    protected Satellite satelliteObject;

    public MeshRenderer meshRenderer;
    
    protected bool _isVisible = false;
    protected float _size = 0f;

    /// <summary>
    /// Reused across frames and rewritten in place through ref by UpdateMatrix.
    /// </summary>
    protected Matrix4x4 mvp1 = Matrix4x4.identity;
    
    public virtual void Init(Satellite satelliteObject, Transform parent) {
        this.satelliteObject = satelliteObject;
        transform.parent = parent;
    }

    public virtual bool IsReady { get; protected set; }

    public bool IsVisible {
        get { return _isVisible; }
        set { _isVisible = value; }
    }
    
    public float Size {
        get { return _size; }
        set { _size = value; }
    }
    
    protected virtual void Update() {
        SurfaceUpdate();
    }

    public virtual void UpdateColor(Color color) {
        // Uses material rather than sharedMaterial, so the color lands on this renderer's own
        // material instance.
        meshRenderer.material.SetColor("_Color", color);
    }
    
    void SurfaceUpdate()
    {   
        UpdateTransformation();
    }
    
    public virtual void UpdateTransformation() {
        if (SkyCoreBase.ProjectionHighQuality) {
            // offset is the gap between the satellite's double-precision position and the float
            // transform position; the viewer position is shifted back by it.
            Vector3D offset = satelliteObject.position - (Vector3D) transform.position;
    
            double nearClipPlaneLocal = 0;
            double farClipPlaneLocal = 0;

            // The clip range is fitted to five surface radii around the object.
            OrbitTrajectoryObject.GetLocalNearFar((Vector3D) transform.position, SkyCoreBase.Viewer, 5.0*satelliteObject.SurfaceRadius, ref nearClipPlaneLocal, ref farClipPlaneLocal);

            SkyCoreBase.UpdateMatrix(ref mvp1, SkyCoreBase.Viewer.Position - offset, transform.localToWorldMatrix, nearClipPlaneLocal, farClipPlaneLocal);
    
            Utils.UpdateMaterialRecursively(transform, (material) => {
                material.SetMatrix("mvp1", mvp1);
            });
         }
    }
}
}
