// Stand-in for the RobotStudio host: the coordinate system the VR freehand move works in.
namespace RobotStudio.Services.Graphics.VR
{
    public enum VrFreeHandCoordinateSystem { Root, Object, WorkObject, Tool, Station }

    public static partial class VrFreehandMove
    {
        public static VrFreeHandCoordinateSystem CoordinateSystem { get; set; } = VrFreeHandCoordinateSystem.Station;
    }
}
