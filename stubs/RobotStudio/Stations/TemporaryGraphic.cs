// Stand-in for the RobotStudio host: a temporary graphic drawn in the 3D view (kept as a record, not drawn).
using System.Drawing;
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations.Forms
{
    public partial class TemporaryGraphic
    {
        public TemporaryGraphic(TemporaryGraphicCollection owner, string kind, Matrix4 frame, Color color)
        {
            Owner = owner; Kind = kind; Frame = frame; Color = color; Matrix = frame;
        }

        public TemporaryGraphicCollection Owner { get; private set; }
        public string Kind { get; }
        public Matrix4 Frame { get; }
        public Color Color { get; set; }
        public bool Visible { get; set; } = true;
        /// <summary>Where the graphic is now (moving it does not change Frame, where it was drawn).</summary>
        public Matrix4 Matrix { get; set; }
        public string Text { get; set; }

        public void ContinueTrace(Vector3 point, Color color, bool newSegment) { }

        /// <summary>Removes the graphic from its collection.</summary>
        public void Delete()
        {
            Owner?.Remove(this);
            Owner = null;
        }
    }
}
