/*
 * Shows a list of arc controllers in a grid and a WPF tree of one controller's tasks, procedures
 * and instructions, all hosted in a dockable tool window. LoadPathBrowser or
 * AddControllerToLoadPathBrowser add one grid row per controller, tagged with its ArcController,
 * and hand one controller to CreateNodes. CreateNodes saves which nodes are expanded, clears the
 * tree and the static ArcInstructionNode.ArcNodeCollection, rebuilds task, group, procedure and
 * instruction nodes, then restores expansion by node text. Two toggle buttons switch the tree
 * between target and instruction selection; they start disabled and are enabled once a controller
 * is loaded. State shared across calls includes ArcStation.Instance's active controller and task
 * and the Expandednodes pair keyed by controller ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Controllers;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Properties;
using Visibility = System.Windows.Visibility;
using Point = System.Drawing.Point;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public partial class UCWPFPathBrowser : UserControl
    {
        /// <summary>
        /// Created by InitToolWindow in the constructor and also exposed through BrowserToolWindow;
        /// Show docks it the first time it is shown.
        /// </summary>
        public ToolWindow browserToolWindow;
        /// <summary>
        /// WPF toggle buttons placed in the designer's ElementHosts; their IsChecked states mirror
        /// the tree's target or instruction selection mode.
        /// </summary>
        private Controls.Toolkit.CustomToggleButton btnTarget;
        private Controls.Toolkit.CustomToggleButton btnInstruction;
        /// <summary>
        /// Identifier for the tool window passed to the ToolWindow constructor.
        /// </summary>
        private const string Browser_PropertyTW_ID = "ArcWelding_BrowserTW_ID";
        /// <summary>
        /// Key is the controller ID whose tree was last built; value is the Text of each node that
        /// was expanded. SaveExpandedNodeStates always assigns a non-null list, and CreateNodes
        /// calls it before RestoreExpandedState reads Value.Count.
        /// </summary>
        private KeyValuePair<string, List<string>> Expandednodes;

        /// <summary>
        /// The order matters: InitializeComponent creates the hosts and sets the size, so the hosts
        /// can be made visible and InitToolWindow can read the final Size. The buttons are built
        /// last so they can be assigned as the hosts' children.
        /// </summary>
        public UCWPFPathBrowser()
        {
            InitializeComponent();
            // The designer creates both hosts hidden; they are shown here before their WPF buttons
            // are attached.
            eleTargetHost.Visible = true;
            eleInstructionHost.Visible = true;
            InitToolWindow();
            dgvControllers.BackgroundColor = UIHelper.GetBackGroundColor();
            UIEnvironment.VisualStyle.ThemeChanged += VisualStyle_ThemeChanged;
            InitializeProgrammingButton();
            BackColor = UIHelper.GetBackGroundColor();
        }

        public ToolWindow BrowserToolWindow => browserToolWindow;

        internal bool IsTargetSelectionMode => pathTreeView.WpfTree.IsTargetSelectionMode;

        /// <summary>
        /// Every selected node maps to one entry, so the count matches the selection; nodes that
        /// are not ArcInstructionNode add a null entry instead of being dropped.
        /// </summary>
        public List<ArcProjectObject> SelectedArcObjects => pathTreeView.WpfTree.TreeModel.GetSelectedObjects()
            .Select(node => (node as ArcInstructionNode)?.RefBaseObject).ToList();

        /// <summary>
        /// Returns the tree's own list instance, so callers see later selection changes and any
        /// change they make affects the tree.
        /// </summary>
        public List<object> SelectedNodes()
        {
            return pathTreeView.WpfTree.selectedNodes;
        }

        /// <summary>
        /// Re-reads the theme background for both the control and the grid, since the constructor
        /// only applies it once.
        /// </summary>
        private void VisualStyle_ThemeChanged(object sender, EventArgs e)
        {
            BackColor = UIHelper.GetBackGroundColor();
            dgvControllers.BackgroundColor = UIHelper.GetBackGroundColor();
        }

        /// <summary>
        /// Both buttons start disabled; LoadPathBrowser and AddControllerToLoadPathBrowser enable
        /// them once a controller's tree exists.
        /// </summary>
        private void InitializeProgrammingButton()
        {
            btnTarget = new Controls.Toolkit.CustomToggleButton
            {
                Title = ResManager.GetString("TARGET_TEXT"),
                CustomImage = RibbonImages.RsTarget,
                Width = 85,
                Height = 25,
                TabIndex = 0,
                IsEnabled = false
            };
            btnTarget.Click += btnTarget_Click;

            btnInstruction = new Controls.Toolkit.CustomToggleButton
            {
                Title = ResManager.GetString("INSTRUCTION_TEXT"),
                CustomImage = RibbonImages.InstructionLinear,
                Width = 125,
                Height = 25,
                TabIndex = 0,
                IsEnabled = false
            };
            btnInstruction.Click += btnInstruction_Click;

            eleTargetHost.Child = btnTarget;
            eleInstructionHost.Child = btnInstruction;
        }
        private void btnInstruction_Click(object sender, EventArgs e)
        {
            SetInstructionSelection();
        }
        private void btnTarget_Click(object sender, EventArgs e)
        {
            SetTargetSelection();
        }
        /// <summary>
        /// Toggles only when the tree is in target mode, so repeated calls leave instruction mode
        /// unchanged. The checked states are updated and the tree gets focus. Does nothing when no
        /// station is loaded.
        /// </summary>
        internal void SetInstructionSelection()
        {
            if (ArcStation.Instance == null)
            {
                return;
            }
            if (pathTreeView.WpfTree.IsTargetSelectionMode)
            {
                pathTreeView.WpfTree.ToggleTargetInstructionSelection();
                SetInstructionSelectionColor(btnTarget, btnInstruction);
                pathTreeView.Focus();
            }
        }
        /// <summary>
        /// Mirror of SetInstructionSelection: toggles only when the tree is not yet in target mode,
        /// then checks the target button and focuses the tree.
        /// </summary>
        internal void SetTargetSelection()
        {
            if (ArcStation.Instance == null)
            {
                return;
            }
            if (!pathTreeView.WpfTree.IsTargetSelectionMode)
            {
                pathTreeView.WpfTree.ToggleTargetInstructionSelection();
                SetTargetSelectionColor(btnTarget, btnInstruction);
                pathTreeView.Focus();
            }
        }
        /// <summary>
        /// The window is hidden on every ribbon tab by default and made visible only on the arc
        /// welding tab.
        /// </summary>
        private void InitToolWindow()
        {
            browserToolWindow = new ToolWindow(Browser_PropertyTW_ID, this, ResManager.GetString("BROWSER_HEADER_TEXT"))
            {
                PreferredSize = this.Size,
                DefaultTabVisibility = false,
            };
            browserToolWindow.SetTabVisibility(UIManager.Instance.TabArcPP.RibbonTabArcWelding.Id, true);
        }

        /// <summary>
        /// Needs ArcStation.Instance to be set. Does nothing when there are no controllers. Each
        /// controller gets a grid row, but the tree is built only for the active controller, found
        /// by ID.
        /// </summary>
        internal void LoadPathBrowser()
        {
            if (ArcStation.Instance.Controllers.Count > 0)
            {
                // Sorting first makes the grid rows appear in the controllers' sort order.
                ArcStation.Instance.Controllers.Sort();
                foreach (ArcController controller in ArcStation.Instance.Controllers)
                {
                    // Removing the handler before adding it keeps one subscription per controller
                    // when this method runs again.
                    UnsubscribeEvents(controller);
                    SubscribeEvents(controller);
                    CreateControllerButtons(controller);
                }
                var arcController = ArcStation.Instance.Controllers.ToList().Find(x => x.ID.Equals(ArcStation.Instance.ActiveController.ID));
                CreateNodes(arcController);
                // Bolds and expands the active procedure node after the rebuild.
                HightlightActiveProcedure(ArcStation.Instance.ActiveTask, true);
                btnTarget.IsEnabled = true;
                btnInstruction.IsEnabled = true;
                // Leaves the picker in line segment mode with instruction selection checked.
                UpdateSelections();
            }
        }

        /// <summary>
        /// Adds the window as a tab next to the components browser only when it is not already
        /// registered, then makes it visible.
        /// </summary>
        internal void Show()
        {
            if (!UIEnvironment.Windows.Contains(browserToolWindow))
            {
                UIEnvironment.Windows.AddTabbed(browserToolWindow, UIManager.Instance.PowerPacComponentsBrowser.ComponentsBrowserToolWindow);
            }
            browserToolWindow.Visible = true;
        }

        /// <summary>
        /// Rebuilds the whole tree for one controller; any exception is logged and not rethrown. If
        /// the controller has no tasks, the current tree is left untouched. Each task gets four
        /// group nodes, and every path of every program becomes a procedure node under the group
        /// that matches its procedure type.
        /// </summary>
        private void CreateNodes(ArcController controller)
        {
            try
            {
                if (controller.Tasks.Count > 0)
                {
                    // Save the expanded node states
                    SaveExpandedNodeStates(controller);

                    pathTreeView.WpfTree.TreeModel.Root.Children.Clear();

                    NodePartProgram partProgram;
                    NodePathProcedure pathProgram;
                    NodeServiceProgram serviceProgram;
                    NodeSetupProgram setupProgram;

                    ArcPath temppath = null;
                    // Cleared so RestoreExpandedState and the text lookups only find nodes from
                    // this rebuild.
                    ArcInstructionNode.ArcNodeCollection.Clear();

                    foreach (var task in controller.Tasks)
                    {
                        NodeTask taskNode = new NodeTask(task);
                        taskNode.StartExpanded = true;
                        pathTreeView.WpfTree.TreeModel.Root.Children.Add(taskNode);

                        AddTaskNodes(taskNode, out partProgram, out pathProgram, out serviceProgram, out setupProgram);
                        foreach (ArcProgram program in task.Programs)
                        {
                            foreach (ArcPath path in program.PathCollection)
                            {
                                var procedureNode = new NodeProcedure(path);
                                procedureNode.StartExpanded = false;
                                PpPathProcedureType procType = AddPathProcedureNode(path, procedureNode, partProgram, pathProgram, setupProgram, serviceProgram);
                                CreateArcStrokeNodes(procedureNode, procType);
                                // After the loops this holds the last path visited. For tasks T1
                                // with paths A and B and T2 with path C, it ends as C.
                                temppath = path;
                            }
                            taskNode.Children.DisplayOrder = DisplayOrder.Alphabetical;
                        }
                    }
                    // Only when the rebuilt controller is the active one, matched by ID ignoring
                    // case, and its active task has no active procedure, the last path becomes the
                    // active procedure.
                    if (temppath?.Path != null && ArcStation.Instance.ActiveController != null && controller.ID != null
                        && controller.ID.Equals(ArcStation.Instance.ActiveController.ID, StringComparison.InvariantCultureIgnoreCase)
                        && ArcStation.Instance.ActiveTask.Task.ActivePathProcedure == null)
                    {
                        ArcStation.Instance.ActiveTask.Task.ActivePathProcedure = temppath.Path;
                    }
                    // Lets ExpandedNodes_CollectionChanged re-bold the active procedure whenever
                    // the set of expanded nodes changes.
                    pathTreeView.WpfTree.TreeModel.ExpandedNodes.CollectionChanged += ExpandedNodes_CollectionChanged;
                    pathTreeView.WpfTree._treeView.Refresh(true);
                    // Runs after the refresh so the expansion is applied to the rebuilt view.
                    RestoreExpandedState();
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Puts the procedure under the group for its type and returns that type. Any type other
        /// than Part, ProcessPath or SetupPath goes to the service group and is reported as
        /// ServicePath. The returned value decides whether CreateArcStrokeNodes inserts process
        /// section nodes.
        /// </summary>
        private static PpPathProcedureType AddPathProcedureNode(ArcPath path, NodeProcedure procedureNode, NodePartProgram partProgram, NodePathProcedure pathProgram, NodeSetupProgram setupProgram, NodeServiceProgram serviceProgram)
        {
            switch (path.Path.GetPathProcedureType())
            {
                case PpPathProcedureType.Part:
                    partProgram.Children.Add(procedureNode);
                    return PpPathProcedureType.Part;
                case PpPathProcedureType.ProcessPath:
                    pathProgram.Children.Add(procedureNode);
                    return PpPathProcedureType.ProcessPath;
                case PpPathProcedureType.SetupPath:
                    setupProgram.Children.Add(procedureNode);
                    return PpPathProcedureType.SetupPath;
                default:
                    serviceProgram.Children.Add(procedureNode);
                    return PpPathProcedureType.ServicePath;
            }
        }

        /// <summary>
        /// All four groups are always created, even when no procedure will be added to them, and
        /// all start expanded.
        /// </summary>
        private static void AddTaskNodes(NodeTask taskNode, out NodePartProgram partProgram, out NodePathProcedure pathProgram, out NodeServiceProgram serviceProgram, out NodeSetupProgram setupProgram)
        {
            partProgram = new NodePartProgram();
            partProgram.StartExpanded = true;
            taskNode.Children.Add(partProgram);

            pathProgram = new NodePathProcedure();
            pathProgram.StartExpanded = true;
            taskNode.Children.Add(pathProgram);

            serviceProgram = new NodeServiceProgram();
            serviceProgram.StartExpanded = true;
            taskNode.Children.Add(serviceProgram);

            setupProgram = new NodeSetupProgram();
            setupProgram.StartExpanded = true;
            taskNode.Children.Add(setupProgram);
        }

        /// <summary>
        /// Only process paths get a section node between the procedure and its instructions; every
        /// other type lists instructions directly under the procedure.
        /// </summary>
        private void CreateArcStrokeNodes(NodeProcedure nodeProcedure, PpPathProcedureType procType)
        {
            ArcPath path = nodeProcedure.RefPath;
            ArcInstructionNode node = nodeProcedure;
            if (procType == PpPathProcedureType.ProcessPath)
            {
                NodesWithProcessSection(path, node);
            }
            else
            {
                NodesWithoutProcessSection(path, node);
            }
        }

        /// <summary>
        /// Instructions from all path elements are added side by side under the same procedure
        /// node.
        /// </summary>
        private void NodesWithoutProcessSection(ArcPath path, ArcInstructionNode nodeProc)
        {
            foreach (var pathElement in path.PathElements)
            {
                AddInstructions(pathElement, nodeProc);
                nodeProc.Children.DisplayOrder = DisplayOrder.Alphabetical;
            }
        }

        /// <summary>
        /// Each path element gets its own section node holding that element's instructions, and
        /// both levels are sorted alphabetically.
        /// </summary>
        private static void NodesWithProcessSection(ArcPath path, ArcInstructionNode nodeProc)
        {
            foreach (var pathElement in path.PathElements)
            {
                NodeProcessSection nodeProcSection = new NodeProcessSection(pathElement);
                nodeProc.Children.Add(nodeProcSection);
                AddInstructions(pathElement, nodeProcSection);
                nodeProcSection.Children.DisplayOrder = DisplayOrder.Alphabetical;
                nodeProc.Children.DisplayOrder = DisplayOrder.Alphabetical;
            }
        }

        /// <summary>
        /// Maps each stroke item to a node type: ArcL moves and sequences start collapsed, other
        /// moves and actions start expanded. Items of any other type get no node.
        /// </summary>
        private static void AddInstructions(ArcProcessSection pathElement, ArcInstructionNode nodeProc)
        {
            foreach (ArcProjectObject procNodeContent in pathElement.ArcStrokeContents)
            {
                if (procNodeContent is ArcMoveInstruction)
                {
                    ArcMoveInstruction arcMoveInstruction = procNodeContent as ArcMoveInstruction;
                    if (arcMoveInstruction.Type == MoveInstructionType.ArcL)
                    {
                        NodeArcL nodeArcLStep = new NodeArcL(arcMoveInstruction);
                        nodeArcLStep.StartExpanded = false;
                        nodeProc.Children.Add(nodeArcLStep);
                    }
                    else
                    {
                        NodeMove nodeMoveStep = new NodeMove(arcMoveInstruction);
                        nodeMoveStep.StartExpanded = true;
                        nodeProc.Children.Add(nodeMoveStep);
                    }
                }
                else if (procNodeContent is ArcActionInstruction)
                {
                    NodeAction nodeActionStep = new NodeAction(procNodeContent as ArcActionInstruction);
                    nodeActionStep.StartExpanded = true;
                    nodeProc.Children.Add(nodeActionStep);
                }
                else if (procNodeContent is ArcSequence)
                {
                    NodeSequence nodeSeq = new NodeSequence(procNodeContent as ArcSequence);
                    nodeSeq.StartExpanded = false;
                    nodeProc.Children.Add(nodeSeq);
                }
            }
        }

        /// <summary>
        /// Node property-change handling is switched off during the text and node update and
        /// switched back on in finally, so it is restored even on an exception or when no node has
        /// that ID.
        /// </summary>
        internal void UpdateBrowserNode(string uid)
        {
            try
            {
                pathTreeView.WpfTree.UnsubscribeNodePropertyChanged();
                var node = NodeHelper.GetNodeFromUniqueId(uid);
                if (node != null)
                {
                    node.UpdateTreeNodeText();
                    node.UpdateTreeNode();
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
            finally
            {
                pathTreeView.WpfTree.SubscribeNodePropertyChanged();
            }
        }

        /// <summary>
        /// When the controller differs from the saved key, an empty list is stored, so a switch of
        /// controller drops the old states and RestoreExpandedState falls back to highlighting the
        /// active procedure. For the same controller it records the Text of each expanded node.
        /// </summary>
        private void SaveExpandedNodeStates(ArcController controller)
        {
            List<string> expandedNodes = new List<string>();
            if (Expandednodes.Key != controller.ID)
            {
                Expandednodes = new KeyValuePair<string, List<string>>(controller.ID, expandedNodes);
                return;
            }
            foreach (var node in ArcInstructionNode.ArcNodeCollection)
            {
                if (node.ArcNode.IsExpanded)
                {
                    expandedNodes.Add(node.ArcNode.Text);
                }
            }
            Expandednodes = new KeyValuePair<string, List<string>>(controller.ID, expandedNodes);
        }

        /// <summary>
        /// Expands nodes by matching saved text. If two nodes share a text, only the first one in
        /// ArcNodeCollection is expanded. With nothing saved it highlights and expands the active
        /// procedure instead.
        /// </summary>
        public void RestoreExpandedState()
        {
            if (Expandednodes.Value.Count > 0)
            {
                foreach (var item in Expandednodes.Value)
                {
                    var match = ArcInstructionNode.ArcNodeCollection.FirstOrDefault(x => x.ArcNode.Text == item);
                    if (match != null)
                    {
                        pathTreeView.WpfTree.ExpandNode(match.ArcNode);
                    }
                }
            }
            else
            {
                HightlightActiveProcedure(ArcStation.Instance.ActiveTask, true);
            }
        }

        /// <summary>
        /// The count check means at least one node is expanded. HighlightNode only searches
        /// expanded nodes, so this re-bolds the active procedure each time the expanded set
        /// changes. Errors are logged.
        /// </summary>
        private void ExpandedNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (pathTreeView.WpfTree.TreeModel.ExpandedNodes.Count - 1 >= 0
                    && ArcStation.Instance != null
                    && ArcStation.Instance.ActiveTask != null
                    && ArcStation.Instance.ActiveTask.Task != null
                    && ArcStation.Instance.ActiveTask.Task.ActivePathProcedure != null)
                {
                    HighlightNode(ArcStation.Instance.ActiveTask.Task.ActivePathProcedure.UniqueId, true);
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Searches only ExpandedNodes, matching the node's UID to nodeUID, so a collapsed node is
        /// not changed. Any exception, including a failed cast of a node's Object, is logged and
        /// the call returns without change.
        /// </summary>
        internal void HighlightNode(string nodeUID, bool highlight)
        {
            try
            {
                var node = pathTreeView.WpfTree.TreeModel.ExpandedNodes.ToList().Find(x => ((ArcInstructionNode)x.Object).UID?.Equals(nodeUID) == true);
                if (node != null)
                {
                    node.FontWeight = highlight ? FontWeights.Bold : FontWeights.Normal;
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Returns true only when the task has an active procedure whose node exists and is a
        /// NodeProcedure. That node is marked active and, if expandNode is set, expanded. A null
        /// task, a missing node or an exception returns false.
        /// </summary>
        public bool HightlightActiveProcedure(ArcTask task, bool expandNode)
        {
            try
            {
                var procedure = task?.Task.ActivePathProcedure;
                if (procedure != null)
                {
                    var node = NodeHelper.GetNodeFromUniqueId(procedure.UniqueId);
                    if (node != null && node is NodeProcedure)
                    {
                        (node as NodeProcedure).SetAsActive();
                        if (expandNode)
                        {
                            pathTreeView.WpfTree.ExpandNode(node);
                        }
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Selects the grid row tagged with the matching ArcController and rebuilds the tree for
        /// it. Controllers not known to the station are ignored.
        /// </summary>
        internal void SelectController(RsIrc5Controller irc5Controller)
        {
            var ArcController = ArcStation.Instance.GetArcController(irc5Controller.UniqueId);
            if (ArcController == null)
            {
                return;
            }
            DataGridViewRow dataGridViewRows = dgvControllers.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Tag.Equals(ArcController));
            if (dataGridViewRows != null)
            {
                dgvControllers[cController.Index, dataGridViewRows.Index].Selected = true;
            }
            CreateNodes(ArcController);
        }

        /// <summary>
        /// Adds grid rows for any station controller that lacks one, makes sure the given
        /// controller has a row too, sorts the grid by name and builds the tree for the given
        /// controller. If no controller is active yet, the station chooses a default active task
        /// first. Finally it enables both buttons and resets the selection mode.
        /// </summary>
        public void AddControllerToLoadPathBrowser(RsIrc5Controller irc5Controller)
        {
            var arcController = ArcStation.Instance.GetArcController(irc5Controller.UniqueId);
            if (arcController == null)
            {
                return;
            }
            ArcStation.Instance.Controllers.Sort();
            // Removing before adding keeps a single SystemStateChanged handler for this
            // controller.
            UnsubscribeEvents(arcController);
            SubscribeEvents(arcController);
            foreach (ArcController controller in ArcStation.Instance.Controllers)
            {
                if (!dgvControllers.Rows.Cast<DataGridViewRow>().Any(r => Equals(r.Tag, controller)))
                {
                    CreateControllerButtons(controller);
                }
            }
            var match = dgvControllers.Rows.Cast<DataGridViewRow>()
                                .FirstOrDefault(r => r.Tag.Equals(arcController));
            // Covers a controller that is not in ArcStation.Instance.Controllers, since the loop
            // above only adds rows for listed controllers.
            if (match == null)
            {
                CreateControllerButtons(arcController);
            }
            if (ArcStation.Instance.ActiveController == null)
            {
                ArcStation.Instance.SetDefaultActiveTask();
            }
            dgvControllers.Sort(cControllerName, ListSortDirection.Ascending);
            CreateNodes(arcController);
            if (!btnTarget.IsEnabled)
            {
                btnTarget.IsEnabled = true;
            }
            if (!btnInstruction.IsEnabled)
            {
                btnInstruction.IsEnabled = true;
            }
            UpdateSelections();
        }

        /// <summary>
        /// Adds one row holding the image, the name, the same tooltip on both cells and the
        /// ArcController in Tag. Every lookup by controller later matches on that Tag. The row of
        /// the active controller, compared by Irc5Controller.UniqueId, is selected.
        /// </summary>
        private void CreateControllerButtons(ArcController controller)
        {
            int newRow = dgvControllers.Rows.Add();
            dgvControllers.Rows[newRow].Cells[cController.Index].Value = GetControllerImage(controller, out var tooltiptext);
            dgvControllers.Rows[newRow].Cells[cController.Index].ToolTipText = tooltiptext;
            dgvControllers.Rows[newRow].Cells[cControllerName.Index].Value = controller.Name;
            dgvControllers.Rows[newRow].Cells[cControllerName.Index].ToolTipText = tooltiptext;
            int desired = 40;
            // Each added row resets the controller panel's width to 40.
            scPathBrowser.SplitterDistance = desired;
            dgvControllers.Rows[newRow].Tag = controller;
            if (ArcStation.Instance.ActiveController != null &&
                controller.Irc5Controller.UniqueId == ArcStation.Instance.ActiveController.Irc5Controller.UniqueId)
            {
                dgvControllers.Rows[newRow].Cells[cController.Index].Selected = true;
            }

        }

        /// <summary>
        /// Returns the same image for every controller and state; the tooltip is always the
        /// controller name.
        /// </summary>
        private Bitmap GetControllerImage(ArcController controller, out string tooltipText)
        {
            tooltipText = controller.Name;
            return RibbonImages.ArcWeldingPowerPac;
        }

        /// <summary>
        /// The parameters have the same names as the fields, so the buttons passed in are the ones
        /// changed.
        /// </summary>
        private void SetInstructionSelectionColor(Controls.Toolkit.CustomToggleButton btnTarget, Controls.Toolkit.CustomToggleButton btnInstruction)
        {
            btnInstruction.IsChecked = true;
            btnTarget.IsChecked = false;
        }

        /// <summary>
        /// Empties the tree and the controller grid.
        /// </summary>
        internal void Clear()
        {
            pathTreeView.WpfTree.TreeModel.Root.Children.Clear();
            dgvControllers.Rows.Clear();
        }



        /// <summary>
        /// Unsubscribes the controller and removes its row, then clears the whole tree and
        /// ArcNodeCollection whichever controller was shown. Controllers unknown to the station are
        /// ignored.
        /// </summary>
        public void RemoveControllerFromPathBrowser(RsIrc5Controller irc5Controller)
        {
            var arcController = ArcStation.Instance.GetArcController(irc5Controller.UniqueId);
            if (arcController == null)
            {
                return;
            }

            UnsubscribeEvents(arcController);
            var match = dgvControllers.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Tag.Equals(arcController));
            if (match != null)
            {
                dgvControllers.Rows.Remove(match);
            }
            dgvControllers.Sort(cControllerName, ListSortDirection.Ascending);
            pathTreeView.WpfTree.TreeModel.Root.Children.Clear();
            ArcInstructionNode.ArcNodeCollection.Clear();
            pathTreeView.WpfTree._treeView.Refresh(true);
        }

        private void SubscribeEvents(ArcController arcController)
        {
            arcController.Irc5Controller.SystemStateChanged += Irc5Controller_SystemStateChanged;
        }

        private void UnsubscribeEvents(ArcController arcController)
        {
            arcController.Irc5Controller.SystemStateChanged -= Irc5Controller_SystemStateChanged;
        }

        /// <summary>
        /// Refreshes the image and tooltips of the row whose controller raised the event. The scan
        /// stops at the first row whose Tag is not an ArcController, and after the first match.
        /// </summary>
        private void Irc5Controller_SystemStateChanged(object sender, EventArgs e)
        {
            var controller = sender as RsIrc5Controller;
            if (controller == null)
            {
                return;
            }

            foreach (DataGridViewRow btn in dgvControllers.Rows)
            {
                var arcConroller = btn.Tag as ArcController;
                if (arcConroller == null)
                {
                    return;
                }
                if (arcConroller.Irc5Controller.UniqueId == controller.UniqueId)
                {
                    btn.Cells[cController.Index].Value = GetControllerImage(arcConroller, out var tooltiptext);
                    btn.Cells[cController.Index].ToolTipText = tooltiptext;
                    btn.Cells[cControllerName.Index].ToolTipText = tooltiptext;
                    break;
                }
            }
        }

        /// <summary>
        /// Reacts only for the controller of the active task, enabling the program creation command
        /// only while that controller's system state is Started.
        /// </summary>
        private void ActiveController_SystemStateChanged(object sender, EventArgs e)
        {
            var controller = sender as RsIrc5Controller;
            if (controller == null)
            {
                return;
            }
            if (controller.UniqueId == ArcStation.Instance?.ActiveTask?.ParentController?.Irc5Controller?.UniqueId)
            {
                if (controller.SystemState == DRAVEVIO.Robotics.RobotStudio.Stations.SystemState.Started)
                {
                    UIHelperFunctions.UpdateCommandBarButton("CreateProgram_ID", true);
                }
                else
                {
                    UIHelperFunctions.UpdateCommandBarButton("CreateProgram_ID", false);
                }
            }
        }
        private void SetTargetSelectionColor(Controls.Toolkit.CustomToggleButton btnTarget, Controls.Toolkit.CustomToggleButton btnInstruction)
        {
            btnInstruction.IsChecked = false;
            btnTarget.IsChecked = true;
        }

        /// <summary>
        /// Reinitialises the arc objects and rebuilds the tree for the controller in the row of the
        /// grid's current cell. If there is no current cell, nothing is rebuilt. Errors are logged.
        /// </summary>
        internal void RefreshProjectTreeNodes()
        {
            try
            {
                UIManager.Instance.InitArcObjects();

                if (dgvControllers.CurrentCell != null)
                {
                    var controller = dgvControllers.Rows[dgvControllers.CurrentCell.RowIndex].Tag as ArcController;
                    CreateNodes(controller);
                    // UpdateButtons acts only when refresh is false, so this call changes no
                    // button state.
                    UpdateButtons(true);
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Matches the tree to the picker's current mode, then always switches the picker to line
        /// segment mode and instruction selection. For example, starting in Target mode the tree is
        /// first set to target selection and then set back to instruction selection.
        /// </summary>
        private void UpdateSelections()
        {
            if (GraphicControl.ActiveGraphicControl.Picker.SelectionMode == SelectionModes.Target)
            {
                pathTreeView.WpfTree.UpdateTargetSelectionModes(false);
                SetTargetSelection();
            }
            else if (GraphicControl.ActiveGraphicControl.Picker.SelectionMode == SelectionModes.LineSegment)
            {
                pathTreeView.WpfTree.UpdateTargetSelectionModes(true);
                SetInstructionSelection();
            }

            GraphicControl.ActiveGraphicControl.Picker.SelectionMode = SelectionModes.LineSegment;
            pathTreeView.WpfTree.UpdateTargetSelectionModes(true);
            SetInstructionSelection();
        }

        /// <summary>
        /// Only acts when refresh is false, syncing the buttons and tree to the picker's Target or
        /// LineSegment mode; other picker modes change nothing.
        /// </summary>
        internal void UpdateButtons(bool refresh)
        {
            if (!refresh)
            {
                if (GraphicControl.ActiveGraphicControl.Picker.SelectionMode == SelectionModes.Target)
                {
                    SetTargetSelection();
                    SetTargetSelectionColor(btnTarget, btnInstruction);
                    pathTreeView.Focus();
                }
                else if (GraphicControl.ActiveGraphicControl.Picker.SelectionMode == SelectionModes.LineSegment)
                {
                    SetInstructionSelection();
                    SetInstructionSelectionColor(btnTarget, btnInstruction);
                    pathTreeView.Focus();
                }
            }
        }

        /// <summary>
        /// Forwards to the tree; the expanded-node handler is added again only by CreateNodes.
        /// </summary>
        internal void SubscribeSelectionEvents()
        {
            pathTreeView.WpfTree.SubscribeSelectionEvents();
        }

        /// <summary>
        /// Also removes the expanded-node handler added by CreateNodes and the tree's node
        /// property-change handler.
        /// </summary>
        internal void UnsubscribeSelectionEvents()
        {
            pathTreeView.WpfTree.TreeModel.ExpandedNodes.CollectionChanged -= ExpandedNodes_CollectionChanged;
            pathTreeView.WpfTree.UnsubscribeSelectionEvents();
            pathTreeView.WpfTree.UnsubscribeNodePropertyChanged();
        }

        /// <summary>
        /// Clicks on the header row, index -1, are ignored. A right click makes the controller's
        /// first task active, selects the controller and opens the context menu for
        /// RsIrc5Controller at the screen point. A left click makes the first task active and
        /// selects it, only when the controller has tasks.
        /// </summary>
        private void dgvControllers_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0)
            {
                return;
            }
            Point current = e.Location;
            // Converts the click location to screen coordinates for the context menu position.
            Point heading = PointToScreen(current);
            if (e.Button == MouseButtons.Right)
            {
                // The right-click branch runs only if some row is already selected; the clicked
                // row is then selected.
                if (dgvControllers.SelectedRows.Count > 0)
                {
                    var arcController = dgvControllers.Rows[e.RowIndex].Tag as ArcController;
                    if (arcController != null)
                    {
                        dgvControllers.Rows[e.RowIndex].Selected = true;
                        // Clearing the selection first keeps the controller as the only selected
                        // object when the context menu opens.
                        Selection.SelectedObjects.Clear();
                        arcController.Tasks.First().SetActiveTask();
                        Selection.SelectedObjects.Add(arcController.Irc5Controller);
                        var selection = new List<object> { typeof(RsIrc5Controller) };
                        Focus();
                        UIEnvironment.ShowContextMenu(selection.ToArray(), heading.X, heading.Y);
                    }
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                var arcController = dgvControllers.Rows[e.RowIndex].Tag as ArcController;
                if (arcController != null)
                {
                    dgvControllers.Rows[e.RowIndex].Selected = true;
                    Selection.SelectedObjects.Clear();
                    if (arcController.Tasks.Any())
                    {
                        arcController.Tasks.First().SetActiveTask();
                        Selection.SelectedObjects.Add(arcController.Tasks[0].Task);
                    }
                }
            }
        }
    }
}
