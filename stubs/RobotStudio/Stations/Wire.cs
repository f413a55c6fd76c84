// Stand-in for the RobotStudio host: a chain of coedges of a body.
using System.Collections.Generic;
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class Wire : ProjectObject
    {
        public bool Visible { get; set; } = true;

        public Wire(IEnumerable<Coedge> coedges)
        {
            foreach (Coedge c in coedges) { c.Wire = this; Coedges.Add(c); }
        }

        public List<Coedge> Coedges { get; } = new List<Coedge>();
        public Edge[] GetEdges() => Coedges.ConvertAll(c => c.Edge).ToArray();

        /// <summary>The vertices along the wire, its start first.</summary>
        public Vertex[] GetVertices()
        {
            List<Vertex> v = new List<Vertex>();
            foreach (Coedge c in Coedges) v.Add(c.StartVertex);
            if (Coedges.Count > 0 && !Closed) v.Add(EndVertex);
            return v.ToArray();
        }
        public Body Body => Parent as Body;
        public Vertex StartVertex => Coedges.Count > 0 ? Coedges[0].StartVertex : null;
        public Vertex EndVertex => Coedges.Count > 0 ? Coedges[Coedges.Count - 1].EndVertex : null;
        public bool Closed => Coedges.Count > 0 && StartVertex.Position.Distance(EndVertex.Position) < 1e-9;

        public double Length
        {
            get { double l = 0; foreach (Coedge c in Coedges) l += c.Edge.Length; return l; }
        }

        /// <summary>Runs the wire the other way round.</summary>
        public void ReverseDirection()
        {
            Coedges.Reverse();
            foreach (Coedge c in Coedges) c.Reversed = !c.Reversed;
        }

        /// <summary>The point of the wire nearest to p (local coordinates).</summary>
        public Vector3 GetClosestPoint(Vector3 p)
        {
            Vector3 best = new Vector3(); double d = double.MaxValue;
            foreach (Coedge c in Coedges)
            {
                Vector3 q = c.Edge.GetClosestPoint(p);
                if (q.Distance(p) < d) { d = q.Distance(p); best = q; }
            }
            return best;
        }

        /// <summary>The length along the wire from its start to the point of the wire nearest to p.</summary>
        public double GetLengthAtPoint(Vector3 p)
        {
            double run = 0, best = 0, d = double.MaxValue;
            foreach (Coedge c in Coedges)
            {
                double t = c.Edge.GetParameterAtPoint(p);
                double dist = c.Edge.GetPointAtParameter(t).Distance(p);
                if (dist < d) { d = dist; best = run + (c.Reversed ? c.Edge.Length - t : t); }
                run += c.Edge.Length;
            }
            return best;
        }

        private readonly Gfx _gfx = new Gfx();
        public Gfx GetGfx() => _gfx;
    }
}
