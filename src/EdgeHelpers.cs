/*
 * Extracts boundary edges from a triangle index list: GetEdges makes directed edges, FindBoundary
 * removes pairs shared by two triangles, SortEdges chains edges end to start, and FilterEdges
 * drops edges whose third vertex repeats. Each extension copies its input into a new list and
 * returns that list.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public static class EdgeHelpers
{
    [System.Serializable]
    public struct Edge
    {
        /// <summary>
        /// The edge runs from v[0] to v[1]; v[2] is the third vertex of its triangle.
        /// </summary>
        public int[] v;
        public float dist;
        public int triangleIndex;

        public Edge(int aV1, int aV2, int aIndex, int aV3)
        {
            v = new int[3] { aV1, aV2, aV3 };
            dist = 0;
            triangleIndex = aIndex;
        }
    }

    public static List<Edge> GetEdges(int[] aIndices)
    {
        var result = new List<Edge>();
        // Indices are read in triples: {0,1,2} gives edges 0-1, 1-2 and 2-0 with third vertices 2,
        // 0 and 1, each with triangleIndex 0.
        for (int i = 0; i < aIndices.Length; i += 3)
        {
            int v1 = aIndices[i + 0];
            int v2 = aIndices[i + 1];
            int v3 = aIndices[i + 2];
            result.Add(new Edge(v1, v2, i, v3));
            result.Add(new Edge(v2, v3, i, v1));
            result.Add(new Edge(v3, v1, i, v2));
        }

        return result;
    }

    public static List<Edge> FindBoundary(this List<Edge> aEdges)
    {
        var result = new List<Edge>(aEdges);
        for (int i = result.Count - 1; i > 0; i--)
        {
            for (int n = i - 1; n >= 0; n--)
            {
                // Neighbouring triangles with the same winding hold a shared edge in opposite
                // directions: (0,1,2) and (2,1,3) hold 1-2 and 2-1, so both are removed.
                if (result[i].v[0] == result[n].v[1])
                {
                    if (result[i].v[1] == result[n].v[0])
                    {
                        // shared edge so remove both
                        result.RemoveAt(i);
                        result.RemoveAt(n);
                        i--;
                        break;
                    }
                }
            }
        }

        return result;
    }

    // Will re-arrange edges in a loop. 
    // Edges should be ordered by already, this will 'link' them in a loop
    public static List<Edge> SortEdges(this List<Edge> aEdges)
    {
        var result = new List<Edge>(aEdges);
        for (int i = 0; i < result.Count - 2; i++)
        {
            Edge E = result[i];
            // Swaps the first later edge that starts where edge i ends into slot i + 1.
            for (int n = i + 1; n < result.Count; n++)
            {
                Edge a = result[n];
                if (E.v[1] == a.v[0])
                {
                    if (n == i + 1)
                        break;

                    result[n] = result[i + 1];
                    result[i + 1] = a;
                    break;
                }
            }
        }

        return result;
    }

    public static List<Edge> FilterEdges(this List<Edge> aEdges)
    {
        var used = new List<int>();
        var result = new List<Edge>(aEdges);
        for (int i = 0; i < result.Count - 1; i++)
        {
            // Keeps the first edge for each third vertex v[2], in list order.
            if (!used.Contains(result[i].v[2]))
            {
                used.Add(result[i].v[2]);
            }
            else
            {
                result.RemoveAt(i);
                i--;
            }
        }

        return result;
    }
}
