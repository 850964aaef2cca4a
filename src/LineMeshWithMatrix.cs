/*
 * Adds a second model-view-projection matrix, mvp1, to LineMesh, rebuilt each frame with near and
 * far planes taken from the trajectory object.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;

public class LineMeshWithMatrix : LineMesh
{
	protected Matrix4x4 mvp1 = Matrix4x4.identity;
	protected Vector3D roundingCompensation = Vector3D.zero;

	public override void RefreshParameters(int from, int firstVisible, int lastVisible, Vector3D current, Vector3D shift)
	{
		base.RefreshParameters(from, firstVisible, lastVisible, current, shift);
		// Records the gap between the double-precision base position plus shift and the float
		// transform position, which Update subtracts from the viewer position.
		roundingCompensation = basePos + shift - transform.position;
	}
	
	public override void Update()
	{
		base.Update();
		double nearPlane = 0, farPlane = 0;
		trajectoryObject.TrajectoryLocalNearFar(transform.position, TimeManager.Instance.JD, viewer, ref nearPlane, ref farPlane);
		SkyCoreBase.UpdateMatrix(ref mvp1, viewer.Position - roundingCompensation, transform.localToWorldMatrix, nearPlane, farPlane);
		meshRenderer.material.SetMatrix("mvp1", mvp1);
	}
}
