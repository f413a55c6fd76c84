// Stand-in for the RobotStudio host: the windows the host shows, docked or tabbed.
using System.Collections.Generic;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public partial class WindowCollection : List<Window>
    {
        public Window this[string id] => Find(w => w.Id == id);

        public void AddDocked(ToolWindow window, DockStyle dock) => AddDocked(window, dock, null);

        public void AddDocked(ToolWindow window, DockStyle dock, Window relativeTo)
        {
            window.Docked = true;
            if (!Contains(window))
                Add(window);
        }

        public void AddTabbed(ToolWindow window, Window tabbedWith)
        {
            if (!Contains(window))
                Add(window);
        }
    }
}
