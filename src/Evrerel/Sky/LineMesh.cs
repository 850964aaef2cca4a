/*
 * Builds a trajectory-line mesh from an IndexedDeque of double-precision points and feeds its
 * material the drawing parameters. GenerateMesh turns each point into four coincident vertices,
 * told apart by ±1 uv corners, and packs the previous and next points into normals and tangents.
 * It then calls RefreshParameters to place the object and set the visible range. Update pushes
 * widths and colours to the material every frame. Subclasses override GenerateVertices and
 * RefreshParameters.
 */
using System;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky {
	public class LineMesh : MonoBehaviour {
		
		// assigned externaly after instantiation
		public ITrajectoryObject trajectoryObject;
		public IViewer viewer;
		public Material material;
		
		public float lineWidth = 10;
		public float dotWidth = 10;
		
		public Color	lineColor	= Color.white;
		public Color	dotColor	= Color.white;
		public float	alpha		= 1.0f;
		
		protected MeshFilter	meshFilter;
		protected MeshRenderer	meshRenderer = null;

		protected Vector3[] vertices = null;
		protected Vector3[] normals = null;
		protected Vector4[] tangents = null;
		protected Vector2[] uv = null;
		protected int[] indices = null;
	
		protected int firstVertexIndex;
		
		protected Vector3D basePos = Vector3.zero;
		public Vector3D BasePosition {
			get { return basePos; }
		}
		
		protected void Awake() {
			CheckMesh();
		}

		/// <summary>
		/// Finds or adds the renderer and filter lazily, so mesh generation works even if it runs
		/// before Awake.
		/// </summary>
		protected void CheckMesh() {
			if (meshRenderer == null) {
				meshRenderer = GetComponent<MeshRenderer>();
				if (meshRenderer == null)
					meshRenderer = gameObject.AddComponent<MeshRenderer>();
				meshRenderer.material = material;
			}
			if (meshFilter == null) {
				meshFilter = gameObject.GetComponent<MeshFilter>();
				if (meshFilter == null)
					meshFilter = gameObject.AddComponent<MeshFilter>();
				meshFilter.mesh = new Mesh();
			}
		}

		public virtual void GenerateMesh(IndexedDeque<Vector3D> pos, int from, int firstVisible, int lastVisible, Vector3D current, Vector3D trajectoryShift) {
			GenerateBaseMesh(pos, from, firstVisible, lastVisible, current, trajectoryShift);
		}

		protected void GenerateBaseMesh(IndexedDeque<Vector3D> pos, int from, int firstVisible, int lastVisible, Vector3D current, Vector3D trajectoryShift) {
			CheckMesh();

			// Fewer than two points cannot form a segment, so the buffers are emptied, the mesh is
			// cleared, and RefreshParameters is skipped.
			if (pos.Count < 2) {
				vertices	= new Vector3[0];
				normals		= new Vector3[0];
				tangents	= new Vector4[0];
				uv			= new Vector2[0];
				indices		= new int[0];

				meshFilter.mesh.Clear();

			    return;
			}
			
			// This must be set before GenerateVertices, which subtracts basePos from each point so
			// the double-to-float cast works on small offsets.
			basePos = current;
			
			firstVertexIndex = pos.FirstIndex;	
			int size = GenerateVertices(pos);
			
			
			if (normals == null || normals.Length < 4 * size) {
				normals		= new Vector3[4 * size];
				tangents	= new Vector4[4 * size];
			}
			
			for (int i = 0; i != size; i++) {
				// The normal holds the previous point and the tangent the next one. At the ends
				// the missing neighbour is mirrored, so the first point's previous is 2*p0 - p1.
				// tangent.w carries the point's logical index.
				Vector3 norm	= (i > 0)			? vertices[(i - 1) * 4] : 2 * vertices[(i + 0) * 4 + 0] - vertices[(i + 1) * 4 + 0];
				Vector4 tan	= (i < (size - 1))	? vertices[(i + 1) * 4] : 2 * vertices[(i + 0) * 4 + 0] - vertices[(i - 1) * 4 + 0];
				tan.w = i + firstVertexIndex;
				normals[i * 4]		= norm;
				normals[i * 4 + 1]	= norm;
				normals[i * 4 + 2]	= norm;
				normals[i * 4 + 3]	= norm;
				tangents[i * 4]		= tan;
				tangents[i * 4 + 1]	= tan;
				tangents[i * 4 + 2]	= tan;
				tangents[i * 4 + 3]	= tan;
			}
			
			meshFilter.mesh.vertices = vertices;
			meshFilter.mesh.normals = normals;
			meshFilter.mesh.tangents = tangents;
			
			// uv and triangles follow a fixed per-point pattern, so they are rebuilt only when
			// their buffer must change size.
			if (uv == null || uv.Length < 4 * size) {
				uv = new Vector2[4 * size];
				for (var i = 0; i < size; i++) {
					uv[i * 4 + 0] = new Vector2(-1, -1);
					uv[i * 4 + 1] = new Vector2(-1, 1);
					uv[i * 4 + 2] = new Vector2(1, -1);
					uv[i * 4 + 3] = new Vector2(1, 1);
				}
				meshFilter.mesh.uv	= uv;
			}
			
			if (indices == null || indices.Length != 6 * size) {
				indices = new int[6 * size];
				for (int i = 0; i != size; i++) {
					// Each point gets two triangles over its four vertices: (0,1,2) and (2,1,3).
					indices[i * 6]		= 4 * i;
					indices[i * 6 + 1]	= 4 * i + 1;
					indices[i * 6 + 2]	= 4 * i + 2;
					indices[i * 6 + 3]	= 4 * i + 2;
					indices[i * 6 + 4]	= 4 * i + 1;
					indices[i * 6 + 5]	= 4 * i + 3;
				}
				meshFilter.mesh.triangles = indices;
			}

			meshFilter.mesh.RecalculateBounds();

			RefreshParameters(from, firstVisible, lastVisible, current, trajectoryShift);
		}
		
		protected virtual int GenerateVertices(IndexedDeque<Vector3D> pos) {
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
		
		public virtual void RefreshParameters(int from, int firstVisible, int lastVisible, Vector3D current, Vector3D shift) {
			// Vertices are relative to basePos, so the transform adds it back together with the
			// caller's shift.
			transform.localPosition = (Vector3)(basePos + shift);
			
			Material material = meshRenderer.material;
			material.SetInt("_From",		from);
			material.SetInt("_FirstVisible",	firstVisible);
			material.SetInt("_LastVisible",		lastVisible);
			// _FromPoint uses the same basePos-relative frame as the vertices.
			material.SetVector("_FromPoint",	(Vector3)(current - basePos));
		}

		public virtual void AllowToBeCycled(bool value) {
				
		}
		
		private Color ApplyAlpha(Color color, float coef) {
			color.a *= coef;
			return color;
		}

		public virtual void Update() {
            Material material = meshRenderer.material;
			// Widths are scaled by PixelScale and colour alpha is multiplied by the alpha field,
			// every frame.
			material.SetFloat("_DotWidth",		dotWidth * Utils.PixelScale());
			material.SetFloat("_LineWidth",		lineWidth * Utils.PixelScale());
			material.SetColor("_DotColor",		ApplyAlpha(dotColor, alpha));
			material.SetColor("_LineColor",		ApplyAlpha(lineColor, alpha));
		}
	}
}
