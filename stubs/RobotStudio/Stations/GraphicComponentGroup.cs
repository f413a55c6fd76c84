// Stand-in for the RobotStudio host: a group of graphic components.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class GraphicComponentGroup : GraphicComponent
    {
        public GraphicComponentGroup() { GraphicComponents = new ProjectObjectCollection<GraphicComponent>(this); }

        public ProjectObjectCollection<GraphicComponent> GraphicComponents { get; }
    }
}
