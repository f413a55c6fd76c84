// Stand-in for the RobotStudio host: a VR pane holding menu items.
using System.Collections.Generic;

namespace RobotStudio.API.Internal
{
    public partial class VrMenuPane : VrPane
    {
        public VrMenuPane(VrTrackedDevice device, double width, double height) : base(device, width, height) { }

        public List<VrMenuItem> Items { get; } = new List<VrMenuItem>();
    }
}
