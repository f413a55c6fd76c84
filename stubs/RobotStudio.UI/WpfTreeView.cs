// Stand-in for the RobotStudio host: the WPF tree view of the host's UI library, showing a WpfTreeModel.
namespace DRAVEVIO.Robotics.RobotStudio.UI
{
    public partial class WpfTreeView : System.Windows.Controls.TreeView
    {
        private WpfTreeModel _treeModel;

        public WpfTreeModel TreeModel
        {
            get => _treeModel;
            set
            {
                _treeModel = value;
                ItemsSource = value?.Root.Children;
            }
        }

        /// <summary>Starts the label edit of the selected node.</summary>
        public void RenameSelectedNode() { }

        /// <summary>Rebuilds the shown items from the model.</summary>
        public void Refresh(bool keepExpanded)
        {
            TreeModel?.RefreshExpandedNodes();
            Items.Refresh();
        }
    }
}
