/*
 * Pools tiles: Activate reuses the first inactive tile or makes a new one, and Deactivate puts a
 * tile back on the inactive list.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjTileManager {
	public List<ObjTile> active = new List<ObjTile>();
	public List<ObjTile> inactive = new List<ObjTile>();
	public int maxTiles = 0;
	public string name = string.Empty;

	public ObjTileManager() {
		active = new List<ObjTile>();
		inactive = new List<ObjTile>();
	}
	
	public ObjTile Activate() {
		if(inactive.Count == 0) {
			inactive.Add(new ObjTile());
		}
		ObjTile newTile = inactive[0];;
		inactive.RemoveAt(0);
		active.Add(newTile);
		return newTile;
	}
	
	public void Deactivate(ObjTile tile) {
		inactive.Add(tile);
		active.Remove(tile);
	}
}
