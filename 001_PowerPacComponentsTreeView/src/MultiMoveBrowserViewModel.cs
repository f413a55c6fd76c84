using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DRAVEVIO.Robotics.PowerPacComponents.TreeView
{
    /// <summary>
    /// The view model of the multi-move browser: all task nodes of the station and the task nodes chosen to be shown side by side.
    /// </summary>
    public class MultiMoveBrowserViewModel : GenericTreeViewModel
    {
        public static ObservableCollection<ITreeNode> AllTaskNodes { get; set; } = new ObservableCollection<ITreeNode>();
        /// <summary>Null until the multi-move browser is opened.</summary>
        public static ObservableCollection<ITreeNode> SelectedTaskNodes { get; set; }

        public MultiMoveBrowserViewModel(ITreeNode rootNode, List<ITreeNode> treeNodes) : base(rootNode)
        {
            RobotTaskList = treeNodes;
        }
    }
}
