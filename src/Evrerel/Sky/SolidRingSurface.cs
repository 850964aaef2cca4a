using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	public class SolidRingSurface : SolidSurface
	{
		public Texture2D shadowTexture;
		public float maxRingRadius = 40;
		public float minRingRadius = 20;

		protected override void UpdateMaterial()
		{
			base.UpdateMaterial();

			//	set circle ring shadow matrix
			Matrix4x4 shadowMat = CalculateCircleShadowMatrix(maxRingRadius, Vector3.zero, Vector3.up, transform.InverseTransformPoint((Vector3)Objects.sun.position), Vector3.zero, 1f / (float)SkyCoreBase.Viewer.SurfaceRadius(solarObject));
			meshRenderer.material.SetMatrix("shadowMatrix", shadowMat);

			//	set shadow planet values
			float a = minRingRadius / maxRingRadius;
			float b = Reciprocal(1 - a);
			Vector3 shadowValues = new Vector3(a, b, 1 + maxRingRadius);
			meshRenderer.material.SetVector("shadowValues", shadowValues);

			meshRenderer.material.SetTexture("shadowTexture", shadowTexture);
		}

		//	Usefull static functions
		public static Quaternion Quaternion_LookRotation(Vector3 dir)
		{
			// LookRotation needs a non-zero direction; zero gives identity.
			return dir.magnitude > 0.0f ? Quaternion.LookRotation(dir) : Quaternion.identity;
		}

		/// <summary>
		/// Builds the inverse of a sun-facing box around the ring, so a shader can map points into
		/// shadow space.
		/// </summary>
		public static Matrix4x4 CalculateCircleShadowMatrix(float occluderRadius, Vector3 occluderPosition, Vector3 occluderUp, Vector3 lightSourcePosition, Vector3 receiverPosition, float uniformScale)
		{
		    // Calculate orthogonal basis: ultra shadow texture basis
		    Quaternion occluderOrientation = Quaternion_LookRotation(lightSourcePosition - occluderPosition);
		    
		    Vector3 up = Quaternion.Inverse(occluderOrientation) * occluderUp;
		    float d = Vector3.Dot(up, -Vector3.forward);
		    
		    // Calculate shadow prism size
		    // Planar Shadows:
		    Vector3 scale = new Vector3(occluderRadius, occluderRadius * d, 1.0f);
		    
		    Matrix4x4 modelMatrix = Matrix4x4.identity;
		    
		    // Retreive and correct z-axis rotation
		    occluderOrientation *= Quaternion.Euler(0.0f, 0.0f, (-Mathf.Atan2(up.x, up.y)) * Mathf.Rad2Deg);
		    
		    // Compose model matrix for box prism
		    modelMatrix *= Matrix4x4Extensions.Translation(receiverPosition);
		    modelMatrix *= Matrix4x4Extensions.Rotation(occluderOrientation);
		    modelMatrix *= Matrix4x4Extensions.Scaling(scale * uniformScale);
		    
		    // Return inverse as renderer's supposed to transform vertexes by modelMatrix!:
		    return modelMatrix.inverse;
		}

		/// <summary>
		/// Returns 0 for 0 rather than infinity.
		/// </summary>
		public static float Reciprocal(float v)
		{
			if(v == 0)
				return(0);
			return(1 / v);
		}
	}
}
