// Stand-in for the RobotStudio host: a ribbon tab and its groups.
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public partial class RibbonTab
    {
        public RibbonTab(string id, string caption)
        {
            Id = id;
            Caption = caption;
        }

        public string Id { get; }
        public string Caption { get; set; }
        public bool Visible { get; set; } = true;
        public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>();

        public override string ToString() => Caption;
    }

    public partial class RibbonTabCollection : List<RibbonTab>
    {
        public RibbonTab this[string id] => Find(t => t.Id == id);
    }
}
