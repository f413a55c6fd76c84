// Stand-in for the RobotStudio host: a flat face of a body (a convex polygon, local to the body).
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class Face : ProjectObject
    {
        public Face(IEnumerable<Vector3> corners)
        {
            Corners = corners.ToList();
            Normal = (Corners[1] - Corners[0]).Cross(Corners[2] - Corners[0]).Normalized();
        }

        public List<Vector3> Corners { get; }
        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Gray;
        public Vector3 Normal { get; }
        public Body Body => Parent as Body;

        private List<Loop> _loops;
        /// <summary>The boundary of the polygon: one loop along its corners.</summary>
        public List<Loop> Loops => _loops ?? (_loops = new List<Loop> { new Loop(Corners, this) });

        private readonly Gfx _gfx = new Gfx();
        public Gfx GetGfx() => _gfx;
        public bool Visible { get; set; } = true;

        /// <summary>The corner nearest to the local point, as a vertex.</summary>
        public Vertex FindClosestVertex(Vector3 p) => new Vertex(Corners.OrderBy(c => c.Distance(p)).First());

        private Matrix4 ToGlobal => Body?.Transform.GlobalMatrix ?? Matrix4.Identity;

        /// <summary>True when the local point lies in the polygon (on its plane).</summary>
        public bool Contains(Vector3 p)
        {
            for (int i = 0; i < Corners.Count; i++)
            {
                Vector3 a = Corners[i], b = Corners[(i + 1) % Corners.Count];
                if ((b - a).Cross(p - a).Dot(Normal) < -1e-9) return false;
            }
            return true;
        }

        /// <summary>The point of the face nearest to the local point p.</summary>
        public Vector3 GetClosestPoint(Vector3 p)
        {
            Vector3 q = p - Normal * (p - Corners[0]).Dot(Normal);
            if (Contains(q)) return q;
            Vector3 best = Corners[0]; double d = double.MaxValue;
            for (int i = 0; i < Corners.Count; i++)
            {
                Vector3 c = new Edge(Corners[i], Corners[(i + 1) % Corners.Count]).GetClosestPoint(q);
                if (c.Distance(q) < d) { d = c.Distance(q); best = c; }
            }
            return best;
        }

        /// <summary>The nearest point of the face to the global point and the face normal there (global).</summary>
        public bool GetNormalToSurface(Vector3 point, ref Vector3 hitPoint, ref Vector3 normal)
        {
            Matrix4 g = ToGlobal;
            hitPoint = g.MultiplyPoint(GetClosestPoint(g.Inverse().MultiplyPoint(point)));
            normal = g.MultiplyVector(Normal);
            return true;
        }

        /// <summary>Where the global ray start + s*dir (s >= 0) meets the face.</summary>
        public bool IntersectRay(Vector3 start, Vector3 dir, ref Vector3 hit)
        {
            Matrix4 inv = ToGlobal.Inverse();
            Vector3 s = inv.MultiplyPoint(start), d = inv.MultiplyVector(dir);
            double den = d.Dot(Normal);
            if (System.Math.Abs(den) < 1e-12) return false;
            double k = (Corners[0] - s).Dot(Normal) / den;
            if (k < 0) return false;
            Vector3 p = s + d * k;
            if (!Contains(p)) return false;
            hit = ToGlobal.MultiplyPoint(p);
            return true;
        }
    }
}
