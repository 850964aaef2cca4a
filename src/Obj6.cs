/*
 * Keeps a high-resolution surface as a stack of layers, each made of six cube faces, and refreshes
 * which quadtree tiles each face shows. Update starts the UpdateObjects coroutine whenever none is
 * running, and that coroutine spreads one pass over many frames. For each layer it prepares
 * vertices, collects visible tiles into the shared lists and cuts them to commonDrawLevel. It then
 * keeps the tiles still needed and removes the rest. GetTileForLayer and TileRemoved hand tiles
 * out of and back into each layer's pool. Init must run before AddLayer, since the face levels and
 * the draw-level limiter come from it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;

using Evrerel;
using System.Collections.Generic;
using Evrerel.Lib;
using Evrerel.StarWalk;

public class Obj6 : MonoBehaviour {
	public void Update () {
		// No pass runs until a camera is assigned, and the flag keeps a second coroutine from
		// starting while one pass is still spread over frames.
		if(objCamera == null) return;
		if(!objectsUpdating) {
			objectsUpdating = true;
			StartCoroutine("UpdateObjects");
		}
	}

	private int _maxMeshLevel;
	private int _maxTexLevel;

	public string dirName;	// name of directory that contains textures & meshes
	public Camera objCamera;
	public Transform objLight;
    public Vector4 lightDir = Vector4.zero;
    public Vector4 lightPos = Vector4.zero;
    public float shadow;	// [0, 1]
    public int frameCounter;
    public float distanceValue;
    public int commonDrawLevel;
	/// <summary>
	/// Upper bound on commonDrawLevel; Init and ResetDrawLevelLimit set it to the maximum texture
	/// level.
	/// </summary>
	public int commonDrawLevelLimiter;
	
	public float[] distances = new float[] { 4.4f, 3.3f, 2.1f, 1.5f, 1.28f};

	public Vector3D camPos;
	public Vector3D camForward;
	public Vector3 cameraCenterView;
	public Vector3D solarObjectPosition;
	public Vector3D objectTransformPosition;
	public Vector3D roundingCompensation;

	public List<Obj6Layer> layers = new List<Obj6Layer>();

	/// <summary>
	/// True while UpdateObjects runs; it is cleared at the end of the pass and in OnDisable so that
	/// Update can start the next pass.
	/// </summary>
	private bool objectsUpdating;
	public bool upd = true;
	/// <summary>
	/// Cleared at the start of each layer's pass and read after the faces' PrepareVisibilityLists
	/// calls.
	/// </summary>
	public List<Obj.SimpleTile> totalVisibleTiles = new List<Obj.SimpleTile>();
	public List<Obj.SimpleTile> partlyVisibleTiles = new List<Obj.SimpleTile>();
	/// <summary>
	/// Uses SimpleTileComparer for equality, so tiles it treats as equal are kept only once.
	/// </summary>
	public HashSet<Obj.SimpleTile> drawTiles = new HashSet<Obj.SimpleTile>(new Obj.SimpleTileComparer());

	public float[] cameraCenterVal = new float[4];
	public Plane[] sidePlanes = new Plane[4];

	/// <summary>
	/// LightUpdate runs on each face after the new value is stored, so every face sees lightDir
	/// already updated.
	/// </summary>
	public void SetLightDir(Vector4 light) {
		lightDir = light;
		foreach(Obj6Layer layer in layers) {
			foreach(Obj obj in layer.objArray) {
				obj.LightUpdate();
			}
		}
	}
	
	/// <summary>
	/// The Color is kept as a Vector4 through Unity's implicit conversion; faces are notified the
	/// same way as in SetLightDir.
	/// </summary>
	public void SetLightPos(Color sunPos) {
		lightPos = sunPos;
		foreach(Obj6Layer layer in layers) {
			foreach(Obj obj in layer.objArray) {
				obj.LightUpdate();
			}
		}
	}
	
	/// <summary>
	/// Pushes the shadow weight and its complement to all shaders, only when the value changes; 0.3
	/// gives (0.3, 0.7).
	/// </summary>
	public void SetShadow(float v) {
		if(shadow != v) {
			shadow = v;
			Shader.SetGlobalVector("_ShadowIntensityHD", new Vector2(shadow, 1.0f - shadow));
		}
	}
	
	/// <summary>
	/// Stopping the coroutine mid-pass would leave objectsUpdating set, so it is reset here to let
	/// Update start a fresh pass after re-enabling; every face then drops its data.
	/// </summary>
	public void OnDisable() {
		StopAllCoroutines();
		objectsUpdating = false;
		foreach(var layer in layers) {
			foreach(var obj in layer.objArray) {
				obj.CleanData();
			}
		}
	}
	
	public void SetCommonDrawLayer(int targetLevel) {
		// Takes the smallest of the request, the maximum texture level and the limiter: a target
		// of 7 with max 5 and limiter 4 gives 4.
		commonDrawLevel = Mathf.Min(Math.Min(targetLevel, _maxTexLevel), commonDrawLevelLimiter);
	}
	
	public IEnumerator UpdateObjects() {
		// Camera values are read once per pass, so all layers in one pass use the same view;
		// cameraCenterView is a point ahead of the camera along its view direction.
		camPos = SkyCore.skyViewer.ObserverCameraPosition;
		camForward = SkyCore.skyViewer.Rotation * Vector3D.forward;
		cameraCenterView = camPos + camForward;
		
		foreach(var layer in layers) {
			totalVisibleTiles.Clear();
			partlyVisibleTiles.Clear();

			for(int i = 0; i != layer.objArray.Length; i++) {
				layer.objArray[i].PrepareVertex();
				// Yielding after each face spreads the work over frames, one face per frame.
				yield return null;
			}
			
			for(int i = 0; i != layer.objArray.Length; i++) {
				layer.objArray[i].PrepareVisibilityLists(i, commonDrawLevel);
				yield return null;
			}

			Obj[] objArray = layer.objArray;
			// Each visible tile is lifted with LevelUp until its level is no deeper than
			// drawLevel, so finer tiles fold into their ancestor at the draw level, and the set
			// holds each result once.
			int drawLevel = commonDrawLevel;
			int totalCount = totalVisibleTiles.Count;
			int partlyCount = partlyVisibleTiles.Count;
			for(int i = 0; i < totalCount; i++) {
				var t = totalVisibleTiles[i];
				while(t.level > drawLevel) {
					t.LevelUp();
				}
				if(!drawTiles.Contains(t)) {
					drawTiles.Add(t);
				}
			}
			for(int i = 0; i < partlyCount; i++) {
				var t = partlyVisibleTiles[i];
				while(t.level > drawLevel) {
					t.LevelUp();
				}
				if(!drawTiles.Contains(t)) {
					drawTiles.Add(t);
				}
			}
			yield return null;
			
			// One entry per face, built from its index and zeros, is always added, so each face
			// keeps that tile even when nothing of it is visible.
			for(int objIndex = 0; objIndex != objArray.Length; objIndex++) {
				drawTiles.Add(new Obj.SimpleTile(objIndex, 0, 0, 0));
			}

			// Every existing tile is marked inactive first; tiles still inactive after the GetTile
			// calls below are removed.
			for(int objIndex = 0; objIndex != objArray.Length; objIndex++) {
				foreach(ObjTile tile in objArray[objIndex].tileList) {
					tile.SetActive(false);
				}
			}
			foreach(Obj.SimpleTile tile in drawTiles) {
				objArray[tile.objIndex].GetTile(tile.x, tile.y, tile.level);
			}
			for(int objIndex = 0; objIndex != objArray.Length; objIndex++) {
				Obj obj = objArray[objIndex];
				// Walks backwards so that RemoveTile can drop items from tileList without skipping
				// the next one; any removal flags the face for an update.
				for(int i = obj.tileList.Count - 1; i >= 0; i--) {
					if(!obj.tileList[i].active) {
						obj.objNeedsUpdate = true;
						obj.RemoveTile(obj.tileList[i]);
					}
				}
			}
			// Emptied after use so the next layer starts from an empty set.
			drawTiles.Clear();
			yield return null;

			foreach(Obj obj in layer.objArray) {
				obj.FixUpdate();
				yield return null;
			}
			yield return null;
		}
		
		// Reset only after all layers are done, which lets Update start the next pass on a later
		// frame.
		objectsUpdating = false;
		yield break;
	}

	public void SetDrawLevelLimit(int maxDrawLevel) {
		commonDrawLevelLimiter = maxDrawLevel;
	}
	
	public void ResetDrawLevelLimit() {
		commonDrawLevelLimiter = _maxTexLevel;
	}
	
	/// <summary>
	/// Runs the same steps as the middle of UpdateObjects in one call without yields, for the given
	/// face array and draw level.
	/// </summary>
	private void MakeDrawTiles(Obj[] objArray, int drawLevel) {
		int totalCount = totalVisibleTiles.Count;
		int partlyCount = partlyVisibleTiles.Count;
		for(int i = 0; i < totalCount; i++) {
			var t = totalVisibleTiles[i];
			while(t.level > drawLevel) {
				t.LevelUp();
			}
			if(!drawTiles.Contains(t)) {
				drawTiles.Add(t);
			}
		}
		for(int i = 0; i < partlyCount; i++) {
			var t = partlyVisibleTiles[i];
			while(t.level > drawLevel) {
				t.LevelUp();
			}
			if(!drawTiles.Contains(t)) {
				drawTiles.Add(t);
			}
		}
		
		for(int objIndex = 0; objIndex != objArray.Length; objIndex++) {
			drawTiles.Add(new Obj.SimpleTile(objIndex, 0, 0, 0));
		}
		
		for(int objIndex = 0; objIndex != objArray.Length; objIndex++) {
			foreach(ObjTile tile in objArray[objIndex].tileList) {
				tile.SetActive(false);
			}
		}
		foreach(Obj.SimpleTile tile in drawTiles) {
			objArray[tile.objIndex].GetTile(tile.x, tile.y, tile.level);
		}
		for(int objIndex = 0; objIndex != objArray.Length; objIndex++) {
			Obj obj = objArray[objIndex];
			for(int i = obj.tileList.Count - 1; i >= 0; i--) {
				if(!obj.tileList[i].active) {
					obj.objNeedsUpdate = true;
					obj.RemoveTile(obj.tileList[i]);
				}
			}
		}
		drawTiles.Clear();
	}
	
	/// <summary>
	/// Builds a layer GameObject under this one and sets up its six cube faces, then returns the
	/// new layer's index, which equals layerNum. The layer's Init runs before texType and
	/// shaderString are assigned, because Init resets them to null.
	/// </summary>
	public int AddLayer(List<string> tmpList, string shader, string name) {
		GameObject newLayerGO = new GameObject();
		Obj6Layer newLayer = newLayerGO.AddComponent<Obj6Layer>();
		newLayerGO.transform.parent = transform;
		newLayer.Init();
		newLayer.texType = tmpList;
		newLayer.shaderString = shader;
		newLayer.sh = Shader.Find(newLayer.shaderString);
		
		newLayer.name = name;
		newLayer.tileManager.name = name;
		
		int layerNum = layers.Count;
		layers.Add(newLayer);
		
		int mlevel = _maxTexLevel;
		int mtlevel = _maxMeshLevel;
		float mul = 1.0f;
		// Layers whose name contains "Clouds" pass a factor of 1.005 to each face instead of 1.
		if(name.Contains("Clouds")) mul = 1.005f;
		// Each face gets a fixed name and a rotation: zm is unrotated, xp is -90° about y, zp is
		// 180°, xm is 90°, and yp and ym are ±90° about x.
		newLayer.objArray[0].Init(this, layerNum, "zm", mtlevel, mlevel, mul, Quaternion.identity);
		newLayer.objArray[1].Init(this, layerNum, "xp", mtlevel, mlevel, mul, Quaternion.AngleAxis(-90, Vector3.up));
		newLayer.objArray[2].Init(this, layerNum, "zp", mtlevel, mlevel, mul, Quaternion.AngleAxis(180, Vector3.up));
		newLayer.objArray[3].Init(this, layerNum, "xm", mtlevel, mlevel, mul, Quaternion.AngleAxis(90, Vector3.up));
		newLayer.objArray[4].Init(this, layerNum, "yp", mtlevel, mlevel, mul, Quaternion.AngleAxis(90, Vector3.right));
		newLayer.objArray[5].Init(this, layerNum, "ym", mtlevel, mlevel, mul, Quaternion.AngleAxis(-90, Vector3.right));
		
		return layers.Count - 1;
	}
	
	public void SetColorForLayer(int layerIndex, Color c) {
		layers[layerIndex].SetColor(c);;
	}
	
	public void UpdateBounds(Bounds baseBounds) {
		foreach(var l in layers) {
			foreach(var o in l.objArray) {
				o.UpdateBounds(baseBounds);
			}	
		}	
	}
	
	/// <summary>
	/// Write-only; switches the renderer of every face in every layer on or off.
	/// </summary>
	public bool ShouldRender {
		set {
			foreach(var l in layers) {
				foreach(var o in l.objArray) {
					o.MeshRendererActive = value;
				}
			}
		}
	}

    /// <summary>
    /// The first letter of pname is upper-cased for the folder name under the storage directory, so
    /// "mars" becomes "Mars"; pname must not be empty, since Substring(0, 1) throws on it.
    /// </summary>
    public void Init(string pname, int maxTexLevel, int maxMeshLevel) {
        name = "HiSurface";
        _maxTexLevel = maxTexLevel;
        _maxMeshLevel = maxMeshLevel;

        string dn = pname.Substring(0, 1).ToUpper() + pname.Substring(1);
        dirName = Path.Combine(StoreEntry.StorageDir(), dn);
        commonDrawLevelLimiter = maxTexLevel;
    }

	public void SetAngleRotForLayer(float angle, int layer) {
		// Layer indices out of range are ignored.
		if(layers.Count > layer && layer >= 0) {
			layers[layer].AngleRot = angle;
		}
	}
	
	/// <summary>
	/// Tiles come from the layer's pool, and a pooled tile keeps its material, so a material is
	/// created from the layer shader only when the tile has none.
	/// </summary>
	public ObjTile GetTileForLayer(int layer) {
		ObjTile newTile = layers[layer].tileManager.Activate();
		if(newTile.mat == null) {
			newTile.mat = new Material(layers[layer].sh);
		}
		return newTile;
	}
	
	public void TileRemoved(ObjTile tile, int layer) {
		layers[layer].tileManager.Deactivate(tile);
	}
	
	public bool IsReady {
		get {
			bool isReady = true;
			// The loop stops at the first layer that is not ready; with no layers the result is
			// true.
			for(int i = 0; isReady && i < layers.Count; isReady &= layers[i].IsLayerReady, i++) {}
			return isReady;
		}
	}
}
