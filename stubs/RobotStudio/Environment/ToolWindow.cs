// Stand-in for the RobotStudio host: a dockable tool window holding a WinForms control, shown on chosen ribbon tabs.
using System.Collections.Generic;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public partial class ToolWindow : Window
    {
        private readonly Dictionary<string, bool> _tabVisibility = new Dictionary<string, bool>();

        public ToolWindow(string id, Control control, string caption) : base(id, control, caption) { }

        public System.Drawing.Size PreferredSize { get; set; }
        public CloseButtonBehavior CloseButtonBehavior { get; set; }
        public bool DefaultTabVisibility { get; set; } = true;
        public bool ActiveTab { get; set; }
        public bool Docked { get; internal set; }

        public void SetTabVisibility(string ribbonTabId, bool visible) => _tabVisibility[ribbonTabId] = visible;
    }
}
