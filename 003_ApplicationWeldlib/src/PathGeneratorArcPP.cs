/*
 * Builds an ordered chain of wire edges into a robot path and turns it into target frames.
 * AddWireEdge finds the connected coedges of a wire. Each one is oriented as a PathSegment so its
 * start meets the previous end within MaxGap, drawn, and appended to _pathSegments.
 * GenerateMatrices then samples the chain, either one point per segment or chord-tolerance facets
 * thinned by ReducePoints, and applies the start and end offsets (trimming, or overlapping past
 * the seam of a closed chain). It builds one frame per kept point from its tangent and a surface
 * normal into _matrixList and _matrixTypeList. UpdateGraphics reruns that generation and redraws
 * the markers, and the tolerances are read from and written back to the RobotStudio options store.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;

using DRAVEVIO.Robotics.RobotStudioArc.Common;

using global::RobotStudio.API;
using global::RobotStudio.API.Internal;
using Matrix4 = DRAVEVIO.Robotics.Math.Matrix4;
using Vector3 = DRAVEVIO.Robotics.Math.Vector3;
using CoedgeApi = global::RobotStudio.API.Internal.ApiServices.Geometry.Coedge;


namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    /// <summary>
    /// Holds the path being built plus its preview graphics; the order of _pathSegments is the
    /// travel order, and FirstSegment, LastSegment, both offsets and IsClosed are all read from its
    /// two ends.
    /// </summary>
    public class PathGeneratorArcPP
    {
        #region Public Methods

        /// <summary>
        /// Cosine threshold used by ValidCircle: when the angle between start→via and start→end has
        /// a cosine above this, the via point is treated as lying on the chord line.
        /// </summary>
        private const double ARCCOS_ONEDEGREE_LIMIT = 0.9999;
        /// <summary>
        /// Loads the persisted tolerances before anything reads them; these overwrite the field
        /// initializers, so _cordaFault starts at the option value or 0.005, not at 0.0001.
        /// ConstantLength then selects one-sample-per-segment generation.
        /// </summary>
        public PathGeneratorArcPP()
        {
            GetOptions();
            ConstantLength = true;
        }
        /// <summary>
        /// Surface whose normal orients the generated frames; unless UseReferenceSurface is true,
        /// GenerateMatrices overwrites it with each point's own face, so a value set here only
        /// survives generation when that flag is set.
        /// </summary>
        public Face ReferenceSurface { get; set; }

        /// <summary>
        /// Largest distance between two end points that still counts as connected; every adjacency
        /// test compares against it with a strict less-than. It is only loaded from options here.
        /// </summary>
        public double MaxGap { get; private set; }

        double _maxRadius;

        /// <summary>
        /// Minimum spacing between consecutive generated frames when ConstantLength is false; the
        /// first and last frames bypass it.
        /// </summary>
        public double MinDistance
        {
            get { return _minDist; }
            set
            {
                // Values at or below 0.0001 are raised to 0.0001, e.g. setting 0 stores 0.0001,
                // and the stored value is what gets persisted.
                _minDist = (value > 0.0001) ? value : 0.0001; 
                Options.SetValue("RobotStudio", "Geometry.AutoPath.MinDist", _minDist);
            }
        }

        /// <summary>
        /// Floored at 0.0001 and persisted under its own option key, in the same way as
        /// MinDistance.
        /// </summary>
        public double ConstantDistance
        {
            get { return _constantDist; }
            set
            {
                _constantDist = (value > 0.0001) ? value : 0.0001;
                Options.SetValue("RobotStudio", "Geometry.AutoPath.ConstantDist", _constantDist);
            }
        }
        /// <summary>
        /// Largest circle radius OptimizeMidpointOnCircle accepts when fitting an arc; stored
        /// without any clamping and persisted.
        /// </summary>
        public double MaxRadius
        {
            get { return _maxRadius; }
            set
            {
                _maxRadius = value;
                Options.SetValue("RobotStudio", "Geometry.AutoPath.MaxRadius", _maxRadius);
            }
        }

        /// <summary>
        /// Offsets in length units: a positive value trims the path inward on its first or last
        /// segment, a negative value extends it past the seam of a closed chain (see
        /// GetPathSegmentsForMatrixCalculation).
        /// </summary>
        double _startOffsetLength = 0.0;
        double _endOffsetLength = 0.0;

        /// <summary>
        /// Setting a value within 1e-10 of the current one returns early, so repeated identical
        /// sets do not redraw. Every accepted change ends in UpdateGraphics, which regenerates all
        /// frames.
        /// </summary>
        public double StartOffsetLength
        {
            get { return _startOffsetLength; }
            set
            {
                if (System.Math.Abs(_startOffsetLength - value) < 1e-10)
                    return;
                // Clamping: an empty path forces 0; a negative value is kept only on a closed
                // chain and limited to minus the last segment's length, because the overlap is
                // taken from that segment, otherwise it becomes 0; a positive value is capped at
                // the first segment's length, e.g. a 0.05 first edge turns 0.08 into 0.05.
                _startOffsetLength = value;
                if (FirstSegment == null)
                    _startOffsetLength = 0;
                else if (_startOffsetLength < 0)
                {
                    if (IsClosed)
                    {
                        if (_startOffsetLength < -LastSegment.Edge.Length)
                            _startOffsetLength = -LastSegment.Edge.Length;
                    }
                    else
                        _startOffsetLength = 0;
                }
                else if (_startOffsetLength > FirstSegment.Edge.Length)
                    _startOffsetLength = FirstSegment.Edge.Length;

                UpdateGraphics();
            }
        }
        /// <summary>
        /// Mirror of StartOffsetLength for the path end, also ignoring changes under 1e-10 and
        /// redrawing on every accepted change.
        /// </summary>
        public double EndOffsetLength
        {
            get { return _endOffsetLength; }
            set
            {
                if (System.Math.Abs(_endOffsetLength - value) < 1e-10)
                    return;
                // A negative overlap is taken from the first segment and limited to its length; a
                // positive trim is capped at the last segment's length. Example: on an open path,
                // setting -0.01 stores 0.
                _endOffsetLength = value;
                if (LastSegment == null)
                    _endOffsetLength = 0;
                else if (_endOffsetLength < 0)
                {
                    if (IsClosed)
                    {
                        if (_endOffsetLength < -FirstSegment.Edge.Length)
                            _endOffsetLength = -FirstSegment.Edge.Length;
                    }
                    else
                        _endOffsetLength = 0;
                }
                else if (_endOffsetLength > LastSegment.Edge.Length)
                    _endOffsetLength = LastSegment.Edge.Length;
                UpdateGraphics();
            }
        }

        /// <summary>
        /// Closed when the first segment's start and the last segment's end are closer than MaxGap;
        /// a single segment whose two ends meet also counts, and an empty path is open.
        /// </summary>
        public bool IsClosed
        {
            get { return _pathSegments.Count > 0 && IsWithinMaxGapRange(FirstSegment.GlobalNominalStartPoint, LastSegment.GlobalNominalEndPoint); }
        }
        /// <summary>
        /// Chord deviation used for faceting, for the reduction tolerance (a quarter of it) and for
        /// circle fitting.
        /// </summary>
        double _cordaFault = 0.0001;
        public double CordaFault
        {
            get { return _cordaFault; }
            set
            {
                // Floored at 1e-5, e.g. setting 0 stores 1e-5, then persisted under the option key
                // shown.
                _cordaFault = (value > 1e-5) ? value : 1e-5;
                Options.SetValue("RobotStudio", "Geometry.AutoPath.ChoordDev", _cordaFault);
            }
        }

        /// <summary>
        /// True selects CreateConstantDistPointsTangents and also disables the MinDistance filter
        /// in GenerateMatrices; false selects facet-and-reduce sampling.
        /// </summary>
        public bool ConstantLength { get; set; }

        public bool IsEmpty { get { return _pathSegments.Count == 0; } }

        /// <summary>
        /// When true, GenerateMatrices keeps ReferenceSurface for every point instead of replacing
        /// it with each point's face.
        /// </summary>
        public bool UseReferenceSurface { get; set; }

        /// <summary>
        /// Both ends are null on an empty path, so callers that dereference them need a non-empty
        /// path.
        /// </summary>
        public PathSegment FirstSegment { get { return _pathSegments.FirstOrDefault(); } }
        public PathSegment LastSegment { get { return _pathSegments.LastOrDefault(); } }

        /// <summary>
        /// Each value falls back to a default when the option is missing or not a double: MaxGap
        /// 0.0001, MaxRadius 100, chord deviation 0.005, MinDist 0.003, ConstantDist 0.01. They are
        /// written straight to the fields, bypassing the setters' floors and write-back.
        /// </summary>
        private void GetOptions()
        {
            object val = Options.GetValue("RobotStudio", "Geometry.AutoPath.MaxGap");
            MaxGap = val is double ? (double)val : 0.0001;

            val = Options.GetValue("RobotStudio", "Geometry.AutoPath.MaxRadius");
            _maxRadius = val is double ? (double)val : 100.0;

            val = Options.GetValue("RobotStudio", "Geometry.AutoPath.ChoordDev");
            _cordaFault = val is double ? (double)val : 0.005;

            val = Options.GetValue("RobotStudio", "Geometry.AutoPath.MinDist");
            _minDist = val is double ? (double)val : 0.003;

            val = Options.GetValue("RobotStudio", "Geometry.AutoPath.ConstantDist");
            _constantDist = val is double ? (double)val : 0.01;
        }

        /// <summary>
        /// Classifies the wire's edge graph as cyclic, linear (a simple chain) or neither. The
        /// caller disposes the result, which releases its graph.
        /// </summary>
        private WireData GetWireData(Wire w)
        {
            WireData wd;
            if (!_wireDatas.TryGetValue(w, out wd))
            {
                wd = new WireData();
                wd.Graph = new EdgeGraph(w.GetEdges());
                wd.IsCyclic = wd.Graph.IsCycle;
                wd.IsLinear = wd.Graph.IsLinear;

                // For a chain, FirstEdge becomes the coedge of the edge at the first leaf vertex.
                if (wd.IsLinear)
                {
                    Vertex[] vertices = wd.Graph.GetLeaves();
                    Edge[] edges = vertices.Length > 0 ? vertices[0].GetEdges() : null;
                    if (edges != null && edges.Length > 0)
                    {
                        Edge edge = edges[0];
                        // Single throws unless exactly one coedge of the wire uses that edge.
                        wd.FirstEdge = w.Coedges.Single(c => c.Edge == edge);
                    }
                }
            }
            return wd;
        }
        /// <summary>
        /// Same classification as GetWireData, but FirstEdge is taken at the last leaf vertex, the
        /// chain's other end; GetEndSegment relies on that.
        /// </summary>
        private WireData GetLastWireData(Wire w)
        {
            WireData wd;
            if (!_wireDatas.TryGetValue(w, out wd))
            {
                wd = new WireData();
                wd.Graph = new EdgeGraph(w.GetEdges());
                wd.IsCyclic = wd.Graph.IsCycle;
                wd.IsLinear = wd.Graph.IsLinear;

                if (wd.IsLinear)
                {
                    Vertex[] vertices = wd.Graph.GetLeaves();
                    Edge[] edges = vertices.Length > 0 ? vertices[vertices.Length - 1].GetEdges() : null;
                    if (edges != null && edges.Length > 0)
                    {
                        Edge edge = edges[0];
                        wd.FirstEdge = w.Coedges.Single(c => c.Edge == edge);
                    }
                }
            }
            return wd;
        }

        /// <summary>
        /// Returns the coedges of the wire to append, or null when the wire cannot join the path.
        /// The route is searched from the path's last segment to the wire's first coedge, falls
        /// back to endSegment, and ExtendPath then appends the rest of the wire.
        /// </summary>
        private Coedge[] GetWireCoedges(Wire wire, PathSegment endSegment, string wirePrefix)
        {
            PathSegment ps = new PathSegment(this, wire, wirePrefix);
            if (ps.Coedge == null || ps.Edge == null)
                return null;

            using (WireData wd = GetWireData(wire))
            {
                // A branching wire (neither linear nor cyclic) can only contribute its first
                // coedge, and only if that coedge touches a path end.
                if (!wd.IsLinear && !wd.IsCyclic)
                {
                    if (IsWithinMaxGapRange(ps))
                        return new Coedge[] { ps.Coedge };
                    return null;
                }
                // With an empty path there is nothing to connect to, so a chain starts at its leaf
                // edge; from a middle edge ExtendPath would walk in one direction only and leave
                // the other side out.
                if (_pathSegments.Count == 0 && wd.IsLinear) // correct edge
                {
                    ps = new PathSegment(this, wd.FirstEdge, wire, wirePrefix);
                }
            }

            // Returns null when the first coedge is already in the path or no route to it exists,
            // which triggers the endSegment fallback.
            Coedge[] coedges = GetPathToSegment(ps, wirePrefix);
            if (coedges == null && endSegment != null)
            {
                coedges = GetPathToSegment(endSegment, wirePrefix);
            }
            if (coedges != null)
                coedges = ExtendPath(coedges);
            return coedges;
        }
        /// <summary>
        /// Linear scan; the route and extension walks use it to stop before reusing coedges already
        /// in the path.
        /// </summary>
        private bool ContainsEdge(Coedge coedge)
        {
            return _pathSegments.Select(s => s.Coedge).Contains(coedge);
        }
        public IEnumerable<Coedge> GetCoedges()
        {
            return _pathSegments.Select(s => s.Coedge);
        }
        /// <summary>
        /// Rebuilds the visuals from the current state: previews and markers are removed, and
        /// frames are regenerated with GenerateMatrices. One PointData arrow is drawn per frame,
        /// and a circle marker is placed at the first and the last frame.
        /// </summary>
        public void UpdateGraphics()
        {
            ClearPreview();

            if (_startMarker != null)
            {
                _startMarker.Delete();
                _startMarker = null;
            }
            if (_endMarker != null)
            {
                _endMarker.Delete();
                _endMarker = null;
            }

            // Every segment drawing is cleared, but only segments whose WirePrefix contains "join"
            // (any case) are redrawn here, in GreenYellow.
            foreach (PathSegment pathSegment in _pathSegments)
            {
                pathSegment.Clear();

                if (pathSegment.WirePrefix.IndexOf("join", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    pathSegment.Draw(Color.GreenYellow);
                }
            }

            foreach (PointData pd in _points)
                pd.Clear();
            _points.Clear();

            // Must run before the PointData loop, since GetMatrices returns the dictionary this
            // call refills.
            GenerateMatrices();
            foreach (Matrix4 m in GetMatrices().Keys)
                _points.Add(new PointData(m, false));

            if (_matrixList.Count > 0)
            {
                // Marker size is a third of the current frame size option, 0.1 when unset; e.g. a
                // frame size of 0.09 gives 0.03.
                double size = Options.GetValue("RobotStudio", "Graphics.FrameSize.Current") as double? ?? 0.1;
                size /= 3.0;

                // Its columns are the new axes: x takes the frame's z, y its x and z its y, so the
                // circle is drawn in a plane turned relative to the target frame.
                Matrix4 rot = new Matrix4(new Vector3(0, 0, 1), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 0));

                TemporaryGraphicCollection coll = ProcessPacHelper.GetTemporaryGraphicCollection(false);

                Color c = Color.FromArgb(100, 80, 80, 255);
                _startMarker = coll.DrawSurfaceCircle(_matrixList.First().Key * rot, size, c);
                _endMarker = coll.DrawSurfaceCircle(_matrixList.Last().Key * rot, size, c);
            }

        }

        /// <summary>
        /// Full reset of graphics, segments and both offsets. The offsets are written to the fields
        /// directly, so no clamping or redraw runs, and _matrixList keeps its frames until the next
        /// GenerateMatrices.
        /// </summary>
        public void Clear()
        {
            ClearPreview();

            foreach (PathSegment ps in _pathSegments)
                ps.Clear();
            foreach (PointData pd in _points)
                pd.Clear();
            _points.Clear();

            _pathSegments.Clear();

            _endOffsetLength = 0;
            _startOffsetLength = 0;

            if (_startMarker != null)
            {
                _startMarker.Delete();
                _startMarker = null;
            }
            if (_endMarker != null)
            {
                _endMarker.Delete();
                _endMarker = null;
            }
        }

        /// <summary>
        /// Returns the first segment in path order whose edge passes through the world point, or
        /// null when none does.
        /// </summary>
        private PathSegment GetPathSegment(Vector3 point)
        {
            foreach (PathSegment ps in _pathSegments)
            {
                if (ps.IsGlobalPointOnEdge(point))
                    return ps;
            }
            return null;
        }
        /// <summary>
        /// Reverses the travel order and flips each segment's direction so the ends still meet.
        /// Drawings are cleared but not redrawn, and the offsets keep their values, so the trims
        /// now act on the opposite geometric ends.
        /// </summary>
        public void Reverse()
        {
            _pathSegments.Reverse();
            foreach (PathSegment ps in _pathSegments)
            {
                ps.Clear();
                ps.Reverse();
            }
        }
        /// <summary>
        /// Requires a non-empty path, since RemoveAt(-1) throws. Negative overlaps are dropped
        /// because the shortened chain may no longer be closed.
        /// </summary>
        public void RemoveLast()
        {
            PathSegment lastSegment = LastSegment;
            _pathSegments.RemoveAt(_pathSegments.Count - 1);
            lastSegment.Clear();
            EnsurePositiveOffsets();
        }

        public void RemoveFirst()
        {
            PathSegment firstSegment = FirstSegment;
            _pathSegments.RemoveAt(0);
            firstSegment.Clear();
            EnsurePositiveOffsets();
        }

        /// <summary>
        /// Removes the preview point, the preview segments and the face highlight that was applied
        /// through the HighlightColour render state.
        /// </summary>
        public void ClearPreview()
        {
            if (_previewPoint != null)
                _previewPoint.Clear();

            foreach (PathSegment ps in _pathSegmentsPreview)
                ps.Clear();
            _pathSegmentsPreview.Clear();

            if (_previewFaceHilight != null)
            {
                _previewFaceHilight.GetGfx().RemoveRenderState(GfxRenderStateUsage.HighlightColour, 0);
                _previewFaceHilight = null;
            }
        }

        /// <summary>
        /// Null when the segment's coedge is already in the path. A segment that touches the path
        /// end is taken alone; otherwise a route through the wire from the path's last coedge is
        /// searched.
        /// </summary>
        private Coedge[] GetPathToSegment(PathSegment ps, string wirePrefix)
        {
            if (ContainsEdge(ps.Coedge))
                return null;

            if (IsWithinMaxGapRange(ps))
                return new Coedge[] { ps.Coedge };
            else
                return GetPathToEdge(ps.Coedge, ps.wire, wirePrefix);
        }

        /// <summary>
        /// Precondition: a non-empty path. Starts a walk from each neighbour of the last path
        /// coedge and returns the route with the smaller summed edge length, with ties going to the
        /// Next direction; e.g. a Next route 0.3 long against a Previous route 0.2 long returns
        /// Previous.
        /// </summary>
        private Coedge[] GetPathToEdge(Coedge toEdge, Wire wire, string wirePrefix)
        {
            if (_pathSegments.Count == 0)
                return null; // Not legal state, make compiler happy

            Coedge fromEdge = _pathSegments[_pathSegments.Count - 1].Coedge;
            Coedge[] next = GetPathToEdge(CoedgeApi.Next(fromEdge), toEdge, wire, wirePrefix);
            Coedge[] prev = GetPathToEdge(CoedgeApi.Previous(fromEdge), toEdge, wire, wirePrefix);

            if (next == null)
                return prev;

            if (prev == null)
                return next;

            if (next.Sum(c => c.Edge.Length) > prev.Sum(c => c.Edge.Length))
                return prev;
            return next;
        }

        /// <summary>
        /// Walks from fromEdge to toEdge, preferring Next and turning to Previous when Next is
        /// missing, already in the path or already walked. It returns null at a dead end. fromEdge
        /// must itself touch the path end within MaxGap, and the result runs from fromEdge to
        /// toEdge inclusive.
        /// </summary>
        private Coedge[] GetPathToEdge(Coedge fromEdge, Coedge toEdge, Wire wire, string wirePrefix)
        {
            List<Coedge> wireEdges = new List<Coedge>();

            Coedge coedge = fromEdge;
            if (coedge == null || wireEdges.Contains(coedge))
                return null;
            PathSegment ps = new PathSegment(this, fromEdge, wire, wirePrefix);
            if (!IsWithinMaxGapRange(ps))
                return null;
            wireEdges.Add(coedge);
            while (coedge != toEdge)
            {
                Coedge tempCoedge = CoedgeApi.Next(coedge);
                if (tempCoedge == null || ContainsEdge(tempCoedge) || wireEdges.Contains(tempCoedge))
                {
                    tempCoedge = CoedgeApi.Previous(coedge);
                    if (tempCoedge == null || wireEdges.Contains(tempCoedge))
                        return null;
                }
                coedge = tempCoedge;
                wireEdges.Add(coedge);
            }

            return wireEdges.ToArray();
        }
        /// <summary>
        /// Keeps walking from the last coedge with the same Next-then-Previous rule until both
        /// neighbours are missing, in the path or already listed, appending the rest of the wire in
        /// that direction; null input gives null.
        /// </summary>
        private Coedge[] ExtendPath(Coedge[] initialCoedges)
        {
            if (initialCoedges == null)
                return null;

            List<Coedge> wireEdges = new List<Coedge>(initialCoedges);

            Coedge coedge = wireEdges.Last();
            while (true)
            {
                Coedge next = coedge.Next;
                if (next == null || ContainsEdge(next) || wireEdges.Contains(next))
                {
                    next = CoedgeApi.Previous(coedge);
                    if (next == null || ContainsEdge(next) || wireEdges.Contains(next))
                        break;
                }
                coedge = next;
                wireEdges.Add(coedge);
            }
            return wireEdges.ToArray();
        }

        /// <summary>
        /// Clears any earlier preview, then shows a preview marker only when the point lies on the
        /// first segment (start) or the last segment (end); otherwise it returns false.
        /// </summary>
        public bool PreviewStartEnd(Vector3 point, bool start)
        {
            if (_previewPoint != null)
                _previewPoint.Clear();

            PathSegment ps = GetPathSegment(point);
            if (ps == null)
                return false;
            if (start && ps != FirstSegment)
                return false;
            if (!start && ps != LastSegment)
                return false;
            _previewPoint = new PointData(point, ps, null);
            return true;
        }

        /// <summary>
        /// Turns a picked world point into a start trim; points off the first segment are ignored.
        /// </summary>
        public void SetStartOffsetPoint(Vector3 point)
        {
            if (_previewPoint != null)
                _previewPoint.Clear();

            PathSegment ps = GetPathSegment(point);
            if (ps == null || ps != FirstSegment)
                return;

            // The point is mapped into body-local space, projected to an edge parameter and
            // converted to length from the edge start. A reversed segment is traversed from the
            // edge end, so the trim becomes Length minus that, e.g. 0.1 edge, point 0.03 from its
            // start, reversed → 0.07; the setter then clamps and redraws.
            Matrix4 inv = ps.Edge.Body.Transform.GlobalMatrix.Inverse();
            Vector3 p = inv.MultiplyPoint(point);
            double par = ps.Edge.GetParameterAtPoint(p);
            double length = ps.Edge.GetLengthAtParameter(par);
            StartOffsetLength = ps.Reversed ? ps.Edge.Length - length : length;
        }
        /// <summary>
        /// Same conversion for the end trim, measured back from the traversal end, and ignored for
        /// points off the last segment.
        /// </summary>
        public void SetEndOffsetPoint(Vector3 point)
        {
            if (_previewPoint != null)
                _previewPoint.Clear();

            PathSegment ps = GetPathSegment(point);
            if (ps == null || ps != LastSegment)
                return;

            Matrix4 inv = ps.Edge.Body.Transform.GlobalMatrix.Inverse();
            Vector3 p = inv.MultiplyPoint(point);
            double par = ps.Edge.GetParameterAtPoint(p);
            double length = ps.Edge.GetLengthAtParameter(par);

            // Not reversed gives Length minus length, reversed gives length; e.g. a 0.1 edge with
            // the point 0.03 from its start, not reversed → 0.07.
            EndOffsetLength = ps.Reversed ? length : ps.Edge.Length - length;
        }
        public Coedge[] AddWireEdge(Wire wire, string wirePrefix)
        {
            return AddWireEdge(wire,null,wirePrefix);
        }
        /// <summary>
        /// Appends each coedge found by GetWireCoedges as a segment, passed through
        /// GetPathSegment(PathSegment) so it is oriented and drawn before being added; returns the
        /// coedges, or null when nothing was added.
        /// </summary>
        public Coedge[] AddWireEdge(Wire wire,PathSegment endsegment,string wirePrefix)
        {
            Coedge[] coedges = GetWireCoedges(wire, endsegment, wirePrefix);
            if (coedges != null)
            {
                foreach (Coedge coedge in coedges)
                    _pathSegments.Add(GetPathSegment(new PathSegment(this, coedge, wire, wirePrefix)));
            }
            return coedges;
        }

        /// <summary>
        /// Appends with no orientation, drawing or connectivity check, so the segments must already
        /// be in travel order.
        /// </summary>
        public void AddToPathSegment(List<PathSegment> pathSegments)
        {
            foreach (PathSegment ps in pathSegments)
                _pathSegments.Add(ps);
        }
        public void AddToPathSegment(PathSegment pathSegments)
        {
            _pathSegments.Add(pathSegments);
        }

        /// <summary>
        /// Returns coedge1's end vertex when its start lies within 0.0001 of the nearer vertex of
        /// coedge2, otherwise its start vertex; e.g. coedge1 starting exactly at coedge2's end
        /// gives coedge1.EndVertex.
        /// </summary>
        private Vertex GetStartEndVertex(Coedge coedge1, Coedge coedge2)
        {
            Vector3 sph2eps1 = coedge1.StartVertex.Position - coedge2.StartVertex.Position;
            double dist1 = sph2eps1.Length();
            Vector3 sph2eph1 = coedge1.StartVertex.Position - coedge2.EndVertex.Position;
            double dist2 = sph2eph1.Length();
            if (dist1 > dist2)
            {
                if (dist2 <= 0.0001)
                    return coedge1.EndVertex;
                return coedge1.StartVertex;
            }
            if (dist1 < 0.0001)
                return coedge1.EndVertex;
            return coedge1.StartVertex;
        }

        /// <summary>
        /// Prepares a new segment for appending, called before it joins _pathSegments. Example: A
        /// runs P0→P1 and new B runs P0→P2, so A is reversed to P1→P0 and B stays P0→P2; if B ran
        /// P2→P1 instead, B would be flipped to P1→P2.
        /// </summary>
        private PathSegment GetPathSegment(PathSegment ps)
        {
            // Offsets are reset because the current end segments stop being ends; going through
            // the setters clamps and redraws only if the value changes.
            if (_pathSegments.Count > 0)
                EndOffsetLength = 0;
            if (_pathSegments.Count == 1)
                StartOffsetLength = 0;

            // With a single segment, a new one touching its start reverses the whole path so the
            // new segment can attach at the end.
            if ((_pathSegments.Count == 1) && (_pathSegments[0].IsWithinMaxGapRangeOfStartPoint(ps)))
                Reverse();
            // The new segment is flipped when either end of the last segment is within MaxGap of
            // the new segment's end point.
            if ((_pathSegments.Count > 0) && (ps.IsWithinMaxGapRangeOfEndPoint(LastSegment)))
                ps.Reverse();

            PathSegment prevLastSegment = LastSegment;
            ps.Draw();
            // The previous last segment is redrawn when either offset is still non-zero, since its
            // drawn extent depends on the trims through GetPoints.
            if ((EndOffsetLength != 0 || StartOffsetLength != 0) && prevLastSegment != null)
            {
                prevLastSegment.Clear();
                prevLastSegment.Draw();
            }
            
            return ps;
        }

        /// <summary>
        /// True when any coedge of the wire is already a path segment.
        /// </summary>
        public bool Contains(Wire w)
        {
            foreach (Coedge coedge in w.Coedges)
            {
                if (ContainsEdge(coedge))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Joins the two curves and returns the first wire of the first resulting body.
        /// </summary>
        public Wire JoinWires(Wire joiningwire, Wire wire)
        {
            Body[] joined = Body.JoinCurves(new Wire[] { joiningwire, wire });
            return joined[0]?.Wires[0];
        }

        /// <summary>
        /// Builds a straight connector wire from the path end to a vertex of whichever candidate
        /// segment ends nearer the path end. Precondition: a non-empty path, since LastSegment is
        /// dereferenced.
        /// </summary>
        public Wire CreateWireToJoinEdge(PathSegment startsegment, PathSegment endsegment, string wirePrefix)
        {
            Vector3 point = new Vector3();
            PathSegment closerPathSegment = GetCloserPathSegment(startsegment, endsegment);
            PathSegment farthestPathSegment = GetFarthestPathSegment(startsegment, endsegment);
            if (!_pathSegments.Contains(closerPathSegment))
                point = GetEndVertex(closerPathSegment, farthestPathSegment, wirePrefix);
            // Null when the nearer segment is already in the path (the point stays the zero
            // vector), when GetEndVertex yields the zero vector, or when the target equals the
            // path end.
            if (point == Vector3.ZeroVector || LastSegment.GlobalNominalEndPoint == point)
                return null;

            return Body.CreateLine(LastSegment.GlobalNominalEndPoint, point).Wires[0];
        }
        /// <summary>
        /// Compares the candidates' end points with the path's end point; on a tie the end segment
        /// is returned.
        /// </summary>
        private PathSegment GetCloserPathSegment(PathSegment startsegment, PathSegment endsegment)
        {
            double dist1 = (LastSegment.GlobalNominalEndPoint - startsegment.GlobalNominalEndPoint).Length();
            double dist2 = (LastSegment.GlobalNominalEndPoint - endsegment.GlobalNominalEndPoint).Length();
            if (dist1 >= dist2)
                return endsegment;
            return startsegment;
        }
        /// <summary>
        /// Picks which vertex of the nearer segment the connector should reach.
        /// </summary>
        private Vector3 GetEndVertex(PathSegment closerPathSegment, PathSegment farthestPathSegment, string wirePrefix)
        {
            Vector3 point = new Vector3();
            var nextEdge = CoedgeApi.Next(closerPathSegment.Coedge);
            // When the previous and next coedges share a UniqueId (both missing also matches), the
            // choice is made against the path's last segment: the segment's end when it is at
            // least as near as its start.
            if (CoedgeApi.Previous(closerPathSegment.Coedge)?.UniqueId == nextEdge?.UniqueId)
            {
                var lastSegment = _pathSegments.LastOrDefault();
                if (lastSegment != null)
                    point = GetStartEndDiff(closerPathSegment, lastSegment) >= 0
                        ? closerPathSegment.GlobalNominalEndPoint
                        : closerPathSegment.GlobalNominalStartPoint;
                return point;
            }
            // Otherwise the other candidate decides: end when GetStartEndDiff is below MaxGap,
            // else start. Example: start 0.3 and end 0.1 from the other candidate's end give 0.2,
            // not below MaxGap, so the start is used.
            if (GetStartEndDiff(closerPathSegment, farthestPathSegment) < MaxGap)
                point = closerPathSegment.GlobalNominalEndPoint;
            else
                point = closerPathSegment.GlobalNominalStartPoint;
            return point;
        }
        private PathSegment GetFarthestPathSegment(PathSegment startsegment, PathSegment endsegment)
        {
            double dist1 = (LastSegment.GlobalNominalEndPoint - startsegment.GlobalNominalEndPoint).Length();
            double dist2 = (LastSegment.GlobalNominalEndPoint - endsegment.GlobalNominalEndPoint).Length();
            if (dist1 >= dist2)
                return startsegment;
            return endsegment;
        }

        /// <summary>
        /// Positive when segment's end is nearer than its start to lastSegment's end; e.g. start
        /// 0.3 away and end 0.1 away give 0.2.
        /// </summary>
        private static double GetStartEndDiff(PathSegment segment, PathSegment lastSegment)
        {
            double dist1 = (segment.GlobalNominalStartPoint - lastSegment.GlobalNominalEndPoint).Length();
            double dist2 = (segment.GlobalNominalEndPoint - lastSegment.GlobalNominalEndPoint).Length();
            return dist1 - dist2;
        }

        /// <summary>
        /// Straight-line distance from segment's end point to lastSegment's start point.
        /// </summary>
        public double GetTravelDistance(PathSegment segment, PathSegment lastSegment)
        {
            return (segment.GlobalNominalEndPoint - lastSegment.GlobalNominalStartPoint).Length();
        }

        /// <summary>
        /// Returns a segment at the first leaf of a chain or at the first coedge of a loop. It
        /// returns null for branching wires or when that coedge is already in the path, and the
        /// WireData and its graph are disposed on exit.
        /// </summary>
        public PathSegment GetStartSegment(Wire wire, string wirePrefix)
        {
            using (WireData wd = GetWireData(wire))
            {
                if (!wd.IsCyclic && !wd.IsLinear)
                    return null;

                Coedge coedge = wd.FirstEdge ?? wire.Coedges[0];
                PathSegment ps = new PathSegment(this, coedge, wire, wirePrefix);
                if (ContainsEdge(ps.Coedge))
                    return null;
                return ps;
            }
        }

        /// <summary>
        /// Same as GetStartSegment, but uses the chain's last leaf from GetLastWireData.
        /// </summary>
        public PathSegment GetEndSegment(Wire wire, string wirePrefix)
        {
            using (WireData wd = GetLastWireData(wire))
            {
                if (!wd.IsCyclic && !wd.IsLinear)
                    return null;

                Coedge coedge = wd.FirstEdge ?? wire.Coedges[0];
                PathSegment ps = new PathSegment(this, coedge, wire, wirePrefix);
                if (ContainsEdge(ps.Coedge))
                    return null;
                return ps;
            }
        }
        /// <summary>
        /// An empty path accepts anything. A single segment can be joined at either end because
        /// GetPathSegment can reverse the path; with two or more, only the last segment's end
        /// counts. Either end of the candidate may touch.
        /// </summary>
        private bool IsWithinMaxGapRange(PathSegment pathSegment)
        {
            if (_pathSegments.Count == 0)
                return true;

            if (_pathSegments.Count == 1)
            {
                return FirstSegment.IsWithinMaxGapRangeOfStartPoint(pathSegment) || 
                    FirstSegment.IsWithinMaxGapRangeOfEndPoint(pathSegment);
            }
            return LastSegment.IsWithinMaxGapRangeOfEndPoint(pathSegment);
        }

        /// <summary>
        /// Strict comparison: points exactly MaxGap apart are not connected.
        /// </summary>
        internal bool IsWithinMaxGapRange(Vector3 p1, Vector3 p2)
        {
            return (p1 - p2).Length() < MaxGap;
        }
        /// <summary>
        /// Sequence sampled for frames. An overlap copy of the last segment is prepended when the
        /// start offset is negative, and one of the first segment is appended when the end offset
        /// is negative, so a closed path runs past its seam.
        /// </summary>
        private IEnumerable<PathSegment> GetPathSegmentsForMatrixCalculation()
        {
            List<PathSegment> lst = new List<PathSegment>();
            if (StartOffsetLength < -1e-10 && LastSegment != null)
                lst.Add(new OverlapPathSegment(this, LastSegment, true));
            lst.AddRange(_pathSegments);
            if (EndOffsetLength < -1e-10 && FirstSegment != null)
                lst.Add(new OverlapPathSegment(this, FirstSegment, false));
            return lst;
        }
        /// <summary>
        /// Produces at most one sample per segment, at half the segment's usable length, with its
        /// tangent flipped for reversed segments and mapped to world space; the four output lists
        /// stay index-aligned.
        /// </summary>
        private void CreateConstantDistPointsTangents(List<Vector3> points, List<Vector3> tangents,
                           List<Face> faces,List<string> prefix)
        {
            bool first = true;
            Vector3 prevPoint = new Vector3();
            double nextPoint = 0.0;
            foreach (PathSegment ps in GetPathSegmentsForMatrixCalculation())
            {
                if (!first)
                {
                    // The gap from the previous segment's end to this segment's start is
                    // subtracted from the carried distance, which is then floored at 0.
                    double dist = prevPoint.Distance(ps.GlobalNominalStartPoint);
                    if (dist > 1e-10)
                    {
                        nextPoint -= dist;
                        if (nextPoint < 0.0)
                            nextPoint = 0.0;
                    }
                }
                // Zero-length edges add no sample and leave prevPoint unchanged.
                if (ps.Edge.Length == 0.0)
                    continue;

                double length = ps.Edge.Length;
                double newNextPoint = nextPoint;
                OverlapPathSegment ops = ps as OverlapPathSegment;
                // Overlap copies use only the overlap part: the start copy begins at its length
                // plus the negative start offset, e.g. 0.1 and -0.02 give 0.08, and the end copy's
                // length becomes the overlap amount, e.g. 0.02.
                if (ops != null) // clip overlap
                {
                    if (ops.IsStart)
                        newNextPoint = length - -StartOffsetLength;
                    else
                        length = -EndOffsetLength;
                }
                else // clip route
                {
                    // On real segments a positive start trim sets the starting distance, and a
                    // positive end trim shortens the last segment, e.g. 0.2 minus 0.05 gives 0.15
                    // and a sample at 0.075 along the edge.
                    if ((ps == FirstSegment) && StartOffsetLength > 1e-10)
                        newNextPoint = StartOffsetLength;
                    if ((ps == LastSegment) && EndOffsetLength > 1e-10)
                        length -= EndOffsetLength;
                }

                // A segment shorter than the carried distance produces no sample; the remainder
                // carries over to the next segment.
                if (nextPoint > length)
                {
                    nextPoint -= length;
                    prevPoint = ps.GlobalNominalEndPoint;
                    continue;
                }
                if (newNextPoint > length)
                    newNextPoint = length;

                // The parameter is found by length measured from the edge's own start, whatever
                // Reversed says.
                double pMid = ps.Edge.GetParameterAtLength(length / 2);
                Vector3 point = ps.Edge.GetPointAtParameter(pMid);
                Vector3 tan = ps.Edge.GetTangent(pMid);

                if (ps.Reversed)
                    tan = -tan;
                points.Add(ps.GlobalMatrix.MultiplyPoint(point));
                tangents.Add(ps.GlobalMatrix.MultiplyVector(tan));
                faces.Add(ps.Face);
                prefix.Add(ps.WirePrefix);
                // Zero or negative here, because newNextPoint was capped at length.
                nextPoint = newNextPoint - length;

                first = false;
                prevPoint = ps.GlobalNominalEndPoint;
            }
        }
        /// <summary>
        /// Facets each segment at the chord deviation and takes every facet point with its edge
        /// tangent, flipped for reversed segments and mapped to world space. Faces and prefixes are
        /// pushed per point, so all four lists stay index-aligned.
        /// </summary>
        private void CreateVariableDistPointsTangents(List<Vector3> points, List<Vector3> tangents,
                                                      List<Face> faces,List<string> prefix)
        {
            int curpathSegment = 0;

            foreach (PathSegment ps in GetPathSegmentsForMatrixCalculation())
            {
                Vector3[] tempPt;
                double[] param;
                Approximate(ps, out tempPt, out param, !ps.Reversed);

                Matrix4 fromBody2World = ps.GlobalMatrix;
                for (int i = 0; tempPt != null && i < tempPt.Length; i++)
                {
                    // The tangent is evaluated at the body-local facet point before the transform
                    // is applied.
                    Vector3 pVec = ps.Edge.GetTangent(tempPt[i]);
                    // After the first segment, each segment's first point is dropped because it
                    // repeats the previous segment's last point.
                    if (i == 0 && curpathSegment > 0)
                        continue;
                    if (ps.Reversed)
                        pVec = -pVec;

                    pVec = fromBody2World.MultiplyVector(pVec);
                    points.Add(fromBody2World.MultiplyPoint(tempPt[i]));
                    tangents.Add(pVec);                        
                    faces.Add(ps.Face);
                    prefix.Add(ps.WirePrefix);
                }
                curpathSegment++;
            }
        }
        /// <summary>
        /// Facet points come in edge order; for a reversed segment (bNoChange false) both arrays
        /// are flipped so the points follow the travel direction.
        /// </summary>
        private void Approximate(PathSegment ps, out Vector3[] points, out double[] par, bool bNoChange)
        {
            double cf = CordaFault;
            ps.GetPoints(cf, out points, out par);
            if (!bNoChange)
            {
                points = points.Reverse().ToArray();
                par = par.Reverse().ToArray();
            }
        }

        /// <summary>
        /// Rebuilds both output collections from the current segments and offsets. Points and
        /// tangents come from one of the two samplers, become PointDataStruct entries, and each
        /// gets a normal and a frame.
        /// </summary>
        public void GenerateMatrices()
        {
            _matrixList.Clear();
            _matrixTypeList.Clear();

            List<Vector3> tempPoints = new List<Vector3>();
            List<Vector3> tempTangents = new List<Vector3>();
            List<Face> tempFace = new List<Face>();
            List<string> tempPrefix = new List<string>();
            List<PointDataStruct> pdstruct;
            Vector3 prevMtxPosn = new Vector3();
            if (ConstantLength)
            {
                CreateConstantDistPointsTangents(tempPoints, tempTangents, tempFace, tempPrefix);
            }
            else
            {
                // caculate points along each edge according to geometry.
                List<Vector3> outPoints = new List<Vector3>();
                List<Vector3> outTangents = new List<Vector3>();
                List<Face> outFace = new List<Face>();
                List<string> outTempPrefix = new List<string>();
                CreateVariableDistPointsTangents(outPoints, outTangents, outFace, outTempPrefix);
                // Facets are dense; ReducePoints keeps only the points needed to stay within a
                // quarter of the chord deviation.
                ReducePoints(outPoints, outTangents,outFace,outTempPrefix,tempPoints, tempTangents,tempFace,tempPrefix);
            }

            //circular points for moveC generation
            pdstruct = new List<PointDataStruct>();
            // Tags each point with a move type; points outside any circle stretch become Linear
            // entries.
            CreStrRsPointType(tempPoints, tempTangents,tempFace, pdstruct,tempPrefix);

            // Create targets and points in the modeller:
            for (int i = 0; i < pdstruct.Count; i++)
            {
                // This writes the public ReferenceSurface for each point, so afterwards it holds
                // the last point's face.
                if (!UseReferenceSurface)
                {
                    ReferenceSurface = pdstruct[i].Face;
                }
                Vector3 mPt;
                Vector3 mNormal;
                if (ReferenceSurface == null)
                {
                    mPt = pdstruct[i].Point;
                    // Without a surface, the normal is the first segment body's local z axis in
                    // world coordinates, the same for every point.
                    mNormal = (_pathSegments.First().GlobalMatrix).MultiplyVector(new Vector3(0,0, 1));
                }
                else
                {
                    Vector3 tempPt = pdstruct[i].Point;
                    Vector3 tempnormal = new Vector3();
                    Vector3 tempP = new Vector3();
                    // The surface point found is discarded: the frame stays on the path point, and
                    // only the normal is used, negated.
                    ReferenceSurface.GetNormalToSurface(tempPt, ref tempP, ref tempnormal);
                    mPt = tempPt;
                    mNormal = -tempnormal;
                }
                if (i == 0)  //take first point without check.
                {
                    CreateMatrixInCollection(pdstruct[i].Tangent, mPt, mNormal, 
                                         pdstruct[i].PointType,pdstruct[i].Pointprefix);
                    prevMtxPosn = mPt;
                }
                else if (i == pdstruct.Count - 1) //take last point without check.
                {
                    CreateMatrixInCollection(pdstruct[i].Tangent, mPt, mNormal, 
                                         pdstruct[i].PointType,pdstruct[i].Pointprefix);
                    prevMtxPosn = mPt;
                }
                else if ((mPt - prevMtxPosn).Length() > MinDistance || ConstantLength)
                {
                    CreateMatrixInCollection(pdstruct[i].Tangent, mPt, mNormal, 
                                         pdstruct[i].PointType,pdstruct[i].Pointprefix);
                    prevMtxPosn = mPt;
                }
            }
            return;
        }
        /// <summary>
        /// Returns the live dictionary, not a copy, so it changes on the next GenerateMatrices;
        /// keys are frames and values are the WirePrefix of the point each came from.
        /// </summary>
        public Dictionary<Matrix4, string> GetMatrices()
        {
            return _matrixList;
        }
        public List<RsPointType> GetMatrixTypeInPath()
        {
            return _matrixTypeList;
        }
        /// <summary>
        /// Greedy chord reduction that keeps the first and last points. Example: A(0,0), B(1,0),
        /// C(2,0), D(2,1): B lies on chord A–C and is dropped, C is off chord A–D and is kept,
        /// giving A, C, D.
        /// </summary>
        private void ReducePoints(List<Vector3> points, List<Vector3> tangents, List<Face> faces, List<string> prefix, 
                                  List<Vector3> reducedPoints, List<Vector3> reducedTangents, List<Face> reducedFaces, List<string> reducePrefix)
        {
            double reduceFault = CordaFault / 4.0;
            int size = points.Count;
            // Empty input adds nothing to the output lists.
            if (size <= 0)
                return;
            int firstIndx = 0;     // first point in chord
            int nextIndx = 1;              // point that might be removed.
            int lastIndx = 2;             // the end of the chord.
            reducedPoints.Add(points[firstIndx]);
            reducedTangents.Add(tangents[firstIndx]);
            reducedFaces.Add(faces[firstIndx]);
            reducePrefix.Add(prefix[firstIndx]);
            // The chord runs from the last kept point to nextIndx + 1; fewer than three points
            // skip the loop, so only the first and last points are added.
            while (lastIndx < size)                           // may only put firstIndx point in 
            {
                bool ok = false;
                // Every point from just after the chord start up to nextIndx is tested against the
                // current chord.
                for (int indx = firstIndx + 1; indx < nextIndx + 1 && !ok; indx++)
                    ok = (DistanceToSegment(points[indx], points[firstIndx], points[lastIndx]) > reduceFault);

                // nextIndx is kept when any of those points lies more than CordaFault/4 from the
                // chord, and the chord then restarts there.
                if (ok)
                {
                    reducedPoints.Add(points[nextIndx]);
                    reducedTangents.Add(tangents[nextIndx]);
                    reducedFaces.Add(faces[nextIndx]);
                    reducePrefix.Add(prefix[nextIndx]);
                    firstIndx = nextIndx;
                }
                nextIndx++;
                lastIndx++;
            }
            reducedPoints.Add(points[size - 1]);
            reducedTangents.Add(tangents[size - 1]);
            reducedFaces.Add(faces[size - 1]);
            reducePrefix.Add(prefix[size - 1]);
        }
        /// <summary>
        /// Distance from P to the closed segment sP–eP. A projection before the start uses the
        /// distance to sP, one past the end the distance to eP, otherwise the perpendicular
        /// distance. Example: sP (0,0,0), eP (2,0,0), P (3,1,0) → projection 3 &gt; 2, distance √2.
        /// </summary>
        private double DistanceToSegment(Vector3 P, Vector3 sP, Vector3 eP)
        {
            double retval;
            Vector3 v = eP - sP;
            Vector3 w = P - sP;
            double segLength = v.Length();
            v.Normalize();
            double proj = w.Dot(v);
            if (proj < 0.0)
                retval = w.Length();
            else if (proj > segLength)               // on the other side of the segment.
                retval = (P - eP).Length();
            else
            {
                Vector3 Pb = sP + v * proj;
                retval = (P - Pb).Length();
            }
            return retval;
        }

        /// <summary>
        /// Take the void --lot of weak points that is lying on a straight line, with approximated 
        /// points lying ontop creating a circle. Make them into circular/arc.
        /// </summary>
        private void CreStrRsPointType(List<Vector3> points, List<Vector3> tangents,List<Face> faces, 
                                      List<PointDataStruct> outPoints,List<string> suffux)
        {
            // Builds the typed entry list that GenerateMatrices turns into frames.
            List<CirkApprox> cirk = new List<CirkApprox>();
            outPoints.Clear();
            // PointDataStruct is a struct, so each Add stores a copy and later changes to pDs do
            // not alter entries already added.
            PointDataStruct pDs = new PointDataStruct();
            int size = points.Count;
            if (cirk.Count > 0)
            {
                int pointsIndx = 0;
                for (int i = 0; i < cirk.Count; i++)
                {
                    int ind1 = cirk[i].StartPoint;
                    int ind2 = cirk[i].EndPoint;
                    while (pointsIndx < ind1)
                    {
                        pDs.PointType = RsPointType.Linear;
                        pDs.Point = points[pointsIndx];
                        pDs.Tangent = tangents[pointsIndx];
                        pDs.Face = faces[pointsIndx];
                        pDs.Pointprefix = suffux[pointsIndx];
                        outPoints.Add(pDs);
                        pointsIndx++;
                    }
                    if (pointsIndx == ind1)
                    {
                        pDs.PointType = RsPointType.Linear;
                        pDs.Point = points[pointsIndx];
                        pDs.Tangent = tangents[pointsIndx];
                        pDs.Face = faces[pointsIndx];
                        pDs.Pointprefix = suffux[pointsIndx];
                        outPoints.Add(pDs);
                    }
                    if (pointsIndx >= ind1)
                    {
                        pDs.PointType = RsPointType.Circular;
                        Vector3 tstpoint = new Vector3();
                        Vector3 tstTangent = new Vector3();
                        // The arc runs from the last emitted entry through cirk[i].Center, which
                        // CreateCircleAndLines fills with the chosen via point, to the stretch
                        // end; CalcMidpointAndTangent may replace the via point with the arc's own
                        // midpoint.
                        CalcMidpointAndTangent(outPoints.Last().Point, cirk[i].Center,
                                                points[ind2], tangents[cirk[i].MidPoint], out tstpoint, out tstTangent);
                        pDs.Point = tstpoint;
                        pDs.Tangent = tstTangent;
                        pDs.Face = faces[ind2];
                        pDs.Pointprefix = suffux[pointsIndx];
                        outPoints.Add(pDs);

                        pDs.PointType = RsPointType.RsPoint;     // must be saved.
                        pDs.Point = points[ind2];
                        pDs.Tangent = tangents[ind2];
                        outPoints.Add(pDs);
                        pointsIndx = ind2 + 1;
                    }
                    if (i == cirk.Count - 1)      // add points afterwards..
                    {
                        if (ind2 != size - 1)
                        {
                            for ( ; pointsIndx < size; pointsIndx++)
                            {
                                pDs.PointType = RsPointType.Linear;
                                pDs.Point = points[pointsIndx];
                                pDs.Tangent = tangents[pointsIndx];
                                pDs.Face = faces[pointsIndx];
                                pDs.Pointprefix = suffux[pointsIndx];
                                outPoints.Add(pDs);
                            }
                        }
                    }
                }
                return;
            }
            // Every point becomes a Linear entry with its tangent, face and prefix, in input
            // order.
            for(int i = 0;i< size; i++)
            {
                pDs.PointType = RsPointType.Linear;
                pDs.Point = points[i];
                pDs.Tangent = tangents[i];
                pDs.Face = faces[i];
                pDs.Pointprefix = suffux[i];
                outPoints.Add(pDs);
            }
           
        }
        /// <summary>
        /// Checks whether an arc through the three points can be built.
        /// </summary>
        private void CalcMidpointAndTangent(Vector3 sPoint, Vector3 mPoint, Vector3 ePoint, Vector3 mTangent,
                                            out Vector3 midPoint, out Vector3 midTangent)
        {
            // The outputs start as the inputs, so a rejected arc or any swallowed exception leaves
            // them unchanged.
            midPoint = mPoint;
            midTangent = mTangent;
            try
            {
                // Test to see if moveC can be created
                Body circlePart = Body.CreateArc(sPoint, ePoint, mPoint);
                Vector3 tempPoint = circlePart.Wires[0].GetEdges()[0].MidPoint;
                // When the arc's midpoint differs from mPoint and both lie on the same path
                // segment, the arc midpoint and the segment's tangent there replace the inputs;
                // the tangent is flipped if the segment is reversed and mapped to world space. The
                // temporary arc's part is deleted afterwards.
                if (!tempPoint.AlmostEquals(mPoint))  // not legal midpoint, create new
                {
                    PathSegment mppsIn = GetPathSegment(mPoint);
                    PathSegment mppsMid = GetPathSegment(tempPoint);
                    if (mppsMid != null && (mppsIn == mppsMid))
                    {
                        if (mppsMid.Edge != null)
                        {
                            Matrix4 m = (mppsMid.GlobalMatrix);
                            m = m.Inverse();
                            Vector3 local = m.MultiplyPoint(tempPoint);
                            Vector3 tanget = mppsMid.Edge.GetTangent(local);
                            if (mppsMid.Reversed)
                            {
                                tanget = -tanget;
                            }

                            m = (mppsMid.GlobalMatrix);
                            midTangent = m.MultiplyVector(tanget);
                            midPoint = (tempPoint);
                        }
                    }
                }
                (circlePart.Parent as Part)?.Delete();
            }
            catch (Exception )
            {
                //invalid circle point.
            }
        }
        /// <summary>
        /// Scans the points for stretches that fit circles and adds them to cirkvec; fewer than two
        /// points add nothing.
        /// </summary>
        private void CreateCircleAndLines(List<Vector3> Points, List<CirkApprox> cirkvec)
        {
            int size = Points.Count;
            if (size < 2)
                return;
            CirkApprox createdcirk = new CirkApprox();
            bool created = false;
            Vector3 cirkcent;
            int midpt;
            int pointIndx = 0;
            while (pointIndx < size - 3)
            {
                int subpoint = 0;
                bool ok = false;
                for (subpoint = pointIndx + 1; subpoint < size; subpoint++)
                {
                    // A candidate end must be at least three points past the start.
                    if (subpoint - pointIndx >= 3)
                    {
                        bool lineok = false;
                        for (int i = pointIndx + 1; i < subpoint; i++)
                        {
                            // Each interior point must lie within 4×CordaFault of the line through
                            // its neighbours and pass PointDistributionOK, and
                            // OptimizeMidpointOnCircle must accept the fit.
                            lineok = (DistanceToSegment(Points[i], Points[i - 1], Points[i + 1]) < CordaFault * 4.0) &&
                                     PointDistributionOK(Points[i - 1],Points[i],Points[i + 1]);
                            if (!lineok)
                                break;
                        }
                        // Each success overwrites createdcirk, so the longest accepted stretch is
                        // the one that counts.
                        if (lineok && OptimizeMidpointOnCircle(Points, pointIndx, subpoint, out cirkcent, out midpt))
                        {
                            created = true;
                            ok = true;
                            createdcirk.StartPoint = pointIndx;
                            createdcirk.EndPoint = subpoint;
                            createdcirk.Center = cirkcent;
                            createdcirk.MidPoint = midpt;
                        }
                        else
                        {
                            // After a success, the first longer candidate that fails closes the
                            // recorded stretch: it is added, and scanning resumes at its end.
                            if (created)
                            {
                                // When the whole list from 0 to size-1 fits, it is split at size/2
                                // into two arcs, each refitted and both added.
                                if (lineok && pointIndx == 0 && subpoint == size - 1)
                                {
                                    createdcirk.StartPoint = pointIndx;
                                    createdcirk.EndPoint = size / 2;
                                    OptimizeMidpointOnCircle(Points, createdcirk.StartPoint, createdcirk.EndPoint,
                                        out cirkcent, out midpt);
                                    createdcirk.Center = cirkcent;
                                    createdcirk.MidPoint = midpt;
                                    cirkvec.Add(createdcirk);
                                    createdcirk.StartPoint = createdcirk.EndPoint;
                                    createdcirk.EndPoint = size - 1;
                                    OptimizeMidpointOnCircle(Points, createdcirk.StartPoint, createdcirk.EndPoint,
                                        out cirkcent, out midpt);
                                    createdcirk.Center = cirkcent;
                                    createdcirk.MidPoint = midpt;
                                    cirkvec.Add(createdcirk);
                                    pointIndx = createdcirk.EndPoint;
                                    subpoint = pointIndx;
                                    created = false;
                                }
                                else
                                {
                                    cirkvec.Add(createdcirk);
                                    pointIndx = createdcirk.EndPoint;
                                    subpoint = pointIndx;
                                    created = false;
                                }
                            }
                            // A failing candidate more than 50 points past the start ends the
                            // search for that start, falling back to the recorded stretch end or
                            // the next point.
                            if (subpoint - pointIndx > 50)
                            {
                                if (ok)
                                {
                                    subpoint = createdcirk.EndPoint;
                                    break;
                                }
                                subpoint = pointIndx + 1;
                                break;
                            }
                        }
                    }
                }
                // When nothing was found and the inner loop ran to the end, the start advances by
                // one point; otherwise scanning resumes where the inner loop stopped.
                if (!created && pointIndx < size - 2 && subpoint == size)
                    pointIndx = pointIndx + 1;
                else
                    pointIndx = subpoint;
            }
            if (created)
                cirkvec.Add(createdcirk);
        }

        /// <summary>
        /// Rejects uneven spacing: |d1 − d3| / (d1 + d3) must be below 0.8. Example: neighbour
        /// distances 1 and 9 give 8/10 = 0.8 and are rejected; a zero sum is rejected too.
        /// </summary>
        private bool PointDistributionOK(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            double dist1 = p2.Distance(p1) - p2.Distance(p3);
            double dist2 = p2.Distance(p1) + p2.Distance(p3);
            return dist2 > 0 && System.Math.Abs(dist1 / dist2) < 0.8;
        }
        /// <summary>
        /// Picks the via point as the interior point nearest the chord's perpendicular bisector,
        /// then checks the circle fit.
        /// </summary>
        private bool OptimizeMidpointOnCircle(List<Vector3> points, int sind, int eind, out Vector3 midPoint,
                                              out int midpointIndex)
        {
            // Output defaults are the index midpoint, returned along with false when no crossing
            // is found.
            midpointIndex = (sind + eind) / 2;
            midPoint = points[midpointIndex];
            // Unit vector from the end toward the start; directions from the chord midpoint are
            // dotted with it, and the first negative value marks the bisector crossing.
            Vector3 sDirvec = (points[sind] - points[eind]) / 2.0;
            sDirvec.Normalize();
            Vector3 centPt = (points[sind] + points[eind])/2.0;
            double prevangle = 99999.0;
            int limit = -1;
            for (int ind = sind + 1; ind < eind; ind++)
            {
                Vector3 pDirVec = (points[ind] - centPt);
                pDirVec.Normalize();
                double dot = sDirvec.Dot(pDirVec);
                if (dot < 0)
                {
                    // Takes whichever of the two points around the sign change has the smaller
                    // |dot|, i.e. lies closer to the bisector.
                    limit = ( System.Math.Abs(prevangle) < System.Math.Abs(dot)) ? ind - 1 : ind;
                    break;
                }
                prevangle = dot;
            }
            if (limit < 0)
                return false;
            midPoint = points[limit];
            midpointIndex = limit;
            // Optimize points from limit until line.
            double radius = 0.0;
            Vector3 cPoint = new Vector3();
            Vector3 normal = new Vector3();
            // The circle through start, via and end must exist, have a radius no larger than
            // MaxRadius and pass ValidCircle.
            if (!MathFunctions.ThreePointCircle(points[sind], points[limit], points[eind],
                ref radius, ref cPoint, ref normal))
            {
                return false;
            }
            if (radius > MaxRadius )
                return false;

            if (!ValidCircle(points, sind, eind, points[limit]))
                return false;

            // Each interior point, and each midpoint between it and its predecessor, must lie
            // within CordaFault of that circle.
            for (int i = sind + 1; i < eind; i++)       // test midpoints also..
            {
                double dist;
                DistToCircle(points[i], cPoint, radius, normal, out dist);
                if (dist > CordaFault)
                    return false;
                DistToCircle((points[i - 1] + points[i]) / 2.0, cPoint, radius, normal, out dist);
                if (dist > CordaFault)
                    return false;
            }
            return true;

        }

        /// <summary>
        /// The offset from the centre splits into d3 along the normal and an in-plane part, dy is
        /// the radius minus the in-plane distance, and the result is √(dy² + d3²). Example: radius
        /// 1, in-plane 1.003, d3 0.004 → dy −0.003, distance 0.005.
        /// </summary>
        private void DistToCircle(Vector3 apt, Vector3 center, double radius, Vector3 normal, out double dDist)
        {
            Vector3 p = apt - center;
            double dy;
            double d3 = p.Dot(normal);
            p -= normal * d3;
            dy = radius - p.Length();
            dDist = System.Math.Sqrt(dy * dy + d3 * d3);
        }

        private void CreateMatrixInCollection(Vector3 dir, Vector3 orig, Vector3 normal,RsPointType lc,string prefix)
        {
            Matrix4 m = CreateMatrix(dir, orig, normal);
            // ContainsKey guards Dictionary.Add, which throws when an identical frame is already a
            // key.
            if (!_matrixList.ContainsKey(m))
                _matrixList.Add(m, prefix);
            _matrixTypeList.Add(lc);
        }

        /// <summary>
        /// Creates a matrix with orientation that tip points in target direction and
        /// vector towards target normal direction.  
        /// </summary>		
        private Matrix4 CreateMatrix(Vector3 dir, Vector3 orig, Vector3 normal)
        {
            // Builds an orthonormal frame with y along the travel direction and z as close to the
            // normal as orthogonality allows. Example: tangent (1,0,0), normal (0,0,1) → x =
            // (0,−1,0), z stays (0,0,1).
            Vector3 x_axis;
            Vector3 y_axis;
            Vector3 z_axis;

            z_axis = normal;
            z_axis.Normalize();
            y_axis = dir;
            y_axis.Normalize();

            x_axis = y_axis.Cross(z_axis);
            // A tangent parallel to the normal gives a near-zero cross product, so world y and
            // then world x are tried as the provisional z.
            if (x_axis.Length() < 0.0001)
            {
                z_axis[0] = 0;
                z_axis[1] = 1;
                z_axis[2] = 0;
                z_axis.Normalize();

                x_axis = y_axis.Cross(z_axis);

                if (x_axis.Length() < 0.0001)
                {
                    z_axis[0] = 1;
                    z_axis[1] = 0;
                    z_axis[2] = 0;
                    z_axis.Normalize();
                    x_axis = y_axis.Cross(z_axis);
                }
            }

            x_axis.Normalize();
            // z is recomputed from x and y, so the frame stays right-handed and orthogonal even
            // when the tangent is not perpendicular to the normal.
            z_axis = x_axis.Cross(y_axis);
            z_axis.Normalize();

            return new Matrix4(x_axis, y_axis, z_axis, orig);
        }

        /// <summary>
        /// Rejects a via point that is within 1e-6 of the start, or a start–end chord shorter than
        /// that.
        /// </summary>
        private bool ValidCircle(List<Vector3> points, int sind, int eind, Vector3 point)
        {
            Vector3 lvec1 = point - points[sind];
            Vector3 lvec2 = points[eind] - points[sind];
            double len1 = lvec1.Length();
            double len2 = lvec2.Length();
            if (len1 < 1e-6 || len2 < 1e-6)
                return false;
            // Also rejects a via point lying nearly on the start–end line, i.e. when the
            // normalized dot product exceeds ARCCOS_ONEDEGREE_LIMIT.
            double dot = (lvec1[0] * lvec2[0] + lvec1[1] * lvec2[1] + lvec1[2] * lvec2[2]) / (len1 * len2);
            if (dot > ARCCOS_ONEDEGREE_LIMIT)
                return false;

            return true;
        }

        /// <summary>
        /// Used after an end segment is removed: only negative overlaps are cleared, positive trims
        /// stay, and nothing is redrawn.
        /// </summary>
        private void EnsurePositiveOffsets()
        {
            if (_startOffsetLength < 0)
                _startOffsetLength = 0;
            if (_endOffsetLength < 0)
                _endOffsetLength = 0;
        }

        #endregion

        #region Public Subclasses
        /// <summary>
        /// Per-wire topology result; Dispose releases the edge graph, which callers do through
        /// using blocks.
        /// </summary>
        private class WireData : IDisposable
        {
            public EdgeGraph Graph;
            public bool IsLinear;
            public bool IsCyclic;
            /// <summary>
            /// Coedge at a leaf end of a linear wire; null otherwise.
            /// </summary>
            public Coedge FirstEdge;
            public void Dispose()
            {
                if (Graph != null)
                {
                    Graph.Dispose();
                    Graph = null;
                }
            }
        }
        /// <summary>
        /// One oriented edge of the path. Reversed flips the traversal, so the nominal start and
        /// end swap vertices, tangents are negated and trims map to the opposite parameter end.
        /// Positions are edge-local and go through the owning body's global transform.
        /// </summary>
        public class PathSegment
        {
            private PathGeneratorArcPP _pathGen;
            public Coedge Coedge { get; private set; }
            public Face Face { get; private set; }
            public Wire wire { get; private set; }
            public Edge Edge
            {
                get
                {
                    if (Coedge == null)
                        return null;
                    return Coedge.Edge;
                }
            }
            public bool Reversed { get; private set; }
            public string WirePrefix { get; private set; }
            public Matrix4 GlobalMatrix
            {
                // Read on every access, so moving the body moves the segment.
                get { return Coedge.Body.Transform.GlobalMatrix; }
            }
            private List<TemporaryGraphic> _gfx = new List<TemporaryGraphic>();
            private ParameterRange _range;
            /// <summary>
            /// Takes the wire's first coedge; unlike the other constructor it leaves _range unread.
            /// </summary>
            public PathSegment(PathGeneratorArcPP pg, Wire wire, string wirePrefix)
            {
                _pathGen = pg;
                this.wire = wire;
                this.WirePrefix = wirePrefix;
                this.Coedge = wire.Coedges[0];
            }
            /// <summary>
            /// Caches the edge's parameter range, which GetPointsInternal uses as the default facet
            /// bounds.
            /// </summary>
            public PathSegment(PathGeneratorArcPP pg, Coedge coedge, Wire wire, string wirePrefix)
            {
                _gfx = new List<TemporaryGraphic>();
                _pathGen = pg;
                Coedge = coedge;
                this.wire = wire;
                WirePrefix = wirePrefix;

                Edge.GetParameterRange(ref _range);
            }
            public void Reverse()
            {
                Reversed = !Reversed;
            }
            /// <summary>
            /// Traversal start in world space: the edge's end vertex when Reversed is set.
            /// </summary>
            public Vector3 GlobalNominalStartPoint
            {
                get
                {
                    Vector3 localPosition = Reversed ? Edge.EndVertex.Position : Edge.StartVertex.Position;
                    return GlobalMatrix.MultiplyPoint(localPosition);
                }
            }
            public Vector3 GlobalNominalEndPoint
            {
                get
                {
                    Vector3 localPosition = Reversed ? Edge.StartVertex.Position : Edge.EndVertex.Position;
                    return GlobalMatrix.MultiplyPoint(localPosition);
                }
            }
            /// <summary>
            /// True when either end of ps is within MaxGap of this segment's start.
            /// </summary>
            public bool IsWithinMaxGapRangeOfStartPoint(PathSegment ps)
            {
                if (_pathGen.IsWithinMaxGapRange(GlobalNominalStartPoint, ps.GlobalNominalStartPoint))
                    return true;
                if (_pathGen.IsWithinMaxGapRange(GlobalNominalStartPoint, ps.GlobalNominalEndPoint))
                    return true;
                return false;
            }
            /// <summary>
            /// True when either end of ps is within MaxGap of this segment's end.
            /// </summary>
            public bool IsWithinMaxGapRangeOfEndPoint(PathSegment ps)
            {
                if (_pathGen.IsWithinMaxGapRange(GlobalNominalEndPoint, ps.GlobalNominalStartPoint))
                    return true;
                if (_pathGen.IsWithinMaxGapRange(GlobalNominalEndPoint, ps.GlobalNominalEndPoint))
                    return true;
                return false;
            }
            /// <summary>
            /// Maps the world point into body-local space, projects it onto the edge, and requires
            /// a valid parameter and a matching edge point; any exception counts as off the edge.
            /// </summary>
            public bool IsGlobalPointOnEdge(Vector3 point)
            {
                Matrix4 m = Edge.Body.Transform.GlobalMatrix;
                Matrix4 inv = m.Inverse();
                Vector3 p = inv.MultiplyPoint(point);
                try
                {
                    double par = Edge.GetParameterAtPoint(p);
                    if (!Edge.IsParameterValid(par))
                        return false;
                    return Edge.GetPointAtParameter(par).AlmostEquals(p);
                }
                catch
                {
                }
                return false;
            }
            public void Clear()
            {
                foreach (TemporaryGraphic tg in _gfx)
                    tg.Delete();
                _gfx.Clear();
            }
            /// <summary>
            /// Color.Empty, the default for the optional argument, becomes SaddleBrown. Facets at
            /// 0.001 including the trims (via GetPoints), draws a world-space trace and keeps it so
            /// Clear can delete it.
            /// </summary>
            public void Draw([Optional]Color color)
            {
                if (color == Color.Empty)
                    color = Color.SaddleBrown;

                Vector3[] points;
                double[] par;
                if (!GetPoints(0.001, out points, out par))
                    return;

                Matrix4 m = Matrix4.Identity;
                if (Face != null)
                    m = Face.Body.Transform.GlobalMatrix;
                else if (Edge != null)
                    m = Edge.Body.Transform.GlobalMatrix;

                if (points.Length > 0)
                {
                    TemporaryGraphic tg = ProcessPacHelper.GetTemporaryGraphicCollection(false).DrawTrace(m.MultiplyPoint(points[0]), 2.0, double.MaxValue);
                    for (int i = 1; i < points.Length; i++)
                        tg.ContinueTrace(m.MultiplyPoint(points[i]), color, false);
                    _gfx.Add(tg);
                }
            }
            /// <summary>
            /// Applies the generator's trims only at the path ends: the start offset when this is
            /// FirstSegment and it is positive, and the end offset when this is LastSegment and it
            /// is positive. A single segment gets both.
            /// </summary>
            public virtual bool GetPoints(double tol, out Vector3[] points, out double[] param)
            {
                double startOffset = (this == _pathGen.FirstSegment && (_pathGen.StartOffsetLength > 1e-10)) ? _pathGen.StartOffsetLength : 0.0;
                double endOffset = (this == _pathGen.LastSegment && (_pathGen.EndOffsetLength > 1e-10)) ? _pathGen.EndOffsetLength : 0.0;
                return GetPointsInternal(startOffset, endOffset, tol, out points, out param);
            }
            /// <summary>
            /// Converts trim lengths into parameter bounds. For a forward segment the start trim
            /// raises the start parameter and the end trim lowers the end; a reversed segment swaps
            /// those roles. Example: length 0.1 with a 0.02 start trim → forward starts at length
            /// 0.02, reversed ends at length 0.08.
            /// </summary>
            public bool GetPointsInternal(double startOffset, double endOffset, double tol, out Vector3[] points, out double[] param)
            {
                double start = _range.Start;
                double end = _range.End;
                if (startOffset > 1e-10)
                {
                    double length = Reversed ? Edge.Length - startOffset : startOffset;
                    double par = Edge.GetParameterAtLength(length);
                    if (Reversed)
                        end = par;
                    else
                        start = par;
                }
                if (endOffset > 1e-10)
                {
                    double length = Reversed ? endOffset : Edge.Length - endOffset;
                    double par = Edge.GetParameterAtLength(length);
                    if (Reversed)
                        start = par;
                    else
                        end = par;
                }

                return Edge.Facet(start, end, tol, 0, 0, out points, out param);
            }

            /// <summary>
            /// Returns the face coedge whose edge passes through the point, skipping parameters
            /// outside the edge range; edges that throw are skipped.
            /// </summary>
            private Coedge FindCoedge(Face face, Vector3 point)
            {
                foreach (Loop loop in face.Loops)
                {
                    foreach (Coedge coedge in loop.Coedges)
                    {
                        try
                        {
                            double par = coedge.Edge.GetParameterAtPoint(point);
                            ParameterRange range = new ParameterRange();
                            if (coedge.Edge.GetParameterRange(ref range))
                            {
                                if (par < range.Start || par > range.End)
                                    continue;
                            }
                            if (point.AlmostEquals(coedge.Edge.GetPointAtParameter(par)))
                                return coedge;
                        }
                        catch
                        {
                        }
                    }
                }
                return null;
            }
            /// <summary>
            /// Same search over the wire's coedges.
            /// </summary>
            private Coedge FindCoedge(Wire wire, Vector3 point)
            {
                foreach (Coedge coedge in wire.Coedges)
                {
                    try
                    {
                        double par = coedge.Edge.GetParameterAtPoint(point);
                        ParameterRange range = new ParameterRange();
                        if (coedge.Edge.GetParameterRange(ref range))
                        {
                            if (par < range.Start || par > range.End)
                                continue;
                        }
                        if (point.AlmostEquals(coedge.Edge.GetPointAtParameter(par)))
                            return coedge;
                    }
                    catch
                    {
                    }
                }
                return null;
            }
            /// <summary>
            /// Like FindCoedge but returns the edge, and on a circle edge a negative parameter
            /// outside the range is shifted by 2π before the range is tested again.
            /// </summary>
            private Edge FindEdge(Face face, Vector3 point)
            {
                foreach (Loop loop in face.Loops)
                {
                    foreach (Coedge coedge in loop.Coedges)
                    {
                        Edge edge = coedge.Edge;
                        double par;
                        try
                        {
                            par = edge.GetParameterAtPoint(point);
                        }
                        catch
                        {
                            continue;
                        }
                        ParameterRange range = new ParameterRange();
                        if (edge.GetParameterRange(ref range) && (par < range.Start || par > range.End))
                        {
                            if (par < 0)
                            {
                                if (edge.EdgeType == EdgeType.Circle)
                                    par += 2.0 * System.Math.PI;
                            }
                            if (par < range.Start || par > range.End)
                                continue;
                        }

                        Vector3 p2 = edge.GetPointAtParameter(par);
                        if (p2.AlmostEquals(point))
                            return edge;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Similar to path segment but will return overlap points, so that trajectory will overlap
        /// joint with start or end of path
        /// </summary>
        private class OverlapPathSegment : PathSegment
        {
            /// <summary>
            /// Kept locally because the base class field is private.
            /// </summary>
            private PathGeneratorArcPP _pathGen;
            /// <summary>
            /// Copies the coedge, wire, prefix and direction of src, so the overlap follows the
            /// same travel direction.
            /// </summary>
            public OverlapPathSegment(PathGeneratorArcPP pg, PathSegment src, bool isStart)
                : base(pg, src.Coedge, src.wire, src.WirePrefix)
            {
                this.IsStart = isStart;
                _pathGen = pg;
                if (src.Reversed)
                    Reverse();
            }

            public bool IsStart { get; private set; }

            /// <summary>
            /// Keeps only the overlap part of the copied segment, reduced by the gap across the
            /// seam.
            /// </summary>
            public override bool GetPoints(double tol, out Vector3[] points, out double[] param)
            {
                double startOffset = 0;
                double endOffset = 0;
                if (IsStart)
                {
                    // overflow is the overlap length minus the distance between the first
                    // segment's start and the last segment's end. When positive, the start copy
                    // keeps only the final overflow length of the last segment; e.g. a 0.05 edge
                    // with offset −0.02 and gap 0 gives startOffset 0.03. Otherwise the whole edge
                    // is faceted.
                    double overflow = -_pathGen.StartOffsetLength - _pathGen.FirstSegment.GlobalNominalStartPoint.Distance(_pathGen.LastSegment.GlobalNominalEndPoint);
                    if (overflow > 0)
                        startOffset = _pathGen.LastSegment.Edge.Length - overflow;
                }
                else
                {
                    // For the end copy, a positive overflow keeps only the first overflow length
                    // of the first segment.
                    double overflow = -_pathGen.EndOffsetLength - _pathGen.FirstSegment.GlobalNominalStartPoint.Distance(_pathGen.LastSegment.GlobalNominalEndPoint);
                    if (overflow > 0)
                        endOffset = _pathGen.FirstSegment.Edge.Length - overflow;
                }
                return GetPointsInternal(startOffset, endOffset, tol, out points, out param);
            }
        }

        /// <summary>
        /// Draws one target marker: an arrow along the tangent, or a sphere when no face is
        /// available.
        /// </summary>
        private class PointData
        {
            private Vector3 _point;
            private Vector3 _tangent;
            private Vector3 _normal;

            private Color TravelColor { get; set; }
            private Color ApproachColor { get; set; }
            /// <summary>
            /// Marker for a point on a segment.
            /// </summary>
            internal PointData(Vector3 point, PathSegment ps, Face f)
            {
                this._tmpGfx = new List<TemporaryGraphic>();
                Face face = (f == null) ? ps.Face : f;

                SetColors();

                _point = point;
                // The tangent is evaluated at the body-local point, flipped for reversed segments,
                // then mapped back to world space.
                Matrix4 m = ps.Edge.Body.Transform.GlobalMatrix;
                Matrix4 inv = m.Inverse();
                Vector3 plocal = inv.MultiplyPoint(_point);
                _tangent = (ps.Reversed) ? -ps.Edge.GetTangent(plocal) : ps.Edge.GetTangent(plocal);
                _tangent = m.MultiplyVector(_tangent);
                // Without a face only a sphere is drawn.
                if (face == null)
                {
                    DrawPoint(GraphicControl.ActiveGraphicControl.TemporaryGraphics);
                    return;
                }
                Vector3 fPoint = new Vector3();
                // With a face, the normal comes from the face and is negated, and the arrow is
                // drawn only when that lookup succeeds.
                if (face.GetNormalToSurface(point, ref fPoint, ref _normal))
                {
                    _normal = -_normal;
                    Draw(GraphicControl.ActiveGraphicControl.TemporaryGraphics, TravelColor, ApproachColor);
                }
            }

            private List<TemporaryGraphic> _tmpGfx = new List<TemporaryGraphic>();

            /// <summary>
            /// Reads a generated frame: the translation as position, the y column as tangent and
            /// the z column as normal, matching the axes CreateMatrix builds.
            /// </summary>
            internal PointData(Matrix4 mat, bool reversed)
            {
                SetColors();

                _point = mat.Translation;
                _tangent = new Vector3(mat.y);
                _normal = new Vector3(mat.z);

                Draw(GraphicControl.ActiveGraphicControl.TemporaryGraphics, TravelColor, ApproachColor);
            }

            internal void SetColors()
            {
                // A missing option counts as 0.
                int ro = (int?)Options.GetValue("RobotStudio", "Mechanism.ApproachVector") ?? 0;
                int to = (int?)Options.GetValue("RobotStudio", "Mechanism.TravelVector") ?? 0;
                // Values 0 to 5 map to axis colours: 0 and 3 red, 1 and 4 green, 2 and 5 blue.
                if (to == 0 || to == 3)
                    TravelColor = Color.Red;
                if (to == 1 || to == 4)
                    TravelColor = Color.Green;
                if (to == 2 || to == 5)
                    TravelColor = Color.Blue;
                if (ro == 0 || ro == 3)
                    ApproachColor = Color.Red;
                if (ro == 1 || ro == 4)
                    ApproachColor = Color.Green;
                if (ro == 2 || ro == 5)
                    ApproachColor = Color.Blue;
            }
            internal void Clear()
            {
                foreach (var gfx in _tmpGfx)
                    gfx.Delete();
                _tmpGfx.Clear();
            }
            /// <summary>
            /// The arrow is half the frame size option long (0.1 when unset) and runs along the
            /// tangent, ending at the point.
            /// </summary>
            internal void Draw(TemporaryGraphicCollection coll, Color travelColor, Color approachColor)
            {
                double size = Options.GetValue("RobotStudio", "Graphics.FrameSize.Current") as double? ?? 0.1;

                Clear();

                _tmpGfx.Add(coll.DrawArrow(_point + _tangent * size * 0.5, _point, size * 0.5, 0.5, Color.Red));
            }
            /// <summary>
            /// The sphere radius is a tenth of the frame size option; here the option is cast
            /// directly, so it must be present as a double.
            /// </summary>
            internal void DrawPoint(TemporaryGraphicCollection coll)
            {
                double size = (double)Options.GetValue("RobotStudio", "Graphics.FrameSize.Current");

                Clear();

                EnsureSpherePart(size * 0.1);
                _tmpGfx.Add(coll.DrawPart(new Matrix4(_point), _spherePart));
            }
            /// <summary>
            /// Shared by all instances.
            /// </summary>
            private static Part _spherePart;
            private static double _curSphereSize;
            private void EnsureSpherePart(double size)
            {
                // Rebuilt only when the requested size differs from the cached one.
                if (_spherePart == null || size != _curSphereSize)
                {
                    _curSphereSize = size;
                    _spherePart = new Part();
                    _spherePart.Bodies.Add(Body.CreateSolidSphere(new Vector3(), size));
                    _spherePart.Color = Color.FromArgb(128, Color.Yellow);
                }
            }
            private static Part _arrowPart;
            private static double _curArrowSize;

            /// <summary>
            /// Builds a one-segment wire mesh of the given length along local z, cached by size
            /// like the sphere.
            /// </summary>
            private void EnsureArrowPart(double size)
            {
                if (_arrowPart == null || size != _curArrowSize)
                {
                    _curArrowSize = size;
                    _arrowPart = new Part(false);
                    MeshPart m = new MeshPart();
                    _arrowPart.Mesh[DetailLevels.DetailLevel0] = m;
                    MeshBody b = new MeshBody();
                    m.Bodies.Add(b);
                    MeshFace f = new MeshFace();
                    b.Faces.Add(f);
                    f.Vertices.Add(new Vector3(0, 0, 0));
                    f.Vertices.Add(new Vector3(0, 0, size));
                    f.WireIndices.Add(0);
                    f.WireIndices.Add(1);
                    _arrowPart.Mesh.Rebuild();
                }
            }
        }
        #endregion
        #region Local structures
        /// <summary>
        /// Index range of one arc within the point list, plus the index of its via point; Center
        /// holds the via point position set by CreateCircleAndLines.
        /// </summary>
        struct CirkApprox
        {
            public int StartPoint;
            public int EndPoint;
            public int MidPoint;
            public Vector3 Center;
        }
        /// <summary>
        /// One target candidate, with its move type, before its frame is built.
        /// </summary>
        struct PointDataStruct
        {
            public RsPointType PointType;
            public Vector3 Point;
            public string Pointprefix;
            public Vector3 Tangent;
            public Face Face;
        }
        #endregion
        #region Private members

        /// <summary>
        /// Travel-ordered path; all public queries and offsets refer to its ends.
        /// </summary>
        List<PathSegment> _pathSegments = new List<PathSegment>();
        List<PathSegment> _pathSegmentsPreview = new List<PathSegment>();
        List<PointData> _points = new List<PointData>();

        /// <summary>
        /// Generated frames mapped to the WirePrefix of the point each came from; filled by
        /// GenerateMatrices.
        /// </summary>
        Dictionary<Matrix4, string> _matrixList = new Dictionary<Matrix4, string>();
        /// <summary>
        /// One move type per CreateMatrixInCollection call.
        /// </summary>
        List<RsPointType> _matrixTypeList = new List<RsPointType>();
        /// <summary>
        /// Lookup consulted by GetWireData and GetLastWireData before they build a new graph.
        /// </summary>
        Dictionary<Wire, WireData> _wireDatas = new Dictionary<Wire, WireData>();
        double _minDist;
        double _constantDist;
        PointData _previewPoint;
        Face _previewFaceHilight;

        /// <summary>
        /// Circles drawn at the first and last frame by UpdateGraphics; deleted before each redraw
        /// and in Clear.
        /// </summary>
        TemporaryGraphic _startMarker;
        TemporaryGraphic _endMarker;
        #endregion
    }
}
