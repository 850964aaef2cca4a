/*
 * Converts between tile coordinates and quadtree indexes, and maps tiles to ranges of a per-level
 * array and to corner vertices of a square vertex grid.
 */
using UnityEngine;
using Object = System.Object;

namespace Evrerel.Sky.HiRes
{
	public class ObjUtils
	{
		public ObjUtils()
		{
		}
		
		public static void IndexToXY(int index, out int x, out int y)
		{
			int level = 0;
			int xLow = 1;
			int yLow = 1;
			int xHigh = 1;
			int yHigh = 1;

			// Finds the level whose tile count covers the index; for index 13 the loop ends at
			// level 2, and the rest yields x 3 and y 2.
			for(; (1 << (level << 1)) - 1 < index; ++level){};
			yLow <<= level;
			yHigh <<= level;
			level <<= 1;
			while(xLow != yLow)
			{
				int tmp = index << 2 >> level;
				if(tmp == 0 || tmp == 2)
				{
					yHigh = (yHigh - 1 + xHigh) >> 1;
				}
				else
				{
					xHigh = (yHigh + 1 + xHigh) >> 1;
				}
				if(tmp == 0 || tmp == 1)
				{
					yLow = (yLow - 1 + xLow) >> 1;
				}
				else
				{
					xLow = (yLow + 1 + xLow) >> 1;
				}
				level -= 2;
				index &= ((1 << level) - 1);
			}
			x = xHigh - 1;
			y = xLow - 1;
		}

		private static int LevelByX(int x)
		{
			int level = 0;
			while(x != 0)
			{
				x = x >> 1;
				++level;
			}
			return(level);
		}

		public static void XYToIndex(int x, int y, out int index)
		{
			index = 0;
			int level = LevelByX((x > y) ? x : y);
			int xyMask = 1 << (level << 1);
			level = 1 << level;
			while(xyMask != 1)
			{
				level >>= 1;
				// Builds one base-4 digit per level, with x as the low bit and y as the high bit;
				// x 3 and y 2 give 3*4 + 1 = 13.
				int tmp = (x < level ? 0 : 1) + (y < level ? 0 : 2);
				xyMask >>= 2;
				x &= (level - 1);
				y &= (level - 1);
				index += tmp * xyMask;
			}
		}
		
		public static void GetArrayRange(int index, int level, int maxLevel, out int pos, out int len)
		{
			// A tile covers 4 to the power of the level difference finest cells, for example 16
			// cells at level 1 with maxLevel 3.
			len = 1 << (2 * (maxLevel - level));
			pos = index * len;
		}

		public static void GetVerticesByXY(int x, int y, int maxLevel, out int v1, out int v2, out int v3, out int v4)
		{
			int side = (1 << maxLevel) + 1;
			v1 = x + y * side;
			v2 = v1 + 1;
			v3 = v1 + side;
			v4 = v3 + 1;
		}

		public static void GetTileVertices(int x, int y, int level, int maxLevel, int[] vertices)
		{
			// For maxLevel 2, level 1, x 1 and y 0 the delta is 2 and rows hold 5 vertices, giving
			// corners 2, 4, 12 and 14.
			int delta = 1 << (maxLevel - level);
			int height = (1 << maxLevel) + 1;
			int tmpX = x << (maxLevel - level);
			int tmpY = y << (maxLevel - level);
			vertices[0] = tmpX + tmpY * height;
			vertices[1] = vertices[0] + delta;
			vertices[2] = vertices[0] + delta * height;
			vertices[3] = vertices[2] + delta;
		}
	}
}
