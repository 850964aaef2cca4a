using UnityEngine;

namespace Evrerel.StarWalk
{
	public class SolidRingSurface : SolidSurface 
	{
		public Texture2D shadowTexture;
		public float maxRingRadius = 40.0f;
		public float minRingRadius = 20.0f;

		protected override void UpdateMaterial()
		{
			base.UpdateMaterial();

			// Ring shadow projected from the sun onto the planet; scale is 1/planet radius so the
			// sphere maps to unit size.
			Matrix4x4 shadowMatrix = CalculateCircleShadowMatrix(maxRingRadius, Vector3.zero, Vector3.up, transform.InverseTransformPoint((Vector3)SkyCore.objects.sun.position), Vector3.zero, 1.0f/(float)solarObject.SurfaceRadius);
			renderer.material.SetMatrix("shadowMatrix", shadowMatrix);
			// Inner-to-outer ratio, e.g. 20/40 = 0.5, so b = 1/(1-0.5) = 2, for remapping radius
			// across the ring width.
			float a = minRingRadius * 1 / maxRingRadius;
			float b = Reciprocal(1-a);
			Vector3 shadowValues = new Vector3(a, b, 1+maxRingRadius);
			renderer.material.SetVector("shadowValues", shadowValues);
			renderer.material.SetTexture("shadowTexture", shadowTexture);
		}

		public static Quaternion Quaternion_LookRotation(Vector3 dir) {
			// LookRotation needs a nonzero direction; identity is used otherwise.
			if (dir.magnitude > 0) // We can't rotate towards a zero vector
				return Quaternion.LookRotation(dir);
			else
				return new Quaternion(0, 0, 0, 1);
		}

		// occluderPosition - center of ring
		// occluderWorldRotation - rotation of planet
		// lightSourcePosition - via center of ring
		// uniformScale = 1.0/(radius of sphere)
		// receiverPosition = Vector3.zero
		public static Matrix4x4 CalculateCircleShadowMatrix(float occluderRadius, Vector3 occluderPosition, Vector3 occluderUp, Vector3 lightSourcePosition,  Vector3 receiverPosition, float uniformScale) {		
			Quaternion lightDirection = Quaternion_LookRotation(lightSourcePosition - occluderPosition);
			
			// Get the occluder "up" direction and transform it to light space
			Vector3 localOccluderUp = Quaternion.Inverse(lightDirection) * occluderUp;
			
			// Extrude radius on the z to account for relative viewing angle between the sun and the occluder surface as the projection process
			float zScale = Vector3.Dot(localOccluderUp, -Vector3.forward);
			Vector3 size = new Vector3(occluderRadius, occluderRadius * zScale, 1.0f);
			
			Matrix4x4 M = Matrix4x4.identity;
			// Rolls about the light axis so the ring's up aligns with local Y before the
			// flattening scale is applied.
			lightDirection *= Quaternion.Euler(0, 0, -Mathf.Atan2(localOccluderUp.x, localOccluderUp.y) * 180 / Mathf.PI);

			M *= Matrix4x4Extensions.Translation(receiverPosition);   
			M *= Matrix4x4Extensions.Rotation(lightDirection);
			M *= Matrix4x4Extensions.Scaling(Vector3.Scale(size, new Vector3(uniformScale, uniformScale, uniformScale)));
			// Inverted so the shader maps world points into the shadow's unit circle space.
			M = M.inverse;
			return M;
		}
		
		public static float Reciprocal (float v) {
			// Returns 0 instead of infinity when the ring width is zero.
			if (v != 0.0f)
				return 1.0f / v;
			else
				return 0.0f;
		}
		
	}
}
