// Stand-in for the RobotStudio host: a flange of a mechanism (where a tool or another mechanism is mounted).
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    /// <summary>The flange sits at Offset in the frame of its link; its global frame follows the link.</summary>
    public partial struct Flange
    {
        public Flange(GraphicComponent link, Matrix4 offset) { Link = link; Offset = offset; }

        public GraphicComponent Link { get; }
        public Matrix4 Offset { get; }
        public Matrix4 GlobalMatrix => Link.Transform.GlobalMatrix * Offset;
    }
}
