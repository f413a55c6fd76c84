/*
 * Holds a tree-browser view model: one root node as the bound item source, a selection collection
 * whose changes are raised as a static event, and static helpers that copy or move nodes by
 * depth-first search. AddNode and RemoveNode do not search the root they are given. They look up a
 * node with the same InstanceName in MultiMoveBrowserViewModel.SelectedTaskNodes and then search
 * that node's descendants. The parameterless drag-drop overloads read the static Source/Target
 * fields, so those fields must be assigned before the call.
 */
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Media;
using static DRAVEVIO.Robotics.PowerPacComponents.TreeView.GenericTreeViewModel;

namespace DRAVEVIO.Robotics.PowerPacComponents.TreeView
{
    public class GenericTreeViewModel : ViewModelBase
    {
        public ObservableCollection<ITreeNode> BrowserItemSource { get; set; }
        public List<ITreeNode> RobotTaskList { get; set; }

        public ITreeNode SelectedNode { get; set; }
        /// <summary>
        /// Static, so every instance shares this list, and each call to the single-argument
        /// constructor replaces it.
        /// </summary>
        public static List<Tuple<ITreeNode, ITreeNode>> TupleMultiSelectedItems { get; set; }
        public static ObservableCollection<ITreeNode> MultiSelectedElements { get; set; }
        private IList<ITreeNode> selectedElements;
        /// <summary>
        /// The setter only assigns the field when the reference differs and raises no change
        /// notification.
        /// </summary>
        public IList<ITreeNode> SelectedElements
        {
            get
            {
                return this.selectedElements;
            }
            set
            {
                if (this.selectedElements != value)
                {
                    this.selectedElements = value;
                }
            }
        }

        private static System.Windows.Media.Color inactiveItemBackColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#E4ECF4");
        /// <summary>
        /// Static, so one colour applies to all instances; the setter only assigns the field.
        /// </summary>
        public static System.Windows.Media.Color InactiveItemBackColor
        {
            get
            {
                return inactiveItemBackColor;
            }
            set
            {
                if (inactiveItemBackColor != value)
                {
                    inactiveItemBackColor = value;
                }
            }
        }

        private static System.Windows.Media.Color selectedItemBackColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#C1DBFC");
        public static System.Windows.Media.Color SelectedItemBackColor
        {
            get
            {
                return selectedItemBackColor;
            }
            set
            {
                if (selectedItemBackColor != value)
                {
                    selectedItemBackColor = value;
                }
            }
        }
        /// <summary>
        /// These four static fields are the operands of the parameterless DragDropAndCopyItem and
        /// DragDropAndRemoveItem overloads.
        /// </summary>
        public static ITreeNode SourceRootNode;
        public static ITreeNode TargetRootNode;
        public static ITreeNode SourceNode;
        public static ITreeNode TargetNode;
        
        public GenericTreeViewModel(ITreeNode rootNode, List<ITreeNode> treeNodes)
        {
            BrowserItemSource = new ObservableCollection<ITreeNode>() { rootNode };
            RobotTaskList = new List<ITreeNode>();
            // The list passed in is stored by reference, so the caller and this model share the
            // same list object.
            RobotTaskList = treeNodes;
        }
        /// <summary>
        /// Only this constructor creates the selection collections and hooks the change handler;
        /// the two-argument constructor leaves SelectedNodes null.
        /// </summary>
        public GenericTreeViewModel(ITreeNode rootNode)
        {
            BrowserItemSource = new ObservableCollection<ITreeNode>() { rootNode };
            RobotTaskList = new List<ITreeNode>();
            MultiSelectedElements = new ObservableCollection<ITreeNode>();
            SelectedNodes = new ObservableCollection<ITreeNode>();
            // The handler is attached to this collection object only, so assigning a different
            // collection to SelectedNodes later does not raise MultiItemsSelected.
            SelectedNodes.CollectionChanged += SelectedNodes_CollectionChanged;
            TupleMultiSelectedItems = new List<Tuple<ITreeNode, ITreeNode>>();
        }    
       
        public ObservableCollection<ITreeNode> SelectedNodes { get; set; }
        /// <summary>
        /// Any change to SelectedNodes raises the event, including removals and clears, and passes
        /// the whole current collection rather than the changed items.
        /// </summary>
        private void SelectedNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnItemsAdded(SelectedNodes);
        }
        public static event EventHandler<IList<ITreeNode>> MultiItemsSelected;
        private void OnItemsAdded(ObservableCollection<ITreeNode> selectedNodes)
        {
            MultiItemsSelected?.Invoke(this, selectedNodes);
        }
        /// <summary>
        /// Gives the insertion side relative to the selected node among its siblings.
        /// </summary>
        public enum NodeLocation
        {
            before,
            after
        }
        
        /// <summary>
        /// Nothing happens when source and target share an InstanceName. Otherwise the source is
        /// removed before it is inserted, so the target's index is looked up in the tree after the
        /// removal.
        /// </summary>
        public static void DragDropAndRemoveItem(ITreeNode srcRoot, ITreeNode tgtRoot, ITreeNode src, ITreeNode tgt)
        {
            if (!src.InstanceName.Equals(tgt.InstanceName))
            {
                RemoveNode(srcRoot, src);
                AddNode(tgtRoot, tgt, src, NodeLocation.after);
            }
        }
        public static void DragDropAndCopyItem(ITreeNode srcRoot, ITreeNode tgtRoot, ITreeNode src, ITreeNode tgt)
        {
            AddNode(tgtRoot, tgt, src, NodeLocation.after);
        }
        public static void DragDropAndCopyItem(NodeLocation nodeLocation)
        { 
            AddNode(TargetRootNode, TargetNode, SourceNode, nodeLocation);
        }
        /// <summary>
        /// Unlike the four-argument overload, this one does not compare instance names before it
        /// removes and re-inserts.
        /// </summary>
        public static void DragDropAndRemoveItem(NodeLocation nodeLocation)
        {       
            RemoveNode(SourceRootNode, SourceNode);
            AddNode(TargetRootNode, TargetNode, SourceNode, nodeLocation);
        }
        /// <summary>
        /// Returns 0 once the node is inserted and 1 if selectedNode is not found under node. The
        /// direct children are checked first, and the search then recurses depth-first and stops at
        /// the first success. For example, with children [A, B] and B selected, before inserts at
        /// index 1 and after inserts at index 2, which is the end of the list.
        /// </summary>
        private static int FindAndInsertNode(ITreeNode node, ITreeNode selectedNode, ITreeNode addedNode, NodeLocation nodeLocation)
        {
            int depth = 0;
            // Membership and position use the collection's own equality check on ITreeNode, not
            // InstanceName.
            if (node.ChildNodes.Contains(selectedNode))
            {
                if (nodeLocation.Equals(NodeLocation.before))
                {
                    node.ChildNodes.Insert(node.ChildNodes.IndexOf(selectedNode), addedNode);
                }
                else if (nodeLocation.Equals(NodeLocation.after))
                {
                    node.ChildNodes.Insert(node.ChildNodes.IndexOf(selectedNode) + 1, addedNode);
                }
                return 0;
            }
            else
            {
                foreach (ITreeNode item in node.ChildNodes)
                {
                    var result = 1;
                    depth++;
                    if (nodeLocation.Equals(NodeLocation.before))
                    {
                        result = FindAndInsertNode(item, selectedNode, addedNode, NodeLocation.before);
                    }
                    else if (nodeLocation.Equals(NodeLocation.after))
                    {
                        result = FindAndInsertNode(item, selectedNode, addedNode, NodeLocation.after);
                    }
                    if(result == 0)
                    {
                        return 0;
                    }
                }         
            }       
            return 1;
        }
        public static void AddNodeBeforeSelectedNode(ITreeNode rootNode, ITreeNode selectedNode, ITreeNode addedNode)
        {
            try
            {
                AddNode(rootNode, selectedNode, addedNode,NodeLocation.before);
            }
            catch (Exception)
            {

            }
        }

        public static void AddNodeAfterSelectedNode(ITreeNode rootNode, ITreeNode selectedNode, ITreeNode addedNode)
        {
            try
            {
                AddNode(rootNode, selectedNode, addedNode, NodeLocation.after);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// If several task roots share rootNode's InstanceName, each one is tried in order until an
        /// insertion succeeds. If none contains selectedNode, the call returns without doing
        /// anything.
        /// </summary>
        private static void AddNode(ITreeNode rootNode, ITreeNode selectedNode, ITreeNode addedNode, NodeLocation beforeOrAfter)
        {
            foreach (ITreeNode moveRoot in MultiMoveBrowserViewModel.SelectedTaskNodes)
            {
                if (moveRoot.InstanceName.Equals(rootNode.InstanceName))
                {
                    if (FindAndInsertNode(moveRoot, selectedNode, addedNode, beforeOrAfter) == 0)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same lookup as AddNode and removes only the first occurrence found under the
        /// first matching root that contains it.
        /// </summary>
        private static void RemoveNode(ITreeNode rootNode, ITreeNode removeNode)
        {
            foreach (ITreeNode moveRoot in MultiMoveBrowserViewModel.SelectedTaskNodes)
            {
                if (moveRoot.InstanceName.Equals(rootNode.InstanceName))
                {
                    if (FindAndRemoveNode(moveRoot, removeNode) == 0)
                    {
                        return;
                    }                
                }
            }
        }

        /// <summary>
        /// Returns 0 when removeNode was removed from some descendant list and 1 otherwise. Only
        /// the first match found depth-first is removed.
        /// </summary>
        private static int FindAndRemoveNode(ITreeNode node, ITreeNode removeNode)
        {
            int depth = 0;
            if (node.ChildNodes.Contains(removeNode))
            {
                node.ChildNodes.Remove(removeNode);
                return 0;
            }
            else
            {
                foreach (ITreeNode item in node.ChildNodes)
                {
                    var result = 1;
                    depth++;
                    result = FindAndRemoveNode(item, removeNode);
                    if (result == 0)
                    {
                        return 0;
                    }
                }
            }
            return 1;
        }
    }
}
