// Stand-in for the RobotStudio host: the WPF tree view of the host's UI library.
namespace DRAVEVIO.Robotics.RobotStudio.UI
{
    public partial class WpfTreeView : System.Windows.Controls.TreeView
    {
    }
}
