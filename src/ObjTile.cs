/*
 * Represents one quadtree tile of a face: its grid position and level, its material, and one
 * reference-counted texture per texture type. A new tile first borrows its parent's textures with
 * the parent's scale and offset, then asks its face for its own. When its own textures arrive they
 * replace the borrowed ones and pass down to children still using coarser data. Tiles are pooled,
 * so CleanData resets a tile, releases its textures and removes its children before the tile is
 * reused.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class ObjTile {
	//can contain a few texture types (Diffuse, Bump, etc)
	public class Texture2DWithCounter {
		public Texture2D tex;
		/// <summary>
		/// Number of tiles using tex; the texture is deleted when the count drops to zero.
		/// </summary>
		public int counter;
        /// <summary>
        /// Level of the tile that loaded tex, used to tell a finer texture apart from a borrowed
        /// coarser one.
        /// </summary>
        public int level = -1;

		public void AddReference() {
			counter++;
		}

		public void RemoveReference() {
			counter--;
			if(counter == 0 && tex != null) {
				Platform.ImageLoader.DeleteTexture(tex);
				tex = null;
			}
		}
	}
	
	public List<Texture2DWithCounter> texList;
	public int x;
	public int y;
	public int tileIndex;
	public int level;
	public bool active;
	public int submeshIndex;
	public Material mat;
	
	/// <summary>
	/// Counts the own textures set so far; MaterialReady compares it with the number of slots.
	/// </summary>
	public int ownTexturesCounter;
	public ObjTile parentTile;
	public ObjTile[] childTileList;
	
	public Obj parentObj;
	
	public ObjTile() {
		childTileList = new ObjTile[4];
		texList = new List<Texture2DWithCounter>();
	}
	
	public string Description  { 
        get {
            return "( " + level + "_" + x + "_" + y + ")";
        }
    }

	public bool MaterialReady { 
        get {
            return ownTexturesCounter == texList.Count;
        }
    }

	//это тайл верней версии, он уже загрузил свои данные,
	//но наши данные получены позже, чем данные у этого тайла
	public void UpdateTextureFromParentTile(int index) {
        // A slot already holding a texture from a deeper level than the parent's is kept;
        // otherwise the old reference is released and the parent's texture is shared.
        if(texList[index] != null && texList[index].level > parentTile.texList[index].level) {
            return; //наши тайлы пришли раньше
        }

        string texName = parentObj.texTypeList[index];
        
        if(texList[index] != null) {
            texList[index].RemoveReference();
        }
        
		texList[index] = parentTile.texList[index];
	
		if(texList[index] != null) { //parent tile has our texture - we use parent's
			texList[index].AddReference();
			mat.SetTexture(texName, texList[index].tex);
			
			//не нужно на сегодняшний день, т.к. размер текстуры всегда фиксированный.
			//в противном случае изменения всё испортят
			mat.SetTextureScale(texName, parentTile.mat.GetTextureScale(texName));
			mat.SetTextureOffset(texName, parentTile.mat.GetTextureOffset(texName));
			
			// Children are updated in turn, so the borrowed texture reaches the whole subtree.
			UpdateChildrenTextures(index);
		}
	}

    private void UpdateChildrenTextures(int index) {
        for(int i = 0; i < 4; i++) {
            if(childTileList[i] != null) {
                childTileList[i].UpdateTextureFromParentTile(index);
            }
        }
    }
	
	/// <summary>
	/// Activating a tile also activates its ancestors, stopping at the first one already active;
	/// deactivating changes only this tile.
	/// </summary>
	public void SetActive(bool val) {
		active = val;
		if(val) {
			if(parentTile != null) {
				if(!parentTile.active) {
					parentTile.SetActive(val);
				}
			}
		}
	}
	
	/// <summary>
	/// Expects mat to be set and texList to be empty, as after CleanData; a null pObj only logs and
	/// leaves the tile unset.
	/// </summary>
	public void Init(int px, int py, int plevel, Obj pObj, ObjTile pTile) {
		ownTexturesCounter = 0;
		if (pObj == null) {
			Debug.Log("Error: Initializing tile without obj is not allowed");
			return;
		}
		for(int i = 0; i < pObj.texTypeList.Count; i++) {
			texList.Add(null);
		}

		x = px;
		y = py;
		ObjUtils.XYToIndex(x, y, out tileIndex);
		level = plevel;
		parentObj = pObj;
		parentTile = pTile;
	
		if(pTile != null) {
			// The child slot comes from the lowest bits of x and y: x=3, y=2 gives 1*2+0 = 2.
			int index = (x%2)*2+y%2;
			pTile.childTileList[index] = this;
		}
		
		SetActive(true);
		
		mat.SetFloat("_TmpX", x);
		mat.SetFloat("_TmpY", y);
		mat.SetFloat("_TmpLevel", level);
		
		if(pObj.HasColor)
			mat.SetColor("_MainColor", pObj.MainColor);	
		
		foreach(string texName in parentObj.texTypeList) {
			// The texture is stretched by 2^level and shifted by the tile position: level 2 at
			// x=1, y=3 gives scale (4,4) and offset (-1,-3).
			mat.SetTextureScale(texName, new Vector2(1 << level, 1 << level));
			mat.SetTextureOffset(texName, new Vector2(-x, -y));
		}
		
		for(int i = 0; i < parentObj.texTypeList.Count; i++) {
			if(parentTile != null) {
				UpdateTextureFromParentTile(i); // заставляем тайл использовать текстуру родителя до загрузки
			}
			parentObj.RequestTexture(this, i);
		}
	} //end of Init()
	
	/// <summary>
	/// Builds dirName/face name/texture type/level_x_y.jpeg, so level 2 at x=1, y=3 ends in
	/// 2_1_3.jpeg; the result is empty when the tile has no face.
	/// </summary>
	public string GetTexturePath(int texType) {
		if(parentObj==null) return String.Empty;
		string res = parentObj.owner.dirName;
		res = Path.Combine(res, parentObj.gameObject.name);
		res = Path.Combine(res, parentObj.texTypeList[texType]);
		res = Path.Combine(res, level + "_" + x + "_" + y + ".jpeg");
		return res;
	}
	
	public bool SetLoadedTextureIfNeeded(string path, int texType, Texture2D t) {	
        // After CleanData or reuse the coordinates differ, so a late load no longer matches and
        // the caller frees it.
        if(GetTexturePath(texType) != path) {
            return false; //tile has loaded fine textures
        }
        
		SetOwnTexture(t, texType);
        return true;
	}
	
	/// <summary>
	/// The new texture starts with one reference and the previous one is released; children holding
	/// coarser textures then take the new one.
	/// </summary>
	public void SetOwnTexture(Texture2D tex, int index) {
		tex.wrapMode = TextureWrapMode.Clamp;
		tex.anisoLevel = 0;
		Texture2DWithCounter newTex = new Texture2DWithCounter();
		newTex.tex = tex;
        newTex.level = level;
		newTex.AddReference();
		if(texList[index]!=null && texList[index].tex!=null) {
			texList[index].RemoveReference();
		}
		
		texList[index] = newTex;
		string texName = parentObj.texTypeList[index];
		
		mat.SetTexture(texName, tex);
		
		mat.SetTextureScale(texName, new Vector2(1 << level, 1 << level));
		mat.SetTextureOffset(texName, new Vector2(-x, -y));
		ownTexturesCounter++;

        UpdateChildrenTextures(index);
	}
	
	/// <summary>
	/// Releases the textures, unlinks the tile from its parent and removes its children recursively
	/// through the face. It also sets the coordinates to -1, so pending loads no longer match
	/// GetTexturePath.
	/// </summary>
	public void CleanData() {
		for(int i = 0; i < texList.Count; i++) {
			if(texList[i]!=null) {
				texList[i].RemoveReference();
      		}
			string texName = parentObj.texTypeList[i];
			mat.SetTexture(texName, null );
		}
		if(parentTile!=null) {
			int index = (x%2)*2+y%2;
			if(index > parentTile.childTileList.Length || index < 0) {
				Debug.Log("Index = " + index + ", length = " + parentTile.childTileList.Length);
			}
			parentTile.childTileList[index]=null;
		}
		
		for(int i = 0; i < 4; i++) {
			if(childTileList[i] != null) {
				parentObj.RemoveTileImmediately(childTileList[i]);
				childTileList[i] = null;
			}
		}
		
		texList.Clear();
		x = -1;
		y = -1;
		level = -1;
	}
}
