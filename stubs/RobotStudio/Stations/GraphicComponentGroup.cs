// Stand-in for the RobotStudio host: a group of graphic components.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class GraphicComponentGroup : GraphicComponent, IHasGraphicComponents
    {
        public GraphicComponentGroup() { GraphicComponents = new ProjectObjectCollection<GraphicComponent>(this); }

        public ProjectObjectCollection<GraphicComponent> GraphicComponents { get; }

        public override string TypeDisplayName => "Group";

        /// <summary>The library the group stands for, null when it is none.</summary>
        public GraphicComponentLibrary Library { get; set; }
    }
}
