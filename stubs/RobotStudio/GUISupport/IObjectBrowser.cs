// Stand-in for the RobotStudio host: the host's object browser window control, showing its WPF tree.
using DRAVEVIO.Robotics.RobotStudio.UI;

namespace DRAVEVIOInternal.GUISupport
{
    public interface IObjectBrowser
    {
        WpfTreeView TreeView { get; }
    }
}
