// Stand-in for the RobotStudio host: an object holding graphic components (a station or a component group).
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public interface IHasGraphicComponents
    {
        ProjectObjectCollection<GraphicComponent> GraphicComponents { get; }
    }
}
