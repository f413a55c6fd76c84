using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// WinForms host of the path browser's WPF tree (twin of UCWorkpieceTreeHost).
    /// </summary>
    public class UCTreeHost : UserControl
    {
        private readonly System.Windows.Forms.Integration.ElementHost elementHost1;
        private readonly UCWpfTree wpfTree;

        public UCTreeHost()
        {
            elementHost1 = new System.Windows.Forms.Integration.ElementHost
            {
                Dock = DockStyle.Fill,
                Name = "elementHost1"
            };
            Controls.Add(elementHost1);
            Name = "UCTreeHost";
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
