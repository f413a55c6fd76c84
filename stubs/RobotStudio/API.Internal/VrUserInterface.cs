// Stand-in for the RobotStudio host: the VR user interface (tab pane, attached panes, the tip text).
using System.Collections.Generic;

namespace RobotStudio.API.Internal
{
    public partial class VrUserInterface
    {
        public VrTabPane TabPane { get; } = new VrTabPane();
        public List<VrPane> Panes { get; } = new List<VrPane>();
        public string TipText { get; private set; }
        public VrPane TipPane { get; private set; }

        public void ShowTip(string text, VrPane pane, bool highlight = true)
        {
            TipText = text;
            TipPane = pane;
        }

        public void HideTip()
        {
            TipText = null;
            TipPane = null;
        }
    }
}
