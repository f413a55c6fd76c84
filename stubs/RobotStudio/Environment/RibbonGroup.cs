// Stand-in for the RobotStudio host: a group of controls in a ribbon tab, with each control's layout.
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public enum RibbonControlLayout
    {
        Large,
        Small,
        SmallWithoutText,
        Medium
    }

    public partial class RibbonGroup
    {
        private readonly Dictionary<CommandBarControl, RibbonControlLayout[]> _layouts = new Dictionary<CommandBarControl, RibbonControlLayout[]>();

        public RibbonGroup(string id, string caption)
        {
            Id = id;
            Caption = caption;
        }

        public string Id { get; }
        public string Caption { get; set; }
        public CommandBarControlCollection Controls { get; } = new CommandBarControlCollection();

        public void SetControlLayout(CommandBarControl control, params RibbonControlLayout[] layout) => _layouts[control] = layout;
    }
}
