// Stand-in for the RobotStudio host: a task as the controller's task panel lists it.
namespace RobotStudio.Services.RobApi
{
    public partial class RobTaskPanelInfo
    {
        public RobTaskPanelInfo(string name, bool isMotionTask, RobTaskSelectionState state)
        {
            Name = name;
            IsMotionTask = isMotionTask;
            State = state;
        }

        public string Name { get; }

        public bool IsMotionTask { get; }

        public RobTaskSelectionState State { get; set; }
    }
}
