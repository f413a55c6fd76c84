// Stand-in for the RobotStudio host: a vertex of a body's geometry (local to the body).
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class Vertex
    {
        public Vertex(Vector3 position) { Position = position; }

        public Vector3 Position { get; set; }

        internal System.Collections.Generic.List<Edge> Edges { get; } = new System.Collections.Generic.List<Edge>();

        /// <summary>The edges that end at this vertex.</summary>
        public Edge[] GetEdges() => Edges.ToArray();
    }
}
