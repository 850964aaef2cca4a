/*
 * Builds one spherical patch as a Unity mesh and manages a quadtree of tiles over it, each tile
 * drawn as its own submesh with its own material. Init projects a flat square grid of
 * (2^maxLevel+1)^2 points onto a sphere of radius r rotated by q; the grid, UV and triangle arrays
 * are static and are filled by the first Init call. GetTile creates tiles together with any
 * missing ancestors and keeps them in tileList, sorted by level. Tiles are removed either at once
 * or deferred through removedTileList until RemoveTiles, FixUpdate or CleanData runs, and
 * FixUpdate rebuilds the submeshes so each leaves out the quadrants its child tiles cover. For
 * culling, PrepareVertex must run before PrepareVisibilityLists, which walks the quadtree from the
 * root and fills the owner's totalVisibleTiles and partlyVisibleTiles lists.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Evrerel.MathLib;


namespace Evrerel.Sky.HiRes
{
	public class Obj : MonoBehaviour
	{
		private Mesh _mesh;
		private MeshFilter _meshFilter;
		private MeshRenderer _meshRenderer;

		/// <summary>
		/// Write-only switch for the renderer; before Init has added the MeshRenderer it only logs.
		/// </summary>
		public bool MeshRendererActive
		{
			set
			{
				if (_meshRenderer == null) 
					Debug.Log( "Updated MeshRenderer is NULL in " + name );
				else
					_meshRenderer.enabled = value;
			}
		}

		/// <summary>
		/// Grid positions, UVs and triangle indices shared by all instances; filled by the first
		/// Init call and reused by later ones.
		/// </summary>
		private static Vector3[] stat_vertex = null;
		private static Vector2[] stat_uv = null;
		private static int[] stat_triangles = null;

		public bool LogEnabled = false;

		public bool DBG_conditionWithNormals = true;
		public float DBG_outCoef = 0.25f;

		/// <summary>
		/// CheckTileVisibility counts a point as facing the camera when the cosine to the camera is
		/// at least NormalDotCamPntLimit. It uses the weaker limit instead when the dot with camera
		/// forward is below NormalDotCamFwdLimitStrong. NormalDotCamFwdLimit alone sets the
		/// per-corner flag used for total visibility.
		/// </summary>
		public float NormalDotCamPntLimit = -0.1f;
		public float NormalDotCamPntLimitWeak = -0.25f;
		public float NormalDotCamFwdLimit = -0.1f;
		public float NormalDotCamFwdLimitStrong = -0.75f;

		public bool checkVisibility = false;
		private Vector3 objPos;

		private Transform tTransform;

		public bool drawLevelUpdated = false;

		/// <summary>
		/// Both arrays index a grid point as row*_maxVertex + column; the three arrays below are
		/// per-frame scratch filled by PrepareVertex and CheckTileVisibility.
		/// </summary>
		private Vector3[] vertex;
		private Vector3[] normal;

		private Vector3[] vertexTransformed;
		private Vector3[] vertexObjNormalized;
		private Vector3[] vertexScreen;

		private int _maxLevel;
		private int _maxVertex;
		private int _layer;
		private int objIndex;

		/// <summary>
		/// InsertTileToList keeps this sorted by ascending level, so index 0 holds the lowest-level
		/// tile, which ObjReady, LightUpdate and CleanData rely on.
		/// </summary>
		public List<ObjTile> tileList = new List<ObjTile>();
		/// <summary>
		/// Tiles queued by RemoveTile stay in tileList until RemoveTiles runs.
		/// </summary>
		public List<ObjTile> removedTileList = new List<ObjTile>();

		public List<string> texTypeList;

		public bool objNeedsUpdate = false;

		public int curDrawLevel = 100;
		public Obj6 owner;

		/// <summary>
		/// Scratch for one visibility check: slots 0-3 hold corners, 4-7 edge midpoints and 8 the
		/// centre. objTile is static, so every instance reuses one polygon.
		/// </summary>
		private int[] tileVertex = new int[9];
		private static Polygon objTile = new Polygon( Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero );
		private bool[] normalVisibility = new bool[9];
		private Vector3[] vc = new Vector3[9];
		private Vector3[] vc_obj = new Vector3[9];

		/// <summary>
		/// Lightweight tile key used for the owner's visibility lists, carrying no mesh or texture
		/// data.
		/// </summary>
		public struct SimpleTile
		{
			public int x;
			public int y;
			public int level;
			public int objIndex;

			public SimpleTile( int _objIndex, int _x, int _y, int _level )
			{
				objIndex = _objIndex;
				x = _x;
				y = _y;
				level = _level;
			}

			/// <summary>
			/// Moves to the parent tile: level 3, x 5, y 6 becomes level 2, x 2, y 3. Level 0 is
			/// left unchanged.
			/// </summary>
			public void LevelUp()
			{
				if (level != 0)
				{
					level--;
					x >>= 1;
					y >>= 1;
				}
			}

			public string Description
			{
				get
				{
					return string.Concat( "(", level, "_", x, "_", y, ")" );
				}
			}
		}

		/// <summary>
		/// Linear search; returns null when no tile matches.
		/// </summary>
		public ObjTile FindTile( int x, int y, int level )
		{
			return tileList.Find( ( ObjTile tile ) =>
			{ return ( tile.x == x && tile.y == y && tile.level == level ); } );
		}

		/// <summary>
		/// Returns an existing tile after reactivating it. Otherwise it first makes sure the parent
		/// chain exists, then takes a new tile from the owner, links it to its parent and inserts
		/// it. For example, (x 5, y 3, level 2) first ensures (2, 1, 1), which in turn ensures (1,
		/// 0, 0).
		/// </summary>
		public ObjTile GetTile( int x, int y, int level )
		{
			ObjTile tile = FindTile( x, y, level );
			if (tile != null)
			{
				tile.SetActive( true );
				return tile;
			}

			ObjTile parent = null;
			if (level != 0)
			{
				int plevel = level - 1;
				int px = x / 2;
				int py = y / 2;

				parent = FindTile( px, py, plevel );
				if (parent == null)
					parent = GetTile( px, py, plevel );
			}

			// A new tile needs a FixUpdate so its submesh exists.
			objNeedsUpdate = true;

			ObjTile newTile = owner.GetTileForLayer( _layer );
			newTile.Init( x, y, level, this, parent );

			InsertTileToList( newTile );

			return newTile;
		}

		/// <summary>
		/// Inserts before the first tile of a higher level, so a new tile lands after all tiles of
		/// its own level and the ordering holds.
		/// </summary>
		public void InsertTileToList( ObjTile tile )
		{
			int i = 0;
			for (i = 0; i < tileList.Count; i++)
				if (tileList[i].level > tile.level)
					break;

			tileList.Insert( i, tile );
		}

		/// <summary>
		/// Only queues the tile. A tile queued twice is removed once; the second pass logs an error
		/// in RemoveTileImmediately and skips it.
		/// </summary>
		public void RemoveTile( ObjTile tile )
		{
			if (!tileList.Contains( tile ))
			{
				Debug.Log( "Removing removed tile" );
				return;
			}

			removedTileList.Add( tile );
		}

		void OnDestroy()
		{
			// Iterates backwards because each removal shrinks tileList.
			for (int i = tileList.Count - 1; i >= 0; i--)
				RemoveTileImmediately( tileList[i] );
		}

		/// <summary>
		/// Cancels the tile's requests for every texture type with the layer's texture manager,
		/// clears its data and notifies the owner through TileRemoved.
		/// </summary>
		public void RemoveTileImmediately( ObjTile tile )
		{
			if (!tileList.Contains( tile ))
			{
				Debug.Log( "RemoveTileImmediately error" );
				return;
			}

			tileList.Remove( tile );
			for (int i = 0; i < texTypeList.Count; i++)
				owner.layers[_layer].textureManager.Skip( tile, i );

			tile.CleanData();

			owner.TileRemoved( tile, _layer );
		}

		public void RemoveTiles()
		{
			foreach (ObjTile tile in removedTileList)
			{
				RemoveTileImmediately( tile );
			}
			removedTileList.Clear();
		}

		/// <summary>
		/// Forwards the request to the texture manager of this object's layer.
		/// </summary>
		public void RequestTexture( ObjTile tile, int texType )
		{
			owner.layers[_layer].textureManager.Load( tile, texType );
		}

		/// <summary>
		/// Flushes queued removals, removes every tile except index 0, the lowest-level one, and
		/// rebuilds the submeshes for what remains.
		/// </summary>
		public void CleanData()
		{
			RemoveTiles();

			for (int i = tileList.Count - 1; i >= 1; i--)
			{
				RemoveTileImmediately( tileList[i] );
			}

			FixUpdate();
		}

		/// <summary>
		/// Must run before anything uses the mesh or tiles; owner is set before texTypeList reads
		/// its layer.
		/// </summary>
		public void Init(
			Obj6 myOwner,
			int layer,
			string name,
			int initMaxLevel,
			int initMaxSplitLevel,
			float r,
			Quaternion q
		)
		{
			Vector3 vx = Vector3.right;
			Vector3 vy = Vector3.up;
			Vector3 pc = 0.5f * Vector3.back;

			owner = myOwner;
			this.gameObject.name = name;
			this._layer = layer;
			this.texTypeList = owner.layers[layer].texType;

			_meshFilter = this.gameObject.AddComponent<MeshFilter>();
			_meshRenderer = this.gameObject.AddComponent<MeshRenderer>();
			_mesh = new Mesh();
			_meshFilter.mesh = _mesh;

			_maxLevel = initMaxLevel;
			// maxLevel 5 gives 33 points per side, 1089 in total, with mid = 16.
			_maxVertex = (1 << _maxLevel) + 1;

			int mid = _maxVertex / 2;
			int k = 0;

			if (stat_vertex == null)
			{
				stat_vertex = new Vector3[_maxVertex * _maxVertex];
				stat_uv = new Vector2[_maxVertex * _maxVertex];

				for (int i = 0; i < _maxVertex; i++)
					for (int j = 0; j < _maxVertex; j++)
					{
						// Lays the grid on a cube face at z = -0.5 spanning -0.5..0.5 in x and y,
						// then normalizing moves it onto the unit sphere. For j = 0 and mid = 16
						// the x offset is -16/32 = -0.5.
						stat_vertex[k] =
							pc
							+ (float)(j - mid) / (float)(_maxVertex - 1) * vx
							+ (float)(i - mid) / (float)(_maxVertex - 1) * vy;
						stat_vertex[k].Normalize();

						// UV runs 0..1 across the grid, u by column and v by row.
						stat_uv[k] =
							new Vector2( (float)j / (float)(_maxVertex - 1), (float)i / (float)(_maxVertex - 1) );
						k++;
					}


				stat_triangles = new int[(_maxVertex - 1) * (_maxVertex - 1) * 2 * 3];

				for (int i = 0; i < _maxVertex - 1; i++)
				{
					for (int j = 0; j < _maxVertex - 1; j++)
					{
						int v00, v10, v01, v11;
						int t0;
						// Each cell is stored at the slot XYToIndex gives rather than in row
						// order. This lets FixUpdate take a tile's cells as one contiguous range
						// from GetArrayRange, at six indices per cell.
						ObjUtils.XYToIndex( i, j, out t0 );

						ObjUtils.GetVerticesByXY( i, j, _maxLevel, out v00, out v10, out v01, out v11 );

						// Slots +1 and +2 are written swapped, giving the orders v00, v01, v10 and
						// v11, v10, v01, which set the winding of both triangles.
						stat_triangles[6 * t0] = v00;
						stat_triangles[6 * t0 + 2] = v10;
						stat_triangles[6 * t0 + 1] = v01;

						stat_triangles[6 * t0 + 3] = v11;
						stat_triangles[6 * t0 + 5] = v01;
						stat_triangles[6 * t0 + 4] = v10;
					}

				}
			}

			vertex = new Vector3[_maxVertex * _maxVertex];
			normal = new Vector3[_maxVertex * _maxVertex];

			vertexTransformed = new Vector3[_maxVertex * _maxVertex];
			vertexObjNormalized = new Vector3[_maxVertex * _maxVertex];
			vertexScreen = new Vector3[_maxVertex * _maxVertex];

			k = 0;
			for (int i = 0; i < _maxVertex; i++)
				for (int j = 0; j < _maxVertex; j++)
				{
					// Each instance rotates the shared unit-sphere points by q for normals and
					// scales them by r for positions.
					normal[k] = q * stat_vertex[k];
					vertex[k] = r * normal[k];
					k++;
				}

			_mesh.vertices = vertex;
			_mesh.normals = normal;
			_mesh.triangles = stat_triangles;
			_mesh.uv = stat_uv;

			// Tangents use each vertex's longitude and latitude mapped to 0..1 (lon+180 over 360,
			// lat+90 over 180) rather than the mesh UVs. The results are summed over every
			// triangle that touches a vertex.
			int totalTrianglesInMesh = _mesh.triangles.Length;
			int totalVerticesInMesh = _mesh.vertices.Length;

			Vector3[] previousTangents = new Vector3[totalVerticesInMesh];
			Vector3[] previousBinormals = new Vector3[totalVerticesInMesh];
			Vector4[] tangents = new Vector4[totalVerticesInMesh];
			for (long a = 0; a < totalTrianglesInMesh; a += 3)
			{
				long v0 = stat_triangles[a];
				long v1 = stat_triangles[a + 1];
				long v2 = stat_triangles[a + 2];

				Vector3 vertex0 = vertex[v0];
				Vector3 vertex1 = vertex[v1];
				Vector3 vertex2 = vertex[v2];

				Vector2 vertex0UVCrd = MathLib.MathEx.DecartToLonLatDeg( vertex0 );
				Vector2 vertex1UVCrd = MathLib.MathEx.DecartToLonLatDeg( vertex1 );
				Vector2 vertex2UVCrd = MathLib.MathEx.DecartToLonLatDeg( vertex2 );

				vertex0UVCrd.x = (vertex0UVCrd.x + 180.0f) / 360.0f;
				vertex1UVCrd.x = (vertex1UVCrd.x + 180.0f) / 360.0f;
				vertex2UVCrd.x = (vertex2UVCrd.x + 180.0f) / 360.0f;

				vertex0UVCrd.y = (vertex0UVCrd.y + 90.0f) / 180.0f;
				vertex1UVCrd.y = (vertex1UVCrd.y + 90.0f) / 180.0f;
				vertex2UVCrd.y = (vertex2UVCrd.y + 90.0f) / 180.0f;

				Vector3 deltaPos1 = vertex1 - vertex0;
				Vector3 deltaPos2 = vertex2 - vertex0;
				Vector2 deltaUV1 = vertex1UVCrd - vertex0UVCrd;
				Vector2 deltaUV2 = vertex2UVCrd - vertex0UVCrd;

				// Solves the triangle's UV-to-position system: the tangent and bitangent are the
				// position change per unit u and per unit v.
				float rInv = 1.0f / (deltaUV1.x * deltaUV2.y - deltaUV2.x * deltaUV1.y);

				Vector3 tangent = new Vector3( deltaUV2.y * deltaPos1.x - deltaUV1.y * deltaPos2.x,
											   deltaUV2.y * deltaPos1.y - deltaUV1.y * deltaPos2.y,
											   deltaUV2.y * deltaPos1.z - deltaUV1.y * deltaPos2.z ) * rInv;

				Vector3 bitangent = new Vector3( deltaUV1.x * deltaPos2.x - deltaUV2.x * deltaPos1.x,
												 deltaUV1.x * deltaPos2.y - deltaUV2.x * deltaPos1.y,
												 deltaUV1.x * deltaPos2.z - deltaUV2.x * deltaPos1.z ) * rInv;

				previousTangents[v0] += tangent;
				previousTangents[v1] += tangent;
				previousTangents[v2] += tangent;

				previousBinormals[v0] += bitangent;
				previousBinormals[v1] += bitangent;
				previousBinormals[v2] += bitangent;
			}

			for (long a = 0; a < totalVerticesInMesh; a++)
			{
				Vector3 n = normal[a];
				Vector3 t = previousTangents[a];
				// Removes the normal component from the summed tangent before normalizing; w
				// stores handedness as the sign of (n × t)·bitangent.
				Vector3 orthogonalTangent = (t - (n * Vector3.Dot( n, t ))).normalized;

				tangents[a] = new Vector4( orthogonalTangent.x, orthogonalTangent.y, orthogonalTangent.z );
				tangents[a].w = (Vector3.Dot( Vector3.Cross( n, t ), previousBinormals[a] ) < 0.0f) ? (-1.0f) : (1.0f);
			}

			_mesh.tangents = tangents;

			// The renderer starts off; callers enable it through MeshRendererActive.
			_meshRenderer.enabled = false;
		}

		/// <summary>
		/// Replaces the mesh bounds with the given box instead of deriving them from the vertices.
		/// </summary>
		public void UpdateBounds( Bounds baseBounds )
		{
			_mesh.bounds = baseBounds;
		}

		/// <summary>
		/// Flushes queued removals, then builds one submesh and one material per tile in tileList
		/// order, so submesh i draws with tileList[i].mat.
		/// </summary>
		public void FixUpdate()
		{
			RemoveTiles();

			_mesh.subMeshCount = tileList.Count;

			Material[] matList = new Material[_mesh.subMeshCount];
			for (int i = 0; i < tileList.Count; i++)
			{
				int start;
				int length;

				// start and length come back in cells and become index offsets once multiplied by
				// 6.
				ObjUtils.GetArrayRange( tileList[i].tileIndex, tileList[i].level, _maxLevel, out start, out length );
				length *= 6;
				start *= 6;

				// One quarter of the tile's indices, which is one child quadrant's slice.
				int totalTriangleCountInMeshPart = length / 4;

				int childTileCount = 0;
				for (int j = 0; j < 4; j++)
					if (tileList[i].childTileList[j] != null)
						childTileCount++;

				// Example: a 16-cell tile has 96 indices, a quarter of 24; with one child present
				// the submesh keeps 72.
				int resultArraySize = length - totalTriangleCountInMeshPart * childTileCount;

				int[] src = new int[resultArraySize];
				int froma = 0;

				// A single-cell tile has no quadrants, so its six indices are copied whole.
				if (length == 6)
				{
					Array.Copy( stat_triangles, start, src, 0, length );
				}
				else
				{
					for (int j = 0; j < 4; j++)
					{
						// Child slots 1 and 2 map to each other's quadrant slices in the triangle
						// array; slots 0 and 3 map directly.
						int lj = j;
						if (j == 1)
							lj = 2;
						else if (j == 2)
							lj = 1;

						// A quadrant with a child is skipped because the child's own submesh draws
						// it; kept quadrants are packed one after another.
						if (tileList[i].childTileList[j] == null)
						{
							Array.Copy( stat_triangles, start + lj * totalTriangleCountInMeshPart,
											 src, froma * totalTriangleCountInMeshPart, totalTriangleCountInMeshPart );
							froma++;
						}
					}
				}

				_mesh.SetTriangles( src, i );

				matList[i] = tileList[i].mat;
			}

			_meshRenderer.materials = matList;
			objNeedsUpdate = false;
		}

		public void LightUpdate()
		{
			// Only the first tile's material is checked for each property; if it has it, the value
			// is written to every tile's material.
			if (tileList.Count > 0 && tileList[0].mat.HasProperty( "_SunDirection" ))
			{
				for (int i = 0; i < tileList.Count; i++)
				{
					tileList[i].mat.SetColor( "_SunDirection", owner.lightDir );
				}

			}
			if (tileList.Count > 0 && tileList[0].mat.HasProperty( "_LightPos" ))
			{
				for (int i = 0; i < tileList.Count; i++)
				{
					tileList[i].mat.SetColor( "_LightPos", owner.lightPos );
				}

			}
		}

		/// <summary>
		/// True only when the first tile is the level-0 root and every texture slot holds a loaded
		/// texture; an empty texList counts as ready.
		/// </summary>
		public bool ObjReady
		{
			get
			{
				if (tileList == null ||
					tileList.Count == 0 ||
					tileList[0].level != 0)
				{
					return false;
				}

				ObjTile t = tileList[0];
				for (int j = 0; j < t.texList.Count; j++)
				{
					if (t.texList[j] == null ||
						t.texList[j].tex == null)
					{
						return false;
					}
				}
				return true;
			}
		}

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
		/// Orders tiles by level, then x, then y.
		/// </summary>
		private static int CompareObjTile( ObjTile a, ObjTile b )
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
		/// Needs PrepareVertex first. Without an owner or camera it returns commonDrawLayer
		/// untouched. Otherwise commonDrawLayer caps how deep the walk from root (0,0,0)
		/// subdivides, and the traversal never changes the returned curDrawLevel.
		/// </summary>
		public int PrepareVisibilityLists( int _objIndex, int commonDrawLayer )
		{
			if (owner == null || !owner.hasCamera)
				return commonDrawLayer;

			objIndex = _objIndex;

			curDrawLevel = commonDrawLayer;
			// CheckTileVisibility sets this when it finds a fully visible tile above the draw
			// level.
			drawLevelUpdated = false;

			if (LogEnabled)
			{
				Debug.Log(
					"Prepare visibility, camera position = " + owner.camPos +
					", camera forward = " + VectorToString( owner.camForward.normalized ) );

				Debug.Log(
					"Prepare visibility, object position = " + objPos +
					", solar position = " + VectorToString( owner.solarObjectPosition ) +
					", object direction = " + VectorToString( ((Vector3D)objPos - owner.camPos).normalized ) );
			}

			CheckTileVisibility( new SimpleTile( objIndex, 0, 0, 0 ) );
			
			return curDrawLevel;
		}

		string VectorToString( Vector3 v )
		{
			return string.Format( "({0:0.000000}, {1:0.000000}, {2:0.000000})", v.x, v.y, v.z );
		}
		string VectorToString( Vector3D v )
		{
			return string.Format( "({0:0.000000}, {1:0.000000}, {2:0.000000})", v.x, v.y, v.z );
		}

		/// <summary>
		/// Fills every second row and column of the grid with three values: the unit outward
		/// direction, the position in solar coordinates scaled by lossyScale.x alone, and the
		/// viewport point. The viewport point is computed from the offset solarObjectPosition -
		/// camPos in Vector3D.
		/// </summary>
		public void PrepareVertex()
		{
			if (LogEnabled)
			{
				Debug.Log( "Transform lossyScale = " + transform.lossyScale );
			}

			tTransform = this.transform;
			objPos = transform.position;

			for (int i = 0; i < _maxVertex; i += 2)
			{
				for (int j = 0; j < _maxVertex; j += 2)
				{

					int n = i * _maxVertex + j;
					vertexObjNormalized[n] = (transform.rotation * vertex[n]).normalized;
					vertexTransformed[n] = transform.lossyScale.x * vertexObjNormalized[n];

					vertexScreen[n] = WorldToViewportPoint( (Vector3D)vertexTransformed[n] + (owner.solarObjectPosition - owner.camPos) );
					vertexTransformed[n] = (Vector3)((Vector3D)vertexTransformed[n] + owner.solarObjectPosition);
				}
			}
		}

		/// <summary>
		/// Shifts the centre-relative screen point by half the screen and divides by its size, so
		/// on-screen x and y fall in 0..1 and the centre gives (0.5, 0.5). z is passed through; a
		/// negative z fails the total-visibility test.
		/// </summary>
		Vector3 WorldToViewportPoint( Vector3 v )
		{
			Vector3D vd = (Vector3D)v;
			Vector3D wsp = SkyCoreBase.Viewer.WorldToScreenCenteredPoint( ref vd ) + new Vector3D( Screen.width / 2, Screen.height / 2, 0 );
			wsp.x /= Screen.width;
			wsp.y /= Screen.height;

			return (Vector3)wsp;
		}

		Vector3 WorldToViewportPoint( Vector3D v )
		{
			Vector3D vd = v;
			Vector3D wsp = SkyCoreBase.Viewer.WorldToScreenCenteredPoint( ref vd ) + new Vector3D( Screen.width / 2, Screen.height / 2, 0 );
			wsp.x /= Screen.width;
			wsp.y /= Screen.height;

			return (Vector3)wsp;
		}

		public enum TileVisibility { Undefined, TotalVisible, PartlyVisible, Invisible, SmallSquare };

		/// <summary>
		/// Classifies one tile and recurses into its children, adding results to the owner's total
		/// and partly visible lists. Invisible and SmallSquare tiles go into neither list.
		/// </summary>
		TileVisibility CheckTileVisibility( SimpleTile tile )
		{
			if (LogEnabled)
			{
				Debug.Log( "Check Tile Visibility: " + tile.Description );
			}

			ObjUtils.GetTileVertices( tile.x, tile.y, tile.level, _maxLevel, tileVertex );

			int limit = 9;
			// Averaging indices finds midpoints because index = row*_maxVertex + column is linear.
			// With 33 per side, corners 0 and 1056 give 528, row 16 column 0. Level-5 tiles check
			// corners only.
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
				limit = 4;
			}

			bool normalIsVisible = false;

			for (int i = 0; i < limit; i++)
			{
				int n = tileVertex[i];
				if (tile.level == 5)
				{
					// Level-5 points are recomputed here from the full transform instead of being
					// read from PrepareVertex results.
					vertexTransformed[n] = tTransform.TransformPoint( vertex[n] );
					vertexObjNormalized[n] = (vertexTransformed[n] - objPos).normalized;

					vertexScreen[n] = WorldToViewportPoint( vertexTransformed[n] );
				}

				vc[i] = vertexTransformed[n];
				vc_obj[i] = vertexObjNormalized[n];

				Vector3 camDir = (Vector3)(owner.camPos - (Vector3D)vc[i]);
				float camDirMagnitude = camDir.magnitude;

				// nc0 is the cosine between the outward direction and the direction to the camera;
				// nfc is the outward direction's dot product with camera forward.
				float nc0 = Vector3.Dot( vc_obj[i], camDir ) / camDirMagnitude;
				float nfc = Vector3.Dot( vc_obj[i], (Vector3)owner.camForward );

				// The OR decides whether any point faces the camera; the flag is then overwritten
				// with the forward test alone, which the total-visibility loop reads.
				normalVisibility[i] = (nc0 >= NormalDotCamPntLimit || (nc0 >= NormalDotCamPntLimitWeak && nfc < NormalDotCamFwdLimitStrong));
				normalIsVisible |= normalVisibility[i];

				normalVisibility[i] = nfc < NormalDotCamFwdLimit;

				if (LogEnabled)
				{
					Debug.Log(
						"Normal visibility " + i +
					 	" " + VectorToString( vc_obj[i] ) + " is " + normalVisibility[i] + " for " + tile.Description +
						", pos in vewport = " + VectorToString( vertexScreen[n] ) );
				}

				// Once any corner faces the camera, the midpoints are skipped, though the
				// remaining corners are still processed; midpoints are examined only when no
				// corner passes.
				if (normalIsVisible && i < 4)
					limit = 4;
			}

			if (!normalIsVisible)
			{
				if (LogEnabled)
				{
					Debug.Log( "Tile " + tile.Description + " total normal visibility is false. TileVisibility.Invisible." );
				}
				return TileVisibility.Invisible;
			}

			// Full visibility needs every corner to pass the forward test and to project inside
			// the 0..1 viewport with non-negative z.
			bool all = true;
			for (int i = 0; i != 4 && all; i++)
			{
				if ( !normalVisibility[i] )
					all = false;
				if ( vertexScreen[tileVertex[i]].x < 0f || vertexScreen[tileVertex[i]].x > 1f)
					all = false;
				if (vertexScreen[tileVertex[i]].y < 0f || vertexScreen[tileVertex[i]].y > 1f)
					all = false;
				if ( vertexScreen[tileVertex[i]].z < 0f )
					all = false;
			}

			float sq = 0;
			for (int i = 0; i < 4; i++)
			{
				// The projected corners form a screen quad. If EQuadCollision is false the tile is
				// Invisible; an area from Square below 0.025 ends the check as SmallSquare without
				// recursion.
				objTile.Points[i] = (Vector2)vertexScreen[tileVertex[i]];
			}
			objTile.RecalcEdges();

			bool quadCollision = objTile.EQuadCollision();
			sq = objTile.Square();

			if (!quadCollision)
			{
				if (LogEnabled)
					Debug.Log( "Tile " + tile.Description + " no quad collision. TileVisibility.Invisible." );
				return TileVisibility.Invisible;
			}

			// Check for a small square
			if (sq < 0.025f)
			{
				if (LogEnabled)
					Debug.Log( "Tile " + tile.Description + " small quad collision. TileVisibility.SmallSquare." );
				return TileVisibility.SmallSquare;
			}

			if (all)
			{
				if (curDrawLevel > tile.level)
				{
					drawLevelUpdated = true;
				}

				// The tile and one level of its children go to the total list.
				AddTotalVisibleTile( tile, curDrawLevel, tile.level );

				if (LogEnabled)
					Debug.Log( "Tile " + tile.Description + " all points visible. TileVisibility.TotalVisible." );

				return TileVisibility.TotalVisible;
			}

			if (tile.level < curDrawLevel)
			{
				// All four children are checked while the array is built, so their descendants
				// enter the owner's lists before this tile. Above level 2, a tile whose four
				// children are all Invisible is dropped.
				TileVisibility[] visStatus =
					new TileVisibility[4] {
						CheckTileVisibility( new SimpleTile( objIndex, 2 * tile.x, 2 * tile.y, tile.level + 1 ) ),
						CheckTileVisibility( new SimpleTile( objIndex, 2 * tile.x + 1, 2 * tile.y, tile.level + 1 ) ),
						CheckTileVisibility( new SimpleTile( objIndex, 2 * tile.x, 2 * tile.y + 1, tile.level + 1 ) ),
						CheckTileVisibility( new SimpleTile( objIndex, 2 * tile.x + 1, 2 * tile.y + 1, tile.level + 1 ) )
					};

				if (tile.level > 2 &&
					visStatus[0] == TileVisibility.Invisible && visStatus[1] == TileVisibility.Invisible &&
					visStatus[2] == TileVisibility.Invisible && visStatus[3] == TileVisibility.Invisible)
				{

					if (LogEnabled)
						Debug.Log( "Tile " + tile.Description + " all children are invisible. TileVisibility.Invisible." );

					return TileVisibility.Invisible;
				}

				owner.partlyVisibleTiles.Add( tile );
			}
			else
			{
				// At or beyond the draw level the tile is listed without subdividing.
				owner.partlyVisibleTiles.Add( tile );
			}

			if (LogEnabled)
				Debug.Log( "Tile " + tile.Description + " visibility check is over. TileVisibility.PartlyVisible." );

			return TileVisibility.PartlyVisible;
		}

		/// <summary>
		/// Adds the tile and, when it is below drawLevel, its four children; children have level -
		/// selfLevel = 1, which stops the recursion. A level-2 tile with drawLevel 4 adds itself
		/// and four level-3 tiles, while drawLevel 2 adds only itself.
		/// </summary>
		public void AddTotalVisibleTile( SimpleTile tile, int drawLevel, int selfLevel )
		{
			owner.totalVisibleTiles.Add( tile );
			if (tile.level < drawLevel && (tile.level - selfLevel) < 1)
			{
				AddTotalVisibleTile( new SimpleTile( objIndex, 2 * tile.x, 2 * tile.y, tile.level + 1 ), drawLevel, selfLevel );
				AddTotalVisibleTile( new SimpleTile( objIndex, 2 * tile.x + 1, 2 * tile.y, tile.level + 1 ), drawLevel, selfLevel );
				AddTotalVisibleTile( new SimpleTile( objIndex, 2 * tile.x, 2 * tile.y + 1, tile.level + 1 ), drawLevel, selfLevel );
				AddTotalVisibleTile( new SimpleTile( objIndex, 2 * tile.x + 1, 2 * tile.y + 1, tile.level + 1 ), drawLevel, selfLevel );
			}
		}

		public class SimpleTileComparer : IEqualityComparer<SimpleTile>
		{
			public bool Equals( SimpleTile t1, SimpleTile t2 )
			{
				return (t1.objIndex == t2.objIndex && t1.x == t2.x && t1.y == t2.y && t1.level == t2.level);
			}

			public int GetHashCode( SimpleTile t )
			{
				// objIndex 1, level 3, x 5, y 7 gives 130507; fields that outgrow their decimal
				// slots can collide, and Equals still tells such tiles apart.
				return t.objIndex * 100000 + t.level * 10000 + t.x * 100 + t.y;
			}

			/// <summary>
			/// Orders by level only; tiles of equal level compare as equal.
			/// </summary>
			public static int CompareSimpleTile( SimpleTile a, SimpleTile b )
			{
				if (a.level < b.level)
					return -1;
				if (a.level > b.level)
					return 1;
				return 0;
			}
		}
	}
}
