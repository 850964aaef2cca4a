/*
 * Builds one sphere-shaped layer as a quadtree of tiles inside a single Unity mesh, with one
 * submesh and one material per active tile. Init builds a vertex grid, UVs and triangles once into
 * static arrays shared by every instance, then rotates and scales a per-instance copy and computes
 * tangents. GetTile creates tiles together with their missing parents, RemoveTile queues removals,
 * and FixUpdate flushes that queue and rebuilds each submesh, leaving out the quarters that child
 * tiles cover. Each frame PrepareVertex projects grid points to the viewport, then
 * PrepareVisibilityLists walks the tiles recursively from the root and fills the owner's
 * totalVisibleTiles and partlyVisibleTiles lists. The owner (Obj6) supplies tile objects, texture
 * managers, camera data and light data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Lib;
using Evrerel.StarWalk;
using Evrerel.StarWalk.SkyCore;

public class Obj : MonoBehaviour
{
    private Mesh _mesh;
    private MeshFilter _meshFilter;
    private MeshRenderer _meshRenderer;

    /// <summary>
    /// Gates every Debug.Log call in the visibility code.
    /// </summary>
    public bool LogEnabled = false;
    public bool DBG_conditionWithNormals = true;
    public float DBG_outCoef = 1.5f;

    /// <summary>
    /// Cosine thresholds for CheckTileVisibility. A vertex faces the camera when the cosine to the
    /// camera is at least NormalDotCamPntLimit, or at least the weaker limit while the camera
    /// forward points strongly against the normal (below NormalDotCamFwdLimitStrong).
    /// NormalDotCamFwdLimit alone decides whether a corner counts toward full visibility.
    /// </summary>
    public float NormalDotCamPntLimit = -0.1f;
    public float NormalDotCamPntLimitWeak = -0.25f;
    public float NormalDotCamFwdLimit = -0.1f;
    public float NormalDotCamFwdLimitStrong = -0.75f;
    public bool checkVisibility = false;

    /// <summary>
    /// Write-only. Before Init adds the renderer, the setter only logs and returns.
    /// </summary>
    public bool MeshRendererActive
    {
        set
        {
            if (_meshRenderer == null)
            {
                Debug.Log("Updated MeshRenderer is NULL in " + name);
                return;
            }
            _meshRenderer.enabled = value;
        }
    }

    /// <summary>
    /// Reads the layer settings from the owner, so this and MainColor need Init to have set owner
    /// and _layer first.
    /// </summary>
    public bool HasColor
    {
        get
        {
            return owner.layers[_layer].hasColor;
        }
    }

    public Color MainColor
    {
        get
        {
            return owner.layers[_layer].mainColor;
        }
    }

    /// <summary>
    /// Linear search over tileList. Returns null when no tile matches.
    /// </summary>
    public ObjTile FindTile(int x, int y, int level)
    {
        return tileList.Find( (tile) => { return tile.x == x && tile.y == y && tile.level == level; } );
    }

    /// <summary>
    /// Returns an existing tile and reactivates it, or else creates one. Its parent is at half the
    /// coordinates one level up, so tile (5,3) at level 2 has parent (2,1) at level 1. The
    /// recursion makes sure the whole chain up to level 0 exists before the child is initialised.
    /// </summary>
    public ObjTile GetTile(int x, int y, int level)
    {
        ObjTile result = FindTile(x, y, level);
        if (result != null)
        {
            result.SetActive(true);
            return result;
        }

        ObjTile parent = null;
        if (level != 0)
        {
            int parentLevel = level - 1;
            int parentX = x / 2;
            int parentY = y / 2;
            // FindTile is tried first so that an existing parent is not passed through GetTile,
            // which would reactivate it.
            parent = FindTile(parentX, parentY, parentLevel);
            if (parent == null)
            {
                parent = GetTile(parentX, parentY, parentLevel);
            }
        }

        // Marks the submesh layout as stale until FixUpdate runs.
        objNeedsUpdate = true;
        ObjTile tile = owner.GetTileForLayer(_layer);

        tile.Init(x, y, level, this, parent);

        InsertTileToList(tile);
        return tile;
    }

    /// <summary>
    /// Keeps tileList sorted by ascending level. A new tile goes after every tile of equal or lower
    /// level, so for levels [0,1,1,2] a level-1 tile is inserted at index 3. ObjReady relies on the
    /// level-0 tile staying at index 0.
    /// </summary>
    public void InsertTileToList(ObjTile tile)
    {
        int i = 0;
        for (i = 0; i < tileList.Count; i++)
        {
            if (tileList[i].level > tile.level)
                break;
        }
        tileList.Insert(i, tile);
    }

    /// <summary>
    /// Only queues the tile. RemoveTiles does the actual removal when FixUpdate or CleanData calls
    /// it. A tile queued twice is removed once, and the second attempt only logs.
    /// </summary>
    public void RemoveTile(ObjTile tile)
    {
        if (!tileList.Contains(tile))
        {
            Debug.Log ("Removing removed tile");
            return;
        }

        removedTileList.Add(tile);
    }

    void OnDestroy()
    {
        // Walks backwards because each removal shifts the later elements of the list.
        for (int i = tileList.Count - 1; i >= 0; i--)
        {
            RemoveTileImmediately(tileList[i]);
        }
    }

    /// <summary>
    /// Detaches a tile at once: takes it out of tileList, tells the layer's texture manager to Skip
    /// every texture type, cleans the tile and notifies the owner. The mesh is not touched until
    /// the next FixUpdate.
    /// </summary>
    public void RemoveTileImmediately(ObjTile tile)
    {
        if (!tileList.Contains(tile))
        {
            Debug.Log("RemoveTileImmediately error");
            return;
        }

        tileList.Remove(tile);

        for (int typeIndex = 0; typeIndex < texTypeList.Count; typeIndex++)
        {
            owner.layers[_layer].textureManager.Skip(tile, typeIndex);
        }
        
        tile.CleanData();
        
        owner.TileRemoved(tile, _layer);
    }

    public void RemoveTiles()
    {
        foreach (var tile in removedTileList)
        {
            RemoveTileImmediately(tile);
        }
        
        removedTileList.Clear();
    }

    public void RequestTexture(ObjTile tile, int texType)
    {
        owner.layers[_layer].textureManager.Load(tile, texType);
    }

    /// <summary>
    /// Flushes the queue, then removes every tile except index 0. Because the list is sorted by
    /// level, index 0 holds the lowest-level tile. Finally it rebuilds the submeshes.
    /// </summary>
    public void CleanData()
    {
        RemoveTiles();

        for (int i = tileList.Count - 1; i >= 1; i--)
        {
            RemoveTileImmediately(tileList[i]);
        }

        FixUpdate();
    }

    /// <summary>
    /// Grid data shared by all instances, built by whichever Init call runs first.
    /// </summary>
    private static Vector3[] stat_vertex = null;
    private static Vector2[] stat_uv = null;
    private static int[] stat_triangles = null;
    /// <summary>
    /// Reused scratch quad for the screen-space test in CheckTileVisibility.
    /// </summary>
    private static Polygon objTile = new Polygon(Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero);

    /// <summary>
    /// Scratch slots for the tile under test: four corners, four edge midpoints and the centre.
    /// </summary>
    private int[] tileVertex = new int[9];
    private bool[] normalVisibility = new bool[9];
    private Vector3[] vc = new Vector3[9];
    private Vector3[] vc_obj = new Vector3[9];

    /// <summary>
    /// Must run before any other method, because it adds the MeshFilter and MeshRenderer and sets
    /// owner. The grid side is 2^initMaxLevel + 1, so level 5 gives 33×33 = 1089 vertices and
    /// 32·32·2 = 2048 triangles.
    /// </summary>
    public void Init(Obj6 myOwner, int layer, string name, int initMaxLevel, int initMaxSplitLevel, float r, Quaternion q)
    {
        Vector3 vec_dx = Vector3.right;
        Vector3 vec_dy = Vector3.up;
        Vector3 vec_dz = -0.5f * Vector3.forward;
        owner = myOwner;

        gameObject.name = name;
        _layer = layer;
        texTypeList = owner.layers[layer].texType;

        _meshFilter = gameObject.AddComponent<MeshFilter>();
        _meshRenderer = gameObject.AddComponent<MeshRenderer>();

        _mesh = new Mesh();
        _meshFilter.mesh = _mesh;

        _maxLevel = initMaxLevel;
        _maxVertex = (1 << _maxLevel) + 1;

        // With 33 vertices, c = 16. Offsets then run from (0-16)/32 = -0.5 to (32-16)/32 = 0.5.
        int c = _maxVertex / 2;
        int I = 0;
        int x, y;

        // The shared grid is a unit square on the plane z = -0.5, normalised onto the unit sphere,
        // so it forms one cube-face patch. Its index is x*_maxVertex + y, and y drives both the
        // horizontal axis and u.
        if (stat_vertex == null)
        {
            stat_vertex = new Vector3[_maxVertex * _maxVertex];
            stat_uv = new Vector2[_maxVertex * _maxVertex];

            for (x = 0; x < _maxVertex; x++)
            {
                for (y = 0; y < _maxVertex; y++)
                {
                    stat_vertex[I] = vec_dz + ((float)(y - c) / ((float)(_maxVertex - 1))) * vec_dx + ((float)(x - c) / ((float)(_maxVertex - 1))) * vec_dy;
                    stat_vertex[I].Normalize();

                    stat_uv[I] = new Vector2(((float)y) / ((float)(_maxVertex - 1)), ((float)x) / ((float)(_maxVertex - 1)));

                    I++;
                }
            }

            // Two triangles per cell, six indices each, wound a-d-b and e-b-d. FixUpdate copies
            // contiguous ranges and quarter blocks of this array, so the cell order from
            // ObjUtils.XYToIndex must match ObjUtils.GetArrayRange.
            stat_triangles = new int[(_maxVertex - 1) * (_maxVertex - 1) * 2 * 3];

            int index = 0;
            int a, b, d, e;
            for (x = 0; x < _maxVertex - 1; x++)
            {
                for (y = 0; y < _maxVertex - 1; y++)
                {
                    ObjUtils.XYToIndex(x, y, out index);
                    ObjUtils.GetVerticesByXY(x, y, _maxLevel, out a, out b, out d, out e);
                    stat_triangles[6 * index] = a;
                    stat_triangles[6 * index + 2] = b;
                    stat_triangles[6 * index + 1] = d;
                    stat_triangles[6 * index + 3] = e;
                    stat_triangles[6 * index + 5] = d;
                    stat_triangles[6 * index + 4] = b;
                }
            }
        }

        vertex = new Vector3[_maxVertex * _maxVertex];
        normal = new Vector3[_maxVertex * _maxVertex];

        vertexTransformed = new Vector3[_maxVertex * _maxVertex];
        vertexObjNormalized = new Vector3[_maxVertex * _maxVertex];
        vertexScreen = new Vector3[_maxVertex * _maxVertex];

        I = 0;

        for (x = 0; x < _maxVertex; x++)
        {
            for (y = 0; y < _maxVertex; y++)
            {
                // The rotation q places this patch on the sphere, and r scales the unit direction
                // to the radius.
                normal[I] = q * stat_vertex[I];
                vertex[I] = r * normal[I];
                I++;
            }
        }

        _mesh.vertices = vertex;
        _mesh.normals = normal;
        _mesh.triangles = stat_triangles;
        _mesh.uv = stat_uv;

        // Tangents use UVs rebuilt from each vertex's longitude and latitude rather than stat_uv.
        // Longitude -180..180 and latitude -90..90 map to 0..1, so longitude 90 and latitude 0
        // give (0.75, 0.5).
        var tCount = _mesh.triangles.Length;
        var vCount = _mesh.vertices.Length;

        var texs = new Vector3[vCount];
        var binormals = new Vector3[vCount];
        var tangents = new Vector4[vCount];

        for (long t = 0; t < tCount; t += 3)
        {
            long index1 = stat_triangles[t];
            long index2 = stat_triangles[t + 1];
            long index3 = stat_triangles[t + 2];

            Vector3 v1 = vertex[index1];
            Vector3 v2 = vertex[index2];
            Vector3 v3 = vertex[index3];

            Vector2 uv1 = v1.DecartToLonLatDeg();
            Vector2 uv2 = v2.DecartToLonLatDeg();
            Vector2 uv3 = v3.DecartToLonLatDeg();

            uv1.x = (uv1.x + 180f) / 360;
            uv2.x = (uv2.x + 180f) / 360;
            uv3.x = (uv3.x + 180f) / 360;

            uv1.y = (uv1.y + 90f) / 180;
            uv2.y = (uv2.y + 90f) / 180;
            uv3.y = (uv3.y + 90f) / 180;

            Vector3 dv = v2 - v1;
            Vector3 dw = v3 - v1;

            Vector2 duv = uv2 - uv1;
            Vector2 dst = uv3 - uv1;

            // Inverse of the UV determinant for the triangle. The tangent and bitangent of each
            // triangle are added to all three of its vertices.
            float denominator = 1f / (duv.x * dst.y - dst.x * duv.y);

            Vector3 texDir = new Vector3(dst.y * dv.x - duv.y * dw.x,
                                dst.y * dv.y - duv.y * dw.y,
                                dst.y * dv.z - duv.y * dw.z) * denominator;

            Vector3 binormal = new Vector3(duv.x * dw.x - dst.x * dv.x,
                                 duv.x * dw.y - dst.x * dv.y,
                                 duv.x * dw.z - dst.x * dv.z) * denominator;

            texs[index1] += texDir;
            texs[index2] += texDir;
            texs[index3] += texDir;

            binormals[index1] += binormal;
            binormals[index2] += binormal;
            binormals[index3] += binormal;
        }

        // Removes the normal component from the summed tangent and normalises it. w becomes -1
        // when cross(normal, tangent) points against the summed bitangent, which marks the
        // handedness of the frame.
        for (long p = 0; p < vCount; p++)
        {
            var n = normal[p];
            var tangent = texs[p];
            var orthogonalized = (tangent - n * Vector3.Dot(n, tangent)).normalized;
            tangents[p] = new Vector4(orthogonalized.x, orthogonalized.y, orthogonalized.z);
            tangents[p].w = (Vector3.Dot(Vector3.Cross(n, tangent), binormals[p]) < 0f) ? -1f : 1f;
        }

        _mesh.tangents = tangents;
        
        // Stays hidden until MeshRendererActive turns it on.
        _meshRenderer.enabled = false;
    }

    public void UpdateBounds(Bounds baseBounds)
    {
        // Replaces the bounds Unity would compute from the vertices. Unity uses these bounds for
        // culling.
        _mesh.bounds = baseBounds;
    }

    /// <summary>
    /// Rebuilds one submesh per tile, in tileList order, with material i taken from tile i.
    /// </summary>
    public void FixUpdate()
    {
        RemoveTiles();

        _mesh.subMeshCount = tileList.Count;

        var materials = new Material[_mesh.subMeshCount];

        for (int i = 0; i < tileList.Count; i++)
        {
            int first = 0;
            int count = 0;
            // Converts the tile's cell range into index units, at six indices per cell.
            ObjUtils.GetArrayRange(tileList[i].tileIndex, tileList[i].level, _maxLevel, out first, out count);
            count *= 6;
            first *= 6;

            // p is one quarter of the range. Each existing child removes its quarter, so with 16
            // cells count is 96, p is 24, and two children leave count2 = 48.
            int p = count / 4;
            int k = 0;

            for (int j = 0; j < 4; j++)
            {
                if (tileList[i].childTileList[j] != null)
                    k++;
            }

            int count2 = count - p * k;

            int[] triangles = new int[count2];

            int index = 0;

            // A single-cell range cannot be split into quarters, so it is copied whole.
            if (count == 6)
            {
                Array.Copy(stat_triangles, first, triangles, 0, count);
            }
            else
            {
                for (int j = 0; j < 4; j++)
                {
                    // Child slots 1 and 2 are swapped when picking a block, so slots 0..3 take
                    // blocks 0, 2, 1, 3. The kept blocks are packed one after another.
                    int t = j;
                    if (j == 1)
                        t = 2;
                    if (j == 2)
                        t = 1;
                    if (tileList[i].childTileList[j] == null)
                    {
                        Array.Copy(stat_triangles, first + t * p, triangles, index * p, p);
                        index++;
                    }
                }
            }

            _mesh.SetTriangles(triangles, i);

            materials[i] = tileList[i].mat;
        }

        _meshRenderer.materials = materials;

        objNeedsUpdate = false;
    }

    public void LightUpdate()
    {
        // Only the first tile's material is checked for the property, and every tile's material is
        // then set on that basis.
        if ((tileList.Count > 0) && (tileList[0].mat.HasProperty("_SunDirection")))
        {
            for (int i = 0; i < tileList.Count; i++)
            {
                tileList[i].mat.SetColor("_SunDirection", owner.lightDir);
            }
        }

        if ((tileList.Count > 0) && (tileList[0].mat.HasProperty("_LightPos")))
        {
            for (int i = 0; i < tileList.Count; i++)
            {
                tileList[i].mat.SetColor("_LightPos", owner.lightPos);
            }
        }
    }

    /// <summary>
    /// True only when the first tile is at level 0 and each of its texture slots has a loaded tex.
    /// An empty texList counts as ready.
    /// </summary>
    public bool ObjReady
    {
        get
        {
            if ( tileList == null || tileList.Count == 0 || tileList[0].level != 0)
                return false;

            ObjTile tile = tileList[0];

            for (int i = 0; i < tile.texList.Count; i++)
            {
                if (tile.texList[i] == null || tile.texList[i].tex == null)
                    return false;
            }

            return true;
        }
    }

    public List<ObjTile> tileList = new List<ObjTile>(); //sorted by level
    public List<ObjTile> removedTileList = new List<ObjTile>();

    /// <summary>
    /// Value-type tile key used by the visibility lists.
    /// </summary>
    public struct SimpleTile
    {
        public int x, y;
        public int level;
        public int objIndex;

        public SimpleTile(int _objIndex, int _x, int _y, int _level)
        {
            objIndex = _objIndex;
            x = _x; y = _y; level = _level;
        }

        /// <summary>
        /// Moves to the parent tile. Level 3 at (5,7) becomes level 2 at (2,3), and level 0 stays
        /// unchanged.
        /// </summary>
        public void LevelUp()
        {
            if (level == 0)
                return;
            level--;
            x = x >> 1;
            y = y >> 1;
        }

        public string Description
        {
            get
            {
                return ("(" + level + "_" + x + "_" + y + ")");
            }
        }
    }

    public class SimpleTileComparer : IEqualityComparer<SimpleTile>
    {
        public SimpleTileComparer() { }
        public bool Equals(SimpleTile t1, SimpleTile t2)
        {
            return t1.objIndex == t2.objIndex && t1.x == t2.x && t1.y == t2.y && t1.level == t2.level;
        }
        /// <summary>
        /// Weights the fields by decimal factors, so equal tiles always hash alike. Different tiles
        /// can still collide, for example x=1,y=0 against x=0,y=100, which only costs lookup speed.
        /// </summary>
        public int GetHashCode(SimpleTile t)
        {
            return t.objIndex*100000 + t.level*10000 + t.x*100 + t.y;
        }
        /// <summary>
        /// Orders by level only, so tiles on the same level compare as equal.
        /// </summary>
        public static int CompareSimpleTile(SimpleTile a, SimpleTile b)
        {
            if (a.level < b.level)
                return -1;
            if (a.level > b.level)
                return 1;
            return 0;
        }
    }

    /// <summary>
    /// Orders by level, then by x, then by y.
    /// </summary>
    private static int CompareObjTile(ObjTile a, ObjTile b)
    {
        if (a.level < b.level)
            return -1;
        if (a.level > b.level)
            return 1;
        if (a.x < b.x)
            return -1;
        if (a.x > b.x)
            return 1;
        if (a.y < b.y)
            return -1;
        if (a.y > b.y)
            return 1;
        return 0;
    }

    /// <summary>
    /// Deepest level the visibility recursion subdivides to, reset from commonDrawLayer on each
    /// pass.
    /// </summary>
    public int curDrawLevel = 100;
    private Vector3 objPos;
    private Transform tTransform;
    private int objIndex;

    /// <summary>
    /// Needs PrepareVertex to have run that frame, because the check reads the transformed and
    /// screen vertex arrays. Without an owner or camera it returns the input unchanged.
    /// CheckTileVisibility never changes curDrawLevel, so the result equals commonDrawLayer.
    /// </summary>
    public int PrepareVisibilityLists(int _objIndex, int commonDrawLayer)
    {
        if (owner == null || owner.objCamera == null)
            return commonDrawLayer;
        objIndex = _objIndex;
        curDrawLevel = commonDrawLayer;
        drawLevelUpdated = false;

        if (LogEnabled)
        {
            Debug.Log("Prepare visibility, camera position = " + owner.camPos + ", camera forward = " + VectorToString(owner.camForward.normalized));
            Debug.Log("Prepare visibility, object position = " + objPos + ", solar position = " + VectorToString(owner.solarObjectPosition) + ", object direction = " + VectorToString(((Vector3D)objPos - owner.camPos).normalized));
        }

        CheckTileVisibility(new SimpleTile(objIndex, 0, 0, 0));
        return curDrawLevel;
    }

    private string VectorToString (Vector3 v)
    {
        return string.Format("({0:0.000000}, {1:0.000000}, {2:0.000000})", v.x, v.y, v.z);
    }

    private string VectorToString(Vector3D v)
    {
        return string.Format("({0:0.000000}, {1:0.000000}, {2:0.000000})", v.x, v.y, v.z);
    }

    /// <summary>
    /// Set when a fully visible tile sits above the current draw level.
    /// </summary>
    public bool drawLevelUpdated = false;

    public void PrepareVertex()
    {
        if (LogEnabled)
        {
            Debug.Log("Transform lossyScale = " + transform.lossyScale);
        }

        tTransform = transform;
        objPos = transform.position;

        // Only grid points with even x and y are projected here. Tiles at level 5 compute their
        // own corners in CheckTileVisibility.
        for (int x = 0; x < _maxVertex; x += 2)
        {
            for (int y = 0; y < _maxVertex; y += 2)
            {
                int index = x * _maxVertex + y;
                vertexObjNormalized[index] = (tTransform.rotation * vertex[index]).normalized;
                // Only lossyScale.x is used, so scale is treated as uniform.
                vertexTransformed[index] = transform.lossyScale.x * vertexObjNormalized[index];
                // Projects the position relative to the camera in double precision, then stores
                // the solar-frame position narrowed back to Vector3.
                vertexScreen[index] = WorldToViewportPoint((Vector3D)vertexTransformed[index] + (owner.solarObjectPosition - owner.camPos));
                vertexTransformed[index] = (Vector3)((Vector3D)vertexTransformed[index] + owner.solarObjectPosition);
            }
        }
    }


    /// <summary>
    /// Shifts the centred screen point by half the screen and divides by its size, so on-screen
    /// points fall in 0..1. At width 1920, a centred x of 480 gives (480+960)/1920 = 0.75. z passes
    /// through unchanged.
    /// </summary>
    private Vector3 WorldToViewportPoint(Vector3 v)
    {
        Vector3D v3 = v;
        var screenPosition = skyViewer.WorldToScreenCenteredPoint(ref v3) + new Vector3D(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2, 0);
        screenPosition.x = screenPosition.x / UnityEngine.Screen.width;
        screenPosition.y = screenPosition.y / UnityEngine.Screen.height;
        return screenPosition;
    }

    private Vector3 WorldToViewportPoint(Vector3D v)
    {
        Vector3D v3 = v;
        var screenPosition = skyViewer.WorldToScreenCenteredPoint(ref v3) + new Vector3D(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2, 0);
        screenPosition.x = screenPosition.x / UnityEngine.Screen.width;
        screenPosition.y = screenPosition.y / UnityEngine.Screen.height;
        return screenPosition;
    }

    public enum TileVisibility { Undefined, TotalVisible, PartlyVisible, Invisible, SmallSquare }

    /// <summary>
    /// Classifies one tile and recurses into its children. Fully visible tiles go to the owner's
    /// totalVisibleTiles, and partly visible ones to partlyVisibleTiles.
    /// </summary>
    TileVisibility CheckTileVisibility(SimpleTile tile)
    {
        if (LogEnabled)
        {
            Debug.Log("Check Tile Visibility: " + tile.Description);
        }

        ObjUtils.GetTileVertices(tile.x, tile.y, tile.level, _maxLevel, tileVertex);
        int loopCount = 9;

        // Grid indices are linear in x and y, so averaging two corner indices gives the midpoint
        // index: with a side of 33, corners 0 and 32 give 16. Slot 8 is the centre.
        if (tile.level != 5)
        {
            tileVertex[4] = (tileVertex[0] + tileVertex[1]) / 2;
            tileVertex[5] = (tileVertex[2] + tileVertex[3]) / 2;
            tileVertex[6] = (tileVertex[0] + tileVertex[2]) / 2;
            tileVertex[7] = (tileVertex[1] + tileVertex[3]) / 2;
            tileVertex[8] = (tileVertex[4] + tileVertex[5]) / 2;
        }
        else
        {
            loopCount = 4;
        }

        bool anyNormalVisibility = false;

        for (int q = 0; q < loopCount; q++)
        {
            int curVertexIndex = tileVertex[q];
            
            if (tile.level == 5)
            {
                // Level-5 corners are computed directly through the transform, not taken from
                // PrepareVertex.
                vertexTransformed[curVertexIndex] = tTransform.TransformPoint(vertex[curVertexIndex]);
                vertexObjNormalized[curVertexIndex] = (vertexTransformed[curVertexIndex] - objPos).normalized;
                vertexScreen[curVertexIndex] = WorldToViewportPoint(vertexTransformed[curVertexIndex]);
            }
            vc[q] = vertexTransformed[curVertexIndex];
            vc_obj[q] = vertexObjNormalized[curVertexIndex];

            Vector3 vectorToCamera = (Vector3)(owner.camPos - (Vector3D)vc[q]);
            var vectorToCameraMagnitude = vectorToCamera.magnitude;
            var cosVectorToCamera = Vector3.Dot(vc_obj[q], vectorToCamera) / vectorToCameraMagnitude;

            var cosFwdToCamera = Vector3.Dot(vc_obj[q], owner.camForward);

            // The point test only feeds anyNormalVisibility. After it, normalVisibility[q] keeps
            // just the camera-forward test used by the allVisible check.
            normalVisibility[q] = cosVectorToCamera >= NormalDotCamPntLimit || cosVectorToCamera >= NormalDotCamPntLimitWeak && cosFwdToCamera < NormalDotCamFwdLimitStrong;
            anyNormalVisibility = (anyNormalVisibility || normalVisibility[q]);
            normalVisibility[q] = (cosFwdToCamera < NormalDotCamFwdLimit);

            if (LogEnabled)
            {
                Debug.Log("Normal visibility " + q + " " + VectorToString(vc_obj[q]) + " is " + normalVisibility[q] + " for " + tile.Description + ", pos in vewport = " + VectorToString(vertexScreen[curVertexIndex]));
            }

            // Once a corner passes, the midpoints are skipped. If no corner passes, the midpoints
            // still get a chance to make the tile visible.
            if ((anyNormalVisibility) && (q < 4))
            {
                loopCount = 4;
            }
        }

        if (!anyNormalVisibility)
        {
            if (LogEnabled)
            {
                Debug.Log("Tile " + tile.Description + " total normal visibility is false. TileVisibility.Invisible.");
            }
            return TileVisibility.Invisible;
        }

        // Full visibility needs each of the four corners to pass the forward test, lie inside 0..1
        // on x and y, and have z ≥ 0.
        bool allVisible = true;
        int p;
        for (p = 0; (p != 4) && (allVisible != false); p++)
        {
            if ( !normalVisibility[p] )
                allVisible = false;
            if (vertexScreen[tileVertex[p]].x < 0 || vertexScreen[tileVertex[p]].x > 1)
                allVisible = false;
            if (vertexScreen[tileVertex[p]].y < 0 || vertexScreen[tileVertex[p]].y > 1)
                allVisible = false;
            if (vertexScreen[tileVertex[p]].z < 0)
                allVisible = false;
        }

        float sq = 0;

        for (int j = 0; j < 4; j++)
        {
            objTile.Points[j] = vertexScreen[tileVertex[j]];
        }

        objTile.RecalcEdges();

        bool noQuadCollision = !objTile.EQuadCollision();

        sq = objTile.Square();

        // The order of the tests matters: a tile with no collision is Invisible first, and a tiny
        // tile is SmallSquare even when fully visible, so neither is added to any list.
        if (noQuadCollision)
        {
            if (LogEnabled)
            {
                Debug.Log("Tile " + tile.Description + " no quad collision. TileVisibility.Invisible.");
            }
            return TileVisibility.Invisible;
        }

        if (sq < 0.025f)
        {
            if (LogEnabled)
            {
                Debug.Log("Tile " + tile.Description + " small quad collision. TileVisibility.SmallSquare.");
            }
            return TileVisibility.SmallSquare;
        }

        if (allVisible)
        {
            if (curDrawLevel > tile.level)
            {
                drawLevelUpdated = true;
            }
            AddTotalVisibleTile(tile, curDrawLevel, tile.level);
            if (LogEnabled)
            {
                Debug.Log("Tile " + tile.Description + " all points visible. TileVisibility.TotalVisible.");
            }
            return TileVisibility.TotalVisible;
        }

        // Below the draw level the four children are checked at doubled coordinates. A tile deeper
        // than level 2 whose four children are all Invisible is dropped, and any other tile is
        // recorded as partly visible.
        if (tile.level < curDrawLevel)
        {
            TileVisibility[] children = new TileVisibility[4];

            children[0] = CheckTileVisibility(new SimpleTile(objIndex, 2 * tile.x, 2 * tile.y, tile.level + 1));
            children[1] = CheckTileVisibility(new SimpleTile(objIndex, 2 * tile.x + 1, 2 * tile.y, tile.level + 1));
            children[2] = CheckTileVisibility(new SimpleTile(objIndex, 2 * tile.x, 2 * tile.y + 1, tile.level + 1));
            children[3] = CheckTileVisibility(new SimpleTile(objIndex, 2 * tile.x + 1, 2 * tile.y + 1, tile.level + 1));

            if (tile.level > 2 && children[0] == TileVisibility.Invisible && children[1] == TileVisibility.Invisible && children[2] == TileVisibility.Invisible && children[3] == TileVisibility.Invisible)
            {
                if (LogEnabled)
                {
                    Debug.Log("Tile " + tile.Description + " all children are invisible. TileVisibility.Invisible.");
                }
                return TileVisibility.Invisible;
            }

            owner.partlyVisibleTiles.Add(tile);
        }
        else
        {
            owner.partlyVisibleTiles.Add(tile);
        }

        if (LogEnabled)
        {
            Debug.Log("Tile " + tile.Description + " visibility check is over. TileVisibility.PartlyVisible.");
        }
        return TileVisibility.PartlyVisible;
    }

    /// <summary>
    /// Adds the tile and, while below drawLevel, only its direct children, because grandchildren
    /// fail the level - selfLevel &lt; 1 test. With selfLevel 2 and drawLevel 4, this adds the tile
    /// at level 2 and four tiles at level 3.
    /// </summary>
    public void AddTotalVisibleTile(SimpleTile tile, int drawLevel, int selfLevel)
    {
        owner.totalVisibleTiles.Add(tile);
        if (tile.level < drawLevel)
        {
            if (tile.level - selfLevel < 1)
            {
                AddTotalVisibleTile(new SimpleTile(objIndex, 2 * tile.x, 2 * tile.y, tile.level + 1), drawLevel, selfLevel);
                AddTotalVisibleTile(new SimpleTile(objIndex, 2 * tile.x + 1, 2 * tile.y, tile.level + 1), drawLevel, selfLevel);
                AddTotalVisibleTile(new SimpleTile(objIndex, 2 * tile.x, 2 * tile.y + 1, tile.level + 1), drawLevel, selfLevel);
                AddTotalVisibleTile(new SimpleTile(objIndex, 2 * tile.x + 1, 2 * tile.y + 1, tile.level + 1), drawLevel, selfLevel);
            }
        }
    }

    public Obj6 owner;

    private int _maxLevel;
    /// <summary>
    /// Grid side length, 2^_maxLevel + 1.
    /// </summary>
    private int _maxVertex;
    private int _layer;

    /// <summary>
    /// vertex is in object space at radius r, and normal holds unit directions. vertexTransformed
    /// holds solar-frame positions, vertexObjNormalized outward unit directions, and vertexScreen
    /// viewport coordinates.
    /// </summary>
    private Vector3[] vertex;
    private Vector3[] normal;
    private Vector3[] vertexTransformed;
    private Vector3[] vertexObjNormalized;
    private Vector3[] vertexScreen;

    /// <summary>
    /// Set by GetTile and cleared by FixUpdate.
    /// </summary>
    public bool objNeedsUpdate = false;
    /// <summary>
    /// The owner layer's own list. Its count sets how many texture types are skipped when a tile is
    /// removed.
    /// </summary>
    public List<string> texTypeList;
}
