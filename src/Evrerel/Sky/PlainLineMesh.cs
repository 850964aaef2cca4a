/*
 * Turns a ring buffer of double-precision positions into a strip of quads whose vertices are
 * stored relative to the newest point. Each point is copied to four vertices that differ only by
 * their ±1 UV corner. The neighbouring points travel in the normal slot (previous point) and the
 * tangent slot (next point), so a shader can widen the line. Vertex, UV and index arrays are
 * reused between calls and rebuilt only when the point count grows or changes, and material
 * parameters are refreshed at the end of each non-empty call.
 */
using System.Collections.Generic;
using Evrerel.MathLib;
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.Sky
{
    public class PlainLineMesh : LineMesh
    {
        public void GenerateMesh(SortedDictionary<int, Vector3D> pos, int from, int n, Vector3D current)
        {
            if (pos.Count == 0)
                return;

            // The object is placed at the float-rounded head, and vertices hold offsets computed
            // in double, which keeps precision near the head. The last point is the residual
            // current - currentAsFloat.
            Vector3 currentAsFloat = (Vector3)current;
            transform.position = currentAsFloat;

            if (vertices == null || 4 * n > vertices.Length)
            {
                vertices = new Vector3[4 * n];
                normals = new Vector3[4 * n];
                tangents = new Vector4[4 * n];
            }
            for (int i = 0; i < n; ++i)
            {
                // Keys are read in ring order starting at from, so every key 0..n-1 must exist or
                // the indexer throws. For example, n = 16 and from = 5 read keys 5..15 and then
                // 0..3, and the last slot uses current.
                Vector3 position = (Vector3)(i == n - 1 ? current - currentAsFloat : pos[(i + from) % n] - currentAsFloat);
                vertices[i * 4] = position;
                vertices[i * 4 + 1] = position;
                vertices[i * 4 + 2] = position;
                vertices[i * 4 + 3] = position;
            }
            if (n > 1)
            {
                for (int i = 0; i < n; ++i)
                {
                    // The first point has no predecessor, so one is extrapolated by mirroring the
                    // next point (2·p0 − p1). The last point's missing successor is mirrored the
                    // same way.
                    Vector3 normal = i > 0 ? vertices[i * 4 - 4] : 2f * vertices[i * 4] - vertices[i * 4 + 4];
                    normals[i * 4] = normal;
                    normals[i * 4 + 1] = normal;
                    normals[i * 4 + 2] = normal;
                    normals[i * 4 + 3] = normal;

                    Vector4 tangent = i < n - 1 ? vertices[i * 4 + 4] : 2f * vertices[i * 4] - vertices[i * 4 - 4];
                    // w carries the point's index along the strip.
                    tangent.w = i;
                    tangents[i * 4] = tangent;
                    tangents[i * 4 + 1] = tangent;
                    tangents[i * 4 + 2] = tangent;
                    tangents[i * 4 + 3] = tangent;
                }
            }
            meshFilter.mesh.vertices = vertices;
            meshFilter.mesh.normals = normals;
            meshFilter.mesh.tangents = tangents;

            // UVs depend only on n, so they are written only when the buffer grows.
            if (uv == null || 4 * n > uv.Length)
            {
                uv = new Vector2[4 * n];
                for (int i = 0; i < n; ++i)
                {
                    uv[i * 4] = new Vector2(-1, -1);
                    uv[i * 4 + 1] = new Vector2(-1, 1);
                    uv[i * 4 + 2] = new Vector2(1, -1);
                    uv[i * 4 + 3] = new Vector2(1, 1);
                }
                meshFilter.mesh.uv = uv;
            }

            if (indices == null || 6 * n != indices.Length)
            {
                indices = new int[6 * n];
                for (int i = 0; i < n; ++i)
                {
                    // Each quad becomes two triangles, using corners (0,1,2) and (2,1,3).
                    indices[6 * i] = 4 * i;
                    indices[6 * i + 1] = 4 * i + 1;
                    indices[6 * i + 2] = 4 * i + 2;
                    indices[6 * i + 3] = 4 * i + 2;
                    indices[6 * i + 4] = 4 * i + 1;
                    indices[6 * i + 5] = 4 * i + 3;
                }
                meshFilter.mesh.triangles = indices;
            }

            meshFilter.mesh.RecalculateBounds();
            meshRenderer.material.SetInt("_From", pos.Count - 1);
            meshRenderer.material.SetInt("_FirstVisible", 0);
            meshRenderer.material.SetInt("_LastVisible", pos.Count - 1);
            meshRenderer.material.SetVector("_FromPoint", (Vector3)(current - currentAsFloat));
        }
    }
}
