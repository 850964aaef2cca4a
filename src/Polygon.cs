/*
 * A 2D quadrilateral used for separating-axis overlap tests against the unit square [0,1]x[0,1].
 * Set stores four corners, and RecalcEdges derives the edges that Square and EQuadCollision read,
 * so Points changed directly need RecalcEdges before use. EQuadCollision first compares the x and
 * y extents with the square's, then projects both shapes onto the perpendicular of each edge. Any
 * gap returns false.
 */
using UnityEngine;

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
            // The implicit Vector3-to-Vector2 conversion drops z.
            Points[0] = p0;
            Points[1] = p1;
            Points[2] = p2;
            Points[3] = p3;
            RecalcEdges();
        }

        public void RecalcEdges()
        {
            // Edges walk the outline p1, p0, p2, p3 and back to p1. So p0 must neighbour p1 and
            // p2, and p3 must sit diagonal to p0.
            Edges[0] = Points[0] - Points[1];
            Edges[1] = Points[2] - Points[0];
            Edges[2] = Points[3] - Points[2];
            Edges[3] = Points[1] - Points[3];
        }

        public float Square()
        {
            // Adds half the absolute cross products of the triangles p0-p1-p3 and p0-p2-p3,
            // splitting along the diagonal p0-p3. The unit square (0,0), (1,0), (0,1), (1,1) gives
            // 0.5 * (1 + 1) = 1.
            return 0.5f * (Mathf.Abs(Edges[0].x * Edges[3].y - Edges[0].y * Edges[3].x)
                + Mathf.Abs(Edges[1].x * Edges[2].y - Edges[1].y * Edges[2].x));
        }

        public static void ProjectPolygon(Vector2 axis, Polygon polygon, out float min, out float max)
        {
            // Seeding min and max with the first corner lets the else-if below be exclusive,
            // because no value can be both below min and above max.
            float d = Vector2.Dot(axis, polygon.Points[0]);
            min = d;
            max = d;
            for (int i = 1, len = polygon.Points.Length; i < len; i++)
            {
                d = Vector2.Dot(polygon.Points[i], axis);
                if (d < min)
                {
                    min = d;
                }
                else if (d > max)
                {
                    max = d;
                }
            }
        }

        public void ProjectAxis(Vector2 axis, out float min, out float max)
        {
            float d = Vector2.Dot(axis, Points[0]);
            min = d;
            max = d;
            for (int i = 1, len = Points.Length; i < len; i++)
            {
                d = Vector2.Dot(Points[i], axis);
                if (d < min)
                {
                    min = d;
                }
                else if (d > max)
                {
                    max = d;
                }
            }
        }

        public static void ProjectEQuad(Vector2 axis, out float min, out float max)
        {
            // The corner (0,0) projects to 0. The corners (1,0), (0,1) and (1,1) project to d1, d2
            // and d3.
            min = max = 0;
            float d1 = axis.x;
            float d2 = axis.y;
            float d3 = axis.x + axis.y;

            if (d1 < min)
            {
                min = d1;
            }
            else if (d1 > max)
            {
                max = d1;
            }

            if (d2 < min)
            {
                min = d2;
            }
            else if (d2 > max)
            {
                max = d2;
            }

            if (d3 < min)
            {
                min = d3;
            }
            else if (d3 > max)
            {
                max = d3;
            }
        }

        public void ProjectX(out float min, out float max)
        {
            min = max = Points[0].x;

            float d1 = Points[1].x;
            float d2 = Points[2].x;
            float d3 = Points[3].x;

            if (d1 < min)
            {
                min = d1;
            }
            else if (d1 > max)
            {
                max = d1;
            }

            if (d2 < min)
            {
                min = d2;
            }
            else if (d2 > max)
            {
                max = d2;
            }

            if (d3 < min)
            {
                min = d3;
            }
            else if (d3 > max)
            {
                max = d3;
            }
        }

        public void ProjectY(out float min, out float max)
        {
            min = max = Points[0].y;

            float d1 = Points[1].y;
            float d2 = Points[2].y;
            float d3 = Points[3].y;

            if (d1 < min)
            {
                min = d1;
            }
            else if (d1 > max)
            {
                max = d1;
            }

            if (d2 < min)
            {
                min = d2;
            }
            else if (d2 > max)
            {
                max = d2;
            }

            if (d3 < min)
            {
                min = d3;
            }
            else if (d3 > max)
            {
                max = d3;
            }
        }

        public bool EQuadCollision()
        {
            // 0 and 1 are the unit square's extent on both x and y.
            float min1, max1, min2 = 0, max2 = 1;

            ProjectX(out min1, out max1);

            float cmp1 = 0;
            if (min1 < min2)
            {
                // A positive value is the gap between the intervals. Zero or negative means they
                // touch or overlap, so touching counts as collision. An x range of [1.5, 2] gives
                // 1.5 - 1 = 0.5, which returns false.
                cmp1 = min2 - max1;
            }
            else
            {
                cmp1 = min1 - max2;
            }

            if (cmp1 > 0)
            {
                return false;
            }

            ProjectY(out min1, out max1);

            float cmp2 = 0;
            if (min1 < min2)
            {
                cmp2 = min2 - max1;
            }
            else
            {
                cmp2 = min1 - max2;
            }

            if (cmp2 > 0)
            {
                return false;
            }

            for (int i = 0; i < 4; i++)
            {
                Vector2 axis;
                // Rotating the edge by 90 degrees gives its perpendicular axis. It is not
                // normalised, which is fine because only the sign of the gap is tested.
                axis.x = -Edges[i].y;
                axis.y = Edges[i].x;

                ProjectAxis(axis, out min1, out max1);
                // Overwrites min2 and max2 with the square's projection on this axis, replacing
                // the fixed 0 and 1 used for x and y.
                ProjectEQuad(axis, out min2, out max2);
                float cmp3 = 0;
                if (min1 < min2)
                {
                    cmp3 = min2 - max1;
                }
                else
                {
                    cmp3 = min1 - max2;
                }

                if (cmp3 > 0)
                {
                    return false;
                }
            }

            return true;
        }
}
