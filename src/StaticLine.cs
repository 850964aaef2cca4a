/*
 * Builds a line mesh in which each input point becomes four vertices at the same position, forming
 * one quad. The previous point is stored in the normals, and the next point in the tangents with w
 * marking open ends. Each corner gets a UV of ±1, and the material's shader receives all of this.
 * Awake must run first to set up the MeshFilter. The arrays are cached between calls and
 * reallocated when a larger size is needed.
 */
using UnityEngine;
using Evrerel.MathLib;

public class StaticLine : MonoBehaviour
{

    public Material material;

    public float lineWidth = 10f;

    public Color[] lineColors = new Color[] { Color.white, Color.red };

    public bool cyclic = true;

    protected MeshFilter meshFilter;
    public MeshRenderer meshRenderer;

    protected Vector3[] vertices;
    protected Vector3[] normals;
    protected Vector4[] tangents;
    protected Vector2[] uv;
    protected Color[] colors;

    protected int[] indices;

    public float? infoFade;

    //-------------------------------------------------------------------------
    protected virtual void GenerateMesh(Vector3[] pos) {
        if (pos == null || pos.Length == 0) return;

        int numPoints = pos.Length;
        // Buffers are reused while they are large enough and reallocated only when more points are
        // needed.
        if (vertices == null || 4 * numPoints > vertices.Length) {
            vertices = new Vector3[4 * numPoints];
            normals = new Vector3[4 * numPoints];
            tangents = new Vector4[4 * numPoints];
        }
        //vertices and normals
        for (int index = 0; index != numPoints; ++index) {
            Vector3 p0 = pos [index];
            vertices [index * 4] = p0;
            vertices [index * 4 + 1] = p0;
            vertices [index * 4 + 2] = p0;
            vertices [index * 4 + 3] = p0;
        }
        if (numPoints > 1) {
            // On an open line, the missing neighbours are mirrored. Before the first point comes
            // 2·p0 − p1, and after the last comes 2·pN−1 − pN−2. For points (0,0,0), (1,0,0) and
            // (3,0,0), these are (-1,0,0) and (5,0,0). A cyclic line uses the opposite end point
            // instead.
            Vector3 ciclicPointEnd = cyclic ? vertices [4 * (numPoints - 1)] : (2.0f * vertices [0] - vertices [4]);
            Vector3 ciclicPointStart = cyclic ? vertices [0] : (2.0f * vertices [4 * (numPoints - 1)] - vertices [4 * (numPoints - 2)]);
            for (int index = 0; index != numPoints; ++index) {
                Vector3 prev = index > 0 ? vertices [index * 4 - 4] : ciclicPointEnd;
                normals [index * 4] = prev;
                normals [index * 4 + 1] = prev;
                normals [index * 4 + 2] = prev;
                normals [index * 4 + 3] = prev;
                Vector4 next = index < numPoints - 1 ? vertices [index * 4 + 4] : ciclicPointStart;
                // w is 0 for a cyclic line or an interior point, 1 for the first point of an open
                // line, and −1 for its last point.
                next.w = cyclic || (index > 0 && index < numPoints - 1) ? 0 : (index == 0 ? 1 : -1);
                tangents [index * 4] = next;
                tangents [index * 4 + 1] = next;
                tangents [index * 4 + 2] = next;
                tangents [index * 4 + 3] = next;
            }
        }
        meshFilter.mesh.vertices = vertices;
        meshFilter.mesh.normals = normals;
        meshFilter.mesh.tangents = tangents;

        //colors
        if (colors == null || 4 * numPoints != colors.Length) {
            if (colors == null || 4 * numPoints > colors.Length) colors = new Color[4 * numPoints];
            for (int index = 0; index != numPoints; ++index) {
                // Each point's colour is chosen by MathEx.Remainder of its index and the palette
                // length.
                Color cc = lineColors [MathEx.Remainder (index, lineColors.Length)];
                colors [index * 4] = cc;
                colors [index * 4 + 1] = cc;
                colors [index * 4 + 2] = cc;
                colors [index * 4 + 3] = cc;
            }
            meshFilter.mesh.colors = colors;
        }

        // The corner UVs are the same for every point, so they are written only when the buffer
        // grows.
        if (uv == null || 4 * numPoints > uv.Length) {
            uv = new Vector2[4 * numPoints];
            for (int index = 0; index < numPoints; index++) {
                uv [index * 4] = new Vector2 (-1, -1);
                uv [index * 4 + 1] = new Vector2 (-1, 1);
                uv [index * 4 + 2] = new Vector2 (1, -1);
                uv [index * 4 + 3] = new Vector2 (1, 1);
            }
            meshFilter.mesh.uv = uv;
        }

        //triangles vertex indices
        if (indices == null || 6 * numPoints != indices.Length) {
            indices = new int[6 * numPoints];
            for (int index = 0; index != numPoints; ++index) {
                indices [6 * index] = 4 * index;
                indices [6 * index + 1] = 4 * index + 1;
                indices [6 * index + 2] = 4 * index + 2;
                indices [6 * index + 3] = 4 * index + 2;
                indices [6 * index + 4] = 4 * index + 1;
                indices [6 * index + 5] = 4 * index + 3;
            }
            meshFilter.mesh.triangles = indices;
        } else
            meshFilter.mesh.RecalculateBounds ();
    }

    //-------------------------------------------------------------------------
    protected virtual void Awake() {
        // Existing renderer and filter components are reused, and they are added only when
        // missing.
        meshRenderer = gameObject.GetComponent<MeshRenderer>();
        if (meshRenderer == null)
        {
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }
        meshRenderer.sharedMaterial = material;
        meshFilter = gameObject.GetComponent<MeshFilter> ();
        if (meshFilter == null) {
            meshFilter = gameObject.AddComponent<MeshFilter> ();
        }
        // Each object gets its own mesh, so lines do not share geometry.
        meshFilter.mesh = new Mesh ();
    }
}
