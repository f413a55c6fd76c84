using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Base of the programming-browser nodes: a tree node for an arc object (task, program, path, instruction),
    /// found again by its UID through the node collection.
    /// </summary>
    public abstract class ArcInstructionNode : WpfTreeNode
    {
        /// <summary>
        /// An entry of the node collection.
        /// </summary>
        public class ArcNodeEntry
        {
            public string UID { get; set; }
            public ArcInstructionNode ArcNode { get; set; }
        }

        /// <summary>
        /// The nodes of the programming browser, by UID.
        /// </summary>
        public static List<ArcNodeEntry> ArcNodeCollection { get; } = new List<ArcNodeEntry>();

        private bool _isDroppable;
        private bool _isDraggable;
        private bool _isLeafNode;

        protected ArcInstructionNode()
        {
        }

        protected ArcInstructionNode(ArcProjectObject arcObject)
        {
            RefBaseObject = arcObject;
            Text = arcObject?.Name;
        }

        /// <summary>
        /// The arc object shown by the node.
        /// </summary>
        public ArcProjectObject RefBaseObject { get; set; }

        internal abstract string UID { get; }

        internal bool Droppable
        {
            get { return _isDroppable; }
            set { _isDroppable = value; OnPropertyChanged("Droppable"); }
        }

        internal bool Draggable
        {
            get { return _isDraggable; }
            set { _isDraggable = value; OnPropertyChanged("Draggable"); }
        }

        internal bool LeafNode
        {
            get { return _isLeafNode; }
            set { _isLeafNode = value; OnPropertyChanged("LeafNode"); }
        }

        /// <summary>
        /// The task node above this node.
        /// </summary>
        internal ArcInstructionNode TaskNode
        {
            get
            {
                WpfTreeNode node = this;
                while (node != null && !(node is NodeTask))
                    node = node.Parent;
                return node as ArcInstructionNode;
            }
        }

        /// <summary>
        /// The programming browser's node of the UID: the multi-move browser's nodes carry the same UIDs but hang in no
        /// node's Children (only in ChildNodes), so they are not found here.
        /// </summary>
        public static ArcInstructionNode FindArcNode(string uid)
            => ArcNodeCollection.LastOrDefault(x => x.UID == uid && x.ArcNode.Parent != null)?.ArcNode;

        protected virtual void Init()
        {
            InitDragDropProperties();
        }

        protected virtual void InitDragDropProperties()
        {
            _isDroppable = false;
            _isDraggable = false;
            _isLeafNode = false;
        }

        public virtual void UpdateTreeNode()
        {
            UpdateTreeNodeText();
        }

        public virtual void UpdateTreeNodeText()
        {
            if (RefBaseObject != null)
                Text = RefBaseObject.Name;
        }

        public virtual void UpdateToolTipText()
        {
            ToolTip = Text;
        }

        /// <summary>
        /// The tool tip of a move: its name and its targets.
        /// </summary>
        protected void UpdateMoveInstructionToolTipText(ArcMoveInstruction moveInstruction)
        {
            if (moveInstruction?.MoveInstruction == null)
            {
                UpdateToolTipText();
                return;
            }
            var targets = moveInstruction.MoveInstruction.GetAllRobTargets().Select(t => t.Name).ToList();
            ToolTip = targets.Count > 0 ? Text + " (" + string.Join(", ", targets) + ")" : Text;
        }

        public virtual bool CheckAfterLabelEdit(string newLabel, out string errorMsg)
        {
            errorMsg = string.Empty;
            if (newLabel == null)
                return true;
            if (newLabel.Trim() == string.Empty)
            {
                errorMsg = ResManager.GetString("MSG_EMPTY_NAME");
                return false;
            }
            return true;
        }

        protected void AddNodeInHash()
        {
            if (UID == null)
                return;
            RemoveNodeFromHash();
            ArcNodeCollection.Add(new ArcNodeEntry { UID = UID, ArcNode = this });
        }

        protected void RemoveNodeFromHash()
        {
            ArcNodeCollection.RemoveAll(x => x.ArcNode == this);
        }

        internal virtual void Remove()
        {
            RemoveNodeFromHash();
            base.Remove();
        }

        internal virtual CommandBarContextPopup CreateContextMenuItems(List<object> types)
        {
            return null;
        }

        internal virtual CommandBarContextPopup CreateContextMenuItemsMultiNodes(List<object> types)
        {
            return null;
        }

        /// <summary>
        /// Shows the context menu of the selected nodes: the node's own menu, else the host's menu of their station objects.
        /// </summary>
        public void ShowContextMenuStrip(Point location, UCWpfTree browserTreeViewObj)
        {
            List<object> selected = browserTreeViewObj.TreeModel.GetSelectedObjects().ToList();
            List<object> types = selected.OfType<ArcInstructionNode>()
                .Select(n => (object)(n.RefBaseObject?.ProjectObject?.GetType() ?? typeof(object)))
                .Distinct().ToList();
            if (types.Count != 1)
                return;
            CommandBarContextPopup contextMenu = selected.Count == 1 ? CreateContextMenuItems(types) : CreateContextMenuItemsMultiNodes(types);
            if (contextMenu != null)
                contextMenu.Show((int)location.X, (int)location.Y);
            else
                UIEnvironment.ShowContextMenu(types.ToArray(), (int)location.X, (int)location.Y);
        }
    }
}
