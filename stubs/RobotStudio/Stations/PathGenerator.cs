// Stand-in for the RobotStudio host: generates frames along the wires and edges it is given.
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    /// <summary>
    /// The stated rule of this stand-in: the path is a chain of coedges (a whole wire, or the edge of a wire or face
    /// nearest to a picked point; with extendPath also the rest of its wire or loop after it). An edge added to a path
    /// runs backwards when its end, not its start, meets the path's end. The frames lie on the path (global
    /// coordinates), at every vertex, or every ConstantDistance along it when ConstantLength is set (the end point
    /// always last), less StartOffsetLength at the start and EndOffsetLength at the end; each frame's Y axis is the
    /// direction of travel, its Z axis is square to it and as near the global Z as it can be, X = Y x Z.
    /// Every point is a ProcessVia (LINEAR: the edges are straight). A whole wire added gives its frames at once (the
    /// markup tool's templates read them without generating them); an edge added waits for GenerateMatrices.
    /// UpdateGraphics draws the path as a cable in the active view; Preview draws the edge a pick there would add.
    /// </summary>
    public partial class PathGenerator
    {
        private sealed class PathEdge
        {
            public Coedge Coedge; public ProjectObject Owner; public bool Backwards;
            public Matrix4 ToGlobal => GlobalOf(Owner);
            public Vector3 Start => ToGlobal.MultiplyPoint(Backwards ? Coedge.EndVertex.Position : Coedge.StartVertex.Position);
            public Vector3 End => ToGlobal.MultiplyPoint(Backwards ? Coedge.StartVertex.Position : Coedge.EndVertex.Position);
        }

        private readonly List<PathEdge> _path = new List<PathEdge>();
        private readonly List<Matrix4> _matrices = new List<Matrix4>();
        private readonly List<RsPointType> _types = new List<RsPointType>();
        private bool _reversed;
        private double _startOffset, _endOffset;
        private TemporaryGraphic _pathGraphic, _previewGraphic;

        public double MaxRadius { get; set; }
        public double CordaFault { get; set; }
        public double MinDistance { get; set; }
        public bool ConstantLength { get; set; }
        public double ConstantDistance { get; set; }
        public bool UseReferenceSurface { get; set; }
        public bool Circular { get; set; }

        public bool IsEmpty => _path.Count == 0;
        public bool IsClosed => _path.Count > 0 && _path[0].Start.Distance(_path[_path.Count - 1].End) < 1e-9;

        private static Matrix4 GlobalOf(ProjectObject o) => o?.GetInternalParentOfType<GraphicComponent>()?.Transform.GlobalMatrix ?? Matrix4.Identity;

        public void AddWire(Wire wire)
        {
            if (wire == null) return;
            foreach (Coedge c in wire.Coedges) _path.Add(new PathEdge { Coedge = c, Owner = wire });
            GenerateMatrices();
        }

        /// <summary>The coedges of the path in order.</summary>
        public IEnumerable<Coedge> GetCoedges() => _path.Select(e => e.Coedge).ToList();

        public Coedge[] AddWireEdge(Wire wire, Vector3 pickedPosition, bool extendPath) => wire == null ? null : AddNearest(wire.Coedges, wire, pickedPosition, extendPath);

        public Coedge[] AddFaceEdge(Face face, Vector3 pickedPosition, bool extendPath) => face == null ? null : AddNearest(face.Loops[0].Coedges, face, pickedPosition, extendPath);

        /// <summary>Adds the coedge nearest to the picked (global) point, and with extendPath the rest of the chain after it;
        /// null when it is already in the path.</summary>
        private Coedge[] AddNearest(List<Coedge> chain, ProjectObject owner, Vector3 pickedPosition, bool extendPath)
        {
            Coedge nearest = Nearest(chain, GlobalOf(owner), pickedPosition);
            if (nearest == null || _path.Any(e => e.Coedge == nearest)) return null;
            List<Coedge> added = new List<Coedge>();
            for (int i = chain.IndexOf(nearest); i < (extendPath ? chain.Count : chain.IndexOf(nearest) + 1); i++)
            {
                if (_path.Any(e => e.Coedge == chain[i])) break;
                PathEdge pe = new PathEdge { Coedge = chain[i], Owner = owner };
                if (_path.Count > 0)
                {
                    Vector3 end = _path[_path.Count - 1].End;
                    pe.Backwards = pe.End.Distance(end) < pe.Start.Distance(end);
                }
                _path.Add(pe);
                added.Add(chain[i]);
            }
            return added.ToArray();
        }

        private static Coedge Nearest(List<Coedge> chain, Matrix4 g, Vector3 globalPoint)
        {
            Vector3 p = g.Inverse().MultiplyPoint(globalPoint);
            return chain.OrderBy(c => c.Edge.GetClosestPoint(p).Distance(p)).FirstOrDefault();
        }

        public void RemoveLast() { if (_path.Count > 0) _path.RemoveAt(_path.Count - 1); StartOffsetLength = _startOffset; EndOffsetLength = _endOffset; }

        /// <summary>Trimmed off the start of the path, within 0 and the length of its first edge.</summary>
        public double StartOffsetLength
        {
            get { return _startOffset; }
            set { _startOffset = _path.Count == 0 ? 0 : System.Math.Max(0, System.Math.Min(value, _path[0].Coedge.Edge.Length)); }
        }

        /// <summary>Trimmed off the end of the path, within 0 and the length of its last edge.</summary>
        public double EndOffsetLength
        {
            get { return _endOffset; }
            set { _endOffset = _path.Count == 0 ? 0 : System.Math.Max(0, System.Math.Min(value, _path[_path.Count - 1].Coedge.Edge.Length)); }
        }

        /// <summary>The start offset becomes the distance from the path's start to the point of its first edge nearest to point.</summary>
        public void SetStartOffsetPoint(Vector3 point) { if (_path.Count > 0) StartOffsetLength = AlongEdge(_path[0], point); }

        /// <summary>The end offset becomes the distance from the point of the last edge nearest to point to the path's end.</summary>
        public void SetEndOffsetPoint(Vector3 point) { if (_path.Count > 0) { PathEdge e = _path[_path.Count - 1]; EndOffsetLength = e.Coedge.Edge.Length - AlongEdge(e, point); } }

        private static double AlongEdge(PathEdge e, Vector3 globalPoint)
        {
            bool backwards = e.Backwards != e.Coedge.Reversed;
            double t = e.Coedge.Edge.GetParameterAtPoint(e.ToGlobal.Inverse().MultiplyPoint(globalPoint));
            return backwards ? e.Coedge.Edge.Length - t : t;
        }

        public void Reverse() { _reversed = !_reversed; }

        public void Clear() { _path.Clear(); _matrices.Clear(); _types.Clear(); _reversed = false; _startOffset = _endOffset = 0; UpdateGraphics(); }

        /// <summary>Draws the edge of the face that a pick at the point would add.</summary>
        public void Preview(Face face, Vector3 pickedPosition) => DrawPreview(face?.Loops[0].Coedges, GlobalOf(face), pickedPosition);

        /// <summary>Draws the edge of the wire that a pick at the point would add.</summary>
        public void Preview(Wire wire, Vector3 pickedPosition) => DrawPreview(wire?.Coedges, GlobalOf(wire), pickedPosition);

        private void DrawPreview(List<Coedge> chain, Matrix4 g, Vector3 pickedPosition)
        {
            ClearPreview();
            Coedge c = chain == null ? null : Nearest(chain, g, pickedPosition);
            if (c != null)
                _previewGraphic = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawLine(g.MultiplyPoint(c.StartVertex.Position), g.MultiplyPoint(c.EndVertex.Position), 3, System.Drawing.Color.Orange);
        }

        /// <summary>Removes the preview drawn by Preview.</summary>
        public void ClearPreview() { _previewGraphic?.Delete(); _previewGraphic = null; }

        /// <summary>Redraws the path (with its offsets) as a cable in the active view.</summary>
        public void UpdateGraphics()
        {
            _pathGraphic?.Delete(); _pathGraphic = null;
            List<Vector3> pts = Points();
            if (pts.Count > 1)
                _pathGraphic = GraphicControl.ActiveGraphicControl.TemporaryGraphics.DrawCable(new Matrix4(pts[0]), 0.001, pts.ToArray(), System.Drawing.Color.Yellow);
        }

        private List<Vector3> Points()
        {
            List<Vector3> pts = new List<Vector3>();
            foreach (PathEdge e in _path)
                foreach (Vector3 p in new[] { e.Start, e.End })
                    if (pts.Count == 0 || pts[pts.Count - 1].Distance(p) > MinDistance) pts.Add(p);
            if (pts.Count > 1) { pts = Trim(pts, _startOffset); pts.Reverse(); pts = Trim(pts, _endOffset); pts.Reverse(); }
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

        /// <summary>The polyline less the given length at its start.</summary>
        private static List<Vector3> Trim(List<Vector3> pts, double length)
        {
            while (length > 1e-12 && pts.Count > 1)
            {
                double seg = pts[0].Distance(pts[1]);
                if (seg > length) { pts[0] = pts[0] + (pts[1] - pts[0]) * (length / seg); break; }
                pts.RemoveAt(0); length -= seg;
            }
            return pts;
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
                _types.Add(RsPointType.ProcessVia);
            }
        }

        public List<Matrix4> GetMatrices() => new List<Matrix4>(_matrices);
        public List<RsPointType> GetMatrixTypeInPath() => new List<RsPointType>(_types);
    }
}
