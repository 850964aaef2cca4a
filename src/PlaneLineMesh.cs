/*
 * Line mesh variant that records the current point and also feeds the shader the screen
 * dimensions.
 */
using UnityEngine;
using Evrerel.MathLib;	
	
public class PlaneLineMesh : Evrerel.Sky.LineMesh {
	public override void RefreshParameters(int from, int firstVisible, int lastVisible, Vector3D current, Vector3D shift) {
		CurrentX	= current.x;
		CurrentY	= current.y;
		
		// so first shift by actual x to have proper coordinates
		shift	-= Vector3D.right * current.x * transform.localScale.x;
		
		// When current equals BasePosition, as in GenerateBaseMesh's call, localPosition becomes
		// BasePosition*scale.x + shift minus current.x*scale.x on x, so x reduces to shift.x.
		Vector3D adjustment = BasePosition * (transform.localScale.x - 1f);
		
		base.RefreshParameters(from, firstVisible, lastVisible, current, shift + adjustment);
		
		Vector2 dim;
		// _CameraHeight gets the shorter screen side and _CameraAspect the short-over-long ratio,
		// so 1080x1920 gives 1080 and 0.5625.
		if (Screen.height > Screen.width) {
			dim.x = Screen.width;
			dim.y = (float)Screen.width / (float)Screen.height;
		}
		else {
			dim.x = Screen.height;
			dim.y = (float)Screen.height / (float)Screen.width;
		}
		
		Material material = meshRenderer.material;
		material.SetFloat("_CameraHeight", dim.x);
		material.SetFloat("_CameraAspect", dim.y);
	}
	
	protected override int GenerateVertices(IndexedDeque<Vector3D> pos) {
		int size = pos.Count;
		if (vertices == null || vertices.Length < 4 * size)
			vertices = new Vector3[4 * size];
		for (int i = 0; i != size; i++) {
			Vector3 v = (Vector3)(pos[i + firstVertexIndex] - basePos);
			vertices[i * 4]		= v;
			vertices[i * 4 + 1]	= v;
			vertices[i * 4 + 2]	= v;
			vertices[i * 4 + 3]	= v;
		}
		return size;
	}
	
	public double CurrentX;
	public double CurrentY;
}
