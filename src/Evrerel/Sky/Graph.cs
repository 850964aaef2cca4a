/*
 * Collects directed arcs in the order added; each endpoint joins the vertex list the first time it
 * appears, so arcs may repeat but vertices never do.
 */
using System.Collections.Generic;

namespace Evrerel.Sky
{
    /// <summary>
    /// Vertices and the arcs between them, each vertex listed once.
    /// </summary>
    public class Graph<T>
    {
        public List<T> vertices;
        public List<KeyValuePair<T, T>> arcs;

        public Graph(int capacity)
        {
            vertices = new List<T>(capacity);
            arcs = new List<KeyValuePair<T, T>>(capacity);
        }

        public void AddArc(T from, T to)
        {
            // Contains scans the whole list, so each new arc costs time linear in the vertex
            // count.
            if (!vertices.Contains(from)) vertices.Add(from);
            if (!vertices.Contains(to)) vertices.Add(to);
            arcs.Add(new KeyValuePair<T, T>(from, to));
        }
    }
}
