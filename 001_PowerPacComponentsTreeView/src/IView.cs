namespace DRAVEVIO.Robotics.PowerPacComponents.TreeView
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Contract for the view that hosts the tree. AddTreeView adds one node, and
    /// AddAllTasksTreeView takes a whole collection at once.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Adds the given treenode to the containing view.
        /// </summary>
        /// <param name="treeNode">TreeNode to be added to the view.</param>
        void AddTreeView(ITreeNode treeNode);

        /// <summary>
        /// Add all the nodes to the Treeview.
        /// </summary>
        /// <param name="treeNodes">Add the nodes (Files, Task, Modules) to the Treeview.</param>
        void AddAllTasksTreeView(ObservableCollection<ITreeNode> treeNodes);
    }
}
