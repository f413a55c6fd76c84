/*
 * NodeAction shows one arc action instruction as a leaf in the programming browser tree. Its
 * constructor reads two boolean attributes from the underlying instruction, then runs Init, which
 * picks the icon (plain or with an error overlay) and builds the tooltip. It then copies the icon
 * and tooltip into the bindable NodeImage and ToolTipText properties. Property setters raise
 * PropertyChanged so the view can follow changes. Selection changes and the drag-over and drop
 * commands pass the node to MultiMoveNodeHelper, which validates synchronized instructions and
 * moves them between tasks and procedures.
 */
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView.Interfaces;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser;
using DRAVEVIOInternal.GUISupport;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser;
using System.Windows.Media.Imaging;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Defines the <see cref="NodeAction" />
    /// </summary>
    public class NodeAction : ArcInstructionNode, ITreeNode, INotifyPropertyChanged, IDragDrop
    {
        /// <summary>
        /// Defines the uid
        /// </summary>
        private string uid;

        /// <summary>
        /// Defines the _name
        /// </summary>
        private string _name;

        /// <summary>
        /// Defines the _image
        /// </summary>
        private ImageSource _image;

        /// <summary>
        /// Defines the toolTipText
        /// </summary>
        private string toolTipText;

        /// <summary>
        /// Defines the _isSelected
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// Defines the _isDroppable
        /// </summary>
        public bool _isDroppable;

        /// <summary>
        /// Gets or sets the RefActionInst
        /// </summary>
        public ArcActionInstruction RefActionInst
        {
            // Typed view over the base RefBaseObject: the as-cast yields null when the stored
            // object is not an ArcActionInstruction, and setting it replaces the base reference.
            get { return RefBaseObject as ArcActionInstruction; }
            set { RefBaseObject = value; }
        }

        /// <summary>
        /// Gets the UID
        /// </summary>
        internal override string UID => uid;

        /// <summary>
        /// Gets or sets a value indicating whether ShowErrorAndWorking
        /// </summary>
        public bool ShowErrorAndWorking { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether NoSyncWithinArcStartAndEnd
        /// </summary>
        private bool NoSyncWithinArcStartAndEnd { get; set; } = true;

        /// <summary>
        /// Defines the itemFontWeight
        /// </summary>
        private FontWeight itemFontWeight = FontWeights.Normal;

        /// <summary>
        /// Defines the itemForeGround
        /// </summary>
        private Brush itemForeGround = Brushes.Black;

        /// <summary>
        /// Defines the _isDragable
        /// </summary>
        public bool _isDragable = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeAction"/> class.
        /// </summary>
        /// <param name="actionInst">The actionInst<see cref="ArcActionInstruction"/></param>
        public NodeAction(ArcActionInstruction actionInst) : base(actionInst)
        {
            RefActionInst = actionInst;
            // The instruction ID serves as both the string UID and the source of GUID below, so it
            // must be in a format that new Guid accepts; otherwise the constructor throws
            // FormatException.
            uid = actionInst.ID;
            InstanceName = Text;
            GUID = new Guid(uid);
            ChildNodes = new ObservableCollection<ITreeNode>();
            ContextMenus = new ObservableCollection<ITreeNodeContextMenu>();
            // The node starts as its own selected node; the IsSelected setter resets it to this
            // again.
            SelectedTreeNode = this;
            // Both commands forward two untyped arguments to the private handlers; DropItem
            // ignores them and reads the shared source and target nodes instead.
            DropItemCommand = new RelayCommand((t1, t2) => DropItem(t1, t2));
            DragOverItemCommand = new RelayCommand((t1, t2) => DragOver(t1, t2));
            // Both flags must be read before Init, because Init calls UpdateTreeNode, which calls
            // UpdateImageKey, and that method chooses the icon and tooltip from these flags.
            ShowErrorAndWorking = GetWaringAndErrorAttributes();
            NoSyncWithinArcStartAndEnd = GetErrorAndWaringForSyncMoveWithinArcStartAndEnd();
            Init();
            // Image and ToolTip are only final after Init has run, so they are copied into the
            // bindable properties last.
            NodeImage = Image;
            ToolTipText = ToolTip;
        }

        /// <summary>
        /// The GetWaringAndErrorAttributes
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        private bool GetWaringAndErrorAttributes()
        {
            // A missing attribute counts as true, meaning no mismatch error is shown; only a
            // stored false turns the error overlay on.
            if (RefActionInst.ActionInstruction.Attributes.ContainsAttributeKey("NoSyncMoveMisMatchError"))
            {
                RefActionInst.ActionInstruction.Attributes.TryGetValue("NoSyncMoveMisMatchError", out bool showErrorAndWorking);
                return showErrorAndWorking;
            }
            else
                return true;
        }

        /// <summary>
        /// The GetErrorAndWaringForSyncMoveWithinArcStartAndEnd
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        private bool GetErrorAndWaringForSyncMoveWithinArcStartAndEnd()
        {
            // Same pattern as the mismatch flag: true is the default when the instruction carries
            // no such attribute.
            if (RefActionInst.ActionInstruction.Attributes.ContainsAttributeKey("NoSyncWithinArcStartAndEnd"))
            {
                RefActionInst.ActionInstruction.Attributes.TryGetValue("NoSyncWithinArcStartAndEnd", out bool noSyncWithinArcStartAndEnd);
                return noSyncWithinArcStartAndEnd;
            }
            else
                return true;
        }

        /// <summary>
        /// The Init
        /// </summary>
        protected override void Init()
        {
            // The base initialization runs first. The node is then registered in the hash, the
            // drag flags are set, and the image and tooltip are computed last from the flags read
            // in the constructor.
            base.Init();
            AddNodeInHash();
            InitDragDropProperties();
            UpdateTreeNode();
        }

        /// <summary>
        /// The UpdateTreeNodeText
        /// </summary>
        public override void UpdateTreeNodeText()
        {
            base.UpdateTreeNodeText();
            // With no referenced instruction, the method stops after the base update and leaves
            // Text and the tooltip as they are.
            if (RefActionInst == null)
            {
                return;
            }

            Text = RefActionInst.Name;
            // The tooltip is rebuilt after Text changes, so a renamed instruction gets a new
            // tooltip.
            UpdateToolTipText();
        }

        /// <summary>
        /// The UpdateTreeNode
        /// </summary>
        public override void UpdateTreeNode()
        {
            // The two flags are only read in the constructor, so later calls reuse those values
            // and do not re-read the instruction attributes.
            base.UpdateTreeNode();
            UpdateImageKey();
        }

        /// <summary>
        /// The UpdateToolTipText
        /// </summary>
        public override void UpdateToolTipText()
        {
            try
            {
                // If RefActionInst is null, this throws; the exception is logged and ToolTip keeps
                // its previous value.
                RsInstruction action = RefActionInst.ActionInstruction;
                string tooltip = string.Empty;
                if (action != null)
                {
                    tooltip = action.Name;
                    if (action.InstructionArguments != null)
                    {
                        // The tooltip becomes the instruction name, a space, then the formatted
                        // arguments; with no argument list it is just the name, and with no
                        // instruction it is empty.
                        tooltip += " " + ArgumentListFormatter.GetFormattedArgumentList(action);
                    }
                }
                
                ToolTip = tooltip;
            }
            catch (Exception exc)
            {
                Helper.ErrorLog(exc);
            }
        }

        /// <summary>
        /// The UpdateImageKey
        /// </summary>
        private void UpdateImageKey()
        {
            // The four branches cover every combination of the two flags. The first three apply
            // the error overlay and append messages to the current ToolTip. For example, when both
            // flags are false, both the mismatch message and the invalid-within-arc-start-and-end
            // message are appended. The non-short-circuit & evaluates both sides, which gives the
            // same result as && for plain bools.
            if (!ShowErrorAndWorking & !NoSyncWithinArcStartAndEnd)
            {
                Image = TreeImageHelper.AddOverlay(new BitmapImage(UIDef.ImageSource("RsActionInstruction", ".png")), TreeImageOverlay.Error);
                ToolTip = ToolTip + Environment.NewLine + ResManager.GetString("SYNCED_INSTRUCTIONS_MISMATCH") + Environment.NewLine + Text + "," + ResManager.GetString("MSG_INVALID_WITHIN_ARCSSTART_ARCEND");
            }
            else if (!ShowErrorAndWorking & NoSyncWithinArcStartAndEnd)
            {
                Image = TreeImageHelper.AddOverlay(new BitmapImage(UIDef.ImageSource("RsActionInstruction", ".png")), TreeImageOverlay.Error);
                ToolTip = ToolTip + Environment.NewLine + ResManager.GetString("SYNCED_INSTRUCTIONS_MISMATCH");
            }
            else if (!NoSyncWithinArcStartAndEnd & ShowErrorAndWorking)
            {
                Image = TreeImageHelper.AddOverlay(new BitmapImage(UIDef.ImageSource("RsActionInstruction", ".png")), TreeImageOverlay.Error);
                ToolTip = ToolTip + Environment.NewLine + ResManager.GetString("MSG_INVALID_WITHIN_ARCSSTART_ARCEND");
            }
            else if (ShowErrorAndWorking & NoSyncWithinArcStartAndEnd)
            {
                // Only the error-free case drops the overlay, and it sets ToolTip to Text, which
                // replaces the argument list that UpdateToolTipText built.
                Image = new BitmapImage(UIDef.ImageSource("RsActionInstruction", ".png"));
                ToolTip = Text;
            }
        }

        /// <summary>
        /// The InitDragDropProperties
        /// </summary>
        protected override void InitDragDropProperties()
        {
            // Action nodes accept drops and can be dragged, but are leaves with no children of
            // their own.
            Droppable = true;
            Draggable = true;
            LeafNode = true;
        }

        #region ITreeNode Members
        /// <summary>
        /// Gets or sets the InstanceName
        /// </summary>
        public string InstanceName
        {
            get => _name;
            set
            {
                // Unlike the font and brush setters below, this raises PropertyChanged on every
                // assignment, even when the value is unchanged.
                _name = value;
                OnPropertyChanged(nameof(InstanceName));
            }
        }
        /// <summary>
        /// Gets or sets the GUID
        /// </summary>
        public Guid GUID { get; set; }
        /// <summary>
        /// Gets or sets the ChildNodes
        /// </summary>
        public ObservableCollection<ITreeNode> ChildNodes { get; set; }
        /// <summary>
        /// Gets or sets the ContextMenus
        /// </summary>
        public ObservableCollection<ITreeNodeContextMenu> ContextMenus { get; set; }
        /// <summary>
        /// Gets or sets the NodeImage
        /// </summary>
        public ImageSource NodeImage
        {
            get => _image;
            set
            {
                _image = value;
                OnPropertyChanged(nameof(NodeImage));
            }
        }

        /// <summary>
        /// Gets or sets the SelectedTreeNode
        /// </summary>
        public ITreeNode SelectedTreeNode { get; set; }

        /// <summary>
        /// Gets or sets the ItemFontWeight
        /// </summary>
        public FontWeight ItemFontWeight
        {
            get => itemFontWeight;
            set
            {
                if (itemFontWeight != value)
                {
                    itemFontWeight = value;
                    OnPropertyChanged(nameof(ItemFontWeight));
                }
            }
        }

        /// <summary>
        /// Gets or sets the ItemForeGround
        /// </summary>
        public Brush ItemForeGround
        {
            get => itemForeGround;
            set
            {
                if (itemForeGround != value)
                {
                    itemForeGround = value;
                    OnPropertyChanged(nameof(ItemForeGround));
                }
            }
        }

        /// <summary>
        /// Gets or sets the ToolTipText
        /// </summary>
        public string ToolTipText
        {
            get => toolTipText;
            set
            {
                toolTipText = value;
                OnPropertyChanged(nameof(ToolTipText));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsSelected
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;

            set
            {
                try
                {
                    // These steps run on every set, including when the multi-select branch below
                    // is skipped, so the context menu is subscribed even during a multi-selection.
                    SelectedTreeNode = this;
                    MultiMoveNodeHelper.SubscribeContextMenu(SelectedTreeNode);
                    // When more than one element is multi-selected, the value is ignored:
                    // _isSelected keeps its old value and no notification is raised.
                    if (GenericTreeViewModel.MultiSelectedElements.Count <= 1)
                    {
                        if (value)
                        {
                            _isSelected = value;
                            MultiMoveNodeHelper.AddSelectedNode(SelectedTreeNode);
                            OnPropertyChanged(nameof(IsSelected));
                            // For every object currently selected in the station, matching nodes
                            // are highlighted in the pane that belongs to that object's task.
                            foreach (var item in Selection.SelectedObjects)
                            {
                                RsTask task = item.GetInternalParentOfType<RsTask>();
                                MultiMoveNodeHelper.HighlightMatchedNodeAcrossPane(SelectedTreeNode, task);
                            }
                        }
                        else
                        {
                            _isSelected = value;
                            SelectedTreeNode = this;
                            MultiMoveNodeHelper.RemoveSelectedNode(SelectedTreeNode);
                            OnPropertyChanged(nameof(IsSelected));
                        }
                    }
                }
                catch (Exception exc)
                {
                    Helper.OutputLog(LogMessageSeverity.Error, exc.ToString());
                }
            }
        }
        #endregion
        #region INotifyPropertyChanged Members
        /// <summary>
        /// Defines the PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The OnPropertyChanged
        /// </summary>
        /// <param name="propertyName">The propertyName<see cref="string"/></param>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Callers pass nameof explicitly; CallerMemberName only supplies the name when the
            // argument is omitted.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region IDragDrop Members
        /// <summary>
        /// Gets or sets a value indicating whether IsDroppable
        /// </summary>
        public bool IsDroppable
        {
            get { return _isDroppable; }
            set
            {
                // Notifies only on a real change, so binding the same value back does not raise an
                // event.
                if (_isDroppable != value)
                {
                    _isDroppable = value;
                    OnPropertyChanged(nameof(IsDroppable));
                }
            }
        }
        public bool IsDragable
        {
            get { return _isDragable; }
            set
            {
                if (_isDragable != value)
                {
                    _isDragable = value;
                    OnPropertyChanged(nameof(IsDragable));
                }
            }
        }

        /// <summary>
        /// Gets or sets the DropItemCommand
        /// </summary>
        public RelayCommand DropItemCommand { get; set; }

        /// <summary>
        /// Gets or sets the DragOverItemCommand
        /// </summary>
        public RelayCommand DragOverItemCommand { get; set; }
        #endregion

        /// <summary>
        /// Gets or sets the NodeParent
        /// </summary>
        public ITreeNode NodeParent { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeAction"/> class.
        /// </summary>
        /// <param name="instanceName">The instanceName<see cref="string"/></param>
        /// <param name="gUID">The gUID<see cref="Guid"/></param>
        public NodeAction(string instanceName, Guid gUID)
        {
            // This constructor does not create ContextMenus or the commands, and it leaves
            // RefActionInst unset. AddContextMenu therefore needs ContextMenus to be assigned
            // before it is called.
            InstanceName = instanceName;
            GUID = gUID;
            ChildNodes = new ObservableCollection<ITreeNode>();
        }

        /// <summary>
        /// The AddChild
        /// </summary>
        /// <param name="node">The node<see cref="ITreeNode"/></param>
        public void AddChild(ITreeNode node)
        {
            ChildNodes.Add(node);
        }

        /// <summary>
        /// The RemoveChild
        /// </summary>
        /// <param name="node">The node<see cref="ITreeNode"/></param>
        public void RemoveChild(ITreeNode node)
        {
            ChildNodes.Remove(node);
        }

        /// <summary>
        /// The AddContextMenu
        /// </summary>
        /// <param name="menu">The menu<see cref="ContextMenuViewModel"/></param>
        public void AddContextMenu(ContextMenuViewModel menu)
        {
            // ContextMenus holds ITreeNodeContextMenu items, so ContextMenuViewModel must
            // implement that interface for this call to compile.
            ContextMenus.Add(menu);
        }

        /// <summary>
        /// The DragOver
        /// </summary>
        /// <param name="target">The target<see cref="object"/></param>
        /// <param name="targetedObject">The targetedObject<see cref="object"/></param>
        private void DragOver(object target, object targetedObject)
        {
            try
            {
                // A null target means nothing is under the cursor. Tasks are ignored as drop
                // targets.
                if (targetedObject != null)
                {
                    if (targetedObject is NodeTask)
                    {
                        return;
                    }

                    // If the target is not an ArcInstructionNode, this is null and the Text
                    // comparison below throws; the empty catch swallows the exception, so nothing
                    // happens.
                    var targetNode = targetedObject as ArcInstructionNode;
                    ArcInstructionNode sourceNode = null;
                    if (GenericTreeViewModel.SourceNode != null)
                    {
                        // Guid.ToString gives the form without braces, so braces are added to
                        // match the unique-id format NodeHelper looks up.
                        sourceNode = NodeHelper.GetNodeFromUniqueId("{" + GenericTreeViewModel.SourceNode.GUID.ToString() + "}");
                    }

                    if (sourceNode == null)
                    {
                        return;
                    }

                    // Only instruction-level sources are validated; dragging a procedure or task
                    // produces no feedback here.
                    if (sourceNode is NodeProcedure || sourceNode is NodeTask)
                    {
                        return;
                    }

                    // Validation runs only when source and target have different text, so hovering
                    // over an instruction with the same name skips it.
                    if (targetNode.Text != sourceNode.Text)
                        MultiMoveNodeHelper.ValidateSyncInstructionsDragAndDrop(targetNode, sourceNode);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The DropItem
        /// </summary>
        /// <param name="t1">The t1<see cref="object"/></param>
        /// <param name="t2">The t2<see cref="object"/></param>
        private void DropItem(object t1, object t2)
        {
            try
            {
                // The source is resolved from the shared GenericTreeViewModel.SourceNode, not from
                // the command arguments.
                var sourceNode = MultiMoveNodeHelper.GetRsInstruction(GenericTreeViewModel.SourceNode);
                var targetNode = NodeHelper.GetNodeFromUniqueId("{" + GenericTreeViewModel.TargetNode.GUID.ToString() + "}");
                var nodeType = MultiMoveNodeHelper.GetNodeType(new object[] { targetNode });
                RsInstruction target = null;
                bool isConcatenatedMove = false;
                // Dropping onto a path procedure targets the first stroke content of its first
                // path element and flags the move as concatenated. A procedure with no path
                // elements, or whose first element has no stroke contents, makes the drop a silent
                // no-op.
                if (nodeType == MultiMoveNodeHelper.NodeType.PathProcedure)
                {
                    NodeProcedure nodeProcedure = targetNode as NodeProcedure;

                    if (nodeProcedure == null || nodeProcedure.RefPath.PathElements.Count <= 0)
                    {
                        return;
                    }
                    var process = nodeProcedure.RefPath.PathElements[0];
                    if (process == null || process.ArcStrokeContents.Count <= 0)
                    {
                        return;
                    }
                    // The ?? throw turns a failed lookup into an ArgumentNullException, which the
                    // catch below logs as an error instead of returning quietly.
                    target = NodeHelper.GetRsInstruction(process.ArcStrokeContents.FirstOrDefault().ID) ?? throw new ArgumentNullException("NodeHelper.GetRsInstruction(targetNode.UID)");
                    isConcatenatedMove = true;
                }
                else
                {
                    target = NodeHelper.GetRsInstruction(targetNode.UID) ?? throw new ArgumentNullException("NodeHelper.GetRsInstruction(targetNode.UID)");
                }
                // Reached mainly when the source instruction could not be resolved; the drop is
                // then dropped without any log entry.
                if (sourceNode == null || target == null)
                {
                    return;
                }

                // Dropping an instruction onto itself changes nothing.
                if (sourceNode.UniqueId != target.UniqueId)
                {
                    // Each side's procedure and task are found by walking up from the instruction.
                    // UpdatedOnDrop receives the target's task and procedure first, then the
                    // source's, followed by both instructions and the concatenation flag.
                    RsPathProcedure procedure = target.GetInternalParentOfType<RsPathProcedure>();
                    RsPathProcedure procedure1 = sourceNode.GetInternalParentOfType<RsPathProcedure>();
                    RsTask task = procedure.GetInternalParentOfType<RsTask>();
                    RsTask task1 = procedure1.GetInternalParentOfType<RsTask>();
                    MultiMoveNodeHelper.UpdatedOnDrop(task, task1, procedure, procedure1, sourceNode, target, isConcatenatedMove);
                    // The station selection is cleared after a move, so no stale selection still
                    // refers to the moved instruction.
                    Selection.SelectedObjects.Clear();
                }
            }
            catch (Exception exc)
            {
                // Every failure during a drop, including the ArgumentNullException above, is
                // written to the output log as an error rather than propagated to the UI.
                Helper.OutputLog(LogMessageSeverity.Error, exc.ToString());
            }
        }
    }
}
