// Stand-in for the RobotStudio host: the shown item of a tree node, with its own font and colour.
using System.Windows;
using System.Windows.Media;
using DRAVEVIO.Robotics.RobotStudio.UI;

namespace RobotStudio.API.Internal
{
    public partial class TreeNodeEx
    {
        public TreeNodeEx(WpfTreeNode node) { Object = node; }

        /// <summary>The node shown.</summary>
        public WpfTreeNode Object { get; }

        public bool IsSelected { get => Object.IsSelected; set => Object.IsSelected = value; }
        public bool IsExpanded { get => Object.IsExpanded; set => Object.IsExpanded = value; }
        public string EditText => Object.Text;
        public ImageSource Image { get => Object.Image; set => Object.Image = value; }
        public Brush Foreground { get; set; } = Brushes.Black;
        public FontWeight FontWeight { get; set; } = FontWeights.Normal;
    }
}
