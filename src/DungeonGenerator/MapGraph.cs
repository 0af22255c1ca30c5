using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DungeonGenerator
{
    /// <summary>
    /// Defines a partioning of the Map's cells into connected sets, and an adjacency graph
    /// of the sets for use in game play. This class provides the algorithms to generate the
    /// graph from a given Map.
    /// </summary>
    public class MapGraph
    {
        // The map we're partitioning.
        private Map m_map;

        /// <summary>
        /// Sets containing Rooms and exterior Cells at the extremeties of the Map (such as dead-ends),
        /// to be collapsed into the graph.
        /// </summary>
        private List<MapNode> m_openNodes;

        /// <summary>
        /// All original partitioned nodes that make up the graph
        /// </summary>
        private List<MapNode> m_nodes;

        // Additional nodes that were collapsed into the graph
        private List<MapNode> m_collapsedNodes;
        /// <summary>
        /// Set once the first step runs, so that later StepCollapse calls keep the current open
        /// list instead of restarting from the entrance.
        /// </summary>
        private bool startedCollapse = false;

        /// <summary>
        /// (Debugging purposes) Gets or sets the node currently being processed during the collapse.
        /// </summary>
        public MapNode m_currentNode;

        /// <summary>
        /// Create the partitioning of the given Map.
        /// </summary>
        public MapGraph(Map map)
        {
            m_map = map;
            m_openNodes = new List<MapNode>();
            m_nodes = new List<MapNode>();
            m_collapsedNodes = new List<MapNode>();
        }

        /// <summary>
        /// List of regions (Rooms and exterior Cells) on the initial partioning of the map.
        /// </summary>
        public List<MapNode> Nodes
        {
            get { return m_nodes; }
        }

        /// <summary>
        /// Nodes that are being used to flood fill from the entrance room to collapse into a graph.
        /// </summary>
        public List<MapNode> OpenNodes
        {
            get { return m_openNodes; }
        }

        /// <summary>
        /// Final list of nodes in the collapsed graph
        /// </summary>
        public List<MapNode> CollapsedNodes
        {
            get { return m_collapsedNodes; }
        }

        /// <summary>
        /// Absorbs the first neighbour that is not Black and has the same type, then returns false
        /// so the same node is processed again on the next step and can keep growing. Returns true
        /// and marks the node Black only when no such neighbour is left. The merged edge list may
        /// then hold the node itself and absorbed nodes; CollapseGraph strips those out afterwards.
        /// </summary>
        private bool CollapseSingleNode(MapNode node)
        {
            // see if any other open nodes have adjacency with this one.
            foreach (var edge in node.Edges)
            {
                if (edge.State != VisitState.Black && edge.Type == node.Type)
                {
                    // These can be merged
                    node.Edges = node.Edges.Union(edge.Edges).ToList();
                    node.Points = node.Points.Union(edge.Points).ToList();
                    edge.State = VisitState.Black;

                    // Return at once: node.Edges has just been replaced, so the loop must not go
                    // on over the old list.
                    return false;
                }
            }

            node.State = VisitState.Black;
            return true;
        }
        
        private void SetupCollapse()
        {
            startedCollapse = true;
            m_openNodes = new List<MapNode>();
            // The collapse always starts from the node at the first special cell. If no node sits
            // at that spot, Find adds null, and StepCollapse then treats it as having no current
            // node.
            SpecialCell startCell = m_map.SpecialCells[0];

            m_openNodes.Add(m_nodes.Find(n => n.Position == startCell.Location));
        }

        public void StepCollapse()
        {
            if (!startedCollapse)
            {
                SetupCollapse();
            }
            
            if (m_currentNode == null)
            {
                 if (m_openNodes.Count > 0)
                 {
                     // A node can be pushed onto the open list more than once, because pushing
                     // does not change its state. Copies already finished (Black) are skipped
                     // here.
                     do
                     {
                         m_currentNode = m_openNodes.Last();
                         m_openNodes.RemoveAt(m_openNodes.Count - 1);
                     }
                     while(m_openNodes.Count > 0 && m_currentNode != null  && m_currentNode.State == VisitState.Black);
                     if (m_currentNode != null && m_currentNode.State == VisitState.Black)
                         m_currentNode = null;
                 }
            }
            
            if (m_currentNode != null)
            {
                // While this returns false, m_currentNode is kept, so the next call carries on
                // merging into the same node.
                bool shouldAddToCollapsed = CollapseSingleNode(m_currentNode);
                if (shouldAddToCollapsed)
                {
                    m_collapsedNodes.Add(m_currentNode);

                    // Add adjacent, unprocessed nodes to the open list
                    foreach (var edge in m_currentNode.Edges)
                    {
                        // Only White nodes are queued. Merged-away neighbours are Black, so they
                        // never become graph nodes of their own.
                        if (edge.State == VisitState.White)
                        {
                            m_openNodes.Add(edge);
                        }
                    }

                    m_currentNode = null;
                }
            }
        }

        /// <summary>
        /// Processes the entire graph further, combining adjacent regions of the same type as much as possible.
        /// </summary>
        public void CollapseGraph()
        {
            // This resets the open list, so a collapse that was stepped by hand is restarted from
            // the entrance.
            SetupCollapse();

            // While we have nodes to process, evaluate each one.
            do
            {
                StepCollapse();
            } while ((m_currentNode != null) || (m_openNodes.Count > 0));

            // Remove duplicates from collapsed list.
            m_collapsedNodes = m_collapsedNodes.Distinct().ToList();

            // Remove unvisited nodes from adjacency
            foreach (var node in m_collapsedNodes)
            {
                // Drops self-loops left by merging and links to nodes that were absorbed or never
                // reached.
                node.Edges.RemoveAll(e => e == node || !m_collapsedNodes.Contains(e));

                foreach (var edge in node.Edges)
                {
                    // Makes adjacency two-way. A merged node's neighbours may still list only the
                    // node that absorbed it, or nothing at all.
                    if (!edge.Edges.Contains(node))
                    {
                        edge.Edges.Add(node);
                    }
                }

                // Clear duplicates
                node.Edges = node.Edges.Distinct().ToList();
            }
        }

        /// <summary>
        /// Prunes a single leaf node from the end of a branch, if the branch doesn't terminate at a room.
        /// Meant to be used iteratively as well as in unit tests
        /// </summary>
        public bool PruneLeaf()
        {
            MapNode nodeToRemove = null;
            MapNode adjacentNode = null;
            foreach (var node in m_collapsedNodes)
            {
                // A leaf is removed only when its single neighbour has exactly two edges, so the
                // neighbour becomes the new leaf and the branch shrinks one node per call. A room
                // ends its branch and stays. Only the first match is handled per call.
                if ((node.Edges.Count == 1) && (node.Edges[0].Edges.Count == 2) && node.Type != MapNodeType.Room)
                {
                    adjacentNode = node.Edges[0];
                    nodeToRemove = node;
                    break;
                }
            }

            if (nodeToRemove != null)
            {
                m_collapsedNodes.Remove(nodeToRemove);
                // The removed leaf's cells are kept by folding them into its neighbour.
                adjacentNode.Points.AddRange(nodeToRemove.Points);
                adjacentNode.Edges.Remove(nodeToRemove);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Perform final cleanup / sanitizing of the graph, such as removing any unneeded hallway cells.
        /// </summary>
        public void PruneGraph()
        {
            // Prune hallways that were not part of a room
            while (PruneLeaf())
            {
                // Keep pruning leaves until no more are found.
            }
        }

        /// <summary>
        /// Assign distance metrics to each node on the graph
        /// </summary>
        public void EvaluateGraph()
        {
            // Reset visits
            foreach (var node in m_collapsedNodes)
            {
                // Distances depend on the order of m_collapsedNodes, not on a breadth-first
                // search. A neighbour gets the depth of whichever already-processed node reaches
                // it first, plus one. For example, a node at depth 2 gives its White neighbours
                // depth 3.
                node.Distance = 0;
                node.State = VisitState.White;
            }

            // Give unvisited neighbours of each node a depth one greater than the node's own
            foreach (var node in m_collapsedNodes)
            {
                // A node still White here was not reached from any earlier node in the list, so it
                // starts a new count at 0.
                if (node.State == VisitState.White)
                {
                    // Nodes not reached yet start at depth 0
                    node.Distance = 0;
                }

                foreach (var edge in node.Edges)
                {
                    if (edge.State == VisitState.White)
                    {
                        edge.Distance = node.Distance + 1;
                        edge.State = VisitState.Gray;
                    }
                }

                node.State = VisitState.Black;
            }
        }

        /// <summary>
        /// Node used for calculation as part of a graph partioning
        /// </summary>
        public class MapNode
        {
            // Type
            public MapNodeType Type;

            // Position
            public Point Position;

            // Adjacency
            public List<MapNode> Edges;

            // Points that form the node
            public List<Point> Points;

            // Depth in the graph
            public int Distance;

            // Flags for Evaluation
            public VisitState State;
        }

        public enum MapNodeType
        {
            Start,
            Room,
            Door,
            Hall,
        };

        public enum VisitState
        {
            White, Gray, Black
        }
    }
}
