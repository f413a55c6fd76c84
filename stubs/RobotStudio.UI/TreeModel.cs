// Stand-in for the RobotStudio host: the base tree model, holding the items (TreeNodeEx) of the nodes shown.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using DRAVEVIO.Robotics.RobotStudio.UI;

namespace RobotStudio.API.Internal
{
    public partial class TreeModel
    {
        private readonly Dictionary<WpfTreeNode, TreeNodeEx> _items = new Dictionary<WpfTreeNode, TreeNodeEx>();

        /// <summary>The items of the nodes currently shown (children of expanded nodes).</summary>
        public ObservableCollection<TreeNodeEx> ExpandedNodes { get; } = new ObservableCollection<TreeNodeEx>();

        public event PropertyChangedEventHandler NodePropertyChanged;

        /// <summary>The selected nodes.</summary>
        public virtual IEnumerable<object> GetSelectedObjects() => ExpandedNodes.Where(n => n.IsSelected).Select(n => (object)n.Object).ToList();

        internal void RaiseNodePropertyChanged(WpfTreeNode node, string propertyName)
            => NodePropertyChanged?.Invoke(node, new PropertyChangedEventArgs(propertyName));

        internal void SetShownNodes(List<WpfTreeNode> shown)
        {
            ExpandedNodes.Clear();
            foreach (var node in shown)
            {
                if (!_items.TryGetValue(node, out var item))
                    _items[node] = item = new TreeNodeEx(node);
                ExpandedNodes.Add(item);
            }
        }
    }
}
