/*
 * Keeps a list of layers, each holding six cube-face objects that AddLayer sets up at indices 0 to
 * 5 with fixed rotations, and refreshes their tiles in a coroutine spread over many frames. Update
 * starts UpdateObjects only when hasCamera is set and no pass is running. For each layer, a pass
 * prepares vertices and visibility lists per object, then clamps the visible tiles to the shared
 * draw level. It then deactivates every tile, requests the needed ones through GetTile, removes
 * whatever is still inactive and finishes with FixUpdate. Init must run before AddLayer, because
 * AddLayer copies the max mesh and texture levels.
 */
namespace Evrerel.Sky.HiRes
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;
	using System.IO;
	using Evrerel.MathLib;


	public class Obj6 : MonoBehaviour
	{
		public string dirName;
		public Vector4 lightDir = Vector4.zero;
		public Vector4 lightPos = Vector4.zero;
		
		public bool hasCamera;

		public Transform objLight;
		public float shadow;

		public float[] distances = new float[] { 4.4f, 3.3f, 2.1f, 1.5f, 1.28f };
		public List<Obj6Layer> layers = new List<Obj6Layer>();

		int _maxMeshLevel;
		int _maxTexLevel;

		public int frameCounter = 0;
		
		public float distanceValue;
		public int commonDrawLevel = 0;
		public int commonDrawLevelLimiter = 0;
		public Vector3D camPos;
		public Vector3D camForward;
		public Vector3 cameraCenterView;
		public Vector3D solarObjectPosition;
		public Vector3D objectTransformPosition;
		public Vector3D roundingCompensation;

		public bool upd = true;

		/// <summary>
		/// Each layer's pass clears these lists and reads them after PrepareVisibilityLists;
		/// nothing in this class adds to them.
		/// </summary>
		public List<Obj.SimpleTile> totalVisibleTiles = new List<Obj.SimpleTile>();
		public List<Obj.SimpleTile> partlyVisibleTiles = new List<Obj.SimpleTile>();
		/// <summary>
		/// The comparer decides which tiles count as duplicates, so each face, position and level
		/// is requested at most once per layer.
		/// </summary>
		public HashSet<Obj.SimpleTile> drawTiles = new HashSet<Obj.SimpleTile>(new Obj.SimpleTileComparer());
		public float[] cameraCenterVal = new float[4];
		public Plane[] sidePlanes = new Plane[4];

		/// <summary>
		/// Guards against a second overlapping pass; it is cleared at the end of UpdateObjects and
		/// in OnDisable.
		/// </summary>
		bool objectsUpdating;

		public void SetLightDir(Vector4 light)
		{
			this.lightDir = light;
			foreach (Obj6Layer l in layers)
			{
				foreach (Obj o in l.objArray)
				{
					o.LightUpdate();
				}
			}
		}
		/// <summary>
		/// The Color is stored through Unity's implicit Color-to-Vector4 conversion, then each
		/// object of each layer refreshes its lighting.
		/// </summary>
		public void SetLightPos(Color sunPos)
		{
			this.lightPos = sunPos;
			foreach (Obj6Layer l in layers)
			{
				foreach (Obj o in l.objArray)
				{
					o.LightUpdate();
				}
			}
		}
		/// <summary>
		/// The global is pushed only when the value changes, for example 0.3 gives (0.3, 0.7).
		/// </summary>
		public void SetShadow(float v)
		{
			if (shadow != v)
			{
				shadow = v;
				Shader.SetGlobalVector("_ShadowIntensityHD", new Vector2(shadow, 1 - shadow));
			}
		}
		public void Update()
		{
			if (!hasCamera) return;
			if (!objectsUpdating)
			{
				objectsUpdating = true;
				StartCoroutine("UpdateObjects");
			}
		}

		/// <summary>
		/// Stopping coroutines can leave a pass half done, so the flag is reset here to let the
		/// next Update start a fresh pass.
		/// </summary>
		public void OnDisable()
		{
			StopAllCoroutines();
			objectsUpdating = false;
			foreach (Obj6Layer l in layers)
			{
				foreach (Obj o in l.objArray)
				{
					o.CleanData();
				}
			}
		}

		/// <summary>
		/// Takes the smallest of the three, for example target 7, max 5 and limiter 3 give 3.
		/// </summary>
		public void SetCommonDrawLayer(int targetLevel)
		{
			commonDrawLevel = Mathf.Min(Math.Min(targetLevel, _maxTexLevel), commonDrawLevelLimiter);
		}

		public IEnumerator UpdateObjects()
		{
			// The camera is sampled once per pass; cameraCenterView is the point one unit in front
			// of it.
			camPos = SkyCoreBase.Viewer.Position;
			camForward = SkyCoreBase.Viewer.Rotation * Vector3D.forward;
			cameraCenterView = (Vector3)(camPos + camForward);

			foreach (Obj6Layer l in layers)
			{
				totalVisibleTiles.Clear();
				partlyVisibleTiles.Clear();

				for (int i = 0; i != l.objArray.Length; i++)
				{
					l.objArray[i].PrepareVertex();
					// Yielding after each object spreads the preparation over one frame per face.
					yield return null;
				}

				for (int i = 0; i != l.objArray.Length; i++)
				{
					l.objArray[i].PrepareVisibilityLists(i, commonDrawLevel);
					yield return null;
				}

				Obj[] objArray = l.objArray;
				int drawLevel = commonDrawLevel;

				int totalCount = totalVisibleTiles.Count;
				int partlyCount = partlyVisibleTiles.Count;

				for (int i = 0; i < totalCount; i++)
				{
					Obj.SimpleTile t = totalVisibleTiles[i];

					// LevelUp is called until the tile's level no longer exceeds drawLevel, so
					// this loop ends only if LevelUp lowers the level.
					while (t.level > drawLevel)
					{
						t.LevelUp();
					}

					if (!drawTiles.Contains(t))
					{
						drawTiles.Add(t);
					}
				}

				for (int i = 0; i < partlyCount; i++)
				{
					Obj.SimpleTile t = partlyVisibleTiles[i];

					while (t.level > drawLevel)
					{
						t.LevelUp();
					}

					if (!drawTiles.Contains(t))
					{
						drawTiles.Add(t);
					}
				}
				yield return null;
				// Adds a root tile (x 0, y 0, level 0) for every face, so each face keeps at least
				// its base tile.
				for (int i = 0; i != objArray.Length; i++)
				{
					drawTiles.Add(new Obj.SimpleTile(i, 0, 0, 0));
				}

				// Mark and sweep: every tile is deactivated first, and tiles that are still
				// inactive after the GetTile calls are removed below.
				for (int i = 0; i != objArray.Length; i++)
				{
					foreach (ObjTile o in objArray[i].tileList)
					{
						o.SetActive(false);
					}
				}
				foreach (Obj.SimpleTile t in drawTiles)
				{
					objArray[t.objIndex].GetTile(t.x, t.y, t.level);
				}

				for (int i = 0; i != objArray.Length; i++)
				{
					Obj o = objArray[i];

					// Walking backward keeps the unvisited indices valid if RemoveTile shrinks
					// tileList.
					for (int j = o.tileList.Count - 1; j >= 0; j--)
					{
						if (!o.tileList[j].active)
						{
							o.objNeedsUpdate = true;
							o.RemoveTile(o.tileList[j]);
						}
					}
				}

				// Emptied so that the next layer starts from an empty set.
				drawTiles.Clear();

				yield return null;

				foreach (Obj o in l.objArray)
				{
					o.FixUpdate();
					yield return null;
				}

				yield return null;
			}

			// Reached only after every layer is done, which lets Update start the next pass.
			objectsUpdating = false;
		}


		public void SetDrawLevelLimit(int maxDrawLevel)
		{
			commonDrawLevelLimiter = maxDrawLevel;
		}

		/// <summary>
		/// Restores the default from Init, so the draw level is bounded only by the target and
		/// _maxTexLevel.
		/// </summary>
		public void ResetDrawLevelLimit()
		{
			commonDrawLevelLimiter = _maxTexLevel;
		}

		/// <summary>
		/// Runs the same merge, deactivate, request and remove steps as UpdateObjects, but in one
		/// call with no yields.
		/// </summary>
		void MakeDrawTiles(Obj[] objArray, int drawLevel)
		{
			int totalCount = totalVisibleTiles.Count;
			int partlyCount = partlyVisibleTiles.Count;
			for (int i = 0; i < totalCount; i++)
			{
				Obj.SimpleTile t = totalVisibleTiles[i];

				while (t.level > drawLevel)
				{
					t.LevelUp();
				}

				if (!drawTiles.Contains(t))
				{
					drawTiles.Add(t);
				}
			}

			for (int i = 0; i < partlyCount; i++)
			{
				Obj.SimpleTile t = partlyVisibleTiles[i];

				while (t.level > drawLevel)
				{
					t.LevelUp();
				}

				if (!drawTiles.Contains(t))
				{
					drawTiles.Add(t);
				}
			}

			for (int i = 0; i != objArray.Length; i++)
			{
				drawTiles.Add(new Obj.SimpleTile(i, 0, 0, 0));
			}

			for (int i = 0; i != objArray.Length; i++)
			{
				foreach (ObjTile o in objArray[i].tileList)
				{
					o.SetActive(false);
				}
			}
			foreach (Obj.SimpleTile t in drawTiles)
			{
				objArray[t.objIndex].GetTile(t.x, t.y, t.level);
			}

			for (int i = 0; i != objArray.Length; i++)
			{
				Obj o = objArray[i];

				for (int j = o.tileList.Count - 1; j >= 0; j--)
				{
					if (!o.tileList[j].active)
					{
						o.objNeedsUpdate = true;
						o.RemoveTile(o.tileList[j]);
					}
				}
			}

			drawTiles.Clear();
		}

		/// <summary>
		/// Builds a child GameObject holding a new layer, then initialises its six faces. The
		/// returned index equals the count before the add. A name containing "Clouds" gets height
		/// factor 1.005 instead of 1.0.
		/// </summary>
		public int AddLayer(List<string> tmpList, string shader, string name)
		{
			GameObject g = new GameObject();
			Obj6Layer l = g.AddComponent<Obj6Layer>();
			g.transform.parent = this.transform;
			l.Init();
			l.texType = tmpList;
			l.shaderString = shader;
			l.sh = Shader.Find(l.shaderString);
			l.name = name;
			l.tileManager.name = name;
			int index = layers.Count;
			layers.Add(l);
			int texLevel = _maxTexLevel;
			int meshLevel = _maxMeshLevel;

			float heightFactor = 1.0f;
			if (name.Contains("Clouds")) { heightFactor = 1.005f; }

			l.objArray[0].Init(this, index, "zm", meshLevel, texLevel, heightFactor, Quaternion.identity);
			l.objArray[1].Init(this, index, "xp", meshLevel, texLevel, heightFactor, Quaternion.AngleAxis(-90, Vector3.up));
			l.objArray[2].Init(this, index, "zp", meshLevel, texLevel, heightFactor, Quaternion.AngleAxis(180, Vector3.up));
			l.objArray[3].Init(this, index, "xm", meshLevel, texLevel, heightFactor, Quaternion.AngleAxis(90, Vector3.up));
			l.objArray[4].Init(this, index, "yp", meshLevel, texLevel, heightFactor, Quaternion.AngleAxis(90, Vector3.right));
			l.objArray[5].Init(this, index, "ym", meshLevel, texLevel, heightFactor, Quaternion.AngleAxis(-90, Vector3.right));
			return layers.Count - 1;
		}
		
		public void SetColorForLayer(int layerIndex, Color c)
		{
			layers[layerIndex].SetColor(c);
		}

		public void UpdateBounds(Bounds baseBounds)
		{
			foreach (Obj6Layer l in layers)
			{
				foreach (Obj o in l.objArray)
				{
					o.UpdateBounds(baseBounds);
				}
			}
		}
		public bool ShouldRender
		{
			set
			{
				foreach (Obj6Layer l in layers)
				{
					foreach (Obj o in l.objArray)
					{
						o.MeshRendererActive = value;
					}
				}
			}
		}

		public void Init(string pname, int maxTexLevel, int maxMeshLevel)
		{
			this.name = "HiSurface";
			_maxTexLevel = maxTexLevel;
			_maxMeshLevel = maxMeshLevel;
			// Capitalises the first character, so "mars" becomes "Mars"; an empty pname makes
			// Substring throw.
			string fullPath = pname.Substring(0, 1).ToUpper() + pname.Substring(1);
			dirName = Path.Combine(StoreEntry.StorageDir(), fullPath);

			commonDrawLevelLimiter = maxTexLevel;
		}
		public void SetAngleRotForLayer(float angle, int layer)
		{
			// An out-of-range layer is ignored here, while SetColorForLayer and GetTileForLayer
			// index directly and throw.
			if (layers.Count > layer && layer >= 0)
				layers[layer].AngleRot = angle;
		}

		public ObjTile GetTileForLayer(int layer)
		{
			ObjTile o = layers[layer].tileManager.Activate();
			// The material is created from the layer's shader the first time a tile has none; a
			// tile that already has one keeps it.
			if (o.mat == null)
				o.mat = new Material(layers[layer].sh);
			return o;
		}

		public void TileRemoved(ObjTile tile, int layer)
		{
			layers[layer].tileManager.Deactivate(tile);
		}

		public bool IsReady
		{
			get
			{
				bool result = true;

				// Stops at the first layer that is not ready; with no layers the result is true.
				for (int i = 0; result && i < layers.Count; result &= layers[i].IsLayerReady, i++) ;

				return result;
			}
		}
	}
}
