// Stand-in for the RobotStudio host: a ribbon tab and its groups.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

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

    /// <summary>The host's tabs: a tab added while none is active becomes the active one.</summary>
    public partial class RibbonTabCollection : Collection<RibbonTab>
    {
        public RibbonTab this[string id] => this.FirstOrDefault(t => t.Id == id);

        protected override void InsertItem(int index, RibbonTab item)
        {
            base.InsertItem(index, item);
            if (UIEnvironment.ActiveRibbonTab == null)
                UIEnvironment.ActiveRibbonTab = item;
        }
    }
}
