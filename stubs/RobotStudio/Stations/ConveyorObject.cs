// Stand-in for the RobotStudio host: an object carried by a conveyor (the station object a conveyor's robot tracks).
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class ConveyorObject : GraphicComponent
    {
    }
}
