/*
 * Puts the WPF workpiece tree inside a WinForms UserControl: the constructor creates the tree,
 * sets it as the ElementHost child, and WorkpieceTree returns that same instance.
 */
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public partial class UCWorkpieceTreeHost : UserControl
    {
        UCWpfWorkpieceTree workpieceTree;
        public UCWorkpieceTreeHost()
        {
            InitializeComponent();
            workpieceTree = new UCWpfWorkpieceTree();
            elementHost1.Child = workpieceTree;
        }

        /// <summary>
        /// Gets the workpiecetree instance
        /// </summary>
        public UCWpfWorkpieceTree WorkpieceTree
        {
            get { return workpieceTree; }
        }
    }
}
