/*
 * Pools tiles: Activate reuses the first inactive tile or creates one, and Deactivate moves a tile
 * back to the inactive list.
 */
using System.Collections.Generic;

namespace Evrerel.Sky.HiRes
{
	public class ObjTileManager
	{
		public int maxTiles;
		public List<ObjTile> active = new List<ObjTile>();
		public List<ObjTile> inactive = new List<ObjTile>();
		public string name = string.Empty;

		public ObjTile Activate()
		{
			if(inactive.Count == 0)
				inactive.Add(new ObjTile());

			ObjTile tile = inactive[0];
			inactive.RemoveAt(0);
			active.Add(tile);
			return(tile);
		}

		public void Deactivate(ObjTile tile)
		{
			inactive.Add(tile);
			active.Remove(tile);
		}
	}
}
