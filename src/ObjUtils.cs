/*
 * Converts between quadtree tile coordinates and indices, and gives vertex indices on a square
 * grid of (2^maxLevel + 1) vertices per side.
 */
using UnityEngine;


public class ObjUtils {
	/// <summary>
	/// Inverse of XYToIndex: index 11 gives x=1, y=3, and index 0 gives (0, 0).
	/// </summary>
	public static void IndexToXY (int index, out int x, out int y) {
		int k;
		int k1 = 0;

		for (; (1 << (k1 << 1))-1 < index; k1++);
		
		int xm = 1;
		int xp = (1 << k1);
		
		int ym = 1;
		int yp = (1 << k1);

		k1 <<= 1;
		while (xm != xp) {
			k = index << 2 >> k1;
			if(k == 0 || k == 1)
				yp = ((yp+(-1))+ym) >> 1;
			else
				ym = ((yp+1)+ym) >> 1; 

			if(k == 0 || k == 2)
				xp = ((xp+(-1))+xm) >> 1;
			else
				xm = ((xp+1)+xm) >> 1;
			
			k1 -= 2;
			index = index & ((1 << (k1 & 31)) - 1);
		}
		x = xm - 1;
		y = ym - 1;
	}
	
	private static int LevelByX (int x) {
		int i = 0;
		while (x != 0) {
			x >>= 1;
			i++;
		}
		return i;
	}

	/// <summary>
	/// Packs x and y into base-4 digits, most significant first, each digit being the x bit plus
	/// twice the y bit: x=1, y=3 gives the digits 2 and 3, so the index is 11.
	/// </summary>
	public static void XYToIndex (int x, int y, out int index) {
		index = 0;
		int tempInt0 = LevelByX (x > y ? x : y);
		int tempInt1 = 1 << (tempInt0 << 1);
		tempInt0 = 1 << tempInt0;
		while (tempInt1 != 1) {
			tempInt0 >>= 1;
			int tempInt2 = (x < tempInt0 ? 0 : 1) + (y >= tempInt0 ? 2 : 0);
			tempInt1 >>= 2;
			x = x & (tempInt0 - 1);
			y = y & (tempInt0 - 1);
			index += tempInt2 * tempInt1;
		}
	}
	
	/// <summary>
	/// A tile at a given level covers 4^(maxLevel-level) finest entries: level 1 with maxLevel 3
	/// and index 2 gives len 16 and pos 32.
	/// </summary>
	public static void GetArrayRange (int index, int level, int maxLevel, out int pos, out int len) {
		len = (1 << ((maxLevel - level) << 1));
		pos = index * len;
	}
	
	/// <summary>
	/// Returns the corners of one finest cell in row-major order: maxLevel 2 gives 5 vertices per
	/// side, so x=1, y=2 gives 11, 12, 16 and 17.
	/// </summary>
	public static void GetVerticesByXY(int x, int y, int maxLevel, out int v1, out int v2, out int v3, out int v4) {
		int sideVertexCount		= (1 << maxLevel) + 1;
		v1		= x + y * sideVertexCount;
		v2		= v1 + 1;
		v3		= v1 + sideVertexCount;
		v4		= v3 + 1;
	}
	
	/// <summary>
	/// Returns the corners of a tile spanning d cells: maxLevel 3, level 1, x=1, y=0 gives 4, 8, 40
	/// and 44; vertices needs at least four slots.
	/// </summary>
	public static void GetTileVertices (int x, int y, int level, int maxLevel, int[] vertices) {
		int d = 1 << (maxLevel - level);
		int V = (1 << maxLevel) + 1;
		int x0 = x << (maxLevel - level);
		int y0 = y << (maxLevel - level);
		vertices[0] = x0 + y0 * V;
		vertices[1] = vertices[0] + d;
		vertices[2] = vertices[0] + d * V;
		vertices[3] = vertices[2] + d;
	}
}
