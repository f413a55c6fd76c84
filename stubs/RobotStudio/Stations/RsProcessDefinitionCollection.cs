// Stand-in for the RobotStudio host: the process definitions of a task, found by name.
using DRAVEVIO.Robotics.RobotStudio;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsProcessDefinitionCollection : ProjectObjectCollection<RsProcessDefinition>
    {
        public RsProcessDefinitionCollection(ProjectObject owner) : base(owner) { }
    }
}
