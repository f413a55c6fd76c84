// Stand-in for the RobotStudio host: a straight edge of a body; its parameter is the length from the start vertex.
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class Edge : ProjectObject
    {
        public Edge(Vertex start, Vertex end) { StartVertex = start; EndVertex = end; start.Edges.Add(this); end.Edges.Add(this); }
        public Edge(Vector3 start, Vector3 end) : this(new Vertex(start), new Vertex(end)) { }

        public Vertex StartVertex { get; }
        public Vertex EndVertex { get; }
        public double Length => StartVertex.Position.Distance(EndVertex.Position);
        public Vector3 MidPoint => GetPointAtParameter(Length / 2);

        public bool GetParameterRange(ref ParameterRange range)
        {
            range = new ParameterRange(0, Length);
            return true;
        }

        public Vector3 GetPointAtParameter(double parameter) => StartVertex.Position + GetTangent(parameter) * parameter;
        public Vector3 GetTangent(double parameter) => (EndVertex.Position - StartVertex.Position).Normalized();
        public double GetLengthAtParameter(double parameter) => parameter;

        /// <summary>The parameter of the point of the edge nearest to p.</summary>
        public double GetParameterAtPoint(Vector3 p) => System.Math.Max(0, System.Math.Min(Length, (p - StartVertex.Position).Dot(GetTangent(0))));

        public Vector3 GetClosestPoint(Vector3 p) => GetPointAtParameter(GetParameterAtPoint(p));

        /// <summary>The coedges (wire uses) of the edge.</summary>
        internal System.Collections.Generic.List<Coedge> Uses { get; } = new System.Collections.Generic.List<Coedge>();

        /// <summary>The body of the first wire that uses the edge.</summary>
        public Body Body => System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.Select(Uses, c => c.Body), b => b != null);

        // Every edge of this stand-in is straight.
        public EdgeType EdgeType => EdgeType.Line;

        public double GetParameterAtLength(double length) => length;

        /// <summary>The tangent at the point of the edge nearest to p (the same everywhere on a straight edge).</summary>
        public Vector3 GetTangent(Vector3 p) => GetTangent(GetParameterAtPoint(p));

        public bool IsParameterValid(double parameter) => parameter >= -1e-9 && parameter <= Length + 1e-9;

        /// <summary>Points along the edge from parameter start to end; a straight edge needs only its two ends,
        /// split further when maxLength is positive.</summary>
        public bool Facet(double start, double end, double chordTolerance, double angleTolerance, double maxLength, out Vector3[] points, out double[] parameters)
        {
            int n = maxLength > 0 ? System.Math.Max(1, (int)System.Math.Ceiling(System.Math.Abs(end - start) / maxLength)) : 1;
            points = new Vector3[n + 1];
            parameters = new double[n + 1];
            for (int i = 0; i <= n; i++)
            {
                parameters[i] = start + (end - start) * i / n;
                points[i] = GetPointAtParameter(parameters[i]);
            }
            return true;
        }
    }

    public enum EdgeType
    {
        Line,
        Circle,
        Ellipse,
        Spline
    }
}
