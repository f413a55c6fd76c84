// Stand-in for the RobotStudio host: a menu pane shown as a tab of the VR tab pane.
using System.Drawing;

namespace RobotStudio.API.Internal
{
    public partial class VrTabMenuPane : VrMenuPane
    {
        public VrTabMenuPane(string name, Image image, double width, double height) : base(null, width, height)
        {
            Name = name;
            Image = image;
        }

        public string Name { get; }
        public Image Image { get; }
    }
}
