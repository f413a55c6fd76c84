/*
 * Wraps one ArcMoveInstruction as a node of the path browser tree and supplies the label, icon,
 * tooltip, selection and drag state that the tree view binds to. The main constructor stores the
 * instruction, builds the node GUID from the instruction ID and runs Init, which registers the
 * node, sets its drag flags and refreshes its image. UpdateTreeNodeText picks the label and writes
 * an icon key into imageID, and UpdateImageKey later turns that key into a bitmap, so the two
 * share imageID and the text step must run first for the icon to match. The browser's
 * IsTargetSelectionMode switches both between a target view and an instruction view with
 * reachability overlays. Selection and drag-over are handed to MultiMoveNodeHelper so that the
 * panes of a multi-move browser stay in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIOInternal.GUISupport;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView.Interfaces;
using System.Runtime.CompilerServices;
using DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser;
using System.Collections.ObjectModel;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public class NodeMove : ArcInstructionNode,ITreeNode, INotifyPropertyChanged,IDragDrop
    {

        #region NodeMove Members
        /// <summary>
        /// Backs UID; holds the instruction ID in the main constructor and the GUID string in the
        /// second constructor.
        /// </summary>
        private string uid;
        private string _name;
        private bool _isSelected;
        private string toolTipText;
        public ImageSource _image;
        public bool _isDraggable;
        /// <summary>
        /// Icon key written by UpdateTreeNodeText and read by UpdateImageKey; it stays "RsTarget"
        /// until UpdateTreeNodeText picks another key.
        /// </summary>
        private string imageID = "RsTarget";
        private FontWeight itemFontWeight = FontWeights.Normal;
        private Brush itemForeGround = Brushes.Black;
        /// <summary>
        /// Starts true; IsDroppable only raises a notification when the value really changes.
        /// </summary>
        public bool _isDroppable = true;
        /// <summary>
        /// retrieves movetarget.
        /// </summary>
        public ArcMoveInstruction RefMoveInst
        {
            // Typed view of RefBaseObject; it is null when the base object is not an
            // ArcMoveInstruction, which UpdateTreeNodeText checks before any other work.
            get { return RefBaseObject as ArcMoveInstruction; }
            set { RefBaseObject = value; }
        }
        /// <summary>
        /// gets identifier.
        /// </summary>
        internal override string UID
        {
            get { return uid; }
        }


        #endregion

        /// <summary>
        /// The steps run in a fixed order: the base constructor runs first, InstanceName copies
        /// whatever Text holds at that point, the collections and commands are created, and Init
        /// runs last so that its image refresh sees a complete node.
        /// </summary>
        public NodeMove(ArcMoveInstruction moveInstruction)
            : base(moveInstruction)
        {
            RefMoveInst = moveInstruction;
            uid = moveInstruction.ID;
            InstanceName = Text;
            // new Guid(string) throws FormatException unless the instruction ID is in a GUID
            // format, so this constructor needs GUID-shaped IDs.
            GUID = new Guid(moveInstruction.ID);
            ChildNodes = new ObservableCollection<ITreeNode>();
            ContextMenus = new ObservableCollection<ITreeNodeContextMenu>();
            SelectedTreeNode = this;
            // The commands route the tree view's drop and drag-over events to the private handlers
            // further down.
            DropItemCommand = new RelayCommand((t1) => this.DropItem(t1));
            DragOverItemCommand = new RelayCommand((t1, t2) => this.DragOver(t1, t2));
            Init();
        }



        #region NodeBase...
        /// <summary>
        /// Defines behavior when node is created.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            // The node is registered before its image is built, so lookups by unique ID, such as
            // the one in DragOver, can find it.
            AddNodeInHash();
            InitDragDropProperties();
            UpdateTreeNode();
        }

        /// <summary>
        /// Updates the TreeView node text.
        /// </summary>
        public override void UpdateTreeNodeText()
        {
            base.UpdateTreeNodeText();
                if (RefMoveInst== null)
                    return;

            // Target view: the label lists every robtarget of the instruction, each followed by a
            // space, so targets p10 and p20 give "p10 p20 ". With no robtargets the joint target's
            // display name and icon are used instead, and with neither, Text and imageID keep
            // their earlier values.
            if (UIManager.Instance.PowerPacPathBrowser.IsTargetSelectionMode)
            {
                IEnumerable<RsRobTarget> robtargets = RefMoveInst.MoveInstruction.GetAllRobTargets();
                if (robtargets.Count() > 0)
                {
                    StringBuilder taget = new StringBuilder();
                    foreach (RsRobTarget rt in robtargets)
                    {
                        taget.Append(rt.Name + " ");
                    }
                    Text = taget.ToString();
                    imageID = "RsTarget";
                }
                else if (RefMoveInst.ToJointTarget != null)
                {
                    Text = RefMoveInst.ToJointTarget.DisplayName;
                    imageID = "RsJointTarget";
                }
            }
            else
            {
                // Instruction view: Text starts as the full name. When a to-point exists, it
                // becomes the first space-separated word of the name followed by the point, so
                // Name "MoveL p20,v100" with ToPointName "p20" gives "MoveL p20".
                Text = RefMoveInst.Name;
                if (!string.IsNullOrEmpty(RefMoveInst.ToPointName))
                {
                    // The linear icon is the default and the checks below can override it, each
                    // with an _Invisible variant chosen from MoveInstruction.Visible.
                    imageID = (RefMoveInst.MoveInstruction).Visible ? "RsMoveInstructionL" : "RsMoveInstructionL_Invisible";
                    Text = string.Format("{0} {1}", RefMoveInst.Name.Split(new char[] { ' ' })[0], RefMoveInst.ToPointName);
                    if (!string.IsNullOrEmpty(RefMoveInst.ViaPointName))
                    {
                        // With a via point the label has three words, such as "MoveL v1 p20".
                        Text = string.Format("{0} {1} {2}", RefMoveInst.Name.Split(new char[] { ' ' })[0], RefMoveInst.ViaPoint.Name, RefMoveInst.ToPointName);
                    }
                    // The comparison ignores case, so "movej ..." also selects the joint icon.
                    if (RefMoveInst.Name.StartsWith("MoveJ", StringComparison.InvariantCultureIgnoreCase))
                    {
                        imageID = (RefMoveInst.MoveInstruction).Visible ? "RsMoveInstructionJ" : "RsMoveInstructionJ_Invisible";
                    }
                    // This check runs last, so for a circular instruction its label "keyword
                    // cirpoint topoint" and the C icon replace anything set by the via or MoveJ
                    // steps.
                    if (RefMoveInst.CirPoint != null)
                    {
                        Text = string.Format("{0} {1} {2}", RefMoveInst.Name.Split(new char[] { ' ' })[0], RefMoveInst.CirPoint.Name, RefMoveInst.ToPointName);
                        imageID = (RefMoveInst.MoveInstruction).Visible ? "RsMoveInstructionC" : "RsMoveInstructionC_Invisible";
                    }
                }
                else if (RefMoveInst.ToJointTarget != null)
                {
                    // With no to-point name but a joint target, only the icon changes and Text
                    // stays the full instruction name.
                    imageID = (RefMoveInst.MoveInstruction).Visible ? "RsMoveInstructionJ" : "RsMoveInstructionJ_Invisible";
                }
            }
            // The tooltip is rebuilt after every label change except the early return when there
            // is no instruction.
            UpdateToolTipText();
        }

        /// <summary>
        /// Updates tool tip text of the node.
        /// </summary>
        public override void UpdateToolTipText()
        {
            UpdateMoveInstructionToolTipText(RefMoveInst);
        }

        /// <summary>
        /// Updates image of  the node.
        /// </summary>
        public override void UpdateTreeNode()
        {
            base.UpdateTreeNode();
            UpdateImageKey();
        }

        /// <summary>
        /// Defines DragDrop behavior of the move node.
        /// </summary>
        protected override void InitDragDropProperties()
        {
            // Move nodes accept drops but cannot be dragged, and they are leaves with no children.
            Droppable = true;
            Draggable = false;
            LeafNode = true;
        }


        #endregion
        #region Node Methods

        /// <summary>
        /// Updates image of movetarget.
        /// </summary>
        private void UpdateImageKey()
        {
            // Target view icon: the visible icon from imageID wins whenever either the to-point or
            // the joint target is visible. Otherwise a hidden to-point takes precedence over a
            // hidden joint target. When neither exists, imageID is used.
            if (UIManager.Instance.PowerPacPathBrowser.IsTargetSelectionMode)
            {
                if ((RefMoveInst.ToPoint != null && RefMoveInst.ToPoint.Visible) || (RefMoveInst.ToJointTarget != null && RefMoveInst.ToJointTarget.Visible))
                {

                    Image = new BitmapImage(UIDef.ImageSource(imageID, ".png"));
                }
                else if ((RefMoveInst.ToPoint != null && !RefMoveInst.ToPoint.Visible))
                {
                    Image = new BitmapImage(UIDef.ImageSource("RsTarget_Invisible", ".png"));
                }
                else if (RefMoveInst.ToJointTarget != null && !RefMoveInst.ToJointTarget.Visible)
                {
                    Image = new BitmapImage(UIDef.ImageSource("RsJointTarget_Invisible", ".png"));
                }
                else
                {
                    Image = new BitmapImage(UIDef.ImageSource(imageID, ".png"));
                }
                NodeImage = Image;
            }
            else
            {

                // Instruction view icon: NotReachableByMechanicalGroup adds Overlay2 and
                // NotReachableByRobot adds Overlay8 to the imageID bitmap. Every other state shows
                // the plain icon.
                switch (RefMoveInst.MoveInstruction.Reachable)
                {
                    case ReachabilityState.NotReachableByMechanicalGroup:
                        Image = TreeImageHelper.AddOverlay(new BitmapImage(UIDef.ImageSource(imageID, ".png")), TreeImageOverlay.Overlay2);
                        NodeImage = Image;
                        break;
                    case ReachabilityState.NotReachableByRobot:
                        Image = TreeImageHelper.AddOverlay(new BitmapImage(UIDef.ImageSource(imageID, ".png")), TreeImageOverlay.Overlay8);
                        NodeImage = Image;
                        break;
                    default:
                        Image = new BitmapImage(UIDef.ImageSource(imageID, ".png"));
                        NodeImage = Image;
                        break;
                }
                // The bound tooltip is copied from the base ToolTip only in this branch; the
                // target view branch leaves ToolTipText as it was.
                ToolTipText = ToolTip;
            }

        }

        /// <summary>
        /// Retrives arcInstruction collection.
        /// </summary>
        /// <returns>movetarget collection.</returns>
        private ArcMoveInstructionCollection GetArcMoveInstructionCollection()
        {
            // Keeps only the ArcMoveInstructions from the browser's selected objects, in their
            // original order; when none are selected it returns an empty collection.
            ArcMoveInstructionCollection collection = new ArcMoveInstructionCollection();

            foreach (ArcProjectObject instruction in UIManager.Instance.PowerPacPathBrowser.SelectedArcObjects)
            {
                if (instruction is ArcMoveInstruction)
                {
                    ArcMoveInstruction move = instruction as ArcMoveInstruction;
                    collection.Add(move);
                }
            }
            return collection;
        }
        #endregion
        #region ITreeNode Members
        public string InstanceName
        {
            get
            {
                return _name;
            }
            set
            {
                // Raises a notification on every set, even when the value is unchanged.
                _name = value;
                OnPropertyChanged("InstanceName");
            }
        }

        public Guid GUID { get; set; }
        public ObservableCollection<ITreeNode> ChildNodes { get; set; }
        public ObservableCollection<ITreeNodeContextMenu> ContextMenus { get; set; }

        public ITreeNode SelectedTreeNode { get; set; }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region ITreeNode Members
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // SelectedTreeNode and the context menu subscription are refreshed before the
                // guard below, so they update even when the selection state itself does not
                // change.
                try
                {
                    SelectedTreeNode = this;
                    MultiMoveNodeHelper.SubscribeContextMenu(SelectedTreeNode);

                    // With two or more elements multi-selected, the new value is ignored and no
                    // notification is raised.
                    if (GenericTreeViewModel.MultiSelectedElements.Count <= 1)
                    {
                        if (value)
                        {
                            _isSelected = value;
                            MultiMoveNodeHelper.AddSelectedNode(SelectedTreeNode);
                            OnPropertyChanged("IsSelected");
                            // For each RsMoveInstruction in the global selection, the owning task
                            // is looked up so that the matching nodes in other task panes can be
                            // highlighted.
                            if (Selection.SelectedObjects.Any())
                            {
                                foreach (ProjectObject projectObject in Selection.SelectedObjects)
                                {
                                    if (projectObject is RsMoveInstruction)
                                    {
                                        RsTask calledTask = projectObject.GetInternalParentOfType<RsTask>();
                                        MultiMoveNodeHelper.HighlightMatchedNodeAcrossPane(SelectedTreeNode, calledTask);

                                    }
                                }
                            }
                        }
                        else
                        {
                            _isSelected = value;
                            SelectedTreeNode = this;
                            MultiMoveNodeHelper.RemoveSelectedNode(SelectedTreeNode);
                            OnPropertyChanged("IsSelected");
                        }
                    }
                }
                catch
                    (Exception ex)
                {
                    // Any failure in the selection handling is logged as an error and not
                    // rethrown, so a failed helper call leaves the node partly updated.
                    Helper.OutputLog(LogMessageSeverity.Error, ex.ToString());

                }



            }
        }

        public string ToolTipText
        {
            get
            {
                return toolTipText;
            }
            set
            {
                toolTipText = value;
                OnPropertyChanged("ToolTipText");
            }

        }

        public FontWeight ItemFontWeight
        {
            get
            {
                return itemFontWeight;
            }

            set
            {
                // The equality check avoids raising notifications when nothing has changed;
                // ItemForeGround and the drag flags follow the same rule.
                if (itemFontWeight != value)
                {
                    itemFontWeight = value;
                    OnPropertyChanged("ItemFontWeight");
                }
            }
        }

        public Brush ItemForeGround
        {
            get
            {
                return itemForeGround;
            }

            set
            {
                if (itemForeGround != value)
                {
                    itemForeGround = value;
                    OnPropertyChanged("ItemForeGround");
                }
            }
        }

        public ImageSource NodeImage
        {
            get
            {
                return _image;
            }
            set
            {
                // Raises a notification on every set; UpdateImageKey assigns this property
                // together with Image.
                _image = value;
                OnPropertyChanged("NodeImage");

            }
        }
        #endregion
        #region IDrag Members
        /// <summary>
        /// Gets/sets droppable flag.
        /// </summary>
        public bool IsDroppable
        {
            get { return _isDroppable; }
            set
            {
                if (_isDroppable != value)
                {
                    _isDroppable = value;
                    OnPropertyChanged("IsDroppable");
                }
            }
        }

        /// <summary>
        /// Gets/sets draggable flag.
        /// </summary>
        public bool IsDraggable
        {
            get { return _isDraggable; }
            set
            {
                if (_isDraggable != value)
                {
                    _isDraggable = value;
                    OnPropertyChanged("IsDraggable");
                }
            }
        }

        /// <summary>
        /// method to perform drop.
        /// </summary>
        public RelayCommand DropItemCommand { get; set; }

        /// <summary>
        /// method to perform dragover.
        /// </summary>
        public RelayCommand DragOverItemCommand { get; set; }

        #endregion
        #region ITreeNode private Members
        /// <summary>
        /// Drag-over is ignored when the target or the source is a procedure or task node, or when
        /// no source node is found. Validation of synchronized instructions runs only when the
        /// source and target labels differ, and any exception is swallowed so that dragging
        /// continues.
        /// </summary>
        private void DragOver(object target, object targetedObject)
        {
            try
            {
                if (null != targetedObject)
                {
                    if (targetedObject is NodeProcedure || targetedObject is NodeTask)
                    {
                        return;
                    }
                    ArcInstructionNode targetInstructionNode = targetedObject as ArcInstructionNode;
                    ArcInstructionNode sourceInstructionNode = null;
                    if (null != GenericTreeViewModel.SourceNode)
                    {
                        // The source GUID is wrapped in braces before the lookup by unique ID.
                        sourceInstructionNode = NodeHelper.GetNodeFromUniqueId("{" + GenericTreeViewModel.SourceNode.GUID.ToString() + "}");
                    }
                    if (null == sourceInstructionNode)
                    {
                        return;
                    }
                    if ((sourceInstructionNode is NodeProcedure) || (sourceInstructionNode is NodeTask))
                    {
                        return;
                    }
                    if (targetInstructionNode.Text != sourceInstructionNode.Text)
                    {
                        MultiMoveNodeHelper.ValidateSyncInstructionsDragAndDrop(targetInstructionNode, sourceInstructionNode);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Accomplishes drop action for movetarget node.
        /// </summary>
        private void DropItem(object t1)
        {
        }



        #endregion

        #region ITreeNode Members

        public ITreeNode NodeParent
        {
            // Both accessors throw NotSupportedException, so callers must not read or write
            // NodeParent on this node.
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }



        /// <summary>
        /// Builds a node from a name and a GUID, with no instruction: RefMoveInst is not assigned
        /// here, and uid is the GUID in its default hyphenated form without braces.
        /// </summary>
        public NodeMove(string instanceName, Guid gUID)
        {
            InstanceName = instanceName;
            GUID = gUID;
            uid = GUID.ToString();
            ChildNodes = new ObservableCollection<ITreeNode>();
            ContextMenus = new ObservableCollection<ITreeNodeContextMenu>();
            Initializer();
        }

        /// <summary>
        /// Runs only the base Init and the registration; UpdateTreeNode is not called here, and its
        /// image step reads RefMoveInst, which this path does not set.
        /// </summary>
        private void Initializer()
        {
            base.Init();
            AddNodeInHash();
        }

        public void AddChild(ITreeNode node)
        {
            // ChildNodes is created by both constructors, so it is not null here.
            ChildNodes.Add(node);
        }

        public void RemoveChild(ITreeNode node)
        {
            ChildNodes.Remove(node);
        }

        #endregion

        #region Context Menu
        /// <summary>
        /// Adds context menu to movetarget node.
        /// </summary>
        /// <param name="menu">context menu.</param>
        public void AddContextMenu(ContextMenuViewModel menu)
        {
            ContextMenus.Add(menu);
        }

        #endregion
    }
}
