/*
 * Represents one node of a quadtree of tiles covering an object, with one ref-counted texture per
 * texture type of the owning object. Init links the tile under its parent, sets its material's
 * scale and offset for its level, borrows the parent's textures and requests its own through the
 * owner. A loaded texture replaces the borrowed one and is pushed down to the children, which keep
 * any texture of a finer level. CleanData releases every reference, unlinks the tile from its
 * parent and removes its children through the owner so the tile can be reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Evrerel.Sky.HiRes
{
	public class ObjTile
	{
		public int x;
		public int y;
		public int tileIndex;
		public int level;
		public bool active;
		public List<ObjTile.Texture2DWithCounter> texList = new List<ObjTile.Texture2DWithCounter>();

		public int submeshIndex;

		public ObjTile[] childTileList = new ObjTile[4];
		public Material mat;

		/// <summary>
		/// Counts SetOwnTexture calls since Init; MaterialReady compares it with the number of
		/// texture types.
		/// </summary>
		public int ownTexturesCounter;

		public ObjTile parentTile;
		public Obj parentObj;

		public string Description
		{
			get
			{
				return("( " + level.ToString() + "_" + x + "_" + y + ")");
			}
		}
		
		public bool MaterialReady
		{
			get
			{
				return(ownTexturesCounter == texList.Count);
			}
		}

		public void UpdateTextureFromParentTile(int index)
		{
			// A texture already loaded for a finer level than the parent's is kept rather than
			// replaced by a coarser one.
			if(texList[index] != null && texList[index].level > parentTile.texList[index].level)
				return;

			string textureName = parentObj.texTypeList[index];

			if(texList[index] != null)
				texList[index].RemoveReference();

			texList[index] = parentTile.texList[index];

			if(texList[index] != null)
			{
				texList[index].AddReference();
				mat.SetTexture(textureName, texList[index].tex);
				// The borrowed texture covers the parent's larger area, so the parent's scale and
				// offset are copied with it rather than this tile's own.
				mat.SetTextureScale(textureName, parentTile.mat.GetTextureScale(textureName));
				mat.SetTextureOffset(textureName, parentTile.mat.GetTextureOffset(textureName));

				UpdateChildrenTextures(index);
			}
		}

		private void UpdateChildrenTextures(int index)
		{
			for(int i = 0; i < 4; i++)
			{
				if(childTileList[i] != null)
					childTileList[i].UpdateTextureFromParentTile(index);
			}
		}

		public void SetActive(bool val)
		{
			active = val;
			if(val == true && parentTile != null && parentTile.active == false)
				parentTile.SetActive(val);
		}

		public void Init(int px, int py, int plevel, Obj pObj, ObjTile pTile)
		{
			ownTexturesCounter = 0;
			if(pObj == null)
			{
				Debug.Log("Error: Initializing tile without obj is not allowed");
				return;
			}
			// One null slot per texture type, so indexes line up with parentObj.texTypeList;
			// CleanData empties the list again.
			for(int i = 0; i < pObj.texTypeList.Count; ++i)
				texList.Add(null);
			x = px;
			y = py;
			ObjUtils.XYToIndex(x, y, out tileIndex);
			level = plevel;
			parentObj = pObj;
			parentTile = pTile;

			if(pTile != null)
			{
				// Picks the child slot from the low bits of x and y, for example x 3 and y 2 gives
				// 1*2+0 = slot 2.
				int index = (x % 2) * 2 + (y % 2);
				pTile.childTileList[index] = this;
			}
			SetActive(true);
			mat.SetFloat("_TmpX", x);
			mat.SetFloat("_TmpY", y);
			mat.SetFloat("_TmpLevel", level);
			if(pObj.HasColor)
			{
				mat.SetColor("_MainColor", pObj.MainColor);
			}
			for(int i = 0; i < parentObj.texTypeList.Count; ++i)
			{
				// Texture coordinates become uv*scale+offset, so at level 2 with x 1 the range
				// 0.25 to 0.5 maps onto 0 to 1.
				mat.SetTextureScale(parentObj.texTypeList[i], new Vector2(1 << level, 1 << level));
				mat.SetTextureOffset(parentObj.texTypeList[i], new Vector2(-x, -y));
			}

			for(int i = 0; i < parentObj.texTypeList.Count; ++i)
			{
				if(parentTile != null)
					UpdateTextureFromParentTile(i);
				parentObj.RequestTexture(this, i);
			}
		}

		public string GetTexturePath(int texType)
		{
			if(parentObj == null)
				return(string.Empty);

			string str = parentObj.owner.dirName;
			str = Path.Combine(str, parentObj.gameObject.name);
			str = Path.Combine(str, parentObj.texTypeList[texType]);
			// For example level 2, x 1 and y 3 gives a file named 2_1_3.jpeg under the object and
			// texture type folders.
			str = Path.Combine(str, level + "_" + x + "_" + y + ".jpeg");
			
			return(str);
		}

		public bool SetLoadedTextureIfNeeded(string path, int texType, Texture2D t, ObjTile.Texture2DWithCounter.FreeTextureDelegate freeDelegate)
		{
			// Rejects a texture loaded for coordinates this tile no longer holds.
			if(GetTexturePath(texType) != path)
				return(false);

			SetOwnTexture(t, texType, freeDelegate);

			return(true);
		}

		public void SetOwnTexture(Texture2D tex, int index, ObjTile.Texture2DWithCounter.FreeTextureDelegate freeDelegate)
		{
			tex.wrapMode = TextureWrapMode.Clamp;
			tex.anisoLevel = 0;
			ObjTile.Texture2DWithCounter newObj = new ObjTile.Texture2DWithCounter();
			newObj.tex = tex;
			newObj.level = level;
			newObj.freeDelegate = freeDelegate;
			// The new wrapper starts with one reference, owned by this tile; children that adopt
			// it add their own.
			newObj.AddReference();

			if(texList[index] != null && texList[index].tex != null)
				texList[index].RemoveReference();

			texList[index] = newObj;

			string typeName = parentObj.texTypeList[index];
			mat.SetTexture(typeName, tex);
			mat.SetTextureScale(typeName, new Vector2(1 << level, 1 << level));
			mat.SetTextureOffset(typeName, new Vector2(-x, -y));
			++ownTexturesCounter;
			// Pushes the new texture down, where children with a finer-level texture keep theirs.
			UpdateChildrenTextures(index);
		}

		public void CleanData()
		{
			for(int i = 0; i < texList.Count; ++i)
			{
				if(texList[i] != null)
					texList[i].RemoveReference();

				string textureName = parentObj.texTypeList[i];
				mat.SetTexture(textureName, null);
			}

			if(parentTile != null)
			{
				int index = (x % 2) * 2 + (y % 2);

				if(index > parentTile.childTileList.Length || index < 0)
				{
					Debug.Log("Index = " + index + ", length = " + parentTile.childTileList.Length);
				}
				parentTile.childTileList[index] = null;
			}

			for(int i = 0; i < 4; ++i)
			{
				if(childTileList[i] != null)
				{
					parentObj.RemoveTileImmediately(childTileList[i]);
					childTileList[i] = null;
				}
			}

			texList.Clear();
			// Setting the coordinates to -1 makes later path checks for loads begun before this
			// call fail.
			x = -1;
			y = -1;
			level = -1;
		}

		public class Texture2DWithCounter
		{
			public Texture2D tex;
			public int counter;
			public int level = -1;
			public FreeTextureDelegate freeDelegate;

			public Texture2DWithCounter()
			{
			}

			public void AddReference()
			{
				++counter;
			}

			public void RemoveReference()
			{
				// When the last reference goes, the texture is handed to freeDelegate once and
				// dropped, so later calls at zero or below do nothing more.
				--counter;
				if(counter == 0 && tex != null)
				{
					if(freeDelegate != null)
					{
						freeDelegate(tex);
					}
					tex = null;
				}
			}

			public delegate void FreeTextureDelegate(Texture2D tex);
		}
	}
}
