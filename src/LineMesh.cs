/*
 * Draws a polyline through points as one mesh, with four vertices per point that the shader
 * spreads into a quad. GenerateMesh places the object at the current position and stores each
 * point relative to it. It packs each point's previous neighbor into normals, its next neighbor
 * into tangents, and its index into tangent.w. RefreshParameters shifts the origin and passes
 * index ranges to the material. Update sets widths, colors and an MVP matrix each frame, choosing
 * near/far from the attached sky object.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Lib;
using Evrerel.StarWalk;

public class LineMesh : MonoBehaviour
{
    public Evrerel.StarWalk.SkyObject skyObject;
    public bool visibleInInfo;
    public Material material;

    protected MeshFilter meshFilter;

    protected Vector3[] vertices;
    protected Vector3[] normals;
    protected Vector4[] tangents;
    protected Vector2[] uv;
    protected int[] indices;

    public float lineWidth = 10;
    public float dotWidth = 10;
    public Color lineColor = Color.white;
    public Color dotColor = Color.white;
    public float alpha = 1f;

    protected Vector3 basePos = Vector3.zero;

    protected Vector3D roundingCompensation = Vector3D.zero;

    protected Matrix4x4 mvp1 = Matrix4x4.identity;

    /// <summary>
    /// Makes sure a MeshRenderer and a MeshFilter exist, assigns the material, and gives the filter
    /// a fresh mesh.
    /// </summary>
    protected void Awake()
    {
        MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
        if (mr == null)
        {
            mr = gameObject.AddComponent<MeshRenderer>();
        }
        mr.material = material;

        meshFilter = gameObject.GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }
        meshFilter.mesh = new Mesh();
    }

    public virtual void GenerateMesh(SortedDictionary<int, Vector3D> pos, int from, int firstVisible, int lastVisible, Vector3D current)
    {
        if (pos.Count == 0)
        {
            return;
        }

        basePos = current;
        transform.position = basePos;

        int first = pos.Keys.First();
        int count = pos.Count;

        // Buffers are reallocated only when they must grow, so calls with equal or fewer points
        // reuse them.
        if (vertices == null || 4 * count > vertices.Length)
        {
            vertices = new Vector3[4 * count];
            normals = new Vector3[4 * count];
            tangents = new Vector4[4 * count];
        }

        for (int i = 0; i != count; i++)
        {
            // Keys must run without gaps from the first key, or the lookup throws. Storing
            // positions relative to basePos keeps the float coordinates small.
            Vector3 p = pos[i + first] - basePos;

            vertices[i * 4] = p;
            vertices[i * 4 + 1] = p;
            vertices[i * 4 + 2] = p;
            vertices[i * 4 + 3] = p;                
        }

        // With a single point, normals and tangents are left as they were.
        if (count > 1)
        {
            for (int i = 0; i != count; i++)
            {
                // The first point has no predecessor, so one is mirrored from the next point. For
                // example, p0=(0,0,0) and p1=(1,0,0) give (-1,0,0).
                Vector3 next = (i <= 0) ? 2 * vertices[i * 4] - vertices[i * 4 + 4] : vertices[i * 4 - 4];

                normals[i * 4] = next;
                normals[i * 4 + 1] = next;
                normals[i * 4 + 2] = next;
                normals[i * 4 + 3] = next;

                // The last point has no successor, so one is mirrored from the previous point. w
                // holds the absolute index, which the shader can compare with _From, _FirstVisible
                // and _LastVisible.
                Vector4 prev = (Vector4)((i >= count - 1) ? 2 * vertices[i * 4] - vertices[i * 4 - 4] : vertices[i * 4 + 4]);
                prev.w = i + first;

                tangents[i * 4] = prev;
                tangents[i * 4 + 1] = prev;
                tangents[i * 4 + 2] = prev;
                tangents[i * 4 + 3] = prev;   
            }
        }

        meshFilter.mesh.vertices = vertices;
        meshFilter.mesh.normals = normals;
        meshFilter.mesh.tangents = tangents;
        
        if (uv == null || 4 * count > uv.Length)
        {
            uv = new Vector2[4 * count];

            for (int i = 0; i < count; i++)
            {
                // These corner codes do not depend on position, so they are written only when the
                // buffer is allocated.
                uv[i * 4] = new Vector2(-1, -1);
                uv[i * 4 + 1] = new Vector2(-1, 1);
                uv[i * 4 + 2] = new Vector2(1, -1);
                uv[i * 4 + 3] = new Vector2(1, 1);
            }

            meshFilter.mesh.uv = uv;
        }

        // Rebuilt only when the point count changes. Each point gives two triangles, (0,1,2) and
        // (2,1,3) of its four vertices, so 3 points give 18 indices.
        if (indices == null || 6 * count != indices.Length)
        {
            indices = new int[6 * count];
            
            for (int i = 0; i != count; i++)
            {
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

        RefreshParameters(from, firstVisible, lastVisible, current, Vector3D.zero);
    }

    public void RefreshParameters(int from, int firstVisible, int lastVisible, Vector3D current, Vector3D shift)
    {
        var newBasePos = basePos + shift;
        transform.position = newBasePos;
        // Keeps the part of the double-precision position that the float transform lost, so Update
        // can subtract it from the camera position.
        roundingCompensation = newBasePos - transform.position;

        renderer.material.SetInt("_From", from);
        renderer.material.SetInt("_FirstVisible", firstVisible);
        renderer.material.SetInt("_LastVisible", lastVisible);
        renderer.material.SetVector("_FromPoint", (Vector3)(current - newBasePos));
    }

    public virtual void Update()
    {
        // Widths are multiplied by the pixel scale.
        renderer.material.SetFloat("_DotWidth", dotWidth * Utils.PixelScale(1));
        renderer.material.SetFloat("_LineWidth", lineWidth * Utils.PixelScale(1));
        renderer.material.SetColor("_DotColor", dotColor * alpha);
        renderer.material.SetColor("_LineColor", lineColor * alpha);

        double near, far;
        SolarObject so = skyObject as SolarObject;

        // The solar object supplies its own near/far when infoFade is below 0.5, or for missions
        // and moons.
        if (so != null && (States.infoFade < 0.5 || so.type == SkyObjectType.Mission || so.IsMoon || so.tag == "Moon"))
        {
            so.GetLocalNearFar(out near, out far, true);
        }
        else
        {
            // Otherwise near/far bracket the camera distance by a factor of 2 for planets and 10
            // for anything else, clamped to [0.03, 4194304]. For example, a distance of 100 with
            // factor 10 gives near 10 and far 1000.
            var scale = (so != null && so.type == SkyObjectType.Planet) ? 2 : 10;
            var distance = Vector3D.Distance(transform.position, SkyCore.skyViewer.ObserverCameraPosition);
            near = Math.Max(0.03, distance / scale);
            far = Math.Min(4194304.0, distance * scale);
        }

        SkyCore.UpdateMatrix(ref mvp1, SkyCore.skyViewer.ObserverCameraPosition - roundingCompensation, transform.localToWorldMatrix, near, far); 
        renderer.material.SetMatrix("mvp1", mvp1);
    }
}
