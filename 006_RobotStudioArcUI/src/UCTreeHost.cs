using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// WinForms host of the path browser's WPF tree (twin of UCWorkpieceTreeHost).
    /// </summary>
    public partial class UCTreeHost : UserControl
    {
        private readonly UCWpfTree wpfTree;

        public UCTreeHost()
        {
            InitializeComponent();
            wpfTree = new UCWpfTree();
            elementHost1.Child = wpfTree;
        }

        /// <summary>
        /// Gets the path browser's tree.
        /// </summary>
        public UCWpfTree WpfTree
        {
            get { return wpfTree; }
        }
    }
}
