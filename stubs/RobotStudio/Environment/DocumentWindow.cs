// Stand-in for the RobotStudio host: a document window (e.g. the graphics view) holding a WinForms control.
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public partial class DocumentWindow : Window
    {
        public DocumentWindow(string id, Control control, string caption) : base(id, control, caption) { }
    }
}
