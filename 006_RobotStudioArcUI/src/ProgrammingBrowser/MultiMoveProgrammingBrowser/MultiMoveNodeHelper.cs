/*
 * Static helper behind a browser that shows several robot tasks side by side, tying tree nodes to
 * station objects and editing instruction lists on drag and drop. Selection calls mirror tree
 * nodes into the global selection, SubscribeContextMenu rebuilds node menus from registered
 * command bars, and MatchNodes restyles matching nodes in the other task panes. A drop is first
 * checked by ValidateSyncInstructionsDragAndDrop, which sets droppable flags, then applied by
 * UpdatedOnDrop. UpdatedOnDrop moves or copies instructions; when the dragged item is a SyncMoveOn
 * or SyncMoveOff marker, it hands off to routines that find the paired marker, re-form the block,
 * renumber "ID" arguments and set the NoSyncMoveMisMatchError and NoSyncWithinArcStartAndEnd
 * attributes. Shared state is read from static view-model members and from the active controller
 * on ArcStation.Instance, and sync markers are recognised only by substrings of instruction names.
 */
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView.Interfaces;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.Online;
using DRAVEVIO.Robotics.RobotStudioArc.UI.MultiPane;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Properties;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Button = System.Windows.Controls.Button;
using ProcessPacHelper = DRAVEVIO.Robotics.ProcessPac.ProcessPacHelper;
using ProjectObject = DRAVEVIO.Robotics.RobotStudio.ProjectObject;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser
{
    /// <summary>
    /// Holds no fields; every member is static and works on objects passed in or on the static
    /// view-model and station state.
    /// </summary>
    public static class MultiMoveNodeHelper
    {
        /// <summary>
        /// Result of GetNodeType for a whole multi-selection; Unknown is returned when the selected
        /// nodes are of mixed kinds.
        /// </summary>
        public enum NodeType
        {
            PathProcedure,
            ProcessSection,
            ActionInstruction,
            Unknown
        };
        
        /// <summary>
        /// Adds the station object behind a tree node to the global selection, checking Contains
        /// first so a repeated call never adds the same object twice. Action and sequence nodes
        /// resolve their instruction through NodeHelper, arc and move nodes go through
        /// SelectMoveInstruction, and task and procedure nodes use the object they reference. Any
        /// other node type is ignored, and exceptions are logged rather than thrown to the tree.
        /// </summary>
        public static void AddSelectedNode(ITreeNode node)
        {
            try
            {
                if (node == null) return;
                if (node is NodeAction || node is NodeSequence)
                {
                    RsInstruction instruction = NodeHelper.GetRsInstruction(node as ArcInstructionNode);

                    if (instruction != null)
                    {
                        // Set the RsNode as a selected node
                        if (!DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(instruction))
                            DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Add(instruction);
                    }
                }
                else if (node is NodeArcL || node is NodeMove)
                {
                    // The as-cast gives null when the resolved instruction is not a move
                    // instruction, and SelectMoveInstruction then does nothing.
                    MultiMoveNodeHelper.SelectMoveInstruction(NodeHelper.GetRsInstruction(node as ArcInstructionNode) as RsMoveInstruction);
                }
                else if (node is NodeTask)
                {
                    // RefTask is dereferenced without a null check; if it is null, the exception
                    // goes to the catch below and is logged.
                    RsTask task = (node as NodeTask).RefTask.Task;

                    // Set the RsTask as a selected node
                    if (null != task && !DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(task))
                        DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Add(task);
                }
                else if (node is NodeProcedure)
                {                    
                    // The is-test above already holds, so this cast cannot give null; the null
                    // check that follows is only a guard.
                    var procedure = node as NodeProcedure;
                    if (procedure != null)
                    {
                        RsPathProcedure path = procedure.RefPath.Path;

                        // Set the RsPath as a selected node
                        if (null != path && !DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(path))
                            DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Add(path);
                    }
                }
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.ToString());
            }
        }
        
        /// <summary>
        /// Mirror of AddSelectedNode: it resolves the same objects in the same way and removes each
        /// one only when it is currently selected.
        /// </summary>
        public static void RemoveSelectedNode(ITreeNode node)
        {
            try
            {
                if (node == null) return;
                if (node is NodeAction || node is NodeSequence)
                {
                    RsInstruction instruction = NodeHelper.GetRsInstruction(node as ArcInstructionNode);

                    if (instruction != null)
                    {
                        if (DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(instruction))
                            DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Remove(instruction);
                    }
                }
                else if (node is NodeArcL || node is NodeMove)
                {
                    // A non-move instruction becomes null through the as-cast, and
                    // DeSelectMoveInstruction ignores null.
                    MultiMoveNodeHelper.DeSelectMoveInstruction(NodeHelper.GetRsInstruction(node as ArcInstructionNode) as RsMoveInstruction);
                }
                else if (node is NodeTask)
                {
                    RsTask task = (node as NodeTask).RefTask.Task;

                    if (null != task && DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(task))
                        DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Remove(task);
                }
                else if (node is NodeProcedure)
                {
                    var procedure = node as NodeProcedure;
                    if (procedure != null)
                    {
                        RsPathProcedure path = procedure.RefPath.Path;

                        if (null != path && DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(path))
                            DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Remove(path);
                    }
                }
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.ToString());
            }
        }

        /// <summary>
        /// Adds a move instruction to the global selection unless it is null or already selected;
        /// used by AddSelectedNode for arc and move nodes.
        /// </summary>
        private static void SelectMoveInstruction(RsMoveInstruction inst)
        {
            try
            {
                if (inst != null && !DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(inst))
                    DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Add(inst);
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.ToString());
            }
        }

        /// <summary>
        /// Counterpart of SelectMoveInstruction: it removes the instruction only if it is non-null
        /// and currently selected.
        /// </summary>
        private static void DeSelectMoveInstruction(RsMoveInstruction inst)
        {
            try
            {
                if (inst != null && DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Contains(inst))
                    DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Remove(inst);
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.ToString());
            }
        }

        /// <summary>
        /// Rebuilds a node's context menu from the command bar registered for the matching station
        /// type. The existing entries are cleared first, so repeated calls replace the menu instead
        /// of appending to it. NodeMove and NodeArcL both use the RsMoveInstruction menu. Node
        /// types not listed here keep whatever menu they already had.
        /// </summary>
        public static void SubscribeContextMenu(ITreeNode Instruction)
        {
            try
            {
                if (Instruction is NodeMove)
                {
                    NodeMove instruction = (NodeMove)Instruction;
                    instruction.ContextMenus.Clear();
                    AddContextMenu(UIEnvironment.GetContextMenu(typeof(RsMoveInstruction)), instruction);
                }
                else if (Instruction is NodeArcL)
                {
                    NodeArcL instruction = (NodeArcL)Instruction;
                    instruction.ContextMenus.Clear();
                    AddContextMenu(UIEnvironment.GetContextMenu(typeof(RsMoveInstruction)), instruction);
                }
                else if (Instruction is NodeAction)
                {
                    NodeAction instruction = (NodeAction)Instruction;
                    instruction.ContextMenus.Clear();
                    AddContextMenu(UIEnvironment.GetContextMenu(typeof(RsActionInstruction)), instruction);
                }
                else if (Instruction is NodeProcedure)
                {
                    NodeProcedure nodeProcedure = (NodeProcedure)Instruction;
                    nodeProcedure.ContextMenus.Clear();
                    AddContextMenu(UIEnvironment.GetContextMenu(typeof(RsPathProcedure)), nodeProcedure);
                }
                else if (Instruction is NodeTask)
                {
                    NodeTask nodeTask = (NodeTask)Instruction;
                    nodeTask.ContextMenus.Clear();
                    AddContextMenu(UIEnvironment.GetContextMenu(typeof(RsTask)), nodeTask);
                }
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.ToString());
            }
        }

        /// <summary>
        /// Sets the shared Droppable flag on both nodes whenever both are ArcInstructionNode. The
        /// separate IsDroppable flag on the concrete node types is written only when a multi-task
        /// view is open (SelectedTaskNodes non-null) and the pair is action onto move or arc, move
        /// or arc onto action, or action onto action. A move or arc dragged onto another move or
        /// arc only gets Droppable, and its IsDroppable is left as it was.
        /// </summary>
        private static void SetResetNodeDroppableProperty(object targetNode, object draggedInst, bool IsDroppable)
        {
            if (targetNode is ArcInstructionNode &&  draggedInst is ArcInstructionNode)
            {
                ((ArcInstructionNode)targetNode).Droppable = IsDroppable;
                ((ArcInstructionNode)draggedInst).Droppable = IsDroppable;

                if (MultiMoveBrowserViewModel.SelectedTaskNodes != null)
                {
                    if (draggedInst is NodeAction && (targetNode is NodeArcL || targetNode is NodeMove))
                    {
                        ((NodeAction)draggedInst).IsDroppable = IsDroppable;

                        if(targetNode is NodeMove)
                        {
                            ((NodeMove)targetNode).IsDroppable = IsDroppable;
                        }
                        else if (targetNode is NodeArcL)
                        {
                            ((NodeArcL)targetNode).IsDroppable = IsDroppable;
                        }
                    }
                    else if (targetNode is NodeAction && (draggedInst is NodeArcL || draggedInst is NodeMove))
                    {
                        ((NodeAction)targetNode).IsDroppable = IsDroppable;
                        if (draggedInst is NodeMove)
                        {
                            ((NodeMove)draggedInst).IsDroppable = IsDroppable;
                        }
                        else if (draggedInst is NodeArcL)
                        {
                            ((NodeArcL)draggedInst).IsDroppable = IsDroppable;
                        }
                    }
                    else if (targetNode is NodeAction && draggedInst is NodeAction)
                    {
                        ((NodeAction)targetNode).IsDroppable = IsDroppable;
                        ((NodeAction)draggedInst).IsDroppable = IsDroppable;
                    }
                }
            }  
            
        }

        /// <summary>
        /// Each test needs every element to be of the tested type. An empty array passes the first
        /// test (0 == 0), so it is reported as ProcessSection. A mix such as one procedure and one
        /// action fails all three tests and gives Unknown. A null array throws, because there is no
        /// null guard.
        /// </summary>
        public static NodeType GetNodeType(object[] selectedNodes)
        {
            NodeType nodeType = NodeType.Unknown;
            if (selectedNodes.OfType<NodeProcessSection>().Count() == selectedNodes.Length)
                return NodeType.ProcessSection;
            else if (selectedNodes.OfType<NodeProcedure>().Count() == selectedNodes.Length)
                return NodeType.PathProcedure;
            else if (selectedNodes.OfType<ArcInstructionNode>().Count() == selectedNodes.Length)
                return NodeType.ActionInstruction;
            return nodeType;
        }

        /// <summary>
        /// Decides whether the dragged instruction node may be dropped on the target and records
        /// the answer through SetResetNodeDroppableProperty. A procedure or process-section target
        /// always allows the drop. Otherwise a SyncMove marker dragged onto another SyncMove marker
        /// is refused. Across different procedures, a marker dropped on an ordinary instruction is
        /// also refused when CheckSyncWithinSync finds that the target sits inside an open sync
        /// block. Non-marker instructions are always allowed. If any lookup fails, the flags are
        /// left as they were.
        /// </summary>
        public static void ValidateSyncInstructionsDragAndDrop(Object target, Object draggedObjects)
        {
            try
            {
                // A direct cast, so a target that is not an ArcInstructionNode throws
                // InvalidCastException; the catch only logs the message.
                ArcInstructionNode nodeInst = (ArcInstructionNode)target;
                // The target instruction is resolved by the node's UID, while the dragged one is
                // resolved from the node object itself.
                RsInstruction inst1 = NodeHelper.GetRsInstruction(nodeInst.UID);
                //source
                ArcInstructionNode dragInstructionNode = draggedObjects as ArcInstructionNode;
                RsInstruction draginst = NodeHelper.GetRsInstruction(dragInstructionNode);

                RsPathProcedure procTarget = inst1 == null ? null : ((ProjectObject)inst1).GetInternalParentOfType<RsPathProcedure>();
                RsPathProcedure procSource = ((ProjectObject)draginst).GetInternalParentOfType<RsPathProcedure>();

                if (target is NodeProcedure || target is NodeProcessSection)
                {
                    SetResetNodeDroppableProperty(nodeInst, dragInstructionNode, true);
                    return;
                }
                // All four lookups must succeed; otherwise no droppable flag is changed for this
                // drag-over.
                if (inst1 != null && draginst != null && procSource != null && procTarget != null)
                {

                    // Procedures are compared by UniqueId, so two procedures with the same name in
                    // different tasks still count as different.
                    if (!((ProjectObject)procTarget).UniqueId.Equals(((ProjectObject)procSource).UniqueId))
                    {
                        // The "SyncMove" substring matches both SyncMoveOn and SyncMoveOff, so any
                        // marker onto any marker is refused.
                        if (((ProjectObject)draginst).Name.Contains("SyncMove"))
                        {
                            if (((ProjectObject)inst1).Name.Contains("SyncMove"))
                            {
                                SetResetNodeDroppableProperty(nodeInst, dragInstructionNode, false);
                            }
                            else if (MultiMoveNodeHelper.CheckSyncWithinSync(draginst, procTarget, inst1))
                            {
                                SetResetNodeDroppableProperty(nodeInst, dragInstructionNode, false);
                            }
                            else
                            {
                                SetResetNodeDroppableProperty(nodeInst, dragInstructionNode, true);
                            }
                        }
                        else
                        {
                            SetResetNodeDroppableProperty(nodeInst, dragInstructionNode, true);
                        }
                    }
                    else
                    {
                        if (((ProjectObject)draginst).Name.Contains("SyncMove"))
                        {
                            if (((ProjectObject)inst1).Name.Contains("SyncMove"))
                            {
                                SetResetNodeDroppableProperty(nodeInst, dragInstructionNode, false);
                            }
                            else
                            {
                                SetResetNodeDroppableProperty(nodeInst, dragInstructionNode, true);
                            }
                        }
                        else
                        {
                            SetResetNodeDroppableProperty(nodeInst, dragInstructionNode, true);
                        }
                    }
                }
              
            }
            catch(Exception ex)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Finds the station instruction for a tree node by scanning every stroke item of every
        /// path in every task of the active controller and comparing each item's ID, parsed as a
        /// GUID, with the node's GUID. If several items match, the last one found wins. If none
        /// match, the result is null. A parse failure or a missing controller is logged, and
        /// whatever was found before the failure is returned.
        /// </summary>
        public static RsInstruction GetRsInstruction(ITreeNode treeNode)
        {
            RsInstruction rsInstruction = null;
            try
            {                
                // Find returns null when no controller has the active ID, and the following .Tasks
                // then throws into the catch.
                foreach (ArcProjectObject instruction in from ArcTask rsTask in ArcStation.Instance.Controllers.ToList().Find(x => x.ID.Equals(ArcStation.Instance.ActiveController.ID)).Tasks
                                                         from ArcProgram program in rsTask.Programs
                                                         from ArcPath path in program.PathCollection
                                                         from ArcProcessSection PathElement in path.PathElements
                                                         from ArcProjectObject inst in PathElement.ArcStrokeContents
                                                         where treeNode.GUID == new Guid(inst.ID)
                                                         select inst)
                {
                    rsInstruction = NodeHelper.GetRsInstruction(instruction.ID);
                }
            }
            catch (Exception e)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, e.ToString());
            }
            return rsInstruction;
        }
        
        /// <summary>
        /// Collects the counterpart instructions in every other task of the active controller:
        /// those whose Name equals the given instruction's DisplayName. Tasks are told apart by
        /// name, so the task passed in is skipped. A null task or a failure gives an empty or
        /// partly filled list, never null. RemoveSyncInstructionsTogether uses this list to refresh
        /// the partners of a removed marker.
        /// </summary>
        private static List<RsInstruction> GetSyncedNodeAcrossTasks(RsInstruction syncedNode, RsTask rsTask)
        {
          
            List<RsInstruction> rsInstructions = new List<RsInstruction>();
            try
            {
                if (rsTask != null)
                {
                    foreach (ArcProjectObject instruction in (from ArcTask arcTask in ArcStation.Instance.Controllers.ToList().Find(x => x.ID.Equals(ArcStation.Instance.ActiveController.ID)).Tasks
                                                              where !arcTask.Name.Equals(rsTask.Name)

                                                              from ArcProgram program in arcTask.Programs
                                                              from ArcPath path in program.PathCollection
                                                              from ArcProcessSection PathElement in path.PathElements
                                                              from ArcProjectObject inst in PathElement.ArcStrokeContents
                                                              where ((ProjectObject)syncedNode).DisplayName == inst.Name


                                                              select inst))
                    {
                        RsInstruction rsInstructionNode = NodeHelper.GetRsInstruction(instruction.ID);
                        rsInstructions.Add(rsInstructionNode);
                    }
                    return rsInstructions;

                }
                return rsInstructions;
              
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.ToString());
                return rsInstructions;
            }
        }

        /// <summary>
        /// Returns the first tree node, searched task, then path, then instruction, in the open
        /// task panes, whose GUID equals inst.UniqueId. The argument is dynamic, so any object with
        /// a UniqueId string works; a missing member fails at run time and is logged. Only these
        /// three levels are searched, and null is returned when nothing matches or no panes are
        /// open.
        /// </summary>
        public static ITreeNode GetNode(dynamic inst)
        {
            ITreeNode iTreeNode = null;
            try
            {
                if (MultiMoveBrowserViewModel.SelectedTaskNodes != null)
                {
                    foreach (var node in from task in MultiMoveBrowserViewModel.SelectedTaskNodes
                                         from path in task.ChildNodes
                                         from instr in path.ChildNodes
                                         where instr.GUID == new Guid(inst.UniqueId)
                                         select instr)
                    { 
                        // The query only yields tree nodes from ChildNodes, so this check guards
                        // against null entries in those collections.
                        if(node != null)
                            return node;
                    }
                }
            }
            catch (Exception e)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, e.ToString());
            }
            return iTreeNode;
        }

        /// <summary>
        /// Public wrapper around MatchNodes that logs any exception, including the one thrown when
        /// SelectedTaskNodes is null, which MatchNodes does not check.
        /// </summary>
        public static void HighlightMatchedNodeAcrossPane(ITreeNode node, RsTask rsTask)
        {
            try
            {
                MatchNodes(node, rsTask);
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.ToString());
            }
        }

      
        /// <summary>
        /// In arcTask's path procedures, finds the instructions whose display name equals the text
        /// of either given node and that have an action tree node. Each one's
        /// NoSyncMoveMisMatchError attribute is replaced with the negation of setError: false
        /// writes true and true writes false. SetErrorWithToolTip calls this to copy its verdict to
        /// the matching instructions in the linked task.
        /// </summary>
        private static void SetResetImageAndWarningforMatchedNodes(dynamic treeNode, dynamic syncOnorSyncOffNode, ArcTask arcTask, bool setError)
        {
            try
            {
                if (treeNode == null || arcTask == null || syncOnorSyncOffNode == null)
                {
                    return;
                }
                if (treeNode is NodeAction && syncOnorSyncOffNode is NodeAction)
                {
                    NodeAction node = treeNode as NodeAction;
                    NodeAction syncOnOrOff = syncOnorSyncOffNode as NodeAction;

                    foreach (NodeAction instructionNode in from RsPathProcedure path in arcTask.Task.PathProcedures
                                                           from RsInstruction instr in path.Instructions
                                                           where node.Text.Equals(((ProjectObject)instr).DisplayName) | syncOnOrOff.Text.Equals(((ProjectObject)instr).DisplayName)
                                                           let instruction = NodeHelper.GetNodeFromUniqueId(instr.UniqueId)
                                                           where instruction is NodeAction
                                                           let synInstr = instruction as NodeAction
                                                           select synInstr)
                    {

                       if(setError == false)
                       {
                            // Remove before Add replaces any earlier value stored under the key.
                            instructionNode.RefActionInst.ActionInstruction.Attributes.Remove("NoSyncMoveMisMatchError");
                            instructionNode.RefActionInst.ActionInstruction.Attributes.Add("NoSyncMoveMisMatchError", true);
                       }
                       else
                       {
                            instructionNode.RefActionInst.ActionInstruction.Attributes.Remove("NoSyncMoveMisMatchError");
                            instructionNode.RefActionInst.ActionInstruction.Attributes.Add("NoSyncMoveMisMatchError", false);
                       }
                    }
                }
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.Message);
            }
        }

      

        /// <summary>
        /// Restyles nodes in every task pane except the one whose name equals rsTask.DisplayName,
        /// looking only at the instruction children of each path. For an action node, any
        /// instruction with the same InstanceName that is an action is made SemiBold and
        /// SaddleBrown. Non-matching move, arc and action nodes are reset to normal black. Matching
        /// non-action nodes keep their current style.
        /// </summary>
        private static void MatchNodes(ITreeNode treeNode, RsTask rsTask)
        {
            if (treeNode == null || rsTask == null) return;

            if (treeNode is NodeAction)
            {
                foreach (ITreeNode task in MultiMoveBrowserViewModel.SelectedTaskNodes)
                {
                    if (task.InstanceName != rsTask.DisplayName)
                    {
                        foreach (ITreeNode instruction in from ITreeNode nodePath in task.ChildNodes
                                                          from ITreeNode ins in nodePath.ChildNodes
                                                          select ins)
                        {
                            // Nodes are matched by instance name, so an action in another task
                            // with the same name is treated as its partner.
                            if (treeNode.InstanceName == instruction.InstanceName)
                            {
                                if (instruction is NodeAction)
                                {
                                    ((NodeAction)instruction).ItemFontWeight = FontWeights.SemiBold;
                                    ((NodeAction)instruction).ItemForeGround = Brushes.SaddleBrown;
                                }
                            }
                            else
                            {
                                if (instruction is NodeMove)
                                {
                                    ((NodeMove)instruction).ItemFontWeight = FontWeights.Normal;
                                    ((NodeMove)instruction).ItemForeGround = Brushes.Black;
                                }
                                else if (instruction is NodeArcL)
                                {
                                    ((NodeArcL)instruction).ItemFontWeight = FontWeights.Normal;
                                    ((NodeArcL)instruction).ItemForeGround = Brushes.Black;
                                }
                                else if (instruction is NodeAction)
                                {
                                    ((NodeAction)instruction).ItemFontWeight = FontWeights.Normal;
                                    ((NodeAction)instruction).ItemForeGround = Brushes.Black;
                                }
                            }
                        }
                    }
                }
            }
            else if (treeNode is NodeArcL || treeNode is NodeMove)
            {
                // For arc and move nodes, partners are found by equal "ID" argument values instead
                // of by name. Each candidate is resolved with GetRsInstruction, which scans the
                // whole station, so the cost grows with panes times instructions times station
                // size.
                RsInstruction rsNode = GetRsInstruction(treeNode);
                foreach (ITreeNode task in MultiMoveBrowserViewModel.SelectedTaskNodes)
                {
                    if (task.InstanceName != rsTask.DisplayName)
                    {
                        // The rsNode != null filter removes every row when the clicked node cannot
                        // be resolved, and then nothing in the other panes is restyled.
                        foreach (var instruction in from ITreeNode nodePath in task.ChildNodes
                                                    from ITreeNode ins in nodePath.ChildNodes
                                                    where rsNode != null
                                                    select ins into node
                                                    select new
                                                    {
                                                        node,
                                                        rsInstruction = GetRsInstruction(node)
                                                    } into ms
                                                    where ms.rsInstruction != null
                                                    select new
                                                    {
                                                        node = ms.node,
                                                        inst = ms.rsInstruction
                                                    })
                        {
                           
                            if (instruction.node is NodeArcL)
                            {

                                // Both IDs must be enabled; a disabled ID on either side resets
                                // the candidate to normal, even when the stored values are equal.
                                if (instruction.inst.InstructionArguments["ID"].Enabled && rsNode.InstructionArguments["ID"].Enabled)
                                {
                                    if (instruction.inst.InstructionArguments["ID"].Value == rsNode.InstructionArguments["ID"].Value)
                                    {
                                        ((NodeArcL)instruction.node).ItemFontWeight = FontWeights.SemiBold;
                                        ((NodeArcL)instruction.node).ItemForeGround = Brushes.SaddleBrown;
                                    }
                                    else
                                    {
                                        ((NodeArcL)instruction.node).ItemFontWeight = FontWeights.Normal;
                                        ((NodeArcL)instruction.node).ItemForeGround = Brushes.Black;
                                    }
                                }
                                else
                                {
                                    ((NodeArcL)instruction.node).ItemFontWeight = FontWeights.Normal;
                                    ((NodeArcL)instruction.node).ItemForeGround = Brushes.Black;
                                }
                            }
                            else if (instruction.node is NodeMove)
                            {
                                if (instruction.inst.InstructionArguments["ID"].Enabled && rsNode.InstructionArguments["ID"].Enabled)
                                {
                                    if (instruction.inst.InstructionArguments["ID"].Value == rsNode.InstructionArguments["ID"].Value)
                                    {

                                        ((NodeMove)instruction.node).ItemFontWeight = FontWeights.SemiBold;
                                        ((NodeMove)instruction.node).ItemForeGround = Brushes.SaddleBrown;
                                    }
                                    else
                                    {
                                        ((NodeMove)instruction.node).ItemFontWeight = FontWeights.Normal;
                                        ((NodeMove)instruction.node).ItemForeGround = Brushes.Black;
                                    }
                                }
                                else
                                {
                                    ((NodeMove)instruction.node).ItemFontWeight = FontWeights.Normal;
                                    ((NodeMove)instruction.node).ItemForeGround = Brushes.Black; 
                                }
                            }
                            else if (instruction.node is NodeAction)
                            {
                                ((NodeAction)instruction.node).ItemFontWeight = FontWeights.Normal;
                                ((NodeAction)instruction.node).ItemForeGround = Brushes.Black;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a command-bar popup into view-model menu entries on a tree node. Controls with an
        /// empty Id are skipped. Each button gets its caption without the ampersand access-key
        /// marker, an optional converted icon, a command that calls Execute, and its help text and
        /// enabled state. The control with Id "CreateActionInstructionContextMenu" becomes a parent
        /// entry with two fixed submenus that insert WaitSyncTask and SyncMove instructions inside
        /// an undo step. Other control kinds are ignored. The item is dynamic and must expose
        /// AddContextMenu.
        /// </summary>
        private static void AddContextMenu(CommandBarContextPopup commandBar, dynamic item)
        {
            try
            {
                ContextMenuViewModel selectedMenu;
                if (commandBar != null)
                {
                    for (int i = 0; i < commandBar.Controls.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(commandBar.Controls[i].Id))
                        {
                            if (commandBar.Controls[i] is CommandBarButton)
                            {
                                CommandBarButton defaultcommand = commandBar.Controls[i] as CommandBarButton;

                                if (defaultcommand != null)
                                {
                                    // The caption is written back onto the shared command button,
                                    // so the stripped text remains on the command; later calls
                                    // find no ampersand and leave the caption unchanged.
                                    string[] array = {"&"};
                                    foreach (var symbol in array)
                                    {
                                        defaultcommand.Caption = defaultcommand.Caption.Replace(symbol, string.Empty);
                                    }
                                    if (defaultcommand.Image != null)
                                    {
                                        // ConvertImage returns null if the conversion fails, and
                                        // then the entry is built without an icon.
                                        var image = ConvertImage(defaultcommand.Image);
                                        if (image != null)
                                        {
                                            // The lambda captures this loop's own defaultcommand
                                            // local, so each menu entry runs its own command; its
                                            // parameter is ignored.
                                            selectedMenu = new ContextMenuViewModel(
                                                    defaultcommand.Caption, x => { defaultcommand.Execute(); }, image);
                                        }
                                        else
                                        {
                                            selectedMenu = new ContextMenuViewModel(
                                                    defaultcommand.Caption, x => { defaultcommand.Execute(); });
                                        }
                                    }
                                    else
                                    {
                                        selectedMenu = new ContextMenuViewModel(
                                                defaultcommand.Caption, x => { defaultcommand.Execute(); });
                                    }
                                    selectedMenu.ToolTip = defaultcommand.HelpText;
                                    selectedMenu.IsEnabled = defaultcommand.IsEnabled;

                                    item.AddContextMenu(selectedMenu);
                                }
                            }
                            else if (commandBar.Controls[i].Id.Equals("CreateActionInstructionContextMenu"))
                            {
                                string[] array = { "&" };
                                foreach (var symbol in array)
                                {
                                    commandBar.Controls[i].Caption = commandBar.Controls[i].Caption.Replace(symbol, string.Empty);
                                }
                                // This parent entry has no command of its own; only its two
                                // submenus act.
                                selectedMenu = new ContextMenuViewModel(commandBar.Controls[i].Id, commandBar.Controls[i].Caption);

                                var waitSyncTask = new ContextMenuViewModel("WaitSyncTask", x =>
                                {
                                    // WithUndo wraps the insertion under the given name so it can
                                    // be undone as one step.
                                    ProcessPacHelper.WithUndo("Insert WaitSyncTask", MultiPane.Commands.InsertWaitSyncTaskInstruction);
                                });

                                waitSyncTask.ToolTip = ResManager.GetString("MENU_WAIT_SYNC_TASK_HELP");
                                // Both submenus are always enabled, unlike button entries, which
                                // copy IsEnabled from their command.
                                waitSyncTask.IsEnabled = true;

                                selectedMenu.SubMenus.Add(waitSyncTask);

                                var syncMove = new ContextMenuViewModel("SyncMove instructions", x =>
                                {
                                    ProcessPacHelper.WithUndo("Insert Sync Instructions", MultiPane.Commands.InsertSyncInstructions);
                                });

                                syncMove.ToolTip = ResManager.GetString("MENU_SYNC_MOVE_INSTRUCTIONS_HELP");
                                syncMove.IsEnabled = true;

                                selectedMenu.SubMenus.Add(syncMove);

                                selectedMenu.ToolTip = commandBar.Controls[i].HelpText;
                                selectedMenu.IsEnabled = true;

                                item.AddContextMenu(selectedMenu);
                            }

                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.ToString());
            }
        }

        /// <summary>
        /// Refreshes the displayed text only for move and arc nodes; null and every other node type
        /// are ignored.
        /// </summary>
        public static void UpdateNode(ITreeNode node)
        {
            if (node == null) return;

            if (node is NodeMove)
            {
                (node as NodeMove).UpdateTreeNode();
            }
            else if (node is NodeArcL)
            {
                (node as NodeArcL).UpdateTreeNode();
            }
        }

        /// <summary>
        /// Converts a drawing-library image into a WPF Image control by encoding it as PNG into a
        /// memory stream and decoding it back. The stream is rewound before decoding, because Save
        /// leaves the position at the end. BitmapCacheOption.OnLoad reads all pixels during Create,
        /// so the frame stays valid after the using block disposes the stream. On failure,
        /// including a null image, the error is logged and null is returned.
        /// </summary>
        public static System.Windows.Controls.Image ConvertImage(System.Drawing.Image image)
        {
            System.Windows.Controls.Image resultImage = null;
            try
            {
                using (var memory = new MemoryStream())
                {
                    image.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                    memory.Seek(0, SeekOrigin.Begin);
                    var bitmapImage = BitmapDecoder.Create(memory, BitmapCreateOptions.PreservePixelFormat,
                        BitmapCacheOption.OnLoad);
                    resultImage = new System.Windows.Controls.Image
                    {
                        Source = bitmapImage.Frames[0] as BitmapSource
                    };
                }

                return resultImage;
            }
            catch (Exception ex)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, ex.ToString());
                return resultImage;
            }
        }

        /// <summary>
        /// For each given instruction that already carries a NoSyncMoveMisMatchError attribute and
        /// has an action tree node, the attribute is set to true. Instructions without the
        /// attribute or without a node are skipped, and a null or empty list does nothing.
        /// </summary>
        private static void RemoveLinkedSyncInstructionToolTip(List<RsInstruction> listofSyncOffInstructions)
        {
            try
            {
                if (listofSyncOffInstructions != null && listofSyncOffInstructions.Count > 0)
                {
                    foreach (NodeAction syncOffInstructionNode in
                        from RsInstruction instruction in listofSyncOffInstructions
                        where instruction.Attributes.ContainsAttributeKey("NoSyncMoveMisMatchError")
                        let arcInstruction = NodeHelper.GetNodeFromUniqueId(instruction.UniqueId)
                        where arcInstruction != null
                        let syncMoveOff = arcInstruction as NodeAction
                        where syncMoveOff != null
                        select syncMoveOff)
                    {
                        SetResetSyncInstructionAttribute(true, syncOffInstructionNode.RefActionInst.ActionInstruction);
                    }
                }
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.Message);
            }
        }

        /// <summary>
        /// Deletes a sync marker together with its partner in the same procedure. For SyncMoveOn,
        /// it scans forward to the first name containing SyncMoveOff, clears the IDs of the
        /// instructions between them and removes the Off, then removes the On. For SyncMoveOff, it
        /// scans backward for the On in the same way. Example: [A, On, X, Y, Off, B] with the On
        /// deleted clears X and Y and leaves [A, X, Y, B]. If no partner is found, only the given
        /// marker is removed, and no IDs are cleared.
        /// </summary>
        public static void RemoveSyncInstructionsTogether(RsInstruction syncInstruction, RsPathProcedure proc)
        {
            RsTask rsTask = ((ProjectObject)proc).GetInternalParentOfType<RsTask>();

            // The marker kind is tested on DisplayName, while the partner search below tests Name.
            if (((ProjectObject)syncInstruction).DisplayName.Contains("SyncMoveOn"))
            {
                var idx = proc.Instructions.IndexOf(syncInstruction);
                for (int i = idx + 1; i < proc.Instructions.Count; i++)
                {
                    if (((ProjectObject)proc.Instructions[i]).Name.Contains("SyncMoveOff"))
                    {
                        for (int j = idx + 1; j < i; j++)
                        {
                            ResetID(proc.Instructions[j]);
                        }
                        // Counterparts in other tasks are collected before the removal, while the
                        // Off still exists and can be read.
                        List<RsInstruction> syncedInstructionList = GetSyncedNodeAcrossTasks(proc.Instructions[i], rsTask);
                        // The Off is removed by index before the On is touched; it lies after idx,
                        // so removing it does not shift the On.
                        proc.Instructions.RemoveAt(i);
                        RemoveLinkedSyncInstructionToolTip(syncedInstructionList);
                        break;
                    }
                }
                List<RsInstruction> syncedInstructions = GetSyncedNodeAcrossTasks(syncInstruction, rsTask);
                RemoveLinkedSyncInstructionToolTip(syncedInstructions);
                // The On is removed by reference after the Off, so the index shift from the
                // earlier removal does not matter.
                proc.Instructions.Remove(syncInstruction);
            }
            else if (((ProjectObject)syncInstruction).DisplayName.Contains("SyncMoveOff"))
            {
                var idx = proc.Instructions.IndexOf(syncInstruction);
                for (int i = idx - 1; i >= 0; i--)
                {
                    if (((ProjectObject)proc.Instructions[i]).Name.Contains("SyncMoveOn"))
                    {
                        for (int j = (i + 1); j < idx; j++)
                        {
                            ResetID(proc.Instructions[j]);
                        }
                        List<RsInstruction> syncedInstructionList = GetSyncedNodeAcrossTasks(proc.Instructions[i], rsTask);
                        // Here the On lies before the dragged Off, so its removal shifts the Off
                        // down by one; the Off is therefore removed by reference below, not by the
                        // stale idx.
                        proc.Instructions.RemoveAt(i);
                        RemoveLinkedSyncInstructionToolTip(syncedInstructionList);
                        break;
                    }
                }
                List<RsInstruction> syncedInstructions = GetSyncedNodeAcrossTasks(syncInstruction, rsTask);
                proc.Instructions.Remove(syncInstruction);
                RemoveLinkedSyncInstructionToolTip(syncedInstructions);
            }
        }

        /// <summary>
        /// Applies a drop to the instruction lists. Across tasks, an instruction whose display name
        /// already exists in the target task is skipped. A plain instruction is copied, and a sync
        /// marker is handed to ReComputeTargetedPathProcedureInstructionIds. Within one task but a
        /// different procedure, a plain instruction is moved, and a marker goes to
        /// AddRemoveSyncInstructionAndRecompute unless the target is itself a marker. Within one
        /// procedure, the instruction is re-placed, and a moved marker is checked for nesting and
        /// renumbered. Unless an early return is taken, the browser is refreshed and the
        /// multi-selection cleared.
        /// </summary>
        public static void UpdatedOnDrop(RsTask targetTask, RsTask sourceTask, RsPathProcedure targetProc, RsPathProcedure sourceProc, RsInstruction draggedInstruction, RsInstruction targetInstruction, bool targetIsPathOrProcSection)
        {
            try
            {
                // With a null procedure, no list is changed, but the browser is still refreshed.
                if (targetProc != null && sourceProc != null)
                {
                    // Tasks are compared by UniqueId; a null task throws here, and the catch logs
                    // only the message.
                    if (!((ProjectObject)targetTask).UniqueId.Equals(((ProjectObject)sourceTask).UniqueId)) // across task
                    {
                        if (!CheckInstructionExist(targetProc, draggedInstruction))
                        {
                            // Uses the non-short-circuit &, so both Contains calls always run; the
                            // result equals that of &&.
                            if (!((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOn") & !((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOff"))
                            {
                                // When the target is an instruction, Add places the copy relative
                                // to it; when the drop was on a path or process section, Insert at
                                // the target's index puts the copy before the target.
                                if (!targetIsPathOrProcSection)
                                {
                                    // Copies are used across tasks, so the source task keeps its
                                    // instruction.
                                    targetProc.Instructions.Add((RsInstruction)draggedInstruction.Copy(), targetInstruction);
                                }
                                else
                                {
                                    targetProc.Instructions.Insert(targetProc.Instructions.IndexOf(targetInstruction), (RsInstruction)draggedInstruction.Copy());
                                }
                                // This early return skips the refresh and the selection clearing
                                // done at the end of the method.
                                return;
                            }
                            else
                            {
                                ReComputeTargetedPathProcedureInstructionIds(draggedInstruction, targetInstruction, sourceProc, targetProc, targetIsPathOrProcSection);
                            }
                        }
                    }
                    else //same task 
                    {
                        if (!((ProjectObject)targetProc).UniqueId.Equals(((ProjectObject)sourceProc).UniqueId)) //different proc same task
                        {
                            if (!((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOn") & !((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOff"))
                            {
                                if (!targetIsPathOrProcSection)
                                {
                                    // The instruction is removed from its old procedure before
                                    // being added to the new one.
                                    sourceProc.Instructions.Remove(draggedInstruction);
                                    targetProc.Instructions.Add(draggedInstruction, targetInstruction);
                                }
                                else
                                {
                                    sourceProc.Instructions.Remove(draggedInstruction);
                                    targetProc.Instructions.Insert(targetProc.Instructions.IndexOf(targetInstruction), draggedInstruction);
                                }
                            }
                            else
                            {
                                // A marker dropped directly on another marker is refused with a
                                // warning before any list is changed.
                                if(((ProjectObject)targetInstruction).Name.Contains("SyncMove"))
                                {
                                   Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Warning, ResManager.GetString("SYNC_WITHIN_SYNC_NOT_ALLOW"));
                                   return;
                                }

                                AddRemoveSyncInstructionAndRecompute(draggedInstruction, targetInstruction, sourceProc, targetProc, targetIsPathOrProcSection);
                            }
                        }
                        else // same procedure
                        {
                            if (((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOn") || ((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOff"))
                            {
                                if (!((ProjectObject)targetInstruction).Name.Contains("SyncMove"))
                                {
                                    // The original index is saved before removal so the marker can
                                    // be put back at the same place if the drop is refused.
                                    var index = targetProc.Instructions.IndexOf(draggedInstruction);
                                    targetProc.Instructions.Remove(draggedInstruction);
                                    // The nesting check runs after removal, so the marker being
                                    // moved is not counted as an enclosing block.
                                    if (CheckSyncWithinSync(draggedInstruction, targetProc, targetInstruction))
                                    {
                                        targetProc.Instructions.Insert(index, draggedInstruction);
                                        Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Warning, ResManager.GetString("SYNC_WITHIN_SYNC_NOT_ALLOW"));
                                        return;
                                    }
                                    else if (index == 0 && targetIsPathOrProcSection)
                                    {
                                        targetProc.Instructions.Insert(index, draggedInstruction);
                                        return;
                                    }

                                    if (!targetIsPathOrProcSection)
                                    {
                                        targetProc.Instructions.Add(draggedInstruction, targetInstruction);
                                    }
                                    else
                                    {
                                        targetProc.Instructions.Insert(targetProc.Instructions.IndexOf(targetInstruction), draggedInstruction);
                                    }
                                    // Renumbering uses the original index to find the instructions
                                    // that left or joined the block because of the move.
                                    ReComputeInstructionIds(draggedInstruction, index, targetProc);
                                }
                                else
                                {
                                    Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Warning, ResManager.GetString("SYNC_WITHIN_SYNC_NOT_ALLOW"));
                                    return;
                                }

                            }
                            else
                            {
                                var index = targetProc.Instructions.IndexOf(draggedInstruction);
                                // A plain instruction that is already first and dropped on its own
                                // path is left in place, and the refresh below is skipped.
                                if (index == 0 && targetIsPathOrProcSection)
                                {
                                    return;
                                }
                                if (!targetIsPathOrProcSection)
                                {
                                    targetProc.Instructions.Remove(draggedInstruction);
                                    targetProc.Instructions.Add(draggedInstruction, targetInstruction);
                                }
                                else
                                {
                                    targetProc.Instructions.Remove(draggedInstruction);
                                    targetProc.Instructions.Insert(targetProc.Instructions.IndexOf(targetInstruction), draggedInstruction);
                                }
                            }
                        }
                    }
                }
                // Rebuilds the tree from the changed lists; the multi-selection is cleared
                // afterwards, because it may hold nodes that no longer exist.
                UIManager.Instance.RefreshProjectBrowser();

                if (GenericTreeViewModel.MultiSelectedElements != null)
                    GenericTreeViewModel.MultiSelectedElements.Clear();
            }
            catch (Exception ex)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// After a marker has moved within one procedure, re-forms its block and IDs. It finds the
        /// On, the next Off and the instructions between them. It then asks which other tasks hold
        /// linked markers and picks the linked block with the most instructions. If that block is
        /// non-empty, its IDs are copied position by position; otherwise the instructions are
        /// numbered 1..n. Instructions that left the block because of the move have their IDs
        /// cleared. Last, the mismatch and arc-range attributes are updated.
        /// </summary>
        private static void ReComputeInstructionIds(RsInstruction draggedInstruction, int initialIndexofdragInstr, RsPathProcedure procTarget)
        {
            try
            {
                List<RsInstruction> instructionNodes = new List<RsInstruction>();
                RsTask currentTask = null;
                ArcTask arcTask = null;

                var linkedtaskList = new Dictionary<ArcTask, ArcProjectObject>();
                Dictionary<ArcTask, List<RsInstruction>> linkedtaskInstruction = new Dictionary<ArcTask, List<RsInstruction>>();

                if (((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOn"))
                {
                    // The On is located by display name; if none matches, index 0 is used.
                    int syncOnInstIndex = 0;
                    foreach (RsInstruction instruction in procTarget.Instructions)
                    {
                        if (((ProjectObject)instruction).DisplayName == ((ProjectObject)draggedInstruction).DisplayName)
                        {
                            syncOnInstIndex = procTarget.Instructions.IndexOf(instruction);
                            break;
                        }
                    }
                    // If no Off follows, this stays 0, and the between loop below collects
                    // nothing.
                    int syncOffInstIndex = 0;

                    for (int i = (syncOnInstIndex + 1); i < procTarget.Instructions.Count; i++)
                    {
                        // The non-short-circuit & still casts; a non-action instruction simply
                        // fails the type test, so only action instructions count as an Off.
                        if (procTarget.Instructions[i] is RsActionInstruction &
                            ((ProjectObject)procTarget.Instructions[i]).Name.Contains("SyncMoveOff"))
                        {
                            syncOffInstIndex = i;
                            break;
                        }
                    }

                    for (int j = (syncOnInstIndex + 1); j < syncOffInstIndex; j++)
                    {
                        instructionNodes.Add(procTarget.Instructions[j]);
                    }

                    // The dragged marker's task is needed so the linked-task search can skip it.
                    currentTask = ((ProjectObject)draggedInstruction).GetInternalParentOfType<RsTask>();
                    ArcController arcController = ArcStation.Instance.ActiveController;

                    //////get the task having linked instructions
                    linkedtaskList = ArcTask.GetAllLinkedTaskwithActionInstruction(currentTask, arcController.Tasks, draggedInstruction);


                    ////////calculate the linked instruction which is between the synconinstr and synoffinstr and get the task which has max no of count in between synmovon and synmoveoff
                    linkedtaskInstruction = GetLinkedTaskWithMaxInstructionInBetweenSyncInstruction(linkedtaskList, draggedInstruction, out arcTask);
                    // arcTask is only ever one of the keys just added, so the dictionary lookup
                    // cannot fail once arcTask is non-null.
                    if (arcTask != null && linkedtaskInstruction[arcTask].Count > 0)
                    {
                        instructionNodes = ReComputeInstructionIdsWithRespectToLinkedTask(instructionNodes, linkedtaskInstruction[arcTask]);
                    }
                    else
                    {
                        // Numbering is by list position, so instructions without an ID leave gaps:
                        // [Move, Wait, Move] gets IDs 1 and 3.
                        UpdateInstructionIds(instructionNodes);
                    }

                    //we need to do this becasue the dragged de-syync instruction might have some existing sync instructions and the new sync inst attach will have id and the inlinked task this will be not their so we need to rest the id to empty
                    ////////for sync on
                    foreach (RsInstruction instruction in from RsInstruction inst in procTarget.Instructions
                                                          where (procTarget.Instructions.IndexOf(inst) < (syncOnInstIndex) & procTarget.Instructions.IndexOf(inst) >= (initialIndexofdragInstr))
                                                          where inst.InstructionArguments.Contains("ID")
                                                          select inst)
                    {
                        ResetID(instruction);
                    }
                }
                else if (((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOff"))
                {
                    int syncOffInstrIndex = 0;
                    foreach (RsInstruction instruction in procTarget.Instructions)
                    {
                        if (((ProjectObject)instruction).DisplayName == ((ProjectObject)draggedInstruction).DisplayName)
                        {
                            syncOffInstrIndex = procTarget.Instructions.IndexOf(instruction);
                            break;
                        }
                    }

                    int syncOnInstrIndex = 0;

                    // Searches backward for the nearest On; if there is none, 0 is used as the
                    // start.
                    for (int i = (syncOffInstrIndex - 1); i >= 0; i--)
                    {
                        if (procTarget.Instructions[i] is RsActionInstruction & ((ProjectObject)procTarget.Instructions[i]).Name.Contains("SyncMoveOn"))
                        {
                            syncOnInstrIndex = i;
                            break;
                        }
                    }

                    for (int i = (syncOnInstrIndex + 1); i < syncOffInstrIndex; i++)
                    {
                        instructionNodes.Add(procTarget.Instructions[i]);
                    }

                    currentTask = ((ProjectObject)draggedInstruction).GetInternalParentOfType<RsTask>();
                    ArcController arcController = ArcStation.Instance.ActiveController;

                    //////get the task having linked instructions
                    linkedtaskList = ArcTask.GetAllLinkedTaskwithActionInstruction(currentTask, arcController.Tasks, draggedInstruction);

                    ////////calculate the linked instruction which is between the synconinstr and synoffinstr and get the task which has max no of count in between synmovon and synmoveoff
                    linkedtaskInstruction = GetLinkedTaskWithMaxInstructionInBetweenSyncInstruction(linkedtaskList, draggedInstruction, out arcTask);
                    if (arcTask != null && linkedtaskInstruction[arcTask].Count > 0)
                    {
                        instructionNodes = ReComputeInstructionIdsWithRespectToLinkedTask(instructionNodes, linkedtaskInstruction[arcTask]);
                    }
                    else
                    {
                        UpdateInstructionIds(instructionNodes);
                    }

                    //we need to do this becasue the dragged de-syync instruction might have some existing sync instructions and the new sync inst attach will have id and the inlinked task this will be not their so we need to rest the id to empty
                    ////////for sync off
                    foreach (RsInstruction instruction in from RsInstruction inst in procTarget.Instructions
                                                          where (procTarget.Instructions.IndexOf(inst) > (syncOffInstrIndex) &
                                                                procTarget.Instructions.IndexOf(inst) <= (initialIndexofdragInstr))
                                                          where inst.InstructionArguments.Contains("ID")
                                                          select inst)
                    {
                        ResetID(instruction);
                    }
                }
                // arcTask is set only when some linked block is strictly larger than zero, so the
                // mismatch check runs only when a non-empty linked block exists.
                if (arcTask != null && linkedtaskInstruction[arcTask].Count > 0)
                {
                    SetErrorWithToolTip(draggedInstruction, procTarget, currentTask, instructionNodes, arcTask, linkedtaskInstruction[arcTask].Count);

                }
                // Runs whether or not a linked task was found, so the arc-range attribute is
                // always refreshed after a move.
                CheckSyncInstructionWithinArcStartAndArcEndOrNot(draggedInstruction, procTarget);
            }
            catch (Exception ex)
            {
                Common.Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Copies IDs position by position: the i-th local instruction takes the ID of the i-th
        /// linked instruction. Past the end of the linked list, each instruction continues from its
        /// predecessor plus one. Example: four local ID instructions against linked IDs 7 and 8
        /// become 7, 8, 9 and 10. A local instruction whose linked counterpart has no ID keeps its
        /// old value.
        /// </summary>
        private static List<RsInstruction> ReComputeInstructionIdsWithRespectToLinkedTask(List<RsInstruction> instructionNodes, List<RsInstruction> LinkedtaskInstructionCollection)
        {
            if (instructionNodes == null || instructionNodes.Count <= 0)
            {
                return instructionNodes;
            }
            for (int i = 0; i < instructionNodes.Count; i++)
            {
                if (instructionNodes[i].InstructionArguments.Contains("ID"))
                {

                    // The caller only passes a non-empty linked list, so the else branch never
                    // runs with i == 0, and i - 1 stays in range.
                    if (i < LinkedtaskInstructionCollection.Count)
                    {
                        if (LinkedtaskInstructionCollection[i].InstructionArguments.Contains("ID") &&
                            instructionNodes[i].InstructionArguments.Contains("ID"))
                        {
                            instructionNodes[i].InstructionArguments["ID"].Value = LinkedtaskInstructionCollection[i].InstructionArguments["ID"].Value;
                            instructionNodes[i].InstructionArguments["ID"].Enabled = true;
                            var node = NodeHelper.GetNodeFromUniqueId(instructionNodes[i].UniqueId);
                            node.UpdateTreeNode();
                        }
                    }
                    else
                    {
                        if (instructionNodes[i].InstructionArguments.Contains("ID") &&
                            instructionNodes[i - 1].InstructionArguments.Contains("ID"))
                        {
                            // Convert.ToInt32 throws on an empty or non-numeric predecessor, for
                            // example one cleared by ResetID; the caller's catch logs it.
                            instructionNodes[i].InstructionArguments["ID"].Value = (Convert.ToInt32(instructionNodes[i - 1].InstructionArguments["ID"].Value) + 1).ToString();
                            instructionNodes[i].InstructionArguments["ID"].Enabled = true;
                            var node = NodeHelper.GetNodeFromUniqueId(instructionNodes[i].UniqueId);
                            node.UpdateTreeNode();
                        }
                    }
                }
            }
            return instructionNodes;
        }

        /// <summary>
        /// Sets NoSyncWithinArcStartAndEnd on a sync marker to false when it sits inside a weld
        /// segment, and to true otherwise. For an On, it scans backward from the marker to the
        /// nearest arc node: ArcStart gives false, ArcEnd gives true. For an Off, it scans forward:
        /// ArcEnd gives false, ArcStart gives true. With no arc node in that direction, the default
        /// true stays. Other instructions are left alone.
        /// </summary>
        public static void CheckSyncInstructionWithinArcStartAndArcEndOrNot(RsInstruction draggedInstruction, RsPathProcedure procTarget)
        {
            try
            {
                int initialIndexofdragInstr = procTarget.Instructions.IndexOf(draggedInstruction);
                if (((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOn") && draggedInstruction is RsActionInstruction)
                {
                    RsActionInstruction syncNode = (RsActionInstruction)draggedInstruction;
                    if (syncNode != null)
                    {
                        // The attribute is set to true first, so the result is defined even when
                        // the scan finds no arc node.
                        SetResetSyncWithinArcStartAndEndAttribute(syncNode, true);                        
                        // The scan starts at the marker's own index, but the marker is an action,
                        // not an arc node, so it never decides the result.
                        for (int i = initialIndexofdragInstr; i >= 0; i--)
                        {
                            var node = NodeHelper.GetNodeFromUniqueId(procTarget.Instructions[i].UniqueId);
                            if (node != null && node is NodeArcL)
                            {
                                var nodeArc = (node as NodeArcL);
                                if (nodeArc.RefMoveInst.MoveInstruction.ProcessDefinitionName.Equals("ArcStart"))
                                {

                                    SetResetSyncWithinArcStartAndEndAttribute(syncNode, false);
                                    break;
                                }
                                else if (nodeArc.RefMoveInst.MoveInstruction.ProcessDefinitionName.Equals("ArcEnd"))
                                {
                                    SetResetSyncWithinArcStartAndEndAttribute(syncNode, true);
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOff") && draggedInstruction is RsActionInstruction)
                {
                    RsActionInstruction syncNode = (RsActionInstruction)draggedInstruction;
                    if (syncNode != null)
                    {
                        SetResetSyncWithinArcStartAndEndAttribute(syncNode, true);                        
                        for (int i = initialIndexofdragInstr; i < procTarget.Instructions.Count; i++)
                        {
                            var node = NodeHelper.GetNodeFromUniqueId(procTarget.Instructions[i].UniqueId);
                            if (node != null && node is NodeArcL)
                            {
                                var nodeArc = (node as NodeArcL);
                                if (nodeArc.RefMoveInst.MoveInstruction.ProcessDefinitionName.Equals("ArcEnd"))
                                {

                                    SetResetSyncWithinArcStartAndEndAttribute(syncNode, false);
                                    break;
                                }
                                else if (nodeArc.RefMoveInst.MoveInstruction.ProcessDefinitionName.Equals("ArcStart"))
                                {
                                    SetResetSyncWithinArcStartAndEndAttribute(syncNode, true);
                                    break;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Writes isValid into NoSyncMoveMisMatchError on each non-null instruction given; true
        /// means the block lengths agree and false marks a mismatch.
        /// </summary>
        private static void SetResetSyncInstructionAttribute(bool isValid, RsActionInstruction syncedInstruction = null, RsActionInstruction syncOnOrOff = null)
        {
            if (syncedInstruction != null)
            {
                syncedInstruction.Attributes.Remove("NoSyncMoveMisMatchError");
                syncedInstruction.Attributes.Add("NoSyncMoveMisMatchError", isValid);
            }
            if (syncOnOrOff != null)
            {
                syncOnOrOff.Attributes.Remove("NoSyncMoveMisMatchError");
                syncOnOrOff.Attributes.Add("NoSyncMoveMisMatchError", isValid);
            }

        }
        /// <summary>
        /// Replaces the arc-range flag on a marker. There is no null check, so a null marker throws
        /// to the caller.
        /// </summary>
        public static void SetResetSyncWithinArcStartAndEndAttribute(RsActionInstruction syncNode, bool result)
        {
            syncNode.Attributes.Remove("NoSyncWithinArcStartAndEnd");
            syncNode.Attributes.Add("NoSyncWithinArcStartAndEnd", result);
        }

        /// <summary>
        /// Compares the number of instructions in the moved block with the linked task's block. If
        /// they differ, both the dragged marker and its partner (the instruction right after the
        /// block for an On, right before it for an Off) are marked false. If they agree, the
        /// dragged marker and its partner are marked true. The same verdict is then copied to the
        /// matching markers in the linked task. Only non-empty blocks are handled, because Last and
        /// First need at least one element.
        /// </summary>
        private static void SetErrorWithToolTip(RsInstruction draggedInstruction, RsPathProcedure procTarget, RsTask currentTask, List<RsInstruction> instructionNodes, ArcTask arcTask, int linkedTaskwithSynIds)
        {
            try
            {
                ArcInstructionNode draggedinstructionNode = NodeHelper.GetNodeFromUniqueId(((ProjectObject)draggedInstruction).UniqueId);
                bool syncMoveOnError = false;

                if (draggedinstructionNode != null)
                {
                    // An as-cast, so a dragged marker without an action node gives null, and the
                    // calls below throw into the catch.
                    NodeAction nodeAction = (draggedinstructionNode as NodeAction);
                    NodeAction nodeActionAcrossPane = null;

                    if (instructionNodes.Count > 0)
                    {
                        if (instructionNodes.Count != linkedTaskwithSynIds)
                        {
                            if (((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOn"))
                            {
                                // The partner of an On is taken as the instruction right after the
                                // last enclosed one, which is where the Off sits.
                                var indexofSyncInstrOfSourceTask = procTarget.Instructions.IndexOf(instructionNodes.Last()) + 1;
                                nodeActionAcrossPane = (NodeHelper.GetNodeFromUniqueId(((ProjectObject)procTarget.Instructions[indexofSyncInstrOfSourceTask]).UniqueId) as NodeAction);
                                if (nodeActionAcrossPane != null)
                                {
                                    SetResetSyncInstructionAttribute(false, nodeAction.RefActionInst.ActionInstruction, nodeActionAcrossPane.RefActionInst.ActionInstruction);
                                    syncMoveOnError = true;
                                }
                            }
                            else if (((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOff"))
                            {
                                var indexofSyncInstrOfSourceTask = procTarget.Instructions.IndexOf(instructionNodes.First()) - 1;
                                nodeActionAcrossPane = (NodeHelper.GetNodeFromUniqueId(((ProjectObject)procTarget.Instructions[indexofSyncInstrOfSourceTask]).UniqueId) as NodeAction);
                                if (nodeActionAcrossPane != null)
                                {
                                    SetResetSyncInstructionAttribute(false, nodeAction.RefActionInst.ActionInstruction, nodeActionAcrossPane.RefActionInst.ActionInstruction);
                                    syncMoveOnError = true;
                                }
                            }
                        }
                        else
                        {
                            nodeAction.RefActionInst.ActionInstruction.Attributes.Remove("NoSyncMoveMisMatchError");
                            nodeAction.RefActionInst.ActionInstruction.Attributes.Add("NoSyncMoveMisMatchError", true);

                            if (((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOn"))
                            {
                                var indexofSyncInstrOfSourceTask = procTarget.Instructions.IndexOf(instructionNodes.Last()) + 1;
                                nodeActionAcrossPane = (NodeHelper.GetNodeFromUniqueId(((ProjectObject)procTarget.Instructions[indexofSyncInstrOfSourceTask]).UniqueId) as NodeAction);

                                if (nodeActionAcrossPane != null)
                                {
                                    // The partner is passed for both parameters, so only the
                                    // partner is written here; the dragged marker was set to true
                                    // just above.
                                    SetResetSyncInstructionAttribute(true, nodeActionAcrossPane.RefActionInst.ActionInstruction, nodeActionAcrossPane.RefActionInst.ActionInstruction);
                                    syncMoveOnError = false;
                                }
                            }
                            else if (((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOff"))
                            {
                                var indexofSyncInstrOfSourceTask = procTarget.Instructions.IndexOf(instructionNodes.First()) - 1;
                                nodeActionAcrossPane = (NodeHelper.GetNodeFromUniqueId(((ProjectObject)procTarget.Instructions[indexofSyncInstrOfSourceTask]).UniqueId) as NodeAction);
                                if (nodeActionAcrossPane != null)
                                {
                                    SetResetSyncInstructionAttribute(true, nodeActionAcrossPane.RefActionInst.ActionInstruction, nodeActionAcrossPane.RefActionInst.ActionInstruction);
                                    syncMoveOnError = false;
                                }
                            }

                        }

                        if (nodeActionAcrossPane != null)
                        {
                            // syncMoveOnError is true only on the mismatch path, and the callee
                            // stores its negation, so the linked task's markers get the same
                            // verdict as the local ones.
                            SetResetImageAndWarningforMatchedNodes(nodeAction, nodeActionAcrossPane, arcTask, syncMoveOnError);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.Message);
            }
        }

        /// <summary>
        /// Copies each instruction's current tree-node text into the InstanceName of the matching
        /// node under the target root, looking only at the instruction children of each path.
        /// Labels in the panes then show IDs that were just renumbered. The query forms every
        /// pairing of instructions and pane nodes, so its cost grows with both counts.
        /// </summary>
        private static void UpdateMultipaneInstructionids(List<RsInstruction> rsInstructions)
        {
            try
            {
                ITreeNode taskNode = GenericTreeViewModel.TargetRootNode;

                if (taskNode != null)
                {
                    foreach (var instruction in from RsInstruction rsInstruction in rsInstructions
                                                from ITreeNode path in taskNode.ChildNodes
                                                from ITreeNode inst in path.ChildNodes
                                                where inst.GUID == new Guid(rsInstruction.UniqueId)
                                                select new
                                                {
                                                    node = NodeHelper.GetTreeNode(rsInstruction.UniqueId),
                                                    inst = inst
                                                } into a
                                                where a.node != null
                                                select new
                                                {
                                                    node = a.node,
                                                    inst = a.inst
                                                })
                    {
                        ITreeNode iNode = instruction.inst;
                        var tNode = instruction.node;
                        iNode.InstanceName = tNode.EditText;
                    }
                }
            }
            catch (Exception e)
            {
                Common.Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, e.ToString());
            }
        }

        /// <summary>
        /// Gives a single instruction ID 1 when it appears in an open task pane, then copies the
        /// updated node text into that pane's label. Nothing changes when the instruction has no
        /// pane node.
        /// </summary>
        public static void UpdateInstructionId(RsInstruction rsInstruction)
        {
            try
            {
                ITreeNode treeNode = GetNode(rsInstruction);
                {
                    int id = 1; //1 becasue even the check box is unchecked the source will contain that instruction so the callder id should be index+1                    
                    if (treeNode != null)
                    {
                        UpdateIds(rsInstruction, id);
                        TreeNodeEx node1 = NodeHelper.GetTreeNode(((ProjectObject)rsInstruction).UniqueId);
                        treeNode.InstanceName = node1.EditText;
                        id++;
                    }
                }
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.ToString());
            }
        }

        /// <summary>
        /// Sets and enables the "ID" argument and refreshes the instruction's tree node.
        /// Instructions without that argument, and null, are left unchanged.
        /// </summary>
        private static void UpdateIds(RsInstruction inst, int id)
        {
            try
            {
                if (inst != null)
                    
                    if (inst.InstructionArguments.Contains("ID"))
                    {
                        inst.InstructionArguments["ID"].Value = id.ToString();
                        inst.InstructionArguments["ID"].Enabled = true;
                        ArcInstructionNode node1 = NodeHelper.GetNodeFromUniqueId(inst.UniqueId);
                        node1.UpdateTreeNode();
                    }
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.ToString());
            }
        }
        /// <summary>
        /// For each linked task, takes its counterpart marker and collects the instructions between
        /// that marker and its partner in the same procedure. Every task gets an entry, empty when
        /// the marker or its partner cannot be found. The out parameter is the task with the
        /// strictly largest block: sizes 3, 5, 5 choose the first task with 5. If every block is
        /// empty, it is null.
        /// </summary>
        private static Dictionary<ArcTask, List<RsInstruction>> GetLinkedTaskWithMaxInstructionInBetweenSyncInstruction(
            Dictionary<ArcTask, ArcProjectObject> linkedtaskList, RsInstruction draggedInstruction, out ArcTask ArcTaskWithMaxInstruction)
        {
            Dictionary<ArcTask, List<RsInstruction>> taskandInstructionlist = new Dictionary<ArcTask, List<RsInstruction>>();
            ArcTask arcTask = null;
            int linkedtaskIndex = 0;
            int syncOnInstrIndex = 0;
            int syncOffInstrIndex = 0;

            if (((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOn"))
            {
                foreach (var eachtaskLinkInstr in linkedtaskList)
                {
                    ArcProjectObject inst = eachtaskLinkInstr.Value;
                    List<RsInstruction> instructionNodes = new List<RsInstruction>();
                    // A null counterpart still gets an empty list below, so the caller can index
                    // every task key.
                    if (inst != null)
                    {
                        RsInstruction rSInstruction = NodeHelper.GetRsInstruction(inst.ID);

                        RsPathProcedure procTarget = ((ProjectObject)rSInstruction).GetInternalParentOfType<RsPathProcedure>();
                        if (procTarget != null)
                        {
                            syncOnInstrIndex = procTarget.Instructions.IndexOf(rSInstruction);
                            if (syncOnInstrIndex >= 0)
                            {
                                // Defaulting the Off index to the On index makes the between loop
                                // empty when no Off follows.
                                syncOffInstrIndex = syncOnInstrIndex;
                                for (int i = (syncOnInstrIndex + 1); i < procTarget.Instructions.Count; i++)
                                {
                                    if (((ProjectObject)procTarget.Instructions[i]).DisplayName.Contains("SyncMoveOff"))
                                    {
                                        syncOffInstrIndex = i;
                                        break;
                                    }
                                }

                                for (int j = (syncOnInstrIndex + 1); j < syncOffInstrIndex; j++)
                                {
                                    instructionNodes.Add(procTarget.Instructions[j]);
                                }
                            }
                        }
                    }
                    taskandInstructionlist.Add(eachtaskLinkInstr.Key, instructionNodes);

                    // A strict comparison, so among equal counts the first task seen is kept.
                    if (linkedtaskIndex < instructionNodes.Count)
                    {
                        linkedtaskIndex = instructionNodes.Count;
                        arcTask = eachtaskLinkInstr.Key;
                    }
                }
            }
            else if (((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOff"))
            {
                foreach (var eachtaskLinkInstr in linkedtaskList)
                {
                    ArcProjectObject inst = eachtaskLinkInstr.Value;
                    List<RsInstruction> instructionNodes = new List<RsInstruction>();
                    if (inst != null)
                    {
                        RsInstruction rSInstruction = NodeHelper.GetRsInstruction(inst.ID);

                        RsPathProcedure procTarget = ((ProjectObject)rSInstruction).GetInternalParentOfType<RsPathProcedure>();
                        if (procTarget != null)
                        {
                            syncOffInstrIndex = procTarget.Instructions.IndexOf(rSInstruction);
                            // An Off at index 0 has nothing before it, so no block is collected.
                            if (syncOffInstrIndex > 0)
                            {
                                syncOnInstrIndex = syncOffInstrIndex;
                                for (int i = (syncOffInstrIndex); i >= 0; i--)
                                {
                                    if (((ProjectObject)procTarget.Instructions[i]).DisplayName.Contains("SyncMoveOn"))
                                    {
                                        syncOnInstrIndex = i;
                                        break;
                                    }
                                }

                                for (int j = (syncOnInstrIndex + 1); j < syncOffInstrIndex; j++)
                                {
                                    instructionNodes.Add(procTarget.Instructions[j]);
                                }
                            }
                        }
                    }
                    taskandInstructionlist.Add(eachtaskLinkInstr.Key, instructionNodes);

                    if (linkedtaskIndex < instructionNodes.Count)
                    {
                        linkedtaskIndex = instructionNodes.Count;
                        arcTask = eachtaskLinkInstr.Key;
                    }
                }
            }
            ArcTaskWithMaxInstruction = arcTask;
            return taskandInstructionlist;
        }

        /// <summary>
        /// Numbers the block 1..n by position in the list, enabling each ID and refreshing its tree
        /// node. Instructions without an ID still use up a number. An empty list does nothing.
        /// </summary>
        private static void UpdateInstructionIds(List<RsInstruction> instructionNodes)
        {
            try
            {
                if (instructionNodes.Count > 0)
                {
                    for (int i = 0; i < instructionNodes.Count; i++)
                    {
                        if (instructionNodes[i].InstructionArguments.Contains("ID"))
                        {
                            instructionNodes[i].InstructionArguments["ID"].Value = (i + 1).ToString();
                            instructionNodes[i].InstructionArguments["ID"].Enabled = true;
                            var node = NodeHelper.GetNodeFromUniqueId(instructionNodes[i].UniqueId);
                            node.UpdateTreeNode();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.ToString());
            }
        }

        /// <summary>
        /// Finds the path that holds the stroke item whose ID matches the node's GUID, then returns
        /// the task's path procedure with that path's name. The first match wins. The result is
        /// null when nothing matches or the search fails.
        /// </summary>
        public static void GetRsPathProcedure(ITreeNode targetNode, out RsPathProcedure rsProcedure)
        {
            try
            {
                foreach (var procedure in from ArcTask rsTask in ArcStation.Instance.Controllers.ToList().Find(x => x.ID.Equals(ArcStation.Instance.ActiveController.ID)).Tasks
                                          from ArcProgram program in rsTask.Programs
                                          from ArcPath path in program.PathCollection
                                          from ArcProcessSection PathElement in path.PathElements
                                          from ArcProjectObject inst in PathElement.ArcStrokeContents
                                          where targetNode.GUID == new Guid(inst.ID)
                                          select new
                                          {
                                              rsTask,
                                              path
                                          })
                {
                    rsProcedure = procedure.rsTask.FindPathProcedure(procedure.path.Name);
                    return;
                }
                rsProcedure = null;
            }
            catch (Exception e)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, e.ToString());
                rsProcedure = null;
            }
        }

        /// <summary>
        /// Clears the "ID" value and disables the argument, then refreshes the instruction's tree
        /// node; instructions without an ID are left unchanged.
        /// </summary>
        private static void ResetID(RsInstruction inst)
        {
            try
            {
                if (inst.InstructionArguments.Contains("ID"))
                {
                    inst.InstructionArguments["ID"].Value = string.Empty;
                    inst.InstructionArguments["ID"].Enabled = false;
                    ArcInstructionNode node = NodeHelper.GetNodeFromUniqueId(inst.UniqueId);
                    node.UpdateTreeNode();
                }
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.ToString());
            }
        }
       
        /// <summary>
        /// Updates the label of the first node under the target root whose GUID matches the
        /// instruction, copying the current tree-node text into its InstanceName.
        /// </summary>
        private static void ResetMMPaneInstructionId(RsInstruction rsInst)
        {
            try
            {
                ITreeNode taskNode = GenericTreeViewModel.TargetRootNode;

                if (taskNode != null)
                {
                    foreach (var instruction in from ITreeNode path in taskNode.ChildNodes
                                                from ITreeNode inst in path.ChildNodes
                                                where inst.GUID == new Guid(((ProjectObject)(rsInst)).UniqueId)
                                                select new
                                                {
                                                    node = NodeHelper.GetTreeNode(rsInst.UniqueId),
                                                    inst = inst
                                                })
                    {
                        ITreeNode iNode = instruction.inst;
                        var tNode = instruction.node;
                        iNode.InstanceName = tNode.EditText;
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.ToString());
            }
        }

        /// <summary>
        /// Returns the sibling just before the given node in the first path under the target root
        /// that holds it. For a first child, the index -1 throws, and the method logs the error and
        /// returns null.
        /// </summary>
        private static ITreeNode GetPreviousInstructionNode(ITreeNode targetnode)
        {
            ITreeNode iTreeNode = null;
            try
            {
                foreach (var instruction in from ITreeNode aNode in GenericTreeViewModel.TargetRootNode.ChildNodes
                                            where aNode.ChildNodes.Contains(targetnode)
                                            select new
                                            {
                                                path = aNode,
                                                index = aNode.ChildNodes.IndexOf(targetnode)
                                            } into a

                                            select new
                                            {
                                                path = a.path,
                                                index = a.index
                                            })
                {
                    return instruction.path.ChildNodes[instruction.index - 1];
                }
                return iTreeNode;
            }
            catch (Exception e)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, e.ToString());
                return iTreeNode;
            }
        }

        /// <summary>
        /// Returns the child at the given position in the first path under the target root that has
        /// more than index children, or null if no path is that long.
        /// </summary>
        private static ITreeNode GetNodebyIndex(int index)
        {
            ITreeNode iTreeNode = null;
            try
            {
                foreach (var aNode in GenericTreeViewModel.TargetRootNode.ChildNodes.Where(path => path.ChildNodes.Count > index))
                {
                    if (aNode != null)
                    {
                        return aNode.ChildNodes[index];
                    }
                }
                return iTreeNode;
            }
            catch (Exception e)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, e.ToString());
                return iTreeNode;
            }
        }

        /// <summary>
        /// Same lookup as GetNodebyIndex, but under the source root instead of the target root.
        /// </summary>
        private static ITreeNode GetSyncOnOrOffFromSource(int syncOffIndex)
        {
            ITreeNode iTreeNode = null;
            try
            {
                foreach (var aNode in GenericTreeViewModel.SourceRootNode.ChildNodes.Where(path => path.ChildNodes.Count > syncOffIndex))
                {
                    if (aNode != null)
                    {
                        return aNode.ChildNodes[syncOffIndex];
                    }
                }
                return iTreeNode;
            }
            catch (Exception e)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, e.ToString());
                return iTreeNode;
            }
        }

        /// <summary>
        /// Moves a marker to another procedure in the same task and rebuilds its block there. For
        /// an On, the On is moved, a copy of its Off replaces the original, and the copy is placed
        /// as many instructions after the On as the old block held, or sooner if another SyncMove
        /// is reached. Example: if the On lands at index 2 of [P, Q, On, R, S, T] with a
        /// two-instruction block, the Off goes to index 5, giving [P, Q, On, R, S, Off, T]. IDs are
        /// then copied from the old block, whose own IDs are cleared in the source.
        /// </summary>
        private static void AddRemoveSyncInstructionAndRecompute(RsInstruction draggedInstruction, RsInstruction targetInstruction, RsPathProcedure procSource,
            RsPathProcedure procTarget, bool targetIsPathOrProcSection)
        {
            List<RsInstruction> instructionNodes = new List<RsInstruction>();
            List<RsInstruction> rsNewInstructionList = new List<RsInstruction>();
            int idx = 0;
            int idx1 = 0;
            if (((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOn"))
            {
                if (CheckSyncWithinSync(draggedInstruction, procTarget, targetInstruction))
                {
                    Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Warning, ResManager.GetString("SYNC_WITHIN_SYNC_NOT_ALLOW"));
                    return;
                }
                // The block in the source is read before anything is removed, so the indices are
                // still valid.
                idx1 = procSource.Instructions.IndexOf(draggedInstruction);
                for (int i = (idx1 + 1); i < procSource.Instructions.Count; i++)
                {
                    if (procSource.Instructions[i] is RsActionInstruction &
                        ((ProjectObject)procSource.Instructions[i]).Name.Contains("SyncMoveOff"))
                    {
                        idx = i;
                        break;
                    }
                }
                for (int j = (idx1 + 1); j < idx; j++)
                {
                    instructionNodes.Add(procSource.Instructions[j]);
                }

                if (procTarget.Instructions.IndexOf(targetInstruction) >= 0)
                {
                    if (targetIsPathOrProcSection)
                    {
                        procSource.Instructions.RemoveAt(idx1);
                        procTarget.Instructions.Insert(procTarget.Instructions.IndexOf(targetInstruction), draggedInstruction);
                    }
                    else
                    {
                        procSource.Instructions.RemoveAt(idx1);
                        procTarget.Instructions.Add(draggedInstruction, targetInstruction);
                    }
                    // The On at idx1 has just been removed from before the Off, so the Off now
                    // sits at idx - 1.
                    var syncoffInstruction =
                        (RsInstruction)procSource.Instructions[idx - 1].Copy();
                    procSource.Instructions.RemoveAt(idx - 1);

                    var newIndexofSyncOn = procTarget.Instructions.IndexOf(draggedInstruction);
                    idx = newIndexofSyncOn + instructionNodes.Count + 1;

                    // If fewer instructions follow the On than the old block held, the Off copy is
                    // appended at the end instead.
                    if ((procTarget.Instructions.Count - newIndexofSyncOn) > instructionNodes.Count)
                    {
                        bool syncOff = false;
                        var count = 0;
                        for (int i = (newIndexofSyncOn + 1); i < procTarget.Instructions.Count; i++)
                        {
                            // The Off copy is inserted once the old block's count is reached or at
                            // the first SyncMove-named instruction, so the new block never
                            // swallows another marker.
                            if (instructionNodes.Count <= count || ((ProjectObject)procTarget.Instructions[i]).Name.Contains("SyncMove"))
                            {
                                procTarget.Instructions.Insert(i, syncoffInstruction);
                                idx = procTarget.Instructions.IndexOf(syncoffInstruction);
                                newIndexofSyncOn = procTarget.Instructions.IndexOf(draggedInstruction);
                                syncOff = true;
                                break;
                            }
                            count++;
                        }
                        if (syncOff == false)
                        {
                            procTarget.Instructions.Insert(idx, syncoffInstruction);
                        }

                    }
                    else
                    {
                        procTarget.Instructions.Insert(procTarget.Instructions.Count, syncoffInstruction);
                        idx = procTarget.Instructions.Count;
                    }

                    for (int j = (newIndexofSyncOn + 1); j < idx; j++)
                    {
                        rsNewInstructionList.Add(procTarget.Instructions[j]);
                    }
                    // IDs are copied into the new block before the arc-range check, and the old
                    // block's IDs are cleared only after that.
                    UpdateTargetedInstructionIds(instructionNodes, newIndexofSyncOn, idx, procTarget);
                    UpdateSyncMoveAttribute(newIndexofSyncOn, idx, procTarget);
                    foreach (RsInstruction inst in instructionNodes)
                    {
                        ResetID(inst);
                    }
                }
            }
            else if (((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOff"))
            {
                if (CheckSyncWithinSync(draggedInstruction, procTarget, targetInstruction))
                {
                    Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Warning, ResManager.GetString("SYNC_WITHIN_SYNC_NOT_ALLOW"));
                    return;
                }
                // Off case: the block is found by scanning backward to the nearest On; if there is
                // none, the start index stays 0.
                idx = procSource.Instructions.IndexOf(draggedInstruction);
                for (int i = (idx - 1); i >= 0; i--)
                {
                    if (procSource.Instructions[i] is RsActionInstruction &
                        ((ProjectObject)procSource.Instructions[i]).Name.Contains("SyncMoveOn"))
                    {
                        idx1 = i;
                        break;
                    }
                }
                for (int j = (idx1 + 1); j < idx; j++)
                {
                    instructionNodes.Add(procSource.Instructions[j]);
                }

                if (procTarget.Instructions.IndexOf(targetInstruction) >= 0)
                {
                    procSource.Instructions.RemoveAt(idx);
                    // The Off is always inserted just after the target, whatever
                    // targetIsPathOrProcSection says.
                    procTarget.Instructions.Insert(procTarget.Instructions.IndexOf(targetInstruction) + 1, draggedInstruction);
                    // Despite the variable name, this copy is of the source SyncMoveOn at idx1;
                    // that On lies before the removed Off, so its index is unchanged.
                    var syncoffInstruction =
                        (RsInstruction)procSource.Instructions[idx1].Copy();
                    procSource.Instructions.RemoveAt(idx1);

                    var newIndexofSyncOff = procTarget.Instructions.IndexOf(draggedInstruction);

                    // The On copy is aimed at as many instructions before the Off as the old block
                    // held, or placed just after a SyncMove-named instruction met on the way back.
                    idx1 = (newIndexofSyncOff - instructionNodes.Count);
                    if ((newIndexofSyncOff) > instructionNodes.Count)
                    {
                        bool syncOn = false;
                        for (int i = (newIndexofSyncOff - 1); i > idx1; i--)
                        {
                            if (((ProjectObject)procTarget.Instructions[i]).Name.Contains("SyncMove"))
                            {
                                procTarget.Instructions.Insert(i + 1, syncoffInstruction);
                                idx1 = procTarget.Instructions.IndexOf(syncoffInstruction);
                                syncOn = true;
                                break;
                            }
                        }
                        if (syncOn == false)
                        {
                            procTarget.Instructions.Insert(idx1, syncoffInstruction);
                            idx1 = procTarget.Instructions.IndexOf(syncoffInstruction);
                        }
                    }
                    else
                    {
                        // If there is no room before the Off, the On copy goes to the start of the
                        // procedure.
                        procTarget.Instructions.Insert(0, syncoffInstruction);
                        idx1 = 0;
                    }

                    // Inserting the On before the Off shifted it, so the Off's index is read again
                    // before renumbering.
                    newIndexofSyncOff = procTarget.Instructions.IndexOf(draggedInstruction);
                    UpdateTargetedInstructionIds(instructionNodes, idx1, newIndexofSyncOff, procTarget);
                    foreach (RsInstruction inst in instructionNodes)
                    {
                        ResetID(inst);
                    }
                }
            }
        }
        /// <summary>
        /// Reports whether placing a marker at the target would nest it inside another sync block.
        /// A target at index 0 or not in the list gives false. A target that is itself a marker
        /// gives true. For an On, it scans backward from the instruction before the target: the
        /// nearest On means true, the nearest Off means false. For an Off, it scans forward from
        /// the target: the nearest Off means true, the nearest On means false. Example: in [On, A,
        /// Off, B], an On onto B gives false and an On onto A gives true.
        /// </summary>
        public static bool CheckSyncWithinSync(RsInstruction syncInstruction, RsPathProcedure procTarget, RsInstruction targetInstruction)
        {
            int initialIndexofdragInstr = procTarget.Instructions.IndexOf(targetInstruction);
            bool syncWithin = false;
            if (initialIndexofdragInstr > 0)
            {
                if (((ProjectObject)targetInstruction).Name.Contains("SyncMoveOn"))
                {
                    syncWithin = true;
                    return syncWithin;
                }
                else if (((ProjectObject)targetInstruction).Name.Contains("SyncMoveOff"))
                {
                    syncWithin = true;
                    return syncWithin;
                }
                if (((ProjectObject)syncInstruction).Name.Contains("SyncMoveOn"))
                {
                    for (int i = (initialIndexofdragInstr - 1); i >= 0; i--)
                    {
                        if (((ProjectObject)procTarget.Instructions[i]).Name.Contains("SyncMoveOn"))
                        {
                            syncWithin = true;
                            return syncWithin;
                        }
                        if (((ProjectObject)procTarget.Instructions[i]).Name.Contains("SyncMoveOff"))
                        {
                            syncWithin = false;
                            return syncWithin;
                        }
                    }
                }
                else if (((ProjectObject)syncInstruction).Name.Contains("SyncMoveOff"))
                {
                    // The forward scan starts at the target itself, but a target marker has
                    // already returned true above, so only the instructions after it can decide.
                    for (int i = initialIndexofdragInstr; i < procTarget.Instructions.Count; i++)
                    {
                        if (((ProjectObject)procTarget.Instructions[i]).Name.Contains("SyncMoveOff"))
                        {
                            syncWithin = true;
                            return syncWithin;
                        }
                        if (((ProjectObject)procTarget.Instructions[i]).Name.Contains("SyncMoveOn"))
                        {
                            syncWithin = false;
                            return syncWithin;
                        }
                    }
                }
            }
            return syncWithin;
        }
        /// <summary>
        /// Copies a marker and its partner into a procedure of another task around the drop point,
        /// leaving the source unchanged. The instructions already in the target become the new
        /// block. For an On, the On copy goes at the target and the Off copy goes as many
        /// instructions later as the source block held. For an Off, the On copy goes that many
        /// instructions earlier. If the target runs out of room, the partner goes to the end or the
        /// start and a mismatch warning is logged. IDs, arc-range flags, mismatch flags and labels
        /// are updated afterwards.
        /// </summary>
        private static void ReComputeTargetedPathProcedureInstructionIds(RsInstruction draggedInstruction, RsInstruction targetInstruction, RsPathProcedure procSource, RsPathProcedure procTarget, bool targetIsPathOrProcSection)
        {
            try
            {
                List<RsInstruction> rsInstructions = new List<RsInstruction>();
                int initialIndexofdragInstr = procSource.Instructions.IndexOf(draggedInstruction);
                int idx = 0;
                int idx1 = 0;
                if (((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOn"))
                {
                    int syncOnInstIndex = initialIndexofdragInstr;
                    int syncOffInstIndex = 0;
                    if (CheckSyncWithinSync(draggedInstruction, procTarget, targetInstruction))
                    {
                        Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Warning, ResManager.GetString("SYNC_WITHIN_SYNC_NOT_ALLOW"));
                        return;
                    }
                    for (int i = (initialIndexofdragInstr + 1); i < procSource.Instructions.Count; i++)
                    {
                        if (procSource.Instructions[i] is RsActionInstruction &
                            ((ProjectObject)procSource.Instructions[i]).Name.Contains("SyncMoveOff"))
                        {
                            idx1 = i;
                            syncOffInstIndex = i;
                            break;
                        }
                    }
                    for (int j = (initialIndexofdragInstr + 1); j < idx1; j++)
                    {
                        rsInstructions.Add(procSource.Instructions[j]);
                    }
                    // An empty source block copies nothing, so a marker pair with nothing between
                    // them is not carried across.
                    if (rsInstructions.Count > 0)
                    {
                        if (targetIsPathOrProcSection)
                        {
                            procTarget.Instructions.Insert(procTarget.Instructions.IndexOf(targetInstruction), (RsInstruction)draggedInstruction.Copy());
                            // Insert put the On copy at the target's old index, so the target has
                            // moved up by one and the On is just before it.
                            idx = procTarget.Instructions.IndexOf(targetInstruction) - 1;
                        }
                        else
                        {
                            procTarget.Instructions.Add((RsInstruction)draggedInstruction.Copy(), targetInstruction);
                            idx = procTarget.Instructions.IndexOf(targetInstruction) + 1;
                        }
                        // Example: target [P, Q, R, S] with the On expected at index 2 and a
                        // two-instruction block needs Count 5 >= 5, so the Off copy goes at index
                        // 5, giving [P, Q, On, R, S, Off]. With the On at index 4, the check
                        // fails, the Off copy is appended and the mismatch warning is logged.
                        if ((procTarget.Instructions.Count) >= (idx + rsInstructions.Count + 1))
                        {
                            // The source list has only been copied from, so idx1 still points at
                            // the source Off.
                            procTarget.Instructions.Insert((idx + rsInstructions.Count + 1), (RsInstruction)procSource.Instructions[idx1].Copy());
                            idx1 = (idx + rsInstructions.Count + 1);
                        }
                        else
                        {
                            procTarget.Instructions.Insert(procTarget.Instructions.Count, (RsInstruction)procSource.Instructions[idx1].Copy());
                            idx1 = (procTarget.Instructions.Count - 1);
                            Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Warning, MessageText.SYNCED_INSTRUCTIONS_MISMATCH);
                        }
                        UpdateTargetedInstructionIds(rsInstructions, idx, idx1, procTarget);
                        UpdateSyncMoveAttribute(idx, idx1, procTarget);

                        // The source block count plus one equals the index distance from the
                        // source On to the source Off, which the callee compares with the new
                        // distance in the target.
                        UpdateSyncMoveAttributeForNoOfInstructionMisMatch(procTarget, procSource, idx, idx1, syncOnInstIndex, syncOffInstIndex, rsInstructions.Count + 1);
                        UpdateMultipaneInstructionids(procTarget.Instructions.ToList());
                    }
                }
                else if (((ProjectObject)draggedInstruction).Name.Contains("SyncMoveOff"))
                {
                    int syncOffInstIndex = 0;
                    int syncOnInstrIndex = initialIndexofdragInstr;
                    if (CheckSyncWithinSync(draggedInstruction, procTarget, targetInstruction))
                    {
                        Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Warning, ResManager.GetString("SYNC_WITHIN_SYNC_NOT_ALLOW"));
                        return;
                    }
                    for (int i = (initialIndexofdragInstr - 1); i >= 0; i--)
                    {
                        if (procSource.Instructions[i] is RsActionInstruction &
                            ((ProjectObject)procSource.Instructions[i]).Name.Contains("SyncMoveOn"))
                        {
                            idx = i;
                            // The local names are swapped in this branch, but passing them in this
                            // order later gives the callee the source On index first and the
                            // source Off index second.
                            syncOffInstIndex = i;
                            break;
                        }
                    }
                    for (int j = (idx + 1); j < initialIndexofdragInstr; j++)
                    {
                        rsInstructions.Add(procSource.Instructions[j]);
                    }

                    if (rsInstructions.Count > 0)
                    {
                        procTarget.Instructions.Add((RsInstruction)draggedInstruction.Copy(), targetInstruction);
                        // The Off copy is assumed to sit right after the target, which is where
                        // the On copy is counted back from.
                        idx1 = procTarget.Instructions.IndexOf(targetInstruction) + 1;
                        // Example: target [P, Q, R, S] with the Off copy after S at index 4 and a
                        // two-instruction block: 4 > 3, so the On copy goes to index 2, giving [P,
                        // Q, On, R, S, Off] with idx 2 and idx1 5.
                        if (idx1 > (rsInstructions.Count + 1))
                        {
                            procTarget.Instructions.Insert((idx1 - rsInstructions.Count), (RsInstruction)procSource.Instructions[idx].Copy());
                            idx = (idx1 - rsInstructions.Count);
                            idx1 = (idx1 + 1);
                        }
                        else
                        {
                            procTarget.Instructions.Insert(0, (RsInstruction)procSource.Instructions[idx].Copy());
                            idx = 0;
                            idx1 = (idx1 + 1);
                            Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Warning, ResManager.GetString("SYNCED_INSTRUCTIONS_MISMATCH"));
                        }

                        UpdateTargetedInstructionIds(rsInstructions, idx, idx1, procTarget);
                        UpdateSyncMoveAttribute(idx, idx1, procTarget);
                        UpdateSyncMoveAttributeForNoOfInstructionMisMatch(procTarget, procSource, idx, idx1, syncOffInstIndex, syncOnInstrIndex, rsInstructions.Count + 1);
                        UpdateMultipaneInstructionids(procTarget.Instructions.ToList());
                    }
                }
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.ToString());
            }
        }

        /// <summary>
        /// Compares the index distance between the new On and Off in the target with the source's
        /// distance. If they differ, both pairs are marked false in NoSyncMoveMisMatchError;
        /// otherwise both are marked true. A pair is written only when both of its instructions are
        /// actions. There is no catch here, so an index out of range goes to the caller.
        /// </summary>
        private static void UpdateSyncMoveAttributeForNoOfInstructionMisMatch(RsPathProcedure procTarget, RsPathProcedure procSource, int syncOnInstIndex, int syncOffInstIndex, int syncOnFromSource, int syncOffFromSource, int inBtwnInstructionsFromSourceCount)
        {
            RsActionInstruction instOfTargetProc = procTarget.Instructions[syncOnInstIndex] as RsActionInstruction;
            RsActionInstruction synOffInstOfTargetproc = procTarget.Instructions[syncOffInstIndex] as RsActionInstruction;
            RsActionInstruction instFromSourceProc = procSource.Instructions[syncOnFromSource] as RsActionInstruction;
            RsActionInstruction synOffInstFromSourceProc = procSource.Instructions[syncOffFromSource] as RsActionInstruction;

            if ((syncOffInstIndex - syncOnInstIndex) != inBtwnInstructionsFromSourceCount)
            {
                if (instOfTargetProc != null && synOffInstOfTargetproc != null)
                {
                    SetResetSyncInstructionAttribute(false, instOfTargetProc, synOffInstOfTargetproc);

                }

                if (instFromSourceProc != null && synOffInstFromSourceProc != null)
                {
                    SetResetSyncInstructionAttribute(false, instFromSourceProc, synOffInstFromSourceProc);
                }
            }
            else
            {
                if (instOfTargetProc != null && synOffInstOfTargetproc != null)
                {
                    SetResetSyncInstructionAttribute(true, instOfTargetProc, synOffInstOfTargetproc);

                }

                if (instFromSourceProc != null && synOffInstFromSourceProc != null)
                {
                    SetResetSyncInstructionAttribute(true, instFromSourceProc, synOffInstFromSourceProc);
                }
            }
        }

        /// <summary>
        /// Runs the arc-range check for the marker at each index. Only the Off index is
        /// range-checked, because an appended Off may give an index equal to Count.
        /// </summary>
        private static void UpdateSyncMoveAttribute(int syncOnInstIndex, int syncOffInstIndex, RsPathProcedure procTarget)
        {
            if (procTarget.Instructions[syncOnInstIndex] is RsActionInstruction)
            {
                CheckSyncInstructionWithinArcStartAndArcEndOrNot(
                    procTarget.Instructions[syncOnInstIndex] as RsActionInstruction,
                    procTarget);
            }
            if (syncOffInstIndex < procTarget.Instructions.Count)
            {
                if (procTarget.Instructions[syncOffInstIndex] is RsActionInstruction)
                {
                    CheckSyncInstructionWithinArcStartAndArcEndOrNot(
                        procTarget.Instructions[syncOffInstIndex] as RsActionInstruction,
                        procTarget);
                }
            }
        }

        /// <summary>
        /// Walks two cursors: j over the target positions after the On and before the Off, and i
        /// over the source block. A target instruction without an ID is skipped, so instructions
        /// that were only in the target get no number. A source instruction without an ID is
        /// skipped too. When both have IDs, the value and enabled state are copied. Example: source
        /// [A=3, W, B=4] against target [X, Y, Z], where Y has no ID, gives X=3 and Z=4. The walk
        /// stops when either side runs out.
        /// </summary>
        private static void UpdateTargetedInstructionIds(List<RsInstruction> instructionNodes, int syncOnInstIndex, int syncOffInstIndex, RsPathProcedure procTarget)
        {
            try
            {
                int i = 0;
                int j = syncOnInstIndex;
                // Every branch advances at least one cursor, so the loop always ends.
                while (i < instructionNodes.Count && j < (syncOffInstIndex - 1))
                {
                    //the new attached instruction to the path it self inserting any normal instruction should not get any id
                    if (!procTarget.Instructions[j + 1].InstructionArguments.Contains("ID"))
                    {
                        ++j;
                    }
                    else if (procTarget.Instructions[j + 1].InstructionArguments.Contains("ID") && instructionNodes[i].InstructionArguments.Contains("ID"))
                    {
                        procTarget.Instructions[j + 1].InstructionArguments["ID"].Value = instructionNodes[i].InstructionArguments["ID"].Value;
                        procTarget.Instructions[j + 1].InstructionArguments["ID"].Enabled = instructionNodes[i].InstructionArguments["ID"].Enabled;
                        var nNode = NodeHelper.GetNodeFromUniqueId(procTarget.Instructions[j + 1].UniqueId);
                        nNode.UpdateTreeNode();
                        ++j;
                        ++i;
                    }
                    else if (!instructionNodes[i].InstructionArguments.Contains("ID"))
                    {
                        i++;
                    }
                }
            }
            catch (Exception exception)
            {
                Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Error, exception.ToString());
            }
        }

        /// <summary>
        /// Reports whether any procedure of the target procedure's task already holds an
        /// instruction with the dragged instruction's display name. On the first hit, it logs a
        /// warning naming the task and procedure and returns true. It returns false when there is
        /// no hit or no owning task.
        /// </summary>
        private static bool CheckInstructionExist(RsPathProcedure targetProcedure, RsInstruction draggedInstr)
        {
            var checkExist = false;
            RsTask rsTask = targetProcedure.GetInternalParentOfType<RsTask>();
            if (rsTask != null)
            {
                foreach (RsPathProcedure procedure in rsTask.PathProcedures)
                {
                    foreach (RsInstruction instruction in procedure.Instructions)
                    {
                        if (((ProjectObject)draggedInstr).DisplayName.Equals(((ProjectObject)instruction).DisplayName))
                        {
                            Helper.OutputLog(DRAVEVIO.Robotics.RobotStudio.LogMessageSeverity.Warning, ((ProjectObject)draggedInstr).DisplayName + ", " + ResManager.GetString("MSG_ALREADY_EXIST") + " "
                                             + ((ProjectObject)rsTask).Name + ", " + ((ProjectObject)procedure).Name);
                            return true;
                        }
                        checkExist = false;
                    }
                }
            }
            return checkExist;
        }
    }
}
