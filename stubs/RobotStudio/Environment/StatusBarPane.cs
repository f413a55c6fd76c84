// Stand-in for the RobotStudio host: a pane of the status bar holding a WinForms control.
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public partial class StatusBarPane
    {
        public StatusBarPane(Control control) { Control = control; }

        public Control Control { get; }
        public int Width { get; set; }
        public bool ShowBorder { get; set; } = true;
    }
}
