// Stand-in for the RobotStudio host: a body of a part, its faces and wires (local to the part).
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum BodyType { Solid, Sheet, Wire }

    public partial class Body : ProjectObject
    {
        public Body()
        {
            Faces = new ProjectObjectCollection<Face>(this);
            Wires = new ProjectObjectCollection<Wire>(this);
        }

        public BodyType BodyType { get; set; } = BodyType.Solid;
        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Gray;

        /// <summary>A faceted cone (eight sides) standing on the XY plane of the frame, its tip on the frame's Z axis.</summary>
        public static Body CreateSolidCone(Matrix4 origin, double radius, double height)
        {
            Body b = new Body();
            Vector3 tip = origin.MultiplyPoint(new Vector3(0, 0, height)), c = origin.Translation;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = Rim(origin, radius, i, 0), q = Rim(origin, radius, i + 1, 0);
                b.Faces.Add(new Face(new[] { p, q, tip }));
                b.Faces.Add(new Face(new[] { q, p, c }));
            }
            return b;
        }

        /// <summary>A faceted cylinder (eight sides) from the XY plane of the frame along its Z axis.</summary>
        public static Body CreateSolidCylinder(Matrix4 origin, double radius, double height)
        {
            Body b = new Body();
            Vector3 top = origin.MultiplyPoint(new Vector3(0, 0, height)), c = origin.Translation;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = Rim(origin, radius, i, 0), q = Rim(origin, radius, i + 1, 0), pt = Rim(origin, radius, i, height), qt = Rim(origin, radius, i + 1, height);
                b.Faces.Add(new Face(new[] { p, q, qt, pt }));
                b.Faces.Add(new Face(new[] { q, p, c }));
                b.Faces.Add(new Face(new[] { pt, qt, top }));
            }
            return b;
        }

        private static Vector3 Rim(Matrix4 origin, double radius, int i, double z) =>
            origin.MultiplyPoint(new Vector3(radius * System.Math.Cos(i * System.Math.PI / 4), radius * System.Math.Sin(i * System.Math.PI / 4), z));
        public ProjectObjectCollection<Face> Faces { get; }
        public ProjectObjectCollection<Wire> Wires { get; }

        /// <summary>The frame of the part that owns the body.</summary>
        public Transform Transform => (Parent as GraphicComponent)?.Transform ?? new Transform();

        /// <summary>A body with one wire of one straight edge from start to end.</summary>
        public static Body CreateLine(Vector3 start, Vector3 end)
        {
            Body b = new Body { BodyType = BodyType.Wire };
            b.Wires.Add(new Wire(new[] { new Coedge(new Edge(start, end), false) }));
            return b;
        }

        /// <summary>A body with one wire of straight edges through the points in turn.</summary>
        public static Body CreatePolyLine(Vector3[] points)
        {
            var coedges = new System.Collections.Generic.List<Coedge>();
            for (int i = 1; i < points.Length; i++)
                coedges.Add(new Coedge(new Edge(points[i - 1], points[i]), false));
            Body b = new Body { BodyType = BodyType.Wire };
            b.Wires.Add(new Wire(coedges));
            return b;
        }

        /// <summary>The arc from start through mid to end as one wire of straight chords (at most 5 degrees each).</summary>
        public static Body CreateArc(Vector3 start, Vector3 end, Vector3 mid)
        {
            double radius = 0; Vector3 center = new Vector3(), normal = new Vector3();
            if (!MathFunctions.ThreePointCircle(start, mid, end, ref radius, ref center, ref normal))
                throw new System.ArgumentException("The three points of an arc must not lie on a line.");
            Vector3 u = (start - center).Normalized(), v = normal.Cross(u);
            double Angle(Vector3 p) { double a = System.Math.Atan2((p - center).Dot(v), (p - center).Dot(u)); return a < 0 ? a + 2 * System.Math.PI : a; }
            double sweep = Angle(end);
            if (Angle(mid) > sweep) sweep -= 2 * System.Math.PI;
            int n = System.Math.Max(2, (int)System.Math.Ceiling(System.Math.Abs(sweep) / (System.Math.PI / 36)));
            var coedges = new System.Collections.Generic.List<Coedge>();
            Vertex prev = new Vertex(start);
            for (int i = 1; i <= n; i++)
            {
                double a = sweep * i / n;
                Vertex next = new Vertex(i == n ? end : center + u * (radius * System.Math.Cos(a)) + v * (radius * System.Math.Sin(a)));
                coedges.Add(new Coedge(new Edge(prev, next), false));
                prev = next;
            }
            Body b = new Body { BodyType = BodyType.Wire };
            b.Wires.Add(new Wire(coedges));
            return b;
        }

        /// <summary>A faceted sphere: the eight triangles of the octahedron inscribed in it.</summary>
        public static Body CreateSolidSphere(Vector3 center, double radius)
        {
            Vector3[] p = { Vector3.XVector, Vector3.YVector, -Vector3.XVector, -Vector3.YVector };
            Body b = new Body();
            for (int i = 0; i < 4; i++)
            {
                Vector3 a = center + p[i] * radius, c = center + p[(i + 1) % 4] * radius;
                b.Faces.Add(new Face(new[] { a, c, center + Vector3.ZVector * radius }));
                b.Faces.Add(new Face(new[] { c, a, center - Vector3.ZVector * radius }));
            }
            return b;
        }

        /// <summary>Joins wires whose ends meet (within 1e-6) into chains; one body with one wire per chain.</summary>
        public static Body[] JoinCurves(Wire[] wires)
        {
            var pending = new System.Collections.Generic.List<Coedge>();
            foreach (Wire w in wires) pending.AddRange(w.Coedges);
            var bodies = new System.Collections.Generic.List<Body>();
            while (pending.Count > 0)
            {
                var chain = new System.Collections.Generic.List<Coedge> { new Coedge(pending[0].Edge, pending[0].Reversed) };
                pending.RemoveAt(0);
                bool grown = true;
                while (grown)
                {
                    grown = false;
                    for (int i = 0; i < pending.Count && !grown; i++)
                    {
                        Coedge c = pending[i];
                        Vector3 s = c.StartVertex.Position, e = c.EndVertex.Position;
                        Vector3 chainEnd = chain[chain.Count - 1].EndVertex.Position, chainStart = chain[0].StartVertex.Position;
                        if (s.Distance(chainEnd) < 1e-6) chain.Add(new Coedge(c.Edge, c.Reversed));
                        else if (e.Distance(chainEnd) < 1e-6) chain.Add(new Coedge(c.Edge, !c.Reversed));
                        else if (e.Distance(chainStart) < 1e-6) chain.Insert(0, new Coedge(c.Edge, c.Reversed));
                        else if (s.Distance(chainStart) < 1e-6) chain.Insert(0, new Coedge(c.Edge, !c.Reversed));
                        else continue;
                        pending.RemoveAt(i);
                        grown = true;
                    }
                }
                Body b = new Body { BodyType = BodyType.Wire };
                b.Wires.Add(new Wire(chain));
                bodies.Add(b);
            }
            return bodies.ToArray();
        }

        /// <summary>A box with a corner at the origin of the frame and the given size along its axes: six faces (a solid has no wires).</summary>
        public static Body CreateSolidBox(Matrix4 origin, Vector3 size)
        {
            Vector3 P(double i, double j, double k) => origin.MultiplyPoint(new Vector3(i * size.x, j * size.y, k * size.z));
            Vector3[][] quads =
            {
                new[] { P(0,0,0), P(0,1,0), P(1,1,0), P(1,0,0) }, new[] { P(0,0,1), P(1,0,1), P(1,1,1), P(0,1,1) },
                new[] { P(0,0,0), P(1,0,0), P(1,0,1), P(0,0,1) }, new[] { P(0,1,0), P(0,1,1), P(1,1,1), P(1,1,0) },
                new[] { P(0,0,0), P(0,0,1), P(0,1,1), P(0,1,0) }, new[] { P(1,0,0), P(1,1,0), P(1,1,1), P(1,0,1) },
            };
            Body b = new Body();
            foreach (Vector3[] q in quads)
                b.Faces.Add(new Face(q));
            return b;
        }
    }
}
