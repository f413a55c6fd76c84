// Stand-in for the RobotStudio host: a frame (coordinate system) station object.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class Frame : GraphicComponent
    {
    }
}
