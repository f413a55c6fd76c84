// Stand-in for the RobotStudio host: the connection graph of a set of edges (vertices joined by position).
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    /// <summary>
    /// Edge ends closer than 1e-6 are one node. Linear: connected, two nodes of degree one and the others of degree two;
    /// a cycle: connected and every node of degree two.
    /// </summary>
    public partial class EdgeGraph : IDisposable
    {
        private const double Tolerance = 1e-6;
        private readonly Edge[] _edges;
        private readonly List<List<Vertex>> _nodes = new List<List<Vertex>>();

        public EdgeGraph(Edge[] edges)
        {
            _edges = edges ?? new Edge[0];
            foreach (Edge e in _edges)
            {
                AddToNode(e.StartVertex);
                AddToNode(e.EndVertex);
            }
        }

        private void AddToNode(Vertex v)
        {
            List<Vertex> node = _nodes.FirstOrDefault(n => n[0].Position.Distance(v.Position) < Tolerance);
            if (node == null)
                _nodes.Add(new List<Vertex> { v });
            else
                node.Add(v);
        }

        private bool IsConnected
        {
            get
            {
                if (_edges.Length == 0)
                    return false;
                var reached = new HashSet<Edge> { _edges[0] };
                bool grown = true;
                while (grown)
                {
                    grown = false;
                    foreach (Edge e in _edges.Where(e => !reached.Contains(e)))
                    {
                        if (reached.Any(r => Touches(r, e)))
                        {
                            reached.Add(e);
                            grown = true;
                        }
                    }
                }
                return reached.Count == _edges.Length;
            }
        }

        private static bool Touches(Edge a, Edge b)
        {
            return new[] { a.StartVertex, a.EndVertex }.Any(p => new[] { b.StartVertex, b.EndVertex }.Any(q => p.Position.Distance(q.Position) < Tolerance));
        }

        public bool IsCycle => IsConnected && _nodes.All(n => n.Count == 2);

        public bool IsLinear => IsConnected && _nodes.Count(n => n.Count == 1) == 2 && _nodes.All(n => n.Count <= 2);

        /// <summary>The vertices at the free ends (nodes of degree one).</summary>
        public Vertex[] GetLeaves()
        {
            return _nodes.Where(n => n.Count == 1).Select(n => n[0]).ToArray();
        }

        public void Dispose()
        {
        }
    }
}
