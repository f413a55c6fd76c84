/*
 * Base class for the nodes of a components browser tree. It holds the node's project object and
 * its drag, drop and leaf flags, checks edited labels, and builds context menus.
 * ShowContextMenuStrip reads the tree's current selection and maps each selected node to a type
 * key. When the only key is Object, a subclass builds its own popup. Any other set of keys is
 * passed to the host's context menu. A static Changed event, shared by every node, fires after
 * Remove. FindWorkpieceNode walks the singleton NodeWorkpieces three levels deep and marks each
 * visited node as matching a unique id or not.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{

    /// <summary>
    /// Subclasses supply UID and Type and override Init, InitDragDropProperties and
    /// UpdateTreeNodeImage as needed; the base Init only resets the three drag/drop flags.
    /// </summary>
    public abstract class ComponentsBrowserNode : WpfTreeNode
    {
        /// <summary>
        /// Per-instance event, raised only through OnPartValidated with this node as sender.
        /// </summary>
        public event EventHandler ValidatePart;

        #region Data Members

        /// <summary>
        /// Values follow declaration order from 0, so WorkPieces is 0, Part is 3 and Task is 13;
        /// subclasses report one of them through Type.
        /// </summary>
        public enum ComponentsNodeType : int
        {
            WorkPieces,

            Workpiece,

            GraphicComponentGroup,

            Part,

            Body,

            Markup,

            SprayFan,

            SprayFans,

            Conveyor,

            Templates,

            Process,

            GenericData,

            GenericDataType,

            Task
        }
        /// <summary>
        /// Base InitDragDropProperties writes these fields directly, so no change notification goes
        /// out; the properties below write the same fields and do notify.
        /// </summary>
        private bool _isDroppable;
        private bool _isDraggable;
        private bool _isLeafNode;
        /// <summary>
        /// Backing field for Component; subclasses may read it directly.
        /// </summary>
        protected ProjectObject projectObject;
        #endregion

        #region Properties

        /// <summary>
        /// Identifier each subclass supplies; the workpiece nodes return a GUID or the workpiece's
        /// unique id.
        /// </summary>
        internal abstract string UID { get; }

        /// <summary>
        /// Represents the Component type index enum.
        /// </summary>
        public abstract ComponentsNodeType Type { get; }

        /// <summary>
        /// Represents the component in the tree node.
        /// </summary>
        public virtual ProjectObject Component
        {
            get
            {
                return this.projectObject;
            }
            set
            {
                // A null assignment is ignored and the previous object is kept, so once set,
                // Component cannot be cleared through this property.
                if (value != null)
                {
                    this.projectObject = value;
                }

            }
        }
        /// <summary>
        /// Dorppable property of a node.If it is false, node can not take other node as a child ex. spraygun.
        /// </summary>
        internal bool Droppable
        {

            get
            {
                return this._isDroppable;
            }
            set
            {
                this._isDroppable = value;
                OnPropertyChanged("Droppable");
            }
        }

        /// <summary>
        /// Leafnode property of a node.If it is false, node has child nodes in the tree, ex. Robot, etc.
        /// </summary>
        internal bool LeafNode
        {
            get
            {
                return this._isLeafNode;
            }
            set
            {
                this._isLeafNode = value;
                // The notification name is "IsLeafNode", not the property name, so bindings must
                // listen for that name.
                OnPropertyChanged("IsLeafNode");
            }
        }

        /// <summary>
        /// Draggable property of a node.If it is false, node can not be dragged.
        /// </summary>
        internal bool Draggable
        {
            get
            {
                return this._isDraggable;
            }
            set
            {
                this._isDraggable = value;
                OnPropertyChanged("Draggable");
            }
        }


        #endregion
        /// <summary>
        /// Static, so a single subscription receives changes from every node; the sender identifies
        /// which node changed.
        /// </summary>
        public static event ChangedEventHandler Changed;
        protected virtual void OnChanged(EventArgs e)
        {
            // Copying to a local is skipped, so the handler list is read twice; with no
            // subscribers nothing is raised.
            if (ComponentsBrowserNode.Changed != null)
            {
                Changed(this, e);
            }
        }
        public bool ExpandAll(bool expand)
        {
            return true;
        }

        /// <summary>
        /// Initialization routine.
        /// </summary>
        protected virtual void Init()
        {
            // Virtual dispatch: a subclass override of InitDragDropProperties runs here, not the
            // base version.
            this.InitDragDropProperties();
        }

        /// <summary>
        /// Initialization all drag and drop related properties as false.
        /// </summary>
        protected virtual void InitDragDropProperties()
        {
            // Fields are written directly so that initialisation raises no property-change
            // notifications.
            this._isDroppable = false;
            this._isDraggable = false;
            this._isLeafNode = false;
        }

        public virtual void UpdateToolTipText()
        {
            // The tooltip is a snapshot of the label; call again after the text changes.
            this.ToolTip = this.Text;

        }
        /// <summary>
        /// Updates the images to be used for the TreeView nodes.
        /// </summary>
        public virtual void UpdateTreeNodeImage()
        {
        }
        /// <summary>
        /// Overridable hook; the default applies only the empty-name rule in CheckLabelEdit.
        /// </summary>
        public virtual bool CheckAfterLabelEdit(string newLabel, out string errorMsg)
        {
            return this.CheckLabelEdit(newLabel, out errorMsg);
        }

        /// <summary>
        /// A null label counts as no edit and passes. A label of only spaces fails: "   " trims to
        /// "" and returns false with the MSG_EMPTY_NAME text. Only the space character is trimmed,
        /// so a label made only of tabs passes, and " a" passes.
        /// </summary>
        private bool CheckLabelEdit(string newLabel, out string errorMsg)
        {
            errorMsg = string.Empty;

            if (newLabel == null)
                return true;

            if (newLabel.TrimStart(new char[] { ' ' }) == string.Empty)
            {
                //Empty
                errorMsg = ResManager.GetString("MSG_EMPTY_NAME");
                return false;
            }


            return true;
        }

        public void ShowContextMenuStrip(Point location, UCWpfWorkpieceTree browserTreeViewObj)
        {
            // One key per kind of selected node, without duplicates.
            List<object> NodeType = GetMultiSelectedObjectsType(browserTreeViewObj);
            if (NodeType != null)
            {
                object[] nodeArray = NodeType.ToArray();
                // The Object key comes from generic data, workpieces and process nodes; these get
                // a popup built by the node class itself.
                if (nodeArray.Contains(typeof(Object)))
                {
                    if (browserTreeViewObj != null)
                    {
                        // With one selected node and one key, the single-node menu is built. With
                        // several selected nodes that all map to Object, for example a generic
                        // data node and a process node, the multi-node menu is built. If Object is
                        // mixed with other keys, no menu is shown.
                        if (browserTreeViewObj._treeView.TreeModel.GetSelectedObjects().ToList().Count == 1 && nodeArray.Count() == 1)
                        {
                            CommandBarContextPopup contextMenu = CreateContextMenuItems(NodeType);
                            if (contextMenu != null)
                                contextMenu.Show((int)(location.X), (int)(location.Y));
                        }
                        else if (browserTreeViewObj._treeView.TreeModel.GetSelectedObjects().ToList().Count > 1 && nodeArray.Count() == 1)
                        {
                            CommandBarContextPopup contextMenu = CreateContextMenuItemsMultiNodes(NodeType);
                            if (contextMenu != null)
                                contextMenu.Show((int)(location.X), (int)(location.Y));
                        }
                    }
                }
                else
                {

                    // Every other selection, including one whose nodes map to no key (an empty
                    // array), is passed to the host's context menu, keyed by the object types.
                    UIEnvironment.ShowContextMenu(nodeArray, (int)(location.X), (int)(location.Y));
                }
            }
        }
        /// <summary>
        /// Default returns null, so no popup is shown unless a subclass overrides it.
        /// </summary>
        internal virtual CommandBarContextPopup CreateContextMenuItems(List<object> types)
        {
            return null;
        }
        /// <summary>
        /// Default returns null; only a subclass override produces a multi-node popup.
        /// </summary>
        internal virtual CommandBarContextPopup CreateContextMenuItemsMultiNodes(List<object> types)
        {
            return null;
        }
        /// <summary>
        /// Get the current selected objects type
        /// </summary>
        /// <param name="browserTree"></param>
        /// <returns></returns>
        private List<object> GetMultiSelectedObjectsType(UCWpfWorkpieceTree browserTree)
        {
            // Each key is added at most once, so the result's count is the number of distinct
            // keys, not the number of selected nodes.
            List<object> nodeType = new List<object>();
            List<object> selectedObjects = browserTree._treeView.TreeModel.GetSelectedObjects().ToList();
            for (int i = 0; i < selectedObjects.Count; i++)
            {
                object selectedObject = selectedObjects[i];
                // Checks run in this order and stop at the first match. A selected object of any
                // other class adds no key.
                if (selectedObject is NodeGenericData)
                {
                    if (!nodeType.Contains(typeof(Object)))
                    {
                        nodeType.Add(typeof(Object));
                    }
                }
                else if (selectedObject is NodeWorkpieces)
                {
                    if (!nodeType.Contains(typeof(Object)))
                    {
                        nodeType.Add(typeof(Object));
                    }
                }
                else if (selectedObject is NodeProcess)
                {
                    if (!nodeType.Contains(typeof(Object)))
                    {
                        nodeType.Add(typeof(Object));
                    }

                }
                else if (selectedObject is NodeWorkpiece)
                {
                    // Workpiece nodes and markup group nodes share the GraphicComponentGroup key,
                    // so selecting both still yields a single key.
                    if (!nodeType.Contains(typeof(GraphicComponentGroup)))
                    {
                        nodeType.Add(typeof(GraphicComponentGroup));
                    }
                }
                else if (selectedObject is NodeMarkupGCG)
                {
                    if (!nodeType.Contains(typeof(GraphicComponentGroup)))
                    {
                        nodeType.Add(typeof(GraphicComponentGroup));
                    }
                }
                else if (selectedObject is NodeMarkUpPart)
                {
                    // Markup part nodes map to Part.
                    if (!nodeType.Contains(typeof(Part)))
                    {
                        nodeType.Add(typeof(Part));
                    }
                }


            }
            return nodeType;
        }


        /// <summary>
        /// Raises ValidatePart on this node; with no subscribers nothing happens.
        /// </summary>
        internal  void OnPartValidated(EventArgs e)
        {
            ValidatePart?.Invoke(this, e);
        }

        public void HighlightNode(string nodeUID)
        {
            try
            {
                // Without a components browser, the method returns before touching the tree view.
                if(UIManager.Instance.PowerPacComponentsBrowser == null)
                {
                    return;
                }
                var compTreeView = UIManager.Instance.PowerPacComponentsBrowser.ComponentsTreeView;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so callers never see a failure here.
                Helper.ErrorLog(ex);
            }

        }

        /// <summary>
        /// The node is detached first and the static Changed event is raised afterwards, so
        /// handlers see the tree without this node.
        /// </summary>
        public void Remove()
        {
            base.Remove();
            this.OnChanged(EventArgs.Empty);

        }

        /// <summary>
        /// Returns every workpiece, markup group and markup part node under NodeWorkpieces, each
        /// paired with whether its tag's unique id equals uniqueId. Example: workpiece "A" holds
        /// group "B", which holds part "C"; searching for "B" gives {A:false, B:true, C:false}.
        /// </summary>
        public static Dictionary<ComponentsBrowserNode, bool> FindWorkpieceNode(string uniqueId)
        {
            Dictionary<ComponentsBrowserNode, bool> found = new Dictionary<ComponentsBrowserNode, bool>();
            for (int i = 0; i < NodeWorkpieces.Instance.Children.Count; i++)
            {
                var node = (ComponentsBrowserNode)NodeWorkpieces.Instance.Children[i];
                // A workpiece node without a tag is recorded as not matching; a tagged one is read
                // as an ArcWorkpiece.
                if (NodeWorkpieces.Instance.Children[i].Tag != null && ((ArcWorkpiece)NodeWorkpieces.Instance.Children[i].Tag).WorkPieceUniqueId.Equals(uniqueId))
                {

                    found.Add(node, true);
                }
                else
                {
                    found.Add(node, false);
                }
                for (int j = 0; j < node.Children.Count; j++)
                {
                    var child = (ComponentsBrowserNode)node.Children[j];
                    // Second-level children are cast to NodeMarkupGCG and their tags read as
                    // ArcMarkupGCG, so this level must hold only markup group nodes with tags.
                    var markupNode = (NodeMarkupGCG)node.Children[j];
                    if (child != null && ((ArcMarkupGCG)node.Children[j].Tag).MarkupGCGUniqueId.Equals(uniqueId))
                    {

                        // A matching node already in the map is skipped; a non-matching one is
                        // always added.
                        if(!found.ContainsKey(markupNode))
                            found.Add(markupNode, true);
                    }
                    else
                    {
                        found.Add(markupNode, false);
                    }
                    // The third level is walked only when the group has a child collection; its
                    // nodes are read as NodeMarkUpPart with ArcMarkUpPart tags.
                    if (child?.Children != null)
                    {
                        for (int k = 0; k < child.Children.Count; k++)
                        {
                            var markUpPartChild = (ComponentsBrowserNode)child.Children[k];
                            var markupPartNode = (NodeMarkUpPart)child.Children[k];
                            if (markUpPartChild != null && ((ArcMarkUpPart)child.Children[k].Tag).PartUniqueId.Equals(uniqueId))
                            {

                                if (!found.ContainsKey(markupPartNode))
                                    found.Add(markupPartNode, true);
                            }
                            else
                            {
                                found.Add(markupPartNode, false);
                            }
                        }

                    }

                }

            }
            // Matches are not removed, so callers filter on the true values themselves.
            return found;
        }

    }
}
