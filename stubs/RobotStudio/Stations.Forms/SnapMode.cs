// Stand-in for the RobotStudio host: where a graphics pick snaps to.
namespace DRAVEVIO.Robotics.RobotStudio.Stations.Forms
{
    public enum SnapMode
    {
        None = 0,
        Off = None,
        Vertex = 1,
        Edge = 2,
        Face = 3,
    }
}
