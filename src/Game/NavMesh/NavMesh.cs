using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.NavMesh
{
    public class navVec3
    {
        public double x;
        public double y;
        public double z;

        public navVec3()
        {
        }

        public navVec3(Vector3 v) : this(v.x, v.y, v.z)
        {
        }

        public navVec3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    /// <summary>
    /// One convex polygon of the mesh.
    /// </summary>
    public class navNode
    {
        public int nodeID;
        /// <summary>
        /// Vertex indices, in order round the polygon.
        /// </summary>
        public int[] poly;
        /// <summary>
        /// Edges as vertex index pairs, the smaller first.
        /// </summary>
        public List<int[]> borders = new List<int[]>();
        public navVec3 center;
        /// <summary>
        /// Linked node id to the edge the two share.
        /// </summary>
        public Dictionary<int, int[]> links = new Dictionary<int, int[]>();

        public void genBorder()
        {
            borders.Clear();
            for (int i = 0; i < poly.Length; ++i)
            {
                int a = poly[i];
                int b = poly[(i + 1) % poly.Length];
                borders.Add(new int[] { Math.Min(a, b), Math.Max(a, b) });
            }
        }

        public void genCenter(navMeshInfo mesh)
        {
            center = new navVec3();
            foreach (int v in poly)
            {
                center.x += mesh.vecs[v].x / poly.Length;
                center.y += mesh.vecs[v].y / poly.Length;
                center.z += mesh.vecs[v].z / poly.Length;
            }
        }

        public navNode[] getLinked(navMeshInfo mesh)
        {
            List<navNode> linked = new List<navNode>();
            foreach (int id in links.Keys)
            {
                linked.Add(mesh.nodes[id]);
            }
            return linked.ToArray();
        }
    }

    public class navMeshInfo
    {
        public navVec3[] vecs;
        public navNode[] nodes;
        /// <summary>
        /// Bounds of the mesh on the x/z plane.
        /// </summary>
        public navVec3 min;
        public navVec3 max;

        /// <summary>
        /// Point in polygon on the x/z plane, by counting the edges that a ray along +x crosses.
        /// </summary>
        public bool inPoly(navVec3 p, int[] poly)
        {
            if (min != null && (p.x < min.x || p.x > max.x || p.z < min.z || p.z > max.z))
            {
                return false;
            }
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                navVec3 a = vecs[poly[i]];
                navVec3 b = vecs[poly[j]];
                if ((a.z > p.z) != (b.z > p.z) && p.x < (b.x - a.x) * (p.z - a.z) / (b.z - a.z) + a.x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        public void calcBound()
        {
            min = new navVec3(double.MaxValue, 0, double.MaxValue);
            max = new navVec3(double.MinValue, 0, double.MinValue);
            foreach (navVec3 v in vecs)
            {
                min.x = Math.Min(min.x, v.x);
                min.z = Math.Min(min.z, v.z);
                max.x = Math.Max(max.x, v.x);
                max.z = Math.Max(max.z, v.z);
            }
        }

        /// <summary>
        /// Links every two nodes that share an edge.
        /// </summary>
        public void genBorder()
        {
            Dictionary<long, navNode> edgeOwner = new Dictionary<long, navNode>();
            foreach (navNode node in nodes)
            {
                foreach (int[] edge in node.borders)
                {
                    long key = ((long)edge[0] << 32) | (uint)edge[1];
                    navNode other;
                    if (edgeOwner.TryGetValue(key, out other))
                    {
                        node.links[other.nodeID] = edge;
                        other.links[node.nodeID] = edge;
                    }
                    else
                    {
                        edgeOwner[key] = node;
                    }
                }
            }
        }
    }

    public static class pathFinding
    {
        static double Dist(navVec3 a, navVec3 b)
        {
            return Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.z - b.z) * (a.z - b.z));
        }

        /// <summary>
        /// A* over the linked polygons, from centre to centre. Returns the node ids from the start's
        /// polygon to the end's, or null where no path joins them.
        /// </summary>
        public static int[] calcAStarPolyPath(navMeshInfo mesh, int startId, int endId, navVec3 vStart, navVec3 vEnd, float offset)
        {
            Dictionary<int, double> cost = new Dictionary<int, double>();
            Dictionary<int, int> from = new Dictionary<int, int>();
            List<int> open = new List<int>();
            HashSet<int> closed = new HashSet<int>();
            cost[startId] = 0;
            open.Add(startId);
            while (open.Count > 0)
            {
                int best = open[0];
                foreach (int id in open)
                {
                    if (cost[id] + Dist(mesh.nodes[id].center, vEnd) < cost[best] + Dist(mesh.nodes[best].center, vEnd))
                    {
                        best = id;
                    }
                }
                if (best == endId)
                {
                    List<int> path = new List<int> { endId };
                    while (path[0] != startId)
                    {
                        path.Insert(0, from[path[0]]);
                    }
                    return path.ToArray();
                }
                open.Remove(best);
                closed.Add(best);
                navVec3 here = best == startId ? vStart : mesh.nodes[best].center;
                foreach (int next in mesh.nodes[best].links.Keys)
                {
                    double c = cost[best] + Dist(here, mesh.nodes[next].center);
                    if (closed.Contains(next) || (cost.ContainsKey(next) && cost[next] <= c))
                    {
                        continue;
                    }
                    cost[next] = c;
                    from[next] = best;
                    if (!open.Contains(next))
                    {
                        open.Add(next);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// One way point on each shared edge of the polygon path, kept offset from the edge's ends:
        /// where the segment from the last way point to the end crosses the edge, else at the end
        /// of the edge that gives the shorter way from the last way point on to the end. The last
        /// way point is the end.
        /// </summary>
        public static List<Vector3> calcWayPoints(navMeshInfo mesh, navVec3 vStart, navVec3 vEnd, int[] polyPath, float offset)
        {
            List<Vector3> points = new List<Vector3>();
            navVec3 curr = vStart;
            for (int i = 0; i + 1 < polyPath.Length; ++i)
            {
                int[] edge = mesh.nodes[polyPath[i]].links[polyPath[i + 1]];
                navVec3 a = mesh.vecs[edge[0]];
                navVec3 b = mesh.vecs[edge[1]];
                double ex = b.x - a.x, ez = b.z - a.z;
                double dx = vEnd.x - curr.x, dz = vEnd.z - curr.z;
                double denom = ex * dz - ez * dx;
                double t = denom == 0 ? -1 : ((curr.x - a.x) * dz - (curr.z - a.z) * dx) / denom;
                double s = denom == 0 ? -1 : ((curr.x - a.x) * ez - (curr.z - a.z) * ex) / denom;
                if (t < 0 || t > 1 || s < 0 || s > 1)
                {
                    t = Dist(curr, a) + Dist(a, vEnd) <= Dist(curr, b) + Dist(b, vEnd) ? 0 : 1;
                }
                double edgeLen = Math.Sqrt(ex * ex + ez * ez);
                double margin = Math.Min(offset / edgeLen, 0.5);
                t = Math.Max(margin, Math.Min(1 - margin, t));
                curr = new navVec3(a.x + ex * t, a.y + (b.y - a.y) * t, a.z + ez * t);
                points.Add(new Vector3((float)curr.x, (float)curr.y, (float)curr.z));
            }
            points.Add(new Vector3((float)vEnd.x, (float)vEnd.y, (float)vEnd.z));
            return points;
        }
    }
}
