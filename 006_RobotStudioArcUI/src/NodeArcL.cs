/*
 * Represents one arc move instruction as a leaf node in the programming browser tree, and exposes
 * WPF-bindable properties that raise PropertyChanged. The main constructor takes the instruction's
 * ID as both UID and GUID, creates empty child and context-menu collections, and wires the drag
 * commands. It then runs Init, which registers the node in the hash and refreshes its text,
 * tooltip and icon. What is shown depends on the browser's target selection mode: the target point
 * in that mode, otherwise the instruction name with a reachability overlay. Selection and
 * drag-over are handed to MultiMoveNodeHelper so the matching nodes in other panes stay in step.
 */
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView.Interfaces;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser;
using DRAVEVIOInternal.GUISupport;
using RobotStudio.API.Internal;
using Selection = DRAVEVIO.Robotics.RobotStudio.Selection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;
using Logger = DRAVEVIO.Robotics.RobotStudio.Logger;
using LogMessageSeverity = DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Class definition for processpac programming node .
    /// </summary>
    internal sealed class NodeArcL : ArcInstructionNode, ITreeNode, INotifyPropertyChanged,
        IDragDrop
    {
        /// <summary>
        /// Instruction ID captured at construction; it is returned as UID and parsed into GUID, so
        /// it must be a string that Guid accepts.
        /// </summary>
        private string uid;

        /// <summary>
        /// Gets or sets the node ref base object.
        /// </summary>
        /// <value>The node ref base object.</value>
        public ArcMoveInstruction RefMoveInst
        {
            // The as-cast yields null when the base object is not an ArcMoveInstruction, which is
            // why the Speed, Zone, WorkObject and Tool getters check for null.
            get => RefBaseObject as ArcMoveInstruction;
            set => RefBaseObject = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeArcL"/> class.
        /// </summary>
        public NodeArcL(ArcMoveInstruction ArcInstruction) : base(ArcInstruction)
        {
            // Stores the same instance that was passed to the base constructor, so RefMoveInst
            // returns it from the start.
            RefMoveInst = ArcInstruction;
            uid = ArcInstruction.ID;

            // Copies Text as it stands before Init refreshes it; later changes made by
            // UpdateTreeNodeText go to Text only, not to InstanceName.
            InstanceName = Text;
            // new Guid throws FormatException if the ID is not in a GUID format, so construction
            // fails for such an instruction.
            GUID = new Guid(uid);

            ChildNodes = new System.Collections.ObjectModel.ObservableCollection<
                DRAVEVIO.Robotics.PowerPacComponents.TreeView.ITreeNode>();
            ContextMenus = new System.Collections.ObjectModel.ObservableCollection<
                DRAVEVIO.Robotics.PowerPacComponents.TreeView.Interfaces.ITreeNodeContextMenu>();
            // add the default selected tree node
            SelectedTreeNode = this;

            // The tree view calls these commands with two objects, the dragged item and the
            // target; each lambda forwards both to the private handler.
            DropItemCommand = new RelayCommand(
                (object t1, object t2) => { DropItem(t1, t2); });
            DragOverItemCommand = new RelayCommand(
                (object t1, object t2) => { DragOver(t1, t2); });

            // Init must run after the collections and commands exist. Copying Image to NodeImage
            // afterwards raises the change notification, so the bound icon shows whatever Init
            // computed, including in target selection mode, where UpdateImageKey sets only Image.
            Init();
            NodeImage = Image;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            InitDragDropProperties();

            // The hash entry added here is what RemoveNodeFromHash in Remove takes away, so each
            // node that is built must also be removed.
            AddNodeInHash();
            UpdateTreeNode();
        }

        /// <summary>
        /// Updates the tree node.
        /// </summary>
        public override void UpdateTreeNode()
        {
            base.UpdateTreeNode();
            // The icon is recomputed after every base refresh, so changes in visibility or
            // reachability show whenever the node is updated.
            UpdateImageKey();
        }

        /// <summary>
        /// Initializes the drag drop properties.
        /// </summary>
        protected override void InitDragDropProperties()
        {
            // This node cannot be dragged and has no children, but it still accepts drops, which
            // DragOver then validates.
            Draggable = false;
            Droppable = true;
            LeafNode = true;
        }

        /// <summary>
        /// Updates the tree node text.
        /// </summary>
        public override void UpdateTreeNodeText()
        {
            base.UpdateTreeNodeText();
            // With no ArcMoveInstruction, Text stays as the base class set it and the tooltip is
            // not refreshed.
            if (RefMoveInst == null)
                return;

            // In target selection mode the text is only the target name, and it stays unchanged
            // when ToPointName is null. Otherwise it is the first word of Name plus the target;
            // for example, a Name of "ArcL p10 v100" and a ToPointName of "p10" give "ArcL p10".
            if (UIManager.Instance.PowerPacPathBrowser.IsTargetSelectionMode)
            {
                if (RefMoveInst?.ToPointName != null)
                {
                    Text = $"{RefMoveInst?.ToPointName}";
                }
            }
            else
                Text = $"{RefMoveInst?.Name.Split(' ')[0]} {RefMoveInst?.ToPointName}";
            // The tooltip is rebuilt after the text in both modes.
            UpdateToolTipText();
        }

        /// <summary>
        /// Updates the tool tip text.
        /// </summary>
        public override void UpdateToolTipText()
        {
            UpdateMoveInstructionToolTipText(RefMoveInst);
        }

        /// <summary>
        /// Updates the image key.
        /// </summary>
        public void UpdateImageKey()
        {
            // RefMoveInst is dereferenced without a null check here, so it must be set before this
            // runs.
            if (UIManager.Instance.PowerPacPathBrowser.IsTargetSelectionMode)
            {
                // A missing target and a hidden target both get the invisible target icon.
                if (RefMoveInst.ToPoint != null &&
                    true == RefMoveInst.ToPoint.Visible)

                    Image = new BitmapImage(UIDef.ImageSource(@"RsTarget", ".png"));
                else
                    Image = new BitmapImage(UIDef.ImageSource(
                    @"RsTarget_Invisible", ".png"));

                // Copies ToolTip into the notifying ToolTipText so the binding shows the new
                // value.
                ToolTipText = ToolTip;
            }

            else
            {
                // Visibility picks the base icon. Reachability picks the overlay: Unreachable and
                // ReachableNotOnPath each get their own overlay, and any other state gets the
                // plain icon.
                if (RefMoveInst.MoveInstruction.Visible)
                {
                    switch (
                        RefMoveInst.MoveInstruction.Reachable
                        )
                    {
                        case ReachabilityState.Unreachable:
                            {
                                Image = TreeImageHelper.AddOverlay(Image: new BitmapImage(UIDef.ImageSource(@"RsMoveInstructionL", ".png")), TreeImageOverlay.Unreachable);
                                NodeImage = Image;
                                break;
                            }
                        case ReachabilityState.ReachableNotOnPath:
                            {
                                Image = TreeImageHelper.AddOverlay(Image: new BitmapImage(UIDef.ImageSource(@"RsMoveInstructionL", ".png")), TreeImageOverlay.NotOnPath);
                                NodeImage = Image;
                                break;
                            }
                        default:
                            Image = new BitmapImage(UIDef.ImageSource(@"RsMoveInstructionL", ".png"));
                            NodeImage = Image;
                            break;
                    }
                }
                else
                {
                    // Same mapping as the visible branch, with the invisible icon as the base.
                    switch (
                        RefMoveInst.MoveInstruction.Reachable
                        )
                    {
                        case ReachabilityState.Unreachable:
                            {
                                Image = TreeImageHelper.AddOverlay(Image: new BitmapImage(UIDef.ImageSource(@"RsMoveInstructionL_Invisible", ".png")), TreeImageOverlay.Unreachable);
                                NodeImage = Image;
                                break;
                            }
                        case ReachabilityState.ReachableNotOnPath:
                            {
                                Image = TreeImageHelper.AddOverlay(Image: new BitmapImage(UIDef.ImageSource(@"RsMoveInstructionL_Invisible", ".png")), TreeImageOverlay.NotOnPath);
                                NodeImage = Image;
                                break;
                            }
                        default:
                            Image = new BitmapImage(UIDef.ImageSource(@"RsMoveInstructionL_Invisible", ".png"));
                            NodeImage = Image;
                            break;
                    }
                }
                ToolTipText = ToolTip;
            }

        }

        /// <summary>
        /// Removes this instance.
        /// </summary>
        internal override void Remove()
        {
            base.Remove();
            // Takes the node out of the lookup hash after the base removal, undoing AddNodeInHash
            // from Init.
            RemoveNodeFromHash();
        }

        /// <summary>
        /// Set only by the instruction constructor; it stays null for nodes built from a name and
        /// GUID.
        /// </summary>
        internal override string UID => uid;

        /// <summary>
        /// Speed, Zone, WorkObject and Tool return the names held by the instruction, or an empty
        /// string when there is none.
        /// </summary>
        internal string Speed
        {
            get
            {
                if (RefMoveInst != null) return RefMoveInst.SpeedName;
                return string.Empty;
            }
        }

        internal string Zone
        {
            get
            {
                if (RefMoveInst != null) return RefMoveInst.ZoneName;
                return string.Empty;
            }
        }

        internal string WorkObject
        {
            get
            {
                if (RefMoveInst != null) return RefMoveInst.WObjName;
                return string.Empty;
            }
        }

        internal string Tool
        {
            get
            {
                if (RefMoveInst != null) return RefMoveInst.ToolName;
                return string.Empty;
            }
        }

        private void cmd_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Gets the Arc MoveInstructions from the selected ProcessPac Child Nodes.
        /// </summary>
        /// <returns></returns>
        private ArcMoveInstructionCollection GetArcMoveInstructionCollection()
        {
            var moveInstructions = new ArcMoveInstructionCollection();
            // Keeps only the ArcMoveInstruction entries of the browser's current selection, in
            // selection order; an empty selection or one without such entries gives an empty
            // collection.
            foreach (var obj in UIManager.Instance.PowerPacPathBrowser.SelectedArcObjects)
            {
                if (obj is ArcMoveInstruction)
                {
                    var moveInst = obj as ArcMoveInstruction;
                    moveInstructions.Add(moveInst);
                }
            }
            return moveInstructions;
        }


        #region Custom Node

        private string _name;

        public string InstanceName
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged("InstanceName");
            }
        }

        public Guid GUID { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<DRAVEVIO.Robotics.PowerPacComponents.TreeView.ITreeNode> ChildNodes { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<DRAVEVIO.Robotics.PowerPacComponents.TreeView.Interfaces.ITreeNodeContextMenu> ContextMenus { get; set; }

        public DRAVEVIO.Robotics.PowerPacComponents.TreeView.ITreeNode SelectedTreeNode { get; set; }


        
        /// <summary>
        /// Backing field for NodeImage; writing it directly raises no change notification.
        /// </summary>
        public System.Windows.Media.ImageSource _image;




        public System.Windows.Media.ImageSource NodeImage
        {
            get => _image;
            set
            {
                _image = value;
                OnPropertyChanged("NodeImage");
            }
        }

        private string toolTipText;

        public string ToolTipText
        {
            get => toolTipText;
            set
            {
                toolTipText = value;
                OnPropertyChanged("ToolTipText");
            }
        }

        private Brush itemForeGround = Brushes.Black;

        public Brush ItemForeGround
        {
            get => itemForeGround;
            set
            {
                // The equality guard skips the notification when the same brush is assigned again.
                if (itemForeGround != value)
                {
                    itemForeGround = value;
                    OnPropertyChanged("ItemForeGround");
                }
            }
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The setter always sets SelectedTreeNode and subscribes the context menu before
                // anything else, even when the value does not change. While more than one element
                // is multi-selected, _isSelected stays as it was and no notification is raised.
                // Any exception is logged as an error rather than passed back to the binding.
                try
                {
                    SelectedTreeNode = this;
                    MultiMoveNodeHelper.SubscribeContextMenu(SelectedTreeNode);
                    if (GenericTreeViewModel.MultiSelectedElements.Count > 1)
                    {
                    }
                    else
                    {
                        // On select, the node is recorded with the helper and announced. Then, for
                        // each RsMoveInstruction in the global selection, its parent RsTask is
                        // used to highlight the matching nodes in the other panes.
                        if (value)
                        {
                            _isSelected = value;
                            MultiMoveNodeHelper.AddSelectedNode(SelectedTreeNode);
                            OnPropertyChanged("IsSelected");
                            var objectList = Selection.SelectedObjects;
                            foreach (DRAVEVIO.Robotics.RobotStudio.ProjectObject obj in Selection.SelectedObjects)
                            {
                                if(obj is RsMoveInstruction)
                                {
                                    var rstask = obj.GetInternalParentOfType<RsTask>();
                                    MultiMoveNodeHelper.HighlightMatchedNodeAcrossPane(SelectedTreeNode, rstask);
                                }
                            }
                        }
                        else
                        {
                            // On deselect, the node is removed from the helper's selected set
                            // before the change is announced.
                            _isSelected = value;
                            SelectedTreeNode = this;
                            MultiMoveNodeHelper.RemoveSelectedNode(SelectedTreeNode);
                            OnPropertyChanged("IsSelected");

                        }
                    }
                }

                catch (Exception e)
                {
                    Helper.OutputLog(LogMessageSeverity.Error, e.ToString());
                }
            }
        }

        private System.Windows.FontWeight itemFontWeight = FontWeights.Normal;

        public System.Windows.FontWeight ItemFontWeight
        {
            get => itemFontWeight;
            set
            {
                // As with the other guarded setters, assigning the current weight raises no event.
                if (itemFontWeight != value)
                {
                    itemFontWeight = value;
                    OnPropertyChanged("ItemFontWeight");
                }
            }
        }

        public bool _isDroppable = true;

        public bool IsDroppable
        {
            get => _isDroppable;
            set
            {
                if (_isDroppable != value)
                {
                    _isDroppable = value;
                    OnPropertyChanged("IsDroppable");
                }
            }
        }

        public bool _isDraggable;

        public bool IsDraggable
        {
            get => _isDraggable;
            set
            {
                if (_isDraggable != value)
                {
                    _isDraggable = value;
                    OnPropertyChanged("IsDraggable");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers here pass the property name explicitly; the CallerMemberName default applies
        /// only when the argument is left out.
        /// </summary>
        public void OnPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(sender: this, new PropertyChangedEventArgs(propertyName));
        }

        public DRAVEVIO.Robotics.PowerPacComponents.TreeView.RelayCommand DropItemCommand { get; set; }
        public DRAVEVIO.Robotics.PowerPacComponents.TreeView.RelayCommand DragOverItemCommand { get; set; }

        public DRAVEVIO.Robotics.PowerPacComponents.TreeView.ITreeNode NodeParent { get; set; }

        /// <summary>
        /// Builds a bare node from a name and GUID only: no instruction, commands or Init.
        /// RefMoveInst and UID are null, and the null-checked getters return empty strings.
        /// </summary>
        public NodeArcL(string instanceName, System.Guid gUID)
        {
            InstanceName = instanceName;
            GUID = gUID;
            ChildNodes = new System.Collections.ObjectModel.ObservableCollection<
                DRAVEVIO.Robotics.PowerPacComponents.TreeView.ITreeNode>();
            ContextMenus = new System.Collections.ObjectModel.ObservableCollection<
                DRAVEVIO.Robotics.PowerPacComponents.TreeView.Interfaces.ITreeNodeContextMenu>();

        }

        /// <summary>
        /// Adds a child node.
        /// </summary>
        /// <param name="node">The node.</param>
        public void AddChild(DRAVEVIO.Robotics.PowerPacComponents.TreeView.ITreeNode node)
        {
            ChildNodes.Add(node);
        }

        public void RemoveChild(DRAVEVIO.Robotics.PowerPacComponents.TreeView.ITreeNode node)
        {
            ChildNodes.Remove(node);
        }

        public void AddContextMenu(DRAVEVIO.Robotics.PowerPacComponents.TreeView.ContextMenuViewModel menu)
        {
            ContextMenus.Add(menu);
        }

        /// <summary>
        /// Dragging over a node.
        /// </summary>
        /// <param name="dragObject"></param>
        /// <param name="targetedObject"></param>
        private void DragOver(object dragObject, object targetedObject)
        {
            try
            {
                if (targetedObject != null)
                {
                    // Drops onto procedure or task nodes are ignored, and so are drags that start
                    // from them, which is checked below.
                    if (targetedObject is NodeProcedure || targetedObject is NodeTask)
                    {
                        return;
                    }
                    ArcInstructionNode targetNode = targetedObject as ArcInstructionNode;
                    ArcInstructionNode sourceNode = null;
                    // The source node comes from the tree model's shared SourceNode, not from
                    // dragObject.
                    if (GenericTreeViewModel.SourceNode != null)
                    {
                        // The lookup key is the GUID in braces; Guid.ToString() gives the
                        // hyphenated form without them, so they are added by hand.
                        sourceNode = NodeHelper.GetNodeFromUniqueId("{" + GenericTreeViewModel.SourceNode.GUID.ToString() + "}");
                    }
                    if (null == sourceNode)
                        return;
                    if (sourceNode is NodeProcedure || sourceNode is NodeTask)
                    {
                        return;
                    }
                    // Validation of synchronized instructions runs only when the two nodes show
                    // different text, so dragging onto a node with the same text skips it. Every
                    // exception in this method is absorbed, so DragOver never throws back into the
                    // tree view.
                    if (targetNode.Text != sourceNode.Text)
                    {
                        MultiMoveNodeHelper.ValidateSyncInstructionsDragAndDrop(targetNode, sourceNode);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void DropItem(object t1, object t2)
        {
        }
        #endregion
    }
}
