// Stand-in for the RobotStudio host: the use of an edge by a wire, with its direction.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class Coedge
    {
        public Coedge(Edge edge, bool reversed) { Edge = edge; Reversed = reversed; edge.Uses.Add(this); }

        public string UniqueId { get; } = System.Guid.NewGuid().ToString("B");
        public Body Body => Wire?.Body;

        public Edge Edge { get; }
        public bool Reversed { get; set; }
        public Wire Wire { get; internal set; }
        /// <summary>The face whose loop holds the coedge, null for a wire's coedge.</summary>
        internal Face Face { get; set; }
        /// <summary>The wire or the face holding the coedge.</summary>
        public ProjectObject Parent => (ProjectObject)Wire ?? Face;
        /// <summary>The coedge after this one in its wire (wrapping round on a closed wire), else null.</summary>
        public Coedge Next => Neighbour(1);
        public Coedge Previous => Neighbour(-1);

        private Coedge Neighbour(int step)
        {
            if (Wire == null) return null;
            int i = Wire.Coedges.IndexOf(this) + step, n = Wire.Coedges.Count;
            if (i >= 0 && i < n) return Wire.Coedges[i];
            return Wire.Closed && n > 1 ? Wire.Coedges[(i + n) % n] : null;
        }

        public Vertex StartVertex => Reversed ? Edge.EndVertex : Edge.StartVertex;
        public Vertex EndVertex => Reversed ? Edge.StartVertex : Edge.EndVertex;
    }
}
