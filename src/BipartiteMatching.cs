/*
 * Finds a maximum matching in a bipartite graph with Hopcroft-Karp: a BFS layers vertices by
 * distance from unmatched left vertices, then DFS passes augment along those layers. Both sides
 * share one index space, and the pair and distance arrays keep their state between rounds.
 */
using System.Collections.Generic;
using System.Linq;

class BipartiteMatching
{
    bool[,] Adjacency;
    public int[] PairG1, PairG2;
    public int NIL;
    int[] Dist;
    int g1Start, g1End, g2Start, g2End;

    public BipartiteMatching(bool[,] adj, int sizeG1, int sizeG2)
    {
        Adjacency = adj;
        g1Start = 0;
        g1End = g1Start + sizeG1;
        g2Start = g1End;
        g2End = g2Start + sizeG2;
        int size = g2End;
        Dist = new int[g2End + 1];
        // Left vertices take indices 0 to sizeG1-1 and right vertices follow; with sizeG1 2 and
        // sizeG2 3, left is 0-1, right is 2-4, and NIL is 5, the extra last slot of Dist.
        NIL = Dist.Length - 1;
        PairG1 = Enumerable.Repeat(NIL, size).ToArray();
        PairG2 = Enumerable.Repeat(NIL, size).ToArray();
    }

    // https://en.wikipedia.org/wiki/Hopcroft%E2%80%93Karp_algorithm
    public int HopcroftKarp()
    {
        int matching = 0;
        while (BFS())
        {
            for (int i = g1Start; i < g1End; ++i)
            {
                if (PairG1[i] == NIL && DFS(i))
                {
                    matching += 1;
                }
            }
        }
        return matching;
    }

    private bool DFS(int v)
    {
        if (v != NIL)
        {
            for (int i = g2Start; i < g2End; ++i)
            {
                if (Adjacency[v, i] && Dist[PairG2[i]] == (Dist[v] + 1) && DFS(PairG2[i]))
                {
                    PairG2[i] = v;
                    PairG1[v] = i;
                    return true;
                }
            }
            // Marks a dead end so later searches in this round skip this vertex.
            Dist[v] = int.MaxValue;
            return false;
        }
        return true;
    }

    private bool BFS()
    {
        Queue<int> Q = new Queue<int>();
        for (int v = g1Start; v < g1End; ++v)
        {
            if (PairG1[v] == NIL)
            {
                Dist[v] = 0;
                Q.Enqueue(v);
            }
            else
            {
                Dist[v] = int.MaxValue;
            }
        }
        // Dist[NIL] becomes the shortest augmenting path length once an edge reaches an unmatched
        // right vertex, and the return value reports whether that happened.
        Dist[NIL] = int.MaxValue;
        while (Q.Count > 0)
        {
            int v = Q.Dequeue();
            if (Dist[v] < Dist[NIL])
            {
                for (int i = g2Start; i < g2End; ++i)
                {
                    if (Adjacency[v, i] && Dist[PairG2[i]] == int.MaxValue)
                    {
                        Dist[PairG2[i]] = Dist[v] + 1;
                        Q.Enqueue(PairG2[i]);
                    }
                }
            }
        }
        return (Dist[NIL] != int.MaxValue);
    }
}
