// Stand-in for the RobotStudio host: a graphics material of one colour.
using System.Drawing;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum GfxMaterialFilter
    {
        All = -1
    }

    public partial class Material
    {
        public Material(Color color) { Color = color; }

        public Color Color { get; }
    }
}
