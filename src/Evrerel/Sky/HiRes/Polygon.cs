/*
 * Models a quadrilateral in the plane and tests it for overlap with the unit square from (0,0) to
 * (1,1) by the separating axis method. Points arrive as Vector3 and keep only x and y. The edges
 * follow the cycle point 1, 0, 2, 3, the same corner order as a tile's grid vertices.
 * EQuadCollision first tests the x and y axes, then the normal of each edge, and reports a
 * collision only when no axis shows a gap.
 */
using UnityEngine;

namespace Evrerel.Sky.HiRes
{
	public class Polygon
	{
		public Vector2[] Points;
		public Vector2[] Edges;

		public Polygon(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
		{
			Points = new Vector2[4];
			Edges = new Vector2[4];
			Set(p0, p1, p2, p3);
		}

		public void Set(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
		{
			Points[0] = p0;
			Points[1] = p1;
			Points[2] = p2;
			Points[3] = p3;
			RecalcEdges();
		}

		public void RecalcEdges()
		{
			// Edge i is read as a direction along the outline P1, P0, P2, P3; changing this order
			// changes the axes EQuadCollision tests.
			Edges[0] = Points[0] - Points[1];
			Edges[1] = Points[2] - Points[0];
			Edges[2] = Points[3] - Points[2];
			Edges[3] = Points[1] - Points[3];
		}

		public float Square()
		{
			// Splits the quad along the diagonal from P0 to P3 into two triangles; a unit square
			// gives 0.5 * (1 + 1) = 1.
			return 0.5f * (Mathf.Abs(Edges[0].x * Edges[3].y - Edges[0].y * Edges[3].x) +
			               Mathf.Abs(Edges[1].x * Edges[2].y - Edges[1].y * Edges[2].x));
		}

		public static void ProjectPolygon(Vector2 axis, Polygon polygon, out float min, out float max)
		{
			float dotProduct = Vector2.Dot(axis, polygon.Points[0]);
			min = dotProduct;
			max = dotProduct;
			var count = polygon.Points.Length;
			for(var i = 1; i < count; ++i)
			{
				dotProduct = Vector2.Dot(polygon.Points[i], axis);
				// The else is sound because min and max start equal, so a value cannot be both
				// below min and above max.
				if(dotProduct < min)
				{
					min = dotProduct;
				}
				else
				{
					if(dotProduct > max)
					{
						max = dotProduct;
					}
				}
			}
		}

		public void ProjectAxis(Vector2 axis, out float min, out float max)
		{
			float dotProduct = Vector2.Dot(axis, Points[0]);
			min = dotProduct;
			max = dotProduct;
			var count = Points.Length;
			for(var i = 1; i < count; ++i)
			{
				dotProduct = Vector2.Dot(Points[i], axis);
				if(dotProduct < min)
				{
					min = dotProduct;
				}
				else
				{
					if(dotProduct > max)
					{
						max = dotProduct;
					}
				}
			}
		}

		public static void ProjectEQuad(Vector2 axis, out float min, out float max)
		{
			min = max = 0.0f;
			// The unit square's corners project to 0, p, q and p+q, so only those values need
			// comparing.
			float p = axis.x;
			float q = axis.y;
			float pq = axis.x + axis.y;
			if(p < min)
			{
				min = p;
			}
			else
			{
				if(p > max)
				{
					max = p;
				}
			}
			if(q < min)
			{
				min = q;
			}
			else
			{
				if(q > max)
				{
					max = q;
				}
			}
			if(pq < min)
			{
				min = pq;
			}
			else
			{
				if(pq > max)
				{
					max = pq;
				}
			}
		}

		public void ProjectX(out float min, out float max)
		{
			min = max = Points[0].x;
			float p1 = Points[1].x;
			float p2 = Points[2].x;
			float p3 = Points[3].x;
			if(p1 < min)
			{
				min = p1;
			}
			else
			{
				if(p1 > max)
				{
					max = p1;
				}
			}
			if(p2 < min)
			{
				min = p2;
			}
			else
			{
				if(p2 > max)
				{
					max = p2;
				}
			}
			if(p3 < min)
			{
				min = p3;
			}
			else
			{
				if(p3 > max)
				{
					max = p3;
				}
			}
		}

		public void ProjectY(out float min, out float max)
		{
			min = max = Points[0].y;
			float p1 = Points[1].y;
			float p2 = Points[2].y;
			float p3 = Points[3].y;
			if(p1 < min)
			{
				min = p1;
			}
			else
			{
				if(p1 > max)
				{
					max = p1;
				}
			}
			if(p2 < min)
			{
				min = p2;
			}
			else
			{
				if(p2 > max)
				{
					max = p2;
				}
			}
			if(p3 < min)
			{
				min = p3;
			}
			else
			{
				if(p3 > max)
				{
					max = p3;
				}
			}
		}

		public bool EQuadCollision()
		{
			float min;
			float minEquad = 0.0f;
			float max;
			float maxEquad = 1.0f;
			ProjectX(out min, out max);
			float res = 0.0f;
			// The gap between the two intervals on this axis; a positive value proves separation,
			// while touching at zero still counts as collision.
			if(min < minEquad)
			{
				res = minEquad - max;
			}
			else
			{
				res = min - maxEquad;
			}
			if(res > 0)
			{
				return(false);
			}
			ProjectY(out min, out max);
			res = 0.0f;
			if(min < minEquad)
			{
				res = minEquad - max;
			}
			else
			{
				res = min - maxEquad;
			}
			if(res > 0)
			{
				return(false);
			}
			var axis = new Vector2();
			for(var i = 0; i < 4; ++i)
			{
				axis.x = -Edges[i].y;
				axis.y = Edges[i].x;
				ProjectAxis(axis, out min, out max);
				// Overwrites the unit square's interval with its projection on the current edge
				// normal.
				ProjectEQuad(axis, out minEquad, out maxEquad);
				res = 0.0f;
				if(min < minEquad)
				{
					res = minEquad - max;
				}
				else
				{
					res = min - maxEquad;
				}
				if(res > 0)
				{
					return(false);
				}
			}
			return(true);
		}
	}
}
