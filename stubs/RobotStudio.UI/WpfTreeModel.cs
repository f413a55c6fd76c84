// Stand-in for the RobotStudio host: the model behind a WpfTreeView: its root, selection and drag-and-drop rules.
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.RobotStudio.UI
{
    public enum DropTargetFeedback
    {
        None,
        Illegal,
        Move,
        Copy
    }

    public partial class WpfTreeModel : global::RobotStudio.API.Internal.TreeModel
    {
        public WpfTreeModel()
        {
            Root = new WpfTreeNode { OwnerModel = this, IsExpanded = true };
        }

        public WpfTreeNode Root { get; }

        /// <summary>Whether the root nodes are shown expanded when the tree is refreshed.</summary>
        public bool ExpandRootNodes { get; set; } = true;

        public IEnumerable<WpfTreeNode> SelectedNodes => AllNodes(Root).Where(n => n.IsSelected).ToList();

        public WpfTreeNode SelectedNode => SelectedNodes.FirstOrDefault();

        public override IEnumerable<object> GetSelectedObjects() => SelectedNodes.Cast<object>().ToList();

        protected internal virtual DropTargetFeedback GetDropTargetFeedback(object target, object[] draggedObjects, bool copy)
            => DropTargetFeedback.None;

        protected internal virtual void Drop(object target, object[] draggedObjects, bool copy)
        {
        }

        /// <summary>Shown items: the children of the root and of every expanded shown node.</summary>
        internal void RefreshExpandedNodes()
        {
            var shown = new List<WpfTreeNode>();
            AddShown(Root, shown);
            SetShownNodes(shown);
        }

        private static void AddShown(WpfTreeNode node, List<WpfTreeNode> shown)
        {
            foreach (var child in node.Children)
            {
                shown.Add(child);
                if (child.IsExpanded)
                    AddShown(child, shown);
            }
        }

        private static IEnumerable<WpfTreeNode> AllNodes(WpfTreeNode node)
        {
            foreach (var child in node.Children)
            {
                yield return child;
                foreach (var grandChild in AllNodes(child))
                    yield return grandChild;
            }
        }
    }
}
