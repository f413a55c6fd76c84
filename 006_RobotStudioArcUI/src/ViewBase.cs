using DRAVEVIO.Robotics.PowerPacComponents.TreeView;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Base of the view models: tells the bound views which property changed.
    /// </summary>
    public class ViewBase : ViewModelBase
    {
        protected void NotifyPropertyChanged(string propertyName) => OnPropertyChanged(propertyName);
    }
}
