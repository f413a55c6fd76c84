// Stand-in for the RobotStudio host: the header shown above a node's children in the host's WPF tree.
using System.Windows.Media;

namespace DRAVEVIO.Robotics.RobotStudio.UI
{
    public partial class WpfTreeHeader
    {
        public WpfTreeHeader(string text, int imageIndex, ImageSource image = null)
        {
            Text = text;
            ImageIndex = imageIndex;
            Image = image;
        }

        public string Text { get; set; }
        public int ImageIndex { get; set; }
        public ImageSource Image { get; set; }
    }
}
