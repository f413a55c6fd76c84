// Stand-in for the RobotStudio host: generates frames along the wires it is given.
using System.Collections.Generic;
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    /// <summary>
    /// The stated rule of this stand-in: the frames lie on the wires (global coordinates), at every vertex, or
    /// every ConstantDistance along the wires when ConstantLength is set (the end point always last); each frame's
    /// Y axis is the direction of travel, its Z axis is square to it and as near the global Z as it can be, X = Y x Z.
    /// The first point is a ProcessStart, the others ProcessVia (the edges are straight).
    /// </summary>
    public partial class PathGenerator
    {
        private readonly List<Wire> _wires = new List<Wire>();
        private readonly List<Matrix4> _matrices = new List<Matrix4>();
        private readonly List<RsPointType> _types = new List<RsPointType>();
        private bool _reversed;

        public double MaxRadius { get; set; }
        public double CordaFault { get; set; }
        public double MinDistance { get; set; }
        public bool ConstantLength { get; set; }
        public double ConstantDistance { get; set; }
        public bool UseReferenceSurface { get; set; }
        public bool Circular { get; set; }

        public bool IsEmpty => _wires.Count == 0;
        public bool IsClosed => _wires.Count == 1 && _wires[0].Closed;

        public void AddWire(Wire wire) { if (wire != null) _wires.Add(wire); }

        public void Reverse() { _reversed = !_reversed; }

        public void Clear() { _wires.Clear(); _matrices.Clear(); _types.Clear(); _reversed = false; }

        /// <summary>Removes the preview graphics (none are drawn by this stand-in).</summary>
        public void ClearPreview() { }

        private List<Vector3> Points()
        {
            List<Vector3> pts = new List<Vector3>();
            foreach (Wire w in _wires)
            {
                Matrix4 g = w.Body?.Transform.GlobalMatrix ?? (w.GetInternalParentOfType<GraphicComponent>()?.Transform.GlobalMatrix ?? Matrix4.Identity);
                foreach (Coedge c in w.Coedges)
                {
                    Vector3 p = g.MultiplyPoint(c.StartVertex.Position);
                    if (pts.Count == 0 || pts[pts.Count - 1].Distance(p) > MinDistance) pts.Add(p);
                }
                if (w.Coedges.Count > 0) pts.Add(g.MultiplyPoint(w.EndVertex.Position));
            }
            if (_reversed) pts.Reverse();
            if (!ConstantLength || ConstantDistance <= 0 || pts.Count < 2) return pts;
            List<Vector3> even = new List<Vector3> { pts[0] };
            double carry = 0;
            for (int i = 1; i < pts.Count; i++)
            {
                Vector3 a = pts[i - 1], d = pts[i] - a;
                double len = d.Length();
                for (double s = ConstantDistance - carry; s < len - 1e-12; s += ConstantDistance) even.Add(a + d * (s / len));
                carry = (carry + len) % ConstantDistance;
            }
            if (even[even.Count - 1].Distance(pts[pts.Count - 1]) > 1e-9) even.Add(pts[pts.Count - 1]);
            return even;
        }

        public void GenerateMatrices()
        {
            _matrices.Clear(); _types.Clear();
            List<Vector3> pts = Points();
            for (int i = 0; i < pts.Count; i++)
            {
                Vector3 dir = (i < pts.Count - 1 ? pts[i + 1] - pts[i] : pts[i] - pts[i - 1 < 0 ? 0 : i - 1]).Normalized();
                Vector3 z = Vector3.ZVector - dir * dir.Dot(Vector3.ZVector);
                if (z.Length() < 1e-9) z = Vector3.XVector - dir * dir.Dot(Vector3.XVector);
                z.Normalize();
                _matrices.Add(new Matrix4(dir.Cross(z), dir, z, pts[i]));
                _types.Add(i == 0 ? RsPointType.ProcessStart : RsPointType.ProcessVia);
            }
        }

        public List<Matrix4> GetMatrices() => new List<Matrix4>(_matrices);
        public List<RsPointType> GetMatrixTypeInPath() => new List<RsPointType>(_types);
    }
}
