/*
 * Keeps a WPF path tree and the shared Selection.SelectedObjects collection of station objects in
 * step, in both directions. When a node's IsSelected changes, the NodePropertyChanged handler
 * prunes stale entries from the selection and adds the objects behind each selected node: the move
 * instructions themselves, or their targets when target-selection mode is on. When objects are
 * added to or removed from that selection elsewhere, the ObjectAdded and ObjectRemoved handlers
 * find the matching nodes and select or deselect them. The flags _bSelectedFlag and
 * _bNotSelectedFromUI, along with briefly detaching event handlers, stop each direction from
 * echoing back into the other. The control also renames a program after a label edit, handles
 * keyboard and mouse commands, and activates a procedure when its task or instruction is picked.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using System.Xml;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudioArc.UI;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using Selection = DRAVEVIO.Robotics.RobotStudio.Selection;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public partial class UCWpfTree : UserControl
    {
        /// <summary>
        /// Compared with PropertyChangedEventArgs.PropertyName to tell a selection change on a node
        /// from a label edit.
        /// </summary>
        private const string NODE_SELECT_PROPERTY = "IsSelected";
        private const string NODE_TEXT_PROPERTY = "Text";

        /// <summary>
        /// Model that backs _treeView. Its NodePropertyChanged event drives the tree-to-selection
        /// direction, and its GetSelectedObjects and SelectedNodes give the current tree selection.
        /// </summary>
        private WpfTreeCustomModel _treeModel;

        /// <summary>
        /// False means move nodes stand for their move instructions in the selection. True means
        /// they stand for the targets those instructions point to. It is flipped by
        /// ToggleTargetInstructionSelection or set by UpdateTargetSelectionModes.
        /// </summary>
        private bool isTargetSelectionMode;
        /// <summary>
        /// Snapshot of the tree's selected objects, taken on each IsSelected change handled by
        /// _treeModel_NodePropertyChanged.
        /// </summary>
        public List<object> selectedNodes;

        /// <summary>
        /// While true, SelectedObjects_ObjectAdded treats an added object as coming from outside
        /// the tree and selects the matching node. It is set to false around adds that the tree
        /// itself makes, so those adds do not bounce back into node selection.
        /// </summary>
        public bool _bNotSelectedFromUI;

        /// <summary>
        /// While false, the IsSelected branch of _treeModel_NodePropertyChanged returns at once. It
        /// is cleared around programmatic node.IsSelected writes so that mirroring the selection
        /// into the tree does not trigger another round of selection updates.
        /// </summary>
        public bool _bSelectedFlag = true;


        /// <summary>
        /// Initializes a new instance of the <see cref="UCWpfTree"/> class.
        /// </summary>
        public UCWpfTree()
        {
            // Creates _treeView from the XAML, so it must run before the model is attached to it.
            InitializeComponent();

            _treeModel = new WpfTreeCustomModel();

            // Create the WpfTreeModel
            this._treeView.TreeModel = this._treeModel;

            // Instruction mode is the default. No event handlers are attached here;
            // SubscribeNodePropertyChanged and SubscribeSelectionEvents attach them.
            isTargetSelectionMode = false;

            //To restrict select from UI
            _bNotSelectedFromUI = true;
        }

        /// <summary>
        /// Path browser view to show move as target or instruction.
        /// </summary>
        public bool IsTargetSelectionMode
        {
            get
            {
                return this.isTargetSelectionMode;
            }
        }

        /// <summary>
        /// Function to update the target selection mode.
        /// </summary>
        internal void UpdateTargetSelectionModes(bool value)
        {
            isTargetSelectionMode = value;
        }


        /// <summary>
        /// Gets the wpfTreeModel.
        /// </summary>
        public WpfTreeCustomModel TreeModel
        {
            get { return _treeModel; }
        }


        /// <summary>
        /// Recursively expands all nodes up to and including the specified node.
        /// </summary>
        /// <param name="node">The node to expand.</param>
        internal void ExpandNode(WpfTreeNode node)
        {
            // Walks from the node up through each Parent and expands every ancestor, so the node
            // becomes visible. It stops at the root's null parent. A null argument does nothing.
            while (node != null)
            {
                node.IsExpanded = true;
                node = node.Parent;
            }
        }

        /// <summary>
        /// Toggles the target instruction selection.
        /// </summary>
        public void ToggleTargetInstructionSelection()
        {
            try
            {
                // Detached so the selection rebuild below does not re-enter the IsSelected handler
                // for each node. The finally block reattaches it even when something throws.
                this.UnsubscribeNodePropertyChanged();

                this.isTargetSelectionMode = !this.isTargetSelectionMode;

                // The selected nodes are copied before ClearSelection runs. Each one is then
                // re-added in the form the new mode needs: for example, a selected NodeMove that
                // put its instruction into the selection now puts its targets there instead.
                if (this.TreeModel.SelectedNodes.ToList().Count > 0)
                {
                    List<WpfTreeNode> prevSelectedNodes = this.TreeModel.SelectedNodes.ToList();
                    ClearSelection();
                    foreach (WpfTreeNode node in prevSelectedNodes)
                    {
                        if (this.isTargetSelectionMode)
                        {
                            AddMoveAsTarget(node);
                        }
                        else
                        {
                            AddMoveAsInstruction(node);
                        }
                    }
                }

                // Move and ArcL node icons depend on the mode, so every top-level child is walked
                // recursively to refresh them.
                if (((WpfTreeNode)TreeModel.Root).Children.Count > 0)
                {
                    foreach (WpfTreeNode childNode in ((WpfTreeNode)TreeModel.Root).Children)
                    {
                        ToggleIcons(childNode as ArcInstructionNode);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
            finally
            {
                this.SubscribeNodePropertyChanged();
            }
        }


        /// <summary>
        /// Function to Toggle icons of node.
        /// </summary>
        private void ToggleIcons(ArcInstructionNode node)
        {
            // Also reached for children that are not ArcInstructionNode, because the as-cast in
            // the caller yields null for them.
            if (node == null)
            {
                return;
            }
            if (node is NodeArcL || node is NodeMove)
            {
                // Only move-type nodes are refreshed. Other node types are just descended into.
                node.UpdateTreeNode();
            }
            foreach (ArcInstructionNode childNode in node.Children)
            {
                ToggleIcons(childNode);
            }
        }


        /// <summary>
        /// Unsubscribes from the node property changed event.
        /// </summary>
        internal void UnsubscribeNodePropertyChanged()
        {
            // Removing a handler that is not attached has no effect, so calling this twice is
            // harmless. A matching SubscribeNodePropertyChanged must follow, or tree selection
            // stops reaching the graphics selection.
            this._treeModel.NodePropertyChanged -= _treeModel_NodePropertyChanged;
        }


        /// <summary>
        /// Subscribes to the node property chagne event.
        /// </summary>
        internal void SubscribeNodePropertyChanged()
        {
            // Adding the handler twice would make it run twice per change, so calls must pair with
            // UnsubscribeNodePropertyChanged.
            this._treeModel.NodePropertyChanged += _treeModel_NodePropertyChanged;
        }


        /// <summary>
        /// Clear the objects from robotstuio part of the selection as well.
        /// </summary>
        private void ClearSelection()
        {
            // Empties the shared selection collection. Unlike RemoveObject, this keeps the
            // ObjectRemoved handler attached.
            DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Clear();
        }


        /// <summary>
        /// Handles the _treeModel_NodePropertyChanged event.
        /// </summary>
        internal void _treeModel_NodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any exception is logged, so one bad node does not break further property-change
            // notifications.
            try
            {
                string propertyName = e.PropertyName;
                switch (propertyName)
                {
                    case NODE_SELECT_PROPERTY:
                        // False while this class is itself setting IsSelected from a
                        // graphics-selection event. Returning here keeps that change from being
                        // pushed back into the selection.
                        if (!this._bSelectedFlag)
                        {
                            return;
                        }
                        // Removes entries whose nodes are no longer selected before the
                        // still-selected nodes are re-added. As a result, deselecting one of
                        // several nodes leaves only the others' objects in the selection.
                        if (Selection.SelectedObjects.Count > 0)
                        {
                            RemoveUnSelectedObjects();
                        }

                        List<object> list = this.TreeModel.GetSelectedObjects().ToList();
                        this.selectedNodes = list;

                        WpfTreeNode currentNode = sender as WpfTreeNode;
                        // Each selected node is re-added even when it is already represented. The
                        // Contains checks in the Add methods keep the collection free of
                        // duplicates. _bNotSelectedFromUI is lowered so the resulting ObjectAdded
                        // events do not reselect nodes.
                        foreach (object x in list)
                        {
                            WpfTreeNode selections = x as WpfTreeNode;
                            if (selections != null)
                            {
                                this._bNotSelectedFromUI = false;
                                SelectNodeInGraphics(selections);
                                this._bNotSelectedFromUI = true;

                            }

                        }
                        // The sender is the node whose IsSelected changed. When it was deselected,
                        // its own objects are removed explicitly.
                        if (!currentNode.IsSelected)
                        {
                            ClearNodeFromSelection(currentNode);
                        }
                        break;
                    case NODE_TEXT_PROPERTY:
                        // Label edits are acted on only when exactly one object is selected in the
                        // tree.
                        if (this.TreeModel.GetSelectedObjects().ToList().Count != 1)
                            return;
                        ArcInstructionNode tnNode = sender as ArcInstructionNode;
                        if (tnNode == null) return;
                        if (tnNode.Text != null)
                        {
                            // Renaming applies only while the arc welding ribbon tab is the active
                            // tab or the active non-contextual tab, and only to program nodes.
                            // Edits to other node types are not handled here.
                            if (UIManager.Instance.TabArcPP.RibbonTabArcWelding == UIEnvironment.ActiveRibbonTab || UIManager.Instance.TabArcPP.RibbonTabArcWelding == UIEnvironment.ActiveNonContextualRibbonTab)
                            {
                                if (tnNode is NodeProgram)
                                {
                                    string module;
                                    // CheckAfterLabelEdit validates the new text first. A rejected
                                    // name restores the old text and logs the MSG_MODULE_INVALID
                                    // message.
                                    if (tnNode.CheckAfterLabelEdit(tnNode.Text, out module))
                                        RenameProgram(tnNode);
                                    else
                                    {
                                        CancelEditedValue(tnNode);
                                        DRAVEVIO.Robotics.RobotStudioArc.Common.Helper.OutputLog(LogMessageSeverity.Error, ResManager.GetString("MSG_MODULE_INVALID"));
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        return;
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }


        /// <summary>
        /// Handles rename program event from tree view label edit
        /// </summary>
        private void RenameProgram(ArcInstructionNode tnNode)
        {
            // A program node must sit directly under a task node, because the task decides whether
            // the name is valid. Otherwise nothing is renamed and the edited text stays in the
            // node.
            NodeTask nodeTask = tnNode.Parent as NodeTask;
            if (nodeTask == null)
                return;
            RsTask refTask = nodeTask.RefTask.Task;
            if (refTask == null)
                return;

            // The name is checked against the task's scope with an empty second argument. A
            // failure reverts the label just as a failed CheckAfterLabelEdit does.
            if (refTask.IsValidRapidNameInTaskScope(tnNode.Text, string.Empty))
            {
                NodeProgram program = tnNode as NodeProgram;
                if (program == null) return;
                try
                {
                    // The rename and the module updates that follow are grouped into one undo
                    // step. The finally block closes the step even when an update throws.
                    PPUndo.UndoStepStart("Rename Program", false);
                    program.RefProgram.Name = tnNode.Text;
                    program.UpdateTreeNodeText();
                    foreach (ArcPath path in program.RefProgram.PathCollection)
                    {
                        // Every to-point and circle-point target and every path of the program
                        // gets its ModuleName set to the new name, so they stay inside the renamed
                        // module.
                        path.GetAllToPointAndCirPointTargets().ToList().ForEach(t => t.RobTarget.ModuleName = tnNode.Text);
                        path.Path.ModuleName = tnNode.Text;
                    }
                }
                finally
                {
                    PPUndo.UndoStepEnd();
                }
            }
            else
            {
                CancelEditedValue(tnNode);
                DRAVEVIO.Robotics.RobotStudioArc.Common.Helper.OutputLog(LogMessageSeverity.Error, ResManager.GetString("MSG_MODULE_INVALID"));
            }
        }


        /// <summary>
        /// Resets the TreeNodeText in case any label validation error occurs
        /// </summary>
        private void CancelEditedValue(ArcInstructionNode editedNode)
        {
            try
            {
                // Setting Text below raises a Text property change. With the handler detached,
                // that change does not re-enter the rename validation.
                UnsubscribeNodePropertyChanged();
                // The text is restored from the name of the underlying object, which the failed
                // edit did not change.
                string name = editedNode.RefBaseObject.Name;
                editedNode.Text = name;
                editedNode.UpdateTreeNodeText();
            }
            finally
            {
                SubscribeNodePropertyChanged();
            }
        }


        /// <summary>
        /// Unselects the node and removebelow IDs from selection list.
        /// </summary>
        internal void ClearNodeFromSelection(WpfTreeNode node)
        {
            // Undoes what AddMoveAsTarget, AddMoveAsInstruction and AddOtherNodesAsInstruction
            // added for the node, using the same mode and node-type rules. Only objects that are
            // present are removed.
            if (node == null)
            {
                return;
            }

            if (node is NodeArcL || node is NodeMove)
            {
                RsMoveInstruction inst = (NodeHelper.GetRsInstruction(node as ArcInstructionNode)) as RsMoveInstruction;
                List<ProjectObject> targets = Helper.GetTargetByInstruction(inst);
                RsTarget toPoint = null;

                // For a circular move, the ToPoint is also removed in target mode, in addition to
                // the targets returned by GetTargetByInstruction.
                ArcMoveInstruction arcInst = new ArcMoveInstruction(inst);
                if (arcInst.MotionType == MotionType.Circular)
                {
                    toPoint = arcInst.ToPoint;
                }

                // Target mode removes the instruction's targets. Instruction mode removes the move
                // instruction itself.
                if (isTargetSelectionMode)
                {
                    foreach (ProjectObject project in targets)
                    {
                        if (project != null)
                        {
                            if (DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(project))
                            {
                                DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Remove(project);
                            }
                        }
                    }

                    if (toPoint != null)
                    {
                        if (DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(toPoint))
                        {
                            DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Remove(toPoint);
                        }
                    }
                }
                else
                {
                    if (DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(inst))
                    {
                        DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Remove(inst);
                    }
                }
            }
            else if (node is NodeAction || node is NodeSequence)
            {
                RsInstruction inst = NodeHelper.GetRsInstruction(node as ArcInstructionNode);
                if (inst != null)
                {
                    if (DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(inst))
                    {
                        DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Remove(inst);
                    }
                }
            }
            else if (node is NodeTask)
            {
                RsTask refTask = (node as NodeTask).RefTask.Task;
                if (refTask != null)
                {
                    if (DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(refTask))
                    {
                        DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Remove(refTask);
                    }
                }
            }
            else if (node is NodeProcedure)
            {
                RsPathProcedure path = (node as NodeProcedure).RefPath.Path;
                if (path != null)
                {
                    if (DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(path))
                    {
                        DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Remove(path);
                    }
                }
            }
            else if (node is NodeProgram)
            {
                // A program node contributes no object of its own. Deselecting it removes the path
                // of each child procedure, which requires every child of a program node to be a
                // NodeProcedure for the cast to succeed.
                NodeProgram nodeProg = node as NodeProgram;
                if (nodeProg != null)
                {
                    foreach (WpfTreeNode pNode in nodeProg.Children)
                    {
                        RsPathProcedure path = ((NodeProcedure)pNode).RefPath.Path;
                        if (path != null)
                        {
                            if (DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(path))
                            {
                                DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Remove(path);
                            }
                        }
                    }
                }
            }
            else if (node is NodeProcessSection)
            {
                // Each object listed in the section's ArcStrokeContents is removed. In target mode
                // those are the instructions rather than the targets
                // SelectArcObjFromProcessSection added.
                foreach (ArcProjectObject aarcProj in (node as NodeProcessSection).RefProcessSection.ArcStrokeContents)
                {

                    if (DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(aarcProj.ProjectObject))
                    {
                        DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Remove(aarcProj.ProjectObject);
                    }
                }
            }

            
        }


        /// <summary>
        /// Handles the SelectNode event.
        /// </summary>
        internal void SelectNodeInGraphics(WpfTreeNode node)
        {
            try
            {
                // First adds what a move or process-section node stands for in the current mode,
                // then what a task, procedure, action, sequence or process-section node stands
                // for. A process section therefore goes through SelectArcObjFromProcessSection
                // twice; the Contains checks keep this from adding duplicates.
                if (isTargetSelectionMode)
                {
                    AddMoveAsTarget(node);
                }
                else
                {
                    AddMoveAsInstruction(node);
                }

                AddOtherNodesAsInstruction(node);
            }
            catch (System.Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }


        /// <summary>
        /// Removes the object from selected list.
        /// </summary>
        private void RemoveObject()
        {
            try
            {
                // The ObjectRemoved handler is detached during Clear so that emptying the
                // selection does not deselect each tree node in turn. It is then reattached, but
                // only if Clear succeeds.
                DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.ObjectRemoved -= Selection_ObjectRemoved;
                DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Clear();
                DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.ObjectRemoved += Selection_ObjectRemoved;
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }


        /// <summary>
        /// Function definition to remove all unselected objects
        /// </summary>
        private void RemoveUnSelectedObjects()
        {
            try
            {
                // Detached so that these removals do not deselect tree nodes. The finally block
                // reattaches it.
                DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.ObjectRemoved -= Selection_ObjectRemoved;
                // A snapshot is iterated because Remove changes the live collection.
                foreach (object obj in DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.ToList())
                {
                    ProjectObject unSelectedObject = obj as ProjectObject;
                    // Instructions, tasks and procedures stay in the selection only while the tree
                    // node with the same unique id is selected. Objects with no matching node are
                    // kept.
                    if (unSelectedObject is RsInstruction || unSelectedObject is RsTask || unSelectedObject is RsPathProcedure)
                    {
                        ArcInstructionNode node = NodeHelper.GetNodeFromUniqueId(unSelectedObject?.UniqueId);
                        if (node != null)
                        {
                            if (!node.IsSelected)
                            {
                                DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Remove(unSelectedObject);
                            }
                        }
                    }
                    else if (unSelectedObject is RsTarget)
                    {
                        // A target is removed when at least one of its referencing instructions
                        // has a tree node and every such node is unselected. For example, with
                        // nodes A unselected and B selected, isUnselected is true after A, false
                        // after B, and the loop breaks, so the target stays.
                        RsInstruction[] refInstructions = ((unSelectedObject as RsTarget).RobTarget).GetReferencingInstructions();
                        bool isUnselected = false;
                        if (refInstructions.Length > 0)
                        {
                            foreach (RsInstruction inst in refInstructions)
                            {
                                ArcInstructionNode node = NodeHelper.GetNodeFromUniqueId(inst?.UniqueId);
                                if (node != null)
                                {
                                    if (!node.IsSelected)
                                    {
                                        isUnselected = true;
                                    }
                                    else
                                    {
                                        isUnselected = false;
                                    }
                                    if (!isUnselected)
                                        break;
                                }
                            }
                            if (isUnselected)
                            {
                                DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Remove(unSelectedObject);
                            }
                        }
                    }
                    else
                    {
                        // Any other kind of object empties the whole selection at that point.
                        // Later items in the snapshot are still visited, and their Remove calls
                        // then find nothing to remove.
                        DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
            finally
            {
                DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.ObjectRemoved += Selection_ObjectRemoved;
            }
        }


        private void _treeView_Loaded(object sender, RoutedEventArgs e)
        {
            //Workaround to show node's children nodes
            int expandedNodesCount = TreeModel.ExpandedNodes.Count;
        }

        private void _treeView_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A right-click opens the context menu of the first selected node, placed at the
                // mouse position converted to screen coordinates. It does nothing when no node is
                // selected.
                if (e.ChangedButton == MouseButton.Right)
                {
                    Point mousePoint = e.GetPosition(this._treeView);
                    if (this.TreeModel.SelectedNodes.ToList().Count == 0)
                        return;
                    ArcInstructionNode contextnode = this.TreeModel.SelectedNodes.First() as ArcInstructionNode;
                    if (contextnode != null)
                    { 
                        contextnode.ShowContextMenuStrip(this.PointToScreen(mousePoint), this);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        private void _treeView_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                switch (e.Key)
                {
                    case Key.F2:
                        // F2 starts a rename only when exactly one object is selected. Move and
                        // ArcL nodes can be renamed only in target mode, where the label edits the
                        // target; procedure nodes can be renamed in either mode.
                        if(this._treeModel.GetSelectedObjects().ToList().Count==1)
                        {
                            if (_treeModel.GetSelectedObjects().ElementAt(0) is NodeArcL || _treeModel.GetSelectedObjects().ElementAt(0) is NodeMove)
                            {
                                if (this.IsTargetSelectionMode)
                                {
                                    this._treeView.RenameSelectedNode();
                                }
                            }
                            if (_treeModel.GetSelectedObjects().ElementAt(0) is NodeProcedure)
                            {
                                this._treeView.RenameSelectedNode();
                            }
                        }
                        break;
                    case Key.F5:
                        // F5 rebuilds the project nodes through the path browser.
                        UIManager.Instance.PowerPacPathBrowser.RefreshProjectTreeNodes();
                        break;
                    case Key.Q:
                        // Ctrl+Q switches between target and instruction selection through the
                        // path browser, which is expected to end up calling back into this
                        // control's mode toggle.
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            if (IsTargetSelectionMode == false)
                                UIManager.Instance.PowerPacPathBrowser.SetTargetSelection();
                            else
                                UIManager.Instance.PowerPacPathBrowser.SetInstructionSelection();
                        }
                        break;
                    case Key.Return:
                        // Enter examines the current selection, just as a double-click on a node
                        // label does.
                        StationHelper.Examine();
                        break;
                    case Key.Up:
                    case Key.Down:
                        // When the View_Robot_At_Target button is checked, arrow-key navigation
                        // re-subscribes ViewRobotAtTarget, so it follows the newly selected node.
                        // If the button cannot be found, the key is ignored.
                        CommandBarButton btn = CommandBarButton.FromID("View_Robot_At_Target");
                        if (btn == null)
                            return;
                        if (btn.DefaultChecked == true)
                        {
                            ViewRobotAtTarget.Unsubscribe();
                            ViewRobotAtTarget.Subscribe();
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        private void _treeView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                CommandBarButton btn;
                switch (e.Key)
                {
                    case Key.Up:
                    case Key.Down:
                        btn = CommandBarButton.FromID("View_Robot_At_Target");
                        if (btn == null)
                            return;
                        if (btn.DefaultChecked == true)
                        {
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        private void _treeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only a double-click on a node's text block examines. Double-clicks on the
                // expander or on empty space are ignored. Any failure is reported as the generic
                // examine error rather than logged with the exception.
                if (e.OriginalSource is System.Windows.Controls.TextBlock)
                {
                    StationHelper.Examine();
                }
            }
            catch (Exception)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ResManager.GetString("MSG_EXAMINE_ERROR_GENERIC"));
            }
        }

        /// <summary>
        /// Handles the addMoveAsTarget event.
        /// </summary>
        internal void AddMoveAsTarget(WpfTreeNode node)
        {
            // A move node is resolved to its RsMoveInstruction, and its targets are added. The two
            // type tests are mutually exclusive, so at most one branch runs.
            if (node is NodeArcL || node is NodeMove)
            {
                if(node is NodeArcL)
                    SelectTargetFromInstruction(NodeHelper.GetRsInstruction(node as NodeArcL) as RsMoveInstruction);
                if(node is NodeMove)
                    SelectTargetFromInstruction(NodeHelper.GetRsInstruction(node as NodeMove) as RsMoveInstruction);
            }
            else if (node is NodeProcessSection)
            {
                // _bNotSelectedFromUI is lowered only around the process-section case. The move
                // case relies on the caller to lower it, as _treeModel_NodePropertyChanged does.
                this._bNotSelectedFromUI = false;
                SelectArcObjFromProcessSection(node);
                this._bNotSelectedFromUI = true;                
            }
        }

        /// <summary>
        /// Function to add move instructions point to selection
        /// </summary>
        private static void SelectTargetFromInstruction(RsMoveInstruction inst)
        {
            // A null instruction is a no-op. This also covers non-move stroke contents passed in
            // by SelectArcObjFromProcessSection through an as-cast.
            if (inst != null)
            {
                // Null entries and targets already in the selection are skipped, so calling this
                // repeatedly for the same instruction adds each target only once.
                List<ProjectObject> targets = Helper.GetTargetByInstruction(inst);
                foreach (ProjectObject target in targets)
                {
                    if (target != null)
                    {
                        if (!DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(target))
                        {
                            DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Add(target);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the addMoveAsInstruction event.
        /// </summary>
        internal void AddMoveAsInstruction(WpfTreeNode node)
        {
            // Adds the node's move instruction only when one can be resolved and it is not already
            // selected. Non-move nodes other than process sections are left to
            // AddOtherNodesAsInstruction.
            if (node is NodeArcL || node is NodeMove)
            {
                RsMoveInstruction inst = (NodeHelper.GetRsInstruction(node as ArcInstructionNode)) as RsMoveInstruction;
                if (inst != null)
                {
                    if (!DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(inst))
                    {
                        DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Add(inst);
                    }
                }
            }
            else if (node is NodeProcessSection)
            {
                this._bNotSelectedFromUI = false;
                SelectArcObjFromProcessSection(node);
                this._bNotSelectedFromUI = true;
            }
        }

        /// <summary>
        /// Handles the addMoveAsInstruction event.
        /// </summary>
        internal void AddOtherNodesAsInstruction(WpfTreeNode node)
        {
            // Handles the node types that are independent of the mode: actions and sequences add
            // their instruction, tasks their RsTask, procedures their RsPathProcedure. Program
            // nodes add nothing.
            if (node == null)
            {
                return;
            }

            if (node is NodeAction || node is NodeSequence)
            {
                RsInstruction inst = NodeHelper.GetRsInstruction(node as ArcInstructionNode);
                if (inst != null)
                {
                    if (!DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(inst))
                    {
                        DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Add(inst);
                    }
                }
            }
            else if (node is NodeTask)
            {
                RsTask refTask = (node as NodeTask).RefTask.Task;
                if (refTask != null)
                {
                    if (!DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(refTask))
                    {
                        DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Add(refTask);
                    }
                }
            }
            else if (node is NodeProcedure)
            {
                NodeProcedure nodeProc = node as NodeProcedure;
                if (nodeProc != null)
                {
                    RsPathProcedure path = nodeProc.RefPath.Path;
                    if (path != null)
                    {
                        if (!DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(path))
                        {
                            DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Add(path);
                        }
                    }
                }
            }
            else if (node is NodeProcessSection)
            {                
                // Unlike the branches in AddMoveAsTarget and AddMoveAsInstruction, this call
                // leaves _bNotSelectedFromUI as the caller set it.
                SelectArcObjFromProcessSection(node);
            }
        }

        /// <summary>
        /// Select process section children arcobjects.
        /// </summary>
        private void SelectArcObjFromProcessSection(WpfTreeNode node)
        {
            // The mode is tested per item. In instruction mode each stroke object is added as it
            // is. In target mode each one is treated as a move instruction whose targets are
            // added, and objects that are not move instructions add nothing.
            foreach (ArcProjectObject arcProj in (node as NodeProcessSection).RefProcessSection.ArcStrokeContents)
            {
                if (!isTargetSelectionMode)
                {
                    if (!DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(arcProj.ProjectObject))
                    {
                        DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Add(arcProj.ProjectObject);
                    }
                }
                else
                {
                    SelectTargetFromInstruction((arcProj.ProjectObject as RsMoveInstruction));
                }
            }
        }

        /// <summary>
        /// Subscribes to the path browser events.
        /// </summary>
        internal void SubscribeSelectionEvents()
        {
            // Hooks both directions from the shared selection into the tree. It must pair with
            // UnsubscribeSelectionEvents, or the handlers would run once per extra subscription.
            DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.ObjectRemoved += Selection_ObjectRemoved;
            DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
        }

        /// <summary>
        /// Unsubscribe the path browser events.
        /// </summary>
        internal void UnsubscribeSelectionEvents()
        {
            DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.ObjectRemoved -= Selection_ObjectRemoved;
            DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.ObjectAdded -= SelectedObjects_ObjectAdded;
        }

        /// <summary>
        /// Handles the Selection ObjectRemoved event.
        /// </summary>
        private void Selection_ObjectRemoved(object sender, SelectionEventArgs e)
        {
            try
            {
                // Only tasks, procedures, instructions, targets and joint targets are mirrored
                // into the tree. Other removed objects are ignored.
                ProjectObject obj = e.SelectionObject as ProjectObject;
                if (obj == null)
                {
                    return;
                }
                if (obj is RsTask || obj is RsPathProcedure || obj is RsInstruction || obj is RsTarget || obj is RsJointTarget)
                {
                    // When a node exists for the removed object, it is deselected with
                    // _bSelectedFlag lowered, so the node handler does not try to change the
                    // selection again.
                    WpfTreeNode node = NodeHelper.GetNodeFromUniqueId(obj.UniqueId);
                    if (node != null)
                    {
                        this._bSelectedFlag = false;
                        node.IsSelected = false;
                        this._bSelectedFlag = true;
                    }
                    else if (this.isTargetSelectionMode)
                    {
                        // In target mode a removed target has no node of its own. Any selected
                        // move node whose targets include an object with the removed id is
                        // deselected instead. The whole handler returns as soon as a selected move
                        // node has no instruction or its instruction has no parent.
                        foreach (object selectedItem in this._treeModel.GetSelectedObjects().ToList())
                        {
                            if (selectedItem is NodeMove || selectedItem is NodeArcL)
                            {
                                RsMoveInstruction moveInst = (NodeHelper.GetRsInstruction(selectedItem as ArcInstructionNode)) as RsMoveInstruction;
                                if (moveInst == null)
                                {
                                    return;
                                }
                                if (moveInst.Parent == null)
                                {
                                    return;
                                }
                                List<ProjectObject> targets = Helper.GetTargetByInstruction(moveInst);
                                foreach (ProjectObject target in targets)
                                {
                                    if (target != null)
                                    {
                                        if (target.UniqueId == obj.UniqueId)
                                        {
                                            this._bSelectedFlag = false;
                                            ((WpfTreeNode)selectedItem).IsSelected = false;
                                            this._bSelectedFlag = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Removing a procedure also deselects its program node. The is-test fails on a
                    // null node, so node.Parent is read only when a node was found.
                    if ((node is NodeProcedure) && node.Parent.IsSelected)
                    {
                        this._bSelectedFlag = false;
                        node.Parent.IsSelected = false;
                        this._bSelectedFlag = true;
                    }

                    // Any relevant removal deselects every selected process-section node, because
                    // a section stands for several objects and one of them is now gone.
                    foreach (object selectedItem in this._treeModel.GetSelectedObjects().ToList())
                    {
                        if(selectedItem is NodeProcessSection)
                        {
                            this._bSelectedFlag = false;
                            (selectedItem as WpfTreeNode).IsSelected = false;
                            this._bSelectedFlag = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Handles the SelectedObjects' ObjectAdded event.
        /// </summary>
        private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {
            // Non-ProjectObject additions are ignored, including the cursor and flag resets below.
            ProjectObject obj = e.SelectionObject as ProjectObject;

            if (obj != null)
            {
                // Highlights the active task's node on every added object, even when the addition
                // came from the tree.
                UIManager.Instance.PowerPacPathBrowser.HighlightNode(ArcStation.Instance.ActiveTask?.ID, true);

                // Only additions made outside the tree are mirrored. _bSelectedFlag stays lowered
                // until the end, so the nodes selected here do not push their objects back into
                // the selection.
                if (this._bNotSelectedFromUI)
                {
                    this._bSelectedFlag = false;
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    if (obj is RsTask)
                    {
                        SetActiveOnSelection(obj);
                    }
                    else if (obj is RsTarget)
                    {
                        // For a target, each referencing instruction leads to its procedure's
                        // node. Below that node, SelectNodeRecursively selects the node matching
                        // the most recently added selection object.
                        foreach (RsInstruction refInst in ((obj as RsTarget).RobTarget).GetReferencingInstructions().ToList())
                        {
                            RsPathProcedure path = refInst?.Parent as RsPathProcedure;
                            ArcInstructionNode parentNode = this.GetImmediateParentNode(path);
                            if (parentNode != null)
                                this.SelectNodeRecursively(parentNode, true);
                        }
                    }
                    else if (obj is RsInstruction)
                    {
                        RsPathProcedure path = obj?.Parent as RsPathProcedure;
                        ArcInstructionNode parentNode = this.GetImmediateParentNode(path);
                        if (parentNode != null)
                            this.SelectNodeRecursively(parentNode, true);
                    }
                    else if (obj is RsJointTarget)
                    {
                        foreach (RsInstruction refInst in ((obj as RsJointTarget)).GetReferencingInstructions().ToList())
                        {
                            RsPathProcedure path = refInst?.Parent as RsPathProcedure;
                            ArcInstructionNode parentNode = this.GetImmediateParentNode(path);
                            if (parentNode != null)
                                this.SelectNodeRecursively(parentNode, true);
                        }
                    }
                    else
                    {
                        // Any other object that is an RsPathProcedure selects within its own node.
                        // Objects of other types change nothing.
                        RsPathProcedure path1 = obj as RsPathProcedure;
                        if (path1 != null)
                        {
                            ArcInstructionNode parentNode = this.GetImmediateParentNode(path1);
                            if (parentNode != null)
                                this.SelectNodeRecursively(parentNode, true);
                        }
                    }
                }

                // The cursor and flag are restored for every non-null object, whether or not it
                // was mirrored.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                this._bSelectedFlag = true;
            }
        }

        /// <summary>
        /// Function to manage Selecting instructions in all graphic windows(Studio 3D, ConfigL2, IPG view).
        /// </summary>
        internal void SelectNodeRecursively(ArcInstructionNode node, bool isSelected, bool isCreateNode = false)
        {
            // In create mode, each selected object is matched under the given node, and the first
            // match for each is set. The loop returns at the first selected object that is not a
            // ProjectObject, so objects after it are not visited.
            if (isCreateNode)
            {
                foreach (object obj in DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects)
                {
                    ProjectObject project = obj as ProjectObject;
                    if (project == null) { return; }

                    ArcInstructionNode selectedNode = GetTreeNodeByUniqueId(node, project).FirstOrDefault();
                    if (selectedNode != null)
                    {
                        selectedNode.IsSelected = isSelected;
                    }
                }
            }
            else
            {
                if (node == null) { return; }

                // Outside create mode only the last entry in the selection is matched, which is
                // normally the object whose addition triggered the call.
                ProjectObject selectedObj = DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.LastOrDefault() as ProjectObject;
                if (selectedObj == null) { return; }

                ArcInstructionNode selectedNode = GetTreeNodeByUniqueId(node, selectedObj).FirstOrDefault();

                if (selectedNode != null)
                {
                    selectedNode.IsSelected = isSelected;
                }

            }
        }

        /// <summary>
        /// Recursively searches tree nodes recusrively and returns nodes with matching UniqueIDs.
        /// </summary>
        /// <param name="treenode">Node to start the search from.</param>
        /// <param name="project">Robotstudio ProjectObject.</param>
        public IEnumerable<ArcInstructionNode> GetTreeNodeByUniqueId(ArcInstructionNode treenode, ProjectObject project)
        {
            // Breadth-first search from the given node, so nodes nearer the start are yielded
            // first. A node that passes both tests is yielded twice. Callers use FirstOrDefault,
            // so only the first match in level order counts. A null start node would fail at
            // obj.UID.
            Queue<ArcInstructionNode> q = new Queue<ArcInstructionNode>();
            q.Enqueue(treenode);
            while (q.Count > 0)
            {
                ArcInstructionNode obj = q.Dequeue();
                if (IsNodePresentInSelectionList(obj, project))
                {
                    yield return obj;
                }
                if (AreIdsEqual(obj.UID, project.UniqueId))
                {
                    yield return obj;
                }
                foreach (ArcInstructionNode childtn in obj.Children)
                {
                    q.Enqueue(childtn);
                }
            }
        }

        /// <summary>
        /// Only nodes whose RefBaseObject is an ArcMoveInstruction can match here. Other nodes
        /// match only by UID in GetTreeNodeByUniqueId. Errors are logged and treated as no match.
        /// </summary>
        private bool IsNodePresentInSelectionList(ArcInstructionNode node, ProjectObject project)
        {
            try
            {
                if (project == null)
                {
                    return false;
                }
                return IsNodeInGraphics(node?.RefBaseObject as ArcMoveInstruction, project);
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
            return false;
        }

        /// <summary>
        /// A match is possible only in target mode or when the object is an RsTarget. A move with a
        /// joint target is compared only with that joint target. Otherwise an RsMoveInstruction is
        /// compared with the instruction, and anything else with the ToPoint.
        /// </summary>
        private bool IsNodeInGraphics(ArcMoveInstruction refMoveInst, ProjectObject project)
        {
            if (refMoveInst == null)
            {
                return false;
            }
            if (this.IsTargetSelectionMode || project is RsTarget)
            {
                if (refMoveInst.ToJointTarget != null)
                {
                    return this.AreIdsEqual(project.UniqueId, refMoveInst.ToJointTarget.UniqueId);
                }
                else if (project is RsMoveInstruction)
                {
                    return this.AreIdsEqual(project.UniqueId, refMoveInst.MoveInstruction.UniqueId);
                }
                else if (refMoveInst.ToPoint != null)
                {
                    return this.AreIdsEqual(project.UniqueId, refMoveInst.ToPoint.UniqueId);
                }
            }
            return false;
        }

        /// <summary>
        /// Case-insensitive, culture-invariant comparison, so for example "ab12" equals "AB12". A
        /// null first id is never equal, even to a null second id.
        /// </summary>
        private bool AreIdsEqual(string id1, string id2)
        {
            if (id1 != null)
            {
                return id1.Equals(id2, StringComparison.InvariantCultureIgnoreCase);
            }
            return false;
        }

        /// <summary>
        /// Looks up the node for a procedure by its unique id. It returns null when there is no
        /// path or no node, and callers then skip selection.
        /// </summary>
        private ArcInstructionNode GetImmediateParentNode(RsPathProcedure path)
        {
            if (path == null)
            {
                return null;
            }
            return ArcInstructionNode.FindArcNode(path.UniqueId);
        }

        /// <summary>
        /// Set Active Task,Program,Procedure,Move nr Speed Data on Selection
        /// </summary>
        private static void SetActiveOnSelection(ProjectObject selectedObject)
        {
            // A task just highlights its node. The highlight goes through the path browser, keyed
            // by the task's unique id.
            if(selectedObject is RsTask)
            {
                RsTask selectedTask = selectedObject as RsTask;
                UIManager.Instance.PowerPacPathBrowser.HighlightNode(selectedTask?.UniqueId, true);
            }
                
            else if (selectedObject is RsInstruction || selectedObject is RsTarget)
            {
                RsInstruction instruction = null;
                // A target is resolved to its first referencing instruction. A target that no
                // instruction references leaves instruction null, and nothing happens.
                if (selectedObject is RsTarget)
                    instruction = (((selectedObject as RsTarget).RobTarget).GetReferencingInstructions().ToList()).FirstOrDefault<RsInstruction>();
                else
                    instruction = selectedObject as RsInstruction;
                if (instruction != null)
                {
                    RsPathProcedure procedure = instruction?.Parent as RsPathProcedure;
                    if (procedure != null)
                    {
                        NodeProcedure node = NodeHelper.GetNodeFromUniqueId(procedure?.UniqueId) as NodeProcedure;
                        if (node != null)
                        {
                            // The procedure node is activated only if it is not already active. It
                            // is highlighted only when it is active afterwards, so a failed
                            // activation leaves the highlight unchanged.
                            if (!node.IsActive)
                            {
                                node.SetAsActive();
                            }
                            if (node.IsActive)
                            {
                                UIManager.Instance.PowerPacPathBrowser.HighlightNode(node.UID, true);
                            }
                        }
                    }
                }
            }
        }
    }
}
