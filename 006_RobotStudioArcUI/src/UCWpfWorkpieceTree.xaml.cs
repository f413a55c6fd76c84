/*
 * Keeps the workpiece tree and the station's global selection in step in both directions, and
 * carries renames between tree nodes and the station objects they refer to. Tree-side selection
 * changes arrive through TreeModel_NodePropertyChanged, which rebuilds the global selection
 * through SelectNodeInGraphics. Graphics-side changes arrive through the selection
 * ObjectAdded/ObjectRemoved handlers, which set IsSelected on the matching nodes. The two flags
 * _bSelectedFlag and _bNotSelectedFromUI are lowered while one side writes to the other, so the
 * write is not echoed back. Handlers must be attached with SubscribeSelectionEvents and
 * SubscribeNodePropertyChanged, and ClearObjects detaches them before the tree and its node
 * singletons are emptied.
 */
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RobotStudio.API.Internal;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System.Windows.Controls;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using System.Collections.Generic;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using Path = System.IO.Path;
using DRAVEVIO.Robotics.RobotStudioArc.Online;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Interaction logic for UCWpfWorkpieceTree.xaml
    /// </summary>
    public partial class UCWpfWorkpieceTree : UserControl
    {
        // Properties.
        public WpfTreeWorkpieceCustomModel TreeModel { get; }
        /// <summary>
        /// While true, selections made in graphics are mirrored into the tree; SelectNodeInGraphics
        /// is called with it lowered so the objects it adds are not mapped back onto nodes.
        /// </summary>
        public bool _bNotSelectedFromUI = false;
        /// <summary>
        /// While true, node IsSelected changes are pushed into the global selection; the selection
        /// event handlers lower it while they set IsSelected themselves and restore it in their
        /// finally blocks.
        /// </summary>
        public bool _bSelectedFlag = true;

        // Names of the node properties that are watched.
        private const string NODE_SELECT_PROPERTY = "IsSelected";
        /// <summary>
        /// Property names compared against PropertyChangedEventArgs.PropertyName in
        /// TreeModel_NodePropertyChanged; a mismatch with the node's actual property name makes
        /// that branch never run.
        /// </summary>
        private const string NODE_TEXT_PROPERTY = "Text";

        /// <summary>
        /// Creates the model and hands the same instance to the tree view, so nodes added to
        /// TreeModel are what the view shows and what GetSelectedObjects reports.
        /// </summary>
        public UCWpfWorkpieceTree()
        {
            this.InitializeComponent();

            this.TreeModel = new WpfTreeWorkpieceCustomModel();
            this._treeView.TreeModel = this.TreeModel;

            // Starts in the state where selections made in graphics are reflected in the tree.
            this._bNotSelectedFromUI = true;


        }
        /// <summary>
        /// Return examines the current selection; F2 starts an in-place rename only when exactly
        /// one object is selected and it is a workpiece or markup part node. Other keys are ignored
        /// and any exception is logged rather than rethrown.
        /// </summary>
        private void _treeView_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                switch (e.Key)
                {
                    case Key.Return:
                        StationHelper.Examine();
                        break;
                    case Key.F2:
                        List<object> list = TreeModel.GetSelectedObjects().ToList();
                        if (list.Count == 1)
                        {
                            if (TreeModel.GetSelectedObjects().ElementAt(0) is NodeWorkpiece || TreeModel.GetSelectedObjects().ElementAt(0) is NodeMarkUpPart)
                            {
                                _treeView.RenameSelectedNode();
                            }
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

        private void _treeView_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Double clicking examines the selection and toggles the expansion of the selected node.
        /// </summary>
        private void _treeView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Reads the expansion state of the first selected node before Examine runs, and the
            // toggle below is based on that captured value; with no selection only Examine runs.
            var t = this.TreeModel.SelectedNodes?.FirstOrDefault();
            bool isExpanded = t == null ? false : t.IsExpanded;
            StationHelper.Examine();
            if (t != null)
            {
                t.IsExpanded = !isExpanded;
            }


        }

        private void _treeView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                switch (e.Key)
                {
                    case Key.Up:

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

        /// <summary>
        /// Walks from the node up through every ancestor, expanding each, so the node becomes
        /// visible; a null node does nothing.
        /// </summary>
        internal void ExpandNode(WpfTreeNode node)
        {
            while (node != null)
            {
                node.IsExpanded = true;
                node = node.Parent;
            }
        }

        /// <summary>
        /// On a right-button release, opens the context menu of the first selected node at the
        /// click position converted to screen coordinates; nodes that are not ComponentsBrowserNode
        /// get no menu.
        /// </summary>
        private void _treeView_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == System.Windows.Input.MouseButton.Right)
                {
                    System.Windows.Point point = e.GetPosition(_treeView);
                    // Guards First() below, which would throw on an empty selection.
                    if (TreeModel.SelectedNodes.ToList().Count != 0)
                    {
                        WpfTreeNode node = TreeModel.SelectedNodes.First() as WpfTreeNode;
                        ComponentsBrowserNode selectedNode = node as ComponentsBrowserNode;

                        selectedNode?.ShowContextMenuStrip(PointToScreen(point), this);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Attaches the global selection handlers; calling it twice attaches them twice, so each
        /// event would then run its handler twice.
        /// </summary>
        public void SubscribeSelectionEvents()
        {
            ApplicationLogger.LogInfo("UCWpfWorkpieceTree SubscribeEvents");
            RobotStudio.Selection.SelectedObjects.ObjectRemoved += new SelectionEventHandler(Selection_ObjectRemoved);
            RobotStudio.Selection.SelectedObjects.ObjectAdded += new SelectionEventHandler(SelectedObjects_ObjectAdded);
        }

        /// <summary>
        /// Removes the handlers added by SubscribeSelectionEvents and also the ProjectObjectChanged
        /// handler; removing a delegate that was never added has no effect.
        /// </summary>
        internal void UnsubscribeSelectionEvents()
        {
            RobotStudio.Selection.SelectedObjects.ObjectRemoved -= new SelectionEventHandler(Selection_ObjectRemoved);
            RobotStudio.Selection.SelectedObjects.ObjectAdded -= new SelectionEventHandler(SelectedObjects_ObjectAdded);
            RobotStudio.ProjectObject.ProjectObjectChanged -= ProjectObject_ProjectObjectChanged;
        }
        
        /// <summary>
        /// Deselects tree nodes whose tagged object refers to the project object just removed from
        /// the global selection; _bSelectedFlag is lowered so those IsSelected writes do not
        /// re-enter TreeModel_NodePropertyChanged and clear the selection again.
        /// </summary>
        private void Selection_ObjectRemoved(object sender, DRAVEVIO.Robotics.RobotStudio.SelectionEventArgs e)
        {
            try
            {
                // Objects that are not ProjectObject are ignored and the flag is left untouched.
                if (!(e.SelectionObject is ProjectObject selectedObject))
                {
                    return;
                }
                _bSelectedFlag = false;
                // Looks up panel nodes by the removed object's id; only the dictionary's keys, the
                // nodes, are used.
                var nodedict = NodeHelper.GetPanelNodeFromUniqueId(selectedObject.UniqueId);
                foreach (ComponentsBrowserNode node in nodedict.Keys)
                {
                    // Each tag kind keeps its referenced station id in a different property, so
                    // the match is done per type; nodes with other tags are left as they are.
                    switch (node.Tag)
                    {
                        case ArcWorkpiece wp:
                            var selectedWorkpiece = node.Tag as ArcWorkpiece;
                            if (selectedWorkpiece != null && selectedWorkpiece.WorkPieceUniqueId == selectedObject.UniqueId)
                            {
                                node.IsSelected = false;
                            }
                            break;
                        case ArcMarkupGCG mgcg:
                            var selectedMGCG = node.Tag as ArcMarkupGCG;
                            if (selectedMGCG != null && selectedMGCG.MarkupGCGUniqueId == selectedObject.UniqueId)
                            {
                                node.IsSelected = false;
                            }
                            break;
                        case ArcMarkUpPart arcmarkpart:
                            var selectedMarkupPart = node.Tag as ArcMarkUpPart;
                            if (selectedMarkupPart != null && selectedMarkupPart.PartUniqueId == selectedObject.UniqueId)
                            {
                                node.IsSelected = false;
                            }
                            break;
                        default:
                            break;
                    }
                }
                // Every template node is deselected whatever object was removed.
                foreach (WpfTreeNode node in NodeTemplates.Instance.Children)
                {
                    node.IsSelected = false;
                }
                // Generic data objects have no tag match above, so the model's current node is
                // deselected instead, but only when it has a parent, which leaves a top-level node
                // untouched.
                if (selectedObject is ArcGenericData)
                {
                    if (this.TreeModel != null && TreeModel.SelectedNode !=null&& TreeModel.SelectedNode.Parent != null)
                    {
                        TreeModel.SelectedNode.IsSelected = false;
                    }
                }
                else if (selectedObject is RsGenericDataDeclaration)
                {
                    if (this.TreeModel != null && TreeModel.SelectedNode != null && TreeModel.SelectedNode.Parent != null)
                    {
                        TreeModel.SelectedNode.IsSelected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
            finally
            {
                // Restored in finally so a failure part way through does not leave
                // tree-to-graphics syncing switched off.
                _bSelectedFlag = true;
            }
        }

        /// <summary>
        /// Mirrors an object added to the global selection onto the tree, but only when the
        /// addition did not come from the tree itself (_bNotSelectedFromUI true); only workpiece
        /// nodes whose WorkPieceUniqueId matches are selected.
        /// </summary>
        private void SelectedObjects_ObjectAdded(object sender, DRAVEVIO.Robotics.RobotStudio.SelectionEventArgs e)
        {
            if (!(e.SelectionObject is ProjectObject selectedObject))
            {
                return;
            }
            if (_bNotSelectedFromUI)
            {
                try
                {
                    _bSelectedFlag = false;

                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    // The root's first child is deselected first, so it does not stay selected
                    // beside the node being selected.
                    if (this.TreeModel.Root != null && ((WpfTreeNode)TreeModel.Root).Children.Count > 0)
                    {
                        ComponentsBrowserNode wpTreeNode = ((WpfTreeNode)TreeModel.Root).Children.ElementAt(0) as ComponentsBrowserNode;
                        if (wpTreeNode != null)
                        {
                            wpTreeNode.IsSelected = false;
                        }
                    }
                    // Example: selecting a graphic component with id X finds panel nodes for X,
                    // and a node tagged with an ArcWorkpiece whose WorkPieceUniqueId is X becomes
                    // selected.
                    var nodedict = NodeHelper.GetPanelNodeFromUniqueId(selectedObject.UniqueId);


                    foreach (ComponentsBrowserNode node in nodedict.Keys)
                    {
                        //Select ArcWorkpiece
                        var selectedWorkpiece = node.Tag as ArcWorkpiece;
                        if (selectedWorkpiece != null && selectedWorkpiece.WorkPieceUniqueId == selectedObject.UniqueId)
                        {
                            node.IsSelected = true;
                        }

                    }

                    // The wait cursor is reset here on the normal path; the finally block only
                    // restores the flag.
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
                catch (Exception ex)
                {
                    Helper.ErrorLog(ex);
                }
                finally
                {
                    _bSelectedFlag = true;
                }
            }

        }

        /// <summary>
        /// Detaches node and selection handlers before clearing, so removing children cannot fire
        /// selection syncing into half-cleared state; the workpiece and template node singletons
        /// are then reset.
        /// </summary>
        internal void ClearObjects()
        {
            UnsubscribeNodePropertyChanged();
            UnsubscribeSelectionEvents();
            ((WpfTreeNode)this.TreeModel.Root).Children.Clear();
            NodeWorkpieces.ClearInstance();
            NodeTemplates.ClearInstance();

        }
        /// <summary>
        /// Syncs names between the arc business objects and the station objects they reference when
        /// an object is renamed, added or deleted; the other change types do nothing.
        /// </summary>
        private void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            switch (e.ChangeType)
            {
                case ProjectObjectChangeType.Name:
                case ProjectObjectChangeType.Added:
                case ProjectObjectChangeType.Deleted:
                    // Graphic components and workpieces share one path: the first workpiece
                    // container of the active station is searched for the ref linked to the
                    // changed object.
                    if (e.ChangedObject is GraphicComponent || e.ChangedObject is ArcWorkpiece)
                    {
                        ApplicationLogger.LogInfo("UCWpfWorkpieceTree is ArcWorkpiece");
                        foreach (var wp in (Station.ActiveStation.ArcWorkpiecesExt().FirstOrDefault().WorkpieceRefs))
                        {
                            // Match on the referenced id means the graphic component itself
                            // changed, so its non-empty name is copied onto the ref; the break
                            // ends the loop before InvokeRequired runs for that ref.
                            if (wp.WorkPieceUniqueId == e.ChangedObject?.UniqueId)
                            {
                                if (!string.IsNullOrEmpty(e.ChangedObject.Name))
                                {
                                    wp.Name = e.ChangedObject?.Name;
                                    break;
                                }
                            }
                            else if (wp.UniqueId == e.ChangedObject?.UniqueId)
                            {
                                var gc = StationHelper.GetObjectFromUniqueId((e.ChangedObject as ArcWorkpiece)?.WorkPieceUniqueId)?.FirstOrDefault() as GraphicComponent;
                                if (gc == null)
                                {
                                    break;
                                }
                                if (!string.IsNullOrEmpty(wp.Name))
                                {
                                    gc.Name = wp.Name;
                                }
                            }
                            // Each ref visited without breaking is passed the changed object, and
                            // the tree is refreshed afterwards.
                            wp.InvokeRequired(e.ChangedObject);
                        }
                        NodeWorkpieces.Instance.RefreshTreeNode();
                    }
                    else if (e.ChangedObject is ArcMarkUpPart markpart)
                    {
                        if (!string.IsNullOrEmpty(e.ChangedObject.Name))
                        {
                            var part = StationHelper.GetObjectFromUniqueId(markpart.PartUniqueId)?.FirstOrDefault() as Part;
                            if (part != null)
                            {
                                part.Name = e.ChangedObject.Name;
                            }
                        }
                    }
                    else if (e.ChangedObject is ArcMarkupGCG mgcg)
                    {
                        ApplicationLogger.LogInfo("UCWpfWorkpieceTree is ArcMarkupGCG markupGcg");
                        // Only a markup GCG whose parent is a workpiece is handled; the parent's
                        // refs are scanned and the handler returns after the first name it copies.
                        if (mgcg.Parent is ArcWorkpiece parentworkpiece)
                        {
                            foreach (var gcgref in parentworkpiece.MarkupGCGRefs)
                            {
                                if (gcgref.UniqueId == e.ChangedObject?.UniqueId)
                                {
                                    if (!string.IsNullOrEmpty(e.ChangedObject.Name))
                                    {
                                        // Copies the ref's name onto the referenced graphic
                                        // component; a missing component ends the handler.
                                        var GCG = StationHelper.GetObjectFromUniqueId(gcgref?.MarkupGCGUniqueId)?.FirstOrDefault() as GraphicComponent;
                                        if (GCG == null)
                                        {
                                            return;
                                        }
                                        if (!string.IsNullOrEmpty(gcgref.Name))
                                        {
                                            GCG.Name = gcgref.Name;
                                            return;
                                        }
                                    }
                                }
                                // When the GCG's referenced id equals the changed object's id, the
                                // changed object's name is copied onto the GCG.
                                if (mgcg.MarkupGCGUniqueId == e.ChangedObject?.UniqueId)
                                {
                                    if (!string.IsNullOrEmpty(e.ChangedObject.Name))
                                    {
                                        mgcg.Name = e.ChangedObject.Name;
                                        return;
                                    }
                                }
                            }

                        }
                    }
                    else if (e.ChangedObject is Part)
                    {
                        foreach (var wp in (Station.ActiveStation.ArcWorkpiecesExt().FirstOrDefault().WorkpieceRefs))
                        {
                            wp.InvokeRequired(e.ChangedObject);
                        }
                        NodeWorkpieces.Instance.RefreshTreeNode();
                    }
                    break;
                case ProjectObjectChangeType.PropertyMask:
                    break;
                case ProjectObjectChangeType.Parent:
                    break;
                case ProjectObjectChangeType.Unknown:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each call adds another handler; CancelEditedValue pairs this with
        /// UnsubscribeNodePropertyChanged so the count stays at one.
        /// </summary>
        public void SubscribeNodePropertyChanged()
        {
            TreeModel.NodePropertyChanged += TreeModel_NodePropertyChanged;
        }

        /// <summary>
        /// Removes a deselected workpiece node's referenced station object from the global
        /// selection; other node kinds and null nodes are left alone.
        /// </summary>
        internal void ClearNodeFromSelection(WpfTreeNode node)
        {
            if (node == null)
            {
                return;
            }
            if (node is NodeWorkpiece)
            {

                ProjectObject selectprj = StationHelper.GetObjectFromUniqueId((node.Tag as ArcWorkpiece)?.WorkPieceUniqueId)?.FirstOrDefault();
                if (selectprj != null)
                {
                    if (RobotStudio.Selection.SelectedObjects.Contains(selectprj))
                    {
                        RobotStudio.Selection.SelectedObjects.Remove(selectprj);
                    }
                }
            }

        }

        /// <summary>
        /// Handles node property changes from the model: IsSelected changes rebuild the global
        /// selection from the tree, and Text changes on a single selected node are treated as a
        /// rename.
        /// </summary>
        private void TreeModel_NodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                string propertyName = e.PropertyName;
                if (propertyName != null)
                {
                    if (propertyName == NODE_SELECT_PROPERTY)
                    {
                        // Lowered by the selection event handlers while they set IsSelected, so
                        // graphics-driven changes are not pushed back.
                        if (_bSelectedFlag)
                        {
                            // The whole global selection is cleared and then rebuilt from every
                            // selected tree object, not just the sender, so the graphics selection
                            // ends up matching the tree as a whole.
                            if (RobotStudio.Selection.SelectedObjects.Count > 0)
                            {
                                RemoveObject();
                            }
                            if (!(sender is WpfTreeNode node))
                            {
                                return;
                            }

                            List<object> list = TreeModel.GetSelectedObjects().ToList();

                            for (int i = 0; i < list.Count; i++)
                            {
                                if (list[i] is WpfTreeNode node1)
                                {
                                    // Lowering _bNotSelectedFromUI around each add makes
                                    // SelectedObjects_ObjectAdded skip the selection this method
                                    // itself makes.
                                    _bNotSelectedFromUI = false;
                                    SelectNodeInGraphics(node1);
                                    _bNotSelectedFromUI = true;
                                }
                            }
                            // The sender's object is removed explicitly when it was the node just
                            // deselected.
                            if (node.IsSelected == false)
                            {
                                ClearNodeFromSelection(node);
                            }
                        }
                    }
                    else if (propertyName == NODE_TEXT_PROPERTY)
                    {
                        // Renames apply only with exactly one selected node, a non-null text, and
                        // the arc welding tab active as the ribbon or non-contextual tab;
                        // workpiece, markup part and markup GCG nodes pass their tagged object on.
                        if (TreeModel.GetSelectedObjects().ToList().Count == 1)
                        {
                            if (!(sender is ComponentsBrowserNode node)) { return; }
                            if (node.Text != null)
                            {
                                if (UIEnvironment.ActiveRibbonTab == UIManager.Instance.TabArcPP.RibbonTabArcWelding || UIEnvironment.ActiveNonContextualRibbonTab == UIManager.Instance.TabArcPP.RibbonTabArcWelding)
                                {
                                    if (node is NodeWorkpiece nodeWorkpiece)
                                    {
                                        var arcWorkpiece = node.Tag as ArcWorkpiece;
                                        RenameTreeNode(node, arcWorkpiece);
                                    }
                                    else if (node is NodeMarkUpPart nodeMarkUpPart)
                                    {
                                        var arcPart = node.Tag as ArcMarkUpPart;
                                        RenameTreeNode(node, arcPart);
                                    }
                                    else if (node is NodeMarkupGCG nodeMarkupGCG)
                                    {
                                        var arcmarkupGCG = node.Tag as ArcMarkupGCG;
                                        RenameTreeNode(node, arcmarkupGCG);
                                    }


                                }
                            }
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
        /// Validates the edited label; a valid name is written to the business object inside one
        /// undo step named after the old name with "-Rename", and assigning only on a real change
        /// keeps unchanged text from touching the object, though the step is still opened and
        /// closed.
        /// </summary>
        private void RenameTreeNode(ComponentsBrowserNode tnNode, ProjectObject objTreeNode)
        {
            if (tnNode.CheckAfterLabelEdit(tnNode.Text, out var message))
            {
                PPUndo.UndoStepStart(objTreeNode.Name + "-Rename", false);

                if (objTreeNode.Name != tnNode.Text)
                {
                    objTreeNode.Name = tnNode.Text;
                }
                PPUndo.UndoStepEnd();
                // Refreshes the tree so the renamed object shows with its new name.
                NodeWorkpieces.Instance.RefreshTreeNode();

            }
            else
            {
                // An invalid label is reverted and an error from the resource string is written to
                // the log.
                CancelEditedValue(tnNode);
                Helper.OutputLog(LogMessageSeverity.Error, ResManager.GetString("MSG_INVALID_WORKPIECE"));
                return;
            }
        }

        /// <summary>
        /// Puts the business name back on a workpiece node; the handler is detached during the
        /// write so setting Text does not re-enter the rename path, and reattached in finally even
        /// if the write throws.
        /// </summary>
        private void CancelEditedValue(ComponentsBrowserNode editedNode)
        {
            try
            {
                UnsubscribeNodePropertyChanged();
                if (editedNode is NodeWorkpiece)
                {
                    var arcworkpiece = editedNode.Tag as DRAVEVIO.Robotics.RobotStudioArc.Business.ArcWorkpiece;
                    editedNode.Text = arcworkpiece.Name;
                }
            }
            finally
            {
                SubscribeNodePropertyChanged();
            }
        }

        internal void UnsubscribeNodePropertyChanged()
        {
            TreeModel.NodePropertyChanged -= TreeModel_NodePropertyChanged;
        }


        /// <summary>
        /// Clears the global selection with the ObjectRemoved handler detached, so
        /// Selection_ObjectRemoved does not deselect tree nodes for each removed object while the
        /// tree is pushing its own selection.
        /// </summary>
        private void RemoveObject()
        {
            try
            {
                RobotStudio.Selection.SelectedObjects.ObjectRemoved -= new
                     SelectionEventHandler(Selection_ObjectRemoved);

                RobotStudio.Selection.SelectedObjects.Clear();

                RobotStudio.Selection.SelectedObjects.ObjectRemoved += new
                    SelectionEventHandler(Selection_ObjectRemoved);
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }


        /// <summary>
        /// Maps a tree node to its station object and adds it to the global selection if not
        /// already present; each node kind finds its id differently: workpieces and GCGs through
        /// their tag, markup parts and processes through the node's UID.
        /// </summary>
        internal void SelectNodeInGraphics(WpfTreeNode node)
        {
            try
            {
                if (node is NodeWorkpiece)
                {

                    ProjectObject selectprj = StationHelper.GetObjectFromUniqueId(((node as NodeWorkpiece).Tag as ArcWorkpiece)?.WorkPieceUniqueId)?.FirstOrDefault();
                    if (selectprj != null)
                    {
                        if (!RobotStudio.Selection.SelectedObjects.Contains(selectprj))
                        {
                            RobotStudio.Selection.SelectedObjects.Add(selectprj);
                        }
                    }
                }
                if (node is NodeMarkUpPart part)
                {

                    ProjectObject selectprj = StationHelper.GetObjectFromUniqueId((node as NodeMarkUpPart).UID)?.FirstOrDefault();
                    if (selectprj != null)
                    {
                        if (!RobotStudio.Selection.SelectedObjects.Contains(selectprj))
                        {
                            RobotStudio.Selection.SelectedObjects.Add(selectprj);
                        }
                    }
                }
                if (node is NodeMarkupGCG markupGCG)
                {
                    ProjectObject selectprj = StationHelper.GetObjectFromUniqueId(((node as NodeMarkupGCG).Tag as ArcMarkupGCG)?.MarkupGCGUniqueId)?.FirstOrDefault();
                    if (selectprj != null)
                    {
                        if (!RobotStudio.Selection.SelectedObjects.Contains(selectprj))
                        {
                            RobotStudio.Selection.SelectedObjects.Add(selectprj);
                        }
                    }
                }
                if (node is NodeProcess)
                {
                    ProjectObject selectprj = StationHelper.GetObjectFromUniqueId((node as NodeProcess).UID)?.FirstOrDefault();
                    if (selectprj != null)
                    {
                        if (!RobotStudio.Selection.SelectedObjects.Contains(selectprj))
                        {
                            RobotStudio.Selection.SelectedObjects.Add(selectprj);
                        }
                    }
                }

                // Generic data nodes resolve by type: plain generic data by UID, while type and
                // task nodes get a new ArcGenericData named after the node text, registered under
                // that name and parented to the task or to that task's IRC5 controller.
                if (node is NodeGenericData genericDataNode)
                {
                    if (genericDataNode.Type == ComponentsBrowserNode.ComponentsNodeType.GenericData)
                    {
                        var selectNode = StationHelper.GetObjectFromUniqueId(genericDataNode.UID)?.FirstOrDefault();
                        AddSelectedObject(selectNode);

                    }
                    else if (genericDataNode.Type == ComponentsBrowserNode.ComponentsNodeType.GenericDataType)
                    {
                        var taskObject = StationHelper.GetObjectFromUniqueId(genericDataNode.TaskUid)?.FirstOrDefault() as RsTask;

                        CustomProjectObject.RegisterType<ArcGenericData>(genericDataNode.Text);
                        ArcGenericData arcGenericData = new ArcGenericData(genericDataNode.Text, "GenericDataType");
                        arcGenericData.SetParent(taskObject);
                        AddSelectedObject(arcGenericData);


                    }
                    else if (genericDataNode.Type == ComponentsBrowserNode.ComponentsNodeType.Task)
                    {
                        var robObject = StationHelper.GetObjectFromUniqueId(genericDataNode.TaskUid)?.FirstOrDefault();
                        var robControllr = (robObject as RsTask).GetInternalParentOfType<RsIrc5Controller>();

                        CustomProjectObject.RegisterType<ArcGenericData>(genericDataNode.Text);
                        ArcGenericData taskObject = new ArcGenericData(genericDataNode.Text, "Task");
                        taskObject.SetParent(robControllr);
                        AddSelectedObject(taskObject);
                    }

                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Adds an object to the global selection once; null objects and objects already selected
        /// are skipped, so repeated calls do not duplicate entries.
        /// </summary>
        private static void AddSelectedObject(ProjectObject selectedObject)
        {
            if (selectedObject != null)
            {
                if (!RobotStudio.Selection.SelectedObjects.Contains(selectedObject))
                {
                    RobotStudio.Selection.SelectedObjects.Add(selectedObject);
                }
            }

        }
    }
}
