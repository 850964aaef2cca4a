/*
 * Turns a run of trajectory points into a ribbon mesh by giving each point four identical
 * vertices, with UV corners of ±1 that let the shader spread them into a quad. The previous point
 * goes in the normals, the next point in the tangents, and the point index in tangent w. Vertices,
 * normals and tangents are refilled on every call, while UVs and triangles are rebuilt only when
 * their size no longer fits.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Lib;

public class PlainLineMesh : LineMesh
{
    public void GenerateMesh(SortedDictionary<int, Vector3D> pos, int from, int n, Vector3D current)
    {
        if (pos.Count == 0)
        {
            return;
        }
        Vector3 vector4 = (Vector3) current;
        transform.position = vector4;
        // Buffers are reallocated only when they are too small for four vertices per point; n =
        // 10, for example, needs 40 entries.
        if ((this.vertices == null) || ((4 * n) > this.vertices.Length))
        {
            this.vertices = new Vector3[4 * n];
            this.normals = new Vector3[4 * n];
            this.tangents = new Vector4[4 * n];
        }
        for (int index = 0; index < n; index++)
        {
            // Positions are made relative to current, which is also the transform position. The
            // last point is current itself and so sits at the local origin. The other points are
            // read from pos, with their keys wrapped modulo n.
            Vector3 vector3 = (index != (n - 1)) ? ((Vector3) (pos[((index + from) % n)] - ((Vector3D) vector4))) : ((Vector3) (current - ((Vector3D) vector4)));
            this.vertices[index * 4] = vector3;
            this.vertices[(index * 4) + 1] = vector3;
            this.vertices[(index * 4) + 2] = vector3;
            this.vertices[(index * 4) + 3] = vector3;
        }
        if (n > 1)
        {
            for (int i = 0; i < n; i++)
            {
                Vector4 vector2;
                // At the ends, the missing neighbour is mirrored: the previous neighbour of the
                // first point is 2*p0 - p1, and the next neighbour of the last point is 2*pLast -
                // pPrev. This gives every point both neighbours.
                Vector3 vector = (i <= 0) ? ((Vector3) ((2f * this.vertices[i * 4]) - this.vertices[(i * 4) + 4])) : this.vertices[(i * 4) - 4];
                this.normals[i * 4] = vector;
                this.normals[(i * 4) + 1] = vector;
                this.normals[(i * 4) + 2] = vector;
                this.normals[(i * 4) + 3] = vector;
                vector2 = (Vector4) ((i >= (n - 1)) ? ((Vector3) ((2f * this.vertices[i * 4]) - this.vertices[(i * 4) - 4])) : this.vertices[(i * 4) + 4]);
                vector2.w = i;
                this.tangents[i * 4] = vector2;
                this.tangents[(i * 4) + 1] = vector2;
                this.tangents[(i * 4) + 2] = vector2;
                this.tangents[(i * 4) + 3] = vector2;
            }
        }
        this.meshFilter.mesh.vertices = this.vertices;
        this.meshFilter.mesh.normals = this.normals;
        this.meshFilter.mesh.tangents = this.tangents;
        if ((this.uv == null) || ((4 * n) > this.uv.Length))
        {
            this.uv = new Vector2[4 * n];
            for (int j = 0; j < n; j++)
            {
                this.uv[j * 4] = new Vector2(-1f, -1f);
                this.uv[(j * 4) + 1] = new Vector2(-1f, 1f);
                this.uv[(j * 4) + 2] = new Vector2(1f, -1f);
                this.uv[(j * 4) + 3] = new Vector2(1f, 1f);
            }
            this.meshFilter.mesh.uv = this.uv;
        }
        // Triangles depend only on n. Quad k uses vertices 4k to 4k+3 as the triangles (0,1,2) and
        // (2,1,3).
        if ((this.indices == null) || ((6 * n) != this.indices.Length))
        {
            this.indices = new int[6 * n];
            for (int k = 0; k < n; k++)
            {
                this.indices[6 * k] = 4 * k;
                this.indices[(6 * k) + 1] = (4 * k) + 1;
                this.indices[(6 * k) + 2] = (4 * k) + 2;
                this.indices[(6 * k) + 3] = (4 * k) + 2;
                this.indices[(6 * k) + 4] = (4 * k) + 1;
                this.indices[(6 * k) + 5] = (4 * k) + 3;
            }
            this.meshFilter.mesh.triangles = this.indices;
        }
        this.meshFilter.mesh.RecalculateBounds();
        // The visibility range comes from pos.Count rather than n; with 5 points, _From and
        // _LastVisible are both 4.
        base.renderer.material.SetInt("_From", pos.Count - 1);
        base.renderer.material.SetInt("_FirstVisible", 0);
        base.renderer.material.SetInt("_LastVisible", pos.Count - 1);
    }
}
