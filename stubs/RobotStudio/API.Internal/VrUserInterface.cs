// Stand-in for the RobotStudio host: the VR user interface (tab pane, attached panes, the tip).
using System.Collections.Generic;

namespace RobotStudio.API.Internal
{
    public partial class VrUserInterface
    {
        public VrTabPane TabPane { get; } = new VrTabPane();
        public List<VrPane> Panes { get; } = new List<VrPane>();

        public void ShowTip(string text, VrPane pane, bool highlight = true)
        {
        }

        public void HideTip()
        {
        }
    }
}
