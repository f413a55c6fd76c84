/*
 * Translates drag-and-drop gestures in the multi-move programming browser tree into edits of the
 * robot program. NodeHelper maps browser node unique IDs to tree nodes and to the RsInstruction
 * each node wraps. WpfTreeCustomModel overrides the WPF tree model: GetDropTargetFeedback picks
 * the drag cursor from the kind of dragged nodes and the target node, and Drop repeats those
 * checks before changing the program inside one undo step. Dropped instructions are moved through
 * MultiMoveNodeHelper or by removing them from one path procedure and inserting them into another.
 * The project browser is then refreshed and the selection updated.
 */
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Lookups from browser nodes and unique IDs to program objects. The ones wrapped in try blocks
    /// log any exception through Helper.ErrorLog and return null rather than throw.
    /// </summary>
    public static class NodeHelper
    {
        internal static RsInstruction GetRsInstruction(ArcInstructionNode arcNode)
        {
            // Unwraps the RsInstruction behind an instruction node by its concrete node type. Arc
            // and plain move nodes give their move instruction, sequence nodes their sequence
            // instruction and action nodes their action instruction. A null node or any other node
            // type falls through to a null result.
            try
            {
                if (arcNode != null)
                {
                    if (arcNode is NodeArcL)
                    {
                        return (arcNode as NodeArcL).RefMoveInst.MoveInstruction;
                    }
                    else if (arcNode is NodeSequence)
                    {
                        return (arcNode as NodeSequence).RefSequence.SequenceInstruction;
                    }
                    else if (arcNode is NodeAction)
                    {
                        return (arcNode as NodeAction).RefActionInst.ActionInstruction;
                    }
                    else if (arcNode is NodeMove)
                    {
                        return (arcNode as NodeMove).RefMoveInst.MoveInstruction;
                    }
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.RobotStudioArc.Common.Helper.ErrorLog(ex);
            }
            return default;
        }

        internal static ArcInstructionNode GetNodeFromUniqueId(string UniqueId)
        {
            try
            {
                // Delegates to ArcInstructionNode.FindArcNode. An exception from that search is
                // logged and turned into a null result.
                return ArcInstructionNode.FindArcNode(UniqueId);
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
            return default;
        }
        internal static Dictionary<ComponentsBrowserNode, bool> GetPanelNodeFromUniqueId(string uniqueId)
        {
            try
            {
                // Returns the map built by ComponentsBrowserNode.FindWorkpieceNode for this ID, or
                // null if the search throws.
                return ComponentsBrowserNode.FindWorkpieceNode(uniqueId);
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
            return default;
        }

        internal static RsInstruction GetRsInstruction(string uniqueId)
        {
            try
            {
                // Null and empty IDs return null without searching the tree. Otherwise the ID is
                // resolved to its node and then unwrapped by the node overload above, so an
                // unknown ID also yields null.
                if (uniqueId != null && !uniqueId.Equals(string.Empty))
                {
                    return GetRsInstruction(ArcInstructionNode.FindArcNode(uniqueId));
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.RobotStudioArc.Common.Helper.ErrorLog(ex);
            }
            return default;
        }
        internal static TreeNodeEx GetTreeNode(string nodeUID)
        {
            // Searches only the path browser's WPF tree, and only the nodes currently in its
            // ExpandedNodes collection. A node that is not in that collection is not found, and
            // the result is null.
            var tree = UIManager.Instance.PowerPacPathBrowser.pathTreeView.WpfTree;
            var treeModel = tree.TreeModel;

            TreeNodeEx req = treeModel.ExpandedNodes.ToList().Find(x =>
            {
                // Each expanded node's Object is cast to ArcInstructionNode. Nodes without a UID
                // never match, and a null nodeUID matches nothing.
                var uid = ((ArcInstructionNode)x.Object).UID;
                return uid != null && uid.Equals(nodeUID);
            });
            return req;
        }
        public static TreeNodeEx GetNode(RsMoveInstruction inst)
        {
            // When the instruction's unique ID has no browser node, the null-conditional passes a
            // null UID on, and GetTreeNode then returns null.
            string uid = GetNodeFromUniqueId(inst.UniqueId)?.UID;
            return GetTreeNode(uid);
        }
    }
    /// <summary>
    /// Tree model for the multi-move programming browser. The two overrides decide the drag cursor
    /// and carry out the drop, and both classify the dragged selection through
    /// MultiMoveNodeHelper.GetNodeType.
    /// </summary>
    public class WpfTreeCustomModel : WpfTreeModel
    {
        /// <summary>
        /// Function to check the dragged node
        /// </summary>
        /// <param name="selectedNodes"></param>
        /// <returns></returns>
        private bool CanDrag(object[] selectedNodes)
        {
            // A null selection is not draggable. If any element is not an ArcInstructionNode the
            // cast throws and the result is false. An empty array yields true, because All over no
            // elements is true.
            bool result = false; if (selectedNodes == null) { return result; }
            try
            {
                result = selectedNodes.Cast<ArcInstructionNode>().ToList().All(node => node.Draggable);
            }
            catch
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Function to check the dropped node
        /// </summary>
        /// <param name="selectedNodes"></param>
        /// <returns></returns>
        private bool CanDrop(object[] selectedNodes)
        {
            // Same rule as CanDrag but tested on Droppable. Drop uses it on the dragged nodes,
            // while GetDropTargetFeedback checks CanDrag instead.
            bool result = false; if (selectedNodes == null) { return result; }
            try
            {
                result = selectedNodes.Cast<ArcInstructionNode>().ToList().All(node => node.Droppable);
            }
            catch
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Function to check while dragging the Instruciton node in MultiMoveProgrammingBrowser
        /// to prevent drag and drop action in the mixed node like (Move/Sequence/Action)
        /// </summary>
        /// <param name="selectedNodes"></param>
        /// <returns>
        /// True or False
        /// </returns>
        private bool IsAllWpfArcInstructionNode(object[] selectedNodes)
        {
            // ToList forces the lazy Cast over every element, so a single element of another type
            // throws and gives false. The list is built only to run this type test.
            bool result = false; if (selectedNodes == null) { return false; }
            try
            {
                var tempList = selectedNodes.Cast<ArcInstructionNode>().ToList();
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// To get the feedback for the drag operation in MultiMoveProgrammingBrowser 
        /// WpfTreeCustomModel inherits from WpfTreeModel and this function is inherited from base class
        /// </summary>
        /// <param name="target"></param>
        /// <param name="draggedObjects"></param>
        /// <param name="copy"></param>
        /// <returns>
        /// (Copy/Move/Position adjustment/None)
        /// </returns>
        protected override DropTargetFeedback GetDropTargetFeedback(object target, object[] draggedObjects, bool copy)
        {
            DropTargetFeedback result = DropTargetFeedback.None;

            try
            {
                // A null or empty drag shows no drop feedback.
                if (draggedObjects == null || draggedObjects.Length.Equals(0))
                {
                    return result;
                }
                switch (target)
                {
                    // Program and path procedure category nodes accept only dragged path
                    // procedures, shown as Copy. Drop then changes each procedure's type to match
                    // the category.
                    case NodePartProgram _:
                    case NodePathProcedure _:
                    case NodeServiceProgram _:
                    case NodeSetupProgram _:
                        return MultiMoveNodeHelper.GetNodeType(draggedObjects) ==
                               MultiMoveNodeHelper.NodeType.PathProcedure
                            ? DropTargetFeedback.Copy
                            : DropTargetFeedback.None;
                    case ArcInstructionNode targetNode:
                        {
                            if (IsAllWpfArcInstructionNode(draggedObjects))
                            {
                                // Only the first dragged object is passed to the synchronisation
                                // check.
                                MultiMoveNodeHelper.ValidateSyncInstructionsDragAndDrop(target, draggedObjects[0]);
                                // The target must accept drops and every dragged node must be
                                // draggable. Otherwise the break below leaves the feedback at
                                // None.
                                if (targetNode.Droppable && CanDrag(draggedObjects))
                                {
                                    // Process sections may be moved only onto a process section on
                                    // the same path; see IsValidProcessSectionNode.
                                    if (MultiMoveNodeHelper.GetNodeType(draggedObjects) ==
                                        MultiMoveNodeHelper.NodeType.ProcessSection &&
                                        IsValidProcessSectionNode(draggedObjects, target))
                                    {
                                        return DropTargetFeedback.Move;
                                    }

                                    // A path procedure dropped on a procedure node shows Copy,
                                    // matching the call instruction that Drop adds for it.
                                    if (MultiMoveNodeHelper.GetNodeType(draggedObjects) ==
                                        MultiMoveNodeHelper.NodeType.PathProcedure &&
                                        target is NodeProcedure)
                                    {
                                        return DropTargetFeedback.Copy;
                                    }

                                    // Action instructions show Move on any droppable instruction
                                    // node, while Drop itself rejects path procedure and sequence
                                    // targets for them.
                                    if (MultiMoveNodeHelper.GetNodeType(draggedObjects) ==
                                        MultiMoveNodeHelper.NodeType.ActionInstruction)
                                    {
                                        return DropTargetFeedback.Move;
                                    }
                                }
                            }
                            break;
                        }
                }
                return result;
            }
            catch (Exception Ex)
            {
                // Any exception while deciding is logged, and the drag shows None.
                Helper.ErrorLog(Ex);
                return result;
            }
        }
        /// <summary>
        /// Check whether the drag and drop is valid or not?
        /// </summary>
        /// <param name="selectedNodes"></param>
        /// <param name="target"></param>
        /// <returns>
        /// True or False
        /// </returns>
        private bool IsValidProcessSectionNode(object[] selectedNodes, object target)
        {
            bool result = false; if (selectedNodes == null) { return result; }
            try
            {
                // Only a NodeProcessSection target can be valid; for any other target the result
                // stays false. Every dragged node must be a process section whose Path equals the
                // target's Path under ==. Otherwise the cast throws or All fails, and the result
                // is false.
                if (target is NodeProcessSection tgt)
                {
                    result = selectedNodes.Cast<NodeProcessSection>()
                        .ToList()
                        .All(x => x.RefProcessSection.Path == tgt.RefProcessSection.Path);
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Function to handle Drop Action based on the nodes selected dragged and dropped in the browser 
        /// </summary>
        /// <param name="target"></param>
        /// <param name="draggedObjects"></param>
        /// <param name="copy"></param>
        protected override void Drop(object target, object[] draggedObjects, bool copy)
        {
            try
            {
                // Drop re-checks the conditions used by GetDropTargetFeedback. A non-instruction
                // target or a mixed selection returns without any change.
                if (!(target is ArcInstructionNode targetNode)) { return; }
                else
                {
                    if (!IsAllWpfArcInstructionNode(draggedObjects))
                    {
                        return;
                    }
                }

                // Passed to UpdateOnDrop. It becomes true only when an action instruction is
                // dropped onto a procedure or process section node.
                bool targetIsPathOrProcSection = false;
                if (MultiMoveNodeHelper.GetNodeType(draggedObjects) ==
                    MultiMoveNodeHelper.NodeType.ProcessSection && IsValidProcessSectionNode(draggedObjects, target))
                {
                    // The anchor is the instruction of the last stroke content in the target
                    // section. If it cannot be resolved, the ArgumentNullException is caught below
                    // and logged, and nothing is moved.
                    var lastElement =
                        (target as NodeProcessSection).RefProcessSection.ArcStrokeContents.LastOrDefault()?.ID;
                    var tgtProcSection = NodeHelper.GetRsInstruction(lastElement) ??
                                         throw new ArgumentNullException(
                                             "NodeHelper.GetRsInstruction(tgtProcSection.RefProcessSection.ArcStrokeContents.LastOrDefault()?.ID)");
                    if (targetNode.Droppable && CanDrop(draggedObjects))
                    {
                        // The whole drop forms one undo step, which the finally block closes.
                        PPUndo.UndoStepStart("Drag and Drop", false);
                        for (int i = 0; i < draggedObjects.ToList().Count; i++)
                        {
                            var source = draggedObjects[i] as NodeProcessSection;
                            if (source != null)
                            {
                                // Each dragged section's stroke contents are moved in order, and
                                // the anchor advances to the instruction just moved, so the moved
                                // block keeps its order. For target contents [a, b] and a dragged
                                // section [x, y], x is placed relative to b and then y relative to
                                // x.
                                foreach (var item in source.RefProcessSection.ArcStrokeContents)
                                {
                                    // Contents whose ID resolves to no instruction are skipped and
                                    // do not advance the anchor.
                                    var instruction = NodeHelper.GetRsInstruction(item.ID);
                                    if (instruction != null)
                                    {
                                        UpdateOnDrop(tgtProcSection, instruction, false,
                                            targetIsPathOrProcSection);
                                        tgtProcSection = instruction;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (MultiMoveNodeHelper.GetNodeType(draggedObjects) ==
                         MultiMoveNodeHelper.NodeType.PathProcedure)
                {
                    if (target is NodeProcedure nodeProcedure)
                    {
                        // Each dragged procedure becomes a new RsPathCallInstruction named after
                        // it. The call is appended to the end of the target procedure's
                        // instruction list, and the dragged procedures themselves are left
                        // unchanged.
                        var proc = nodeProcedure.RefPath.Path;
                        foreach (var item in draggedObjects)
                        {
                            var inst = new RsPathCallInstruction(((NodeProcedure)item).RefPath.Name);
                            proc.Instructions.Add(inst);
                        }
                    }
                    else if (target is NodePartProgram || target is NodePathProcedure ||
                             target is NodeServiceProgram || target is NodeSetupProgram)
                    {
                        // Category nodes retype the dragged procedures: part program to Part, path
                        // procedure to ProcessPath, service program to ServicePath and setup
                        // program to SetupPath.
                        switch (target)
                        {
                            case NodePartProgram _:
                                ChangePathProcType(draggedObjects, PpPathProcedureType.Part);
                                break;
                            case NodePathProcedure _:
                                ChangePathProcType(draggedObjects, PpPathProcedureType.ProcessPath);
                                break;
                            case NodeServiceProgram _:
                                ChangePathProcType(draggedObjects, PpPathProcedureType.ServicePath);
                                break;
                            case NodeSetupProgram _:
                                ChangePathProcType(draggedObjects, PpPathProcedureType.SetupPath);
                                break;
                        }
                    }
                }
                else if (MultiMoveNodeHelper.GetNodeType(draggedObjects) ==
                         MultiMoveNodeHelper.NodeType.ActionInstruction)
                {
                    // Master to Mate Instruction Drag and Drop is not valid
                    if (target is NodePathProcedure || target is NodeSequence) return;

                    // target1 is the instruction each dragged instruction is placed relative to.
                    // It is recomputed for every dragged node, although the target stays the same.
                    var targetNode1 = (ArcInstructionNode)target;
                    RsInstruction target1 = null;
                    if (targetNode1.Droppable && CanDrop(draggedObjects))
                    {
                        PPUndo.UndoStepStart("Drag and Drop", false);
                        for (int i = 0; i < draggedObjects.ToList().Count; i++)
                        {
                            var source = draggedObjects[i] as ArcInstructionNode;
                            if (source != null)
                            {
                                var instruction = NodeHelper.GetRsInstruction(source.UID);
                                // The anchor depends on the kind of target node, found by
                                // classifying the target on its own.
                                switch (MultiMoveNodeHelper.GetNodeType(new[] { targetNode1 }))
                                {
                                    case MultiMoveNodeHelper.NodeType.PathProcedure:
                                        {
                                            // For RapidExecution Tab
                                            if (!(target is NodeProcedure targetNodeRapidExe)) return;
                                            // A procedure node in the rapid execution tab anchors
                                            // on the first stroke content of its first path
                                            // element. A procedure with no elements, or an empty
                                            // first element, ends the drop without changes.
                                            var processSection = targetNodeRapidExe.RefPath.PathElements.Count <= 0
                                                ? null
                                                : targetNodeRapidExe.RefPath.PathElements[0];
                                            if (processSection == null ||
                                                processSection.ArcStrokeContents.Count <= 0) return;
                                            target1 = NodeHelper.GetRsInstruction(processSection
                                                .ArcStrokeContents.FirstOrDefault().ID);
                                            targetIsPathOrProcSection = true;
                                            break;
                                        }
                                    case MultiMoveNodeHelper.NodeType.ProcessSection:
                                        {
                                            // For ProgrammingBrowser tab
                                            var processSection = (target as NodeProcessSection).RefProcessSection;
                                            // A process section anchors on its own first stroke
                                            // content, and an empty section ends the drop.
                                            if (processSection == null ||
                                                processSection.ArcStrokeContents.Count <= 0) return;
                                            target1 = NodeHelper.GetRsInstruction(processSection
                                                .ArcStrokeContents.FirstOrDefault().ID);
                                            targetIsPathOrProcSection = true;
                                            break;
                                        }
                                    default:
                                        // Any other target anchors on its own instruction. If it
                                        // has none, the exception is logged and the drop stops.
                                        target1 = NodeHelper.GetRsInstruction(targetNode1.UID) ??
                                                  throw new ArgumentNullException(
                                                      "NodeHelper.GetRsInstruction(targetNode.UID)");
                                        break;
                                }
                                // A node dropped onto itself is skipped by comparing unique IDs.
                                if (instruction != null && !instruction.UniqueId.Equals(target1.UniqueId))
                                    UpdateOnDrop(target1, instruction, false, targetIsPathOrProcSection);
                            }
                        }
                    }
                }
                // The browser is refreshed only when the drop ends without an exception or an
                // early return.
                UIManager.Instance.RefreshProjectBrowser();
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
            finally
            {
                // Runs on every exit from the try block, including early returns and logged
                // exceptions.
                PPUndo.UndoStepEnd();
            }
        }

        /// <summary>
        /// Change Path procedure type const1pp,...
        /// </summary>
        /// <param name="draggedObjects"></param>
        /// <param name="type"></param>
        private void ChangePathProcType(object[] draggedObjects, PpPathProcedureType type)
        {
            // Every dragged object is treated as a NodeProcedure. Drop calls this only after
            // GetNodeType has reported path procedures.
            foreach (object item in draggedObjects)
            {
                var proc = (item as NodeProcedure).RefPath.Path;
                proc.SetPathProcedureType(type);
            }
        }
        /// <summary>
        /// Update on drop
        /// </summary>
        /// <param name="targetInstruction"></param>
        /// <param name="draggedInstruction"></param>
        /// <param name="leafNode"></param>
        /// <param name="targetIsPathOrProcSection"></param>
        private static void UpdateOnDrop(RsInstruction targetInstruction, RsInstruction draggedInstruction,
            bool leafNode, bool targetIsPathOrProcSection)
        {
            // A null anchor leaves everything unchanged. Both instructions are resolved to their
            // enclosing path procedure and that procedure's task, which are handed on to the
            // multi-move helper.
            if (targetInstruction == null) return;
            var proc = ApiExtensionMethods.GetInternalParentOfType<RsPathProcedure>(targetInstruction);
            var procInstNode = ApiExtensionMethods.GetInternalParentOfType<RsPathProcedure>(draggedInstruction);
            var targetTask = ApiExtensionMethods.GetInternalParentOfType<RsTask>(proc);
            var draggedInstruction1 = ApiExtensionMethods.GetInternalParentOfType<RsTask>(procInstNode);
            // With leafNode set, the move is done here. Within one module, the instruction is
            // removed and reinserted at the anchor; across modules, CreateTargetAndInstruction
            // rebuilds it. A dragged instruction whose parent is not a path procedure, or an
            // anchor with no procedure, is left alone.
            if (leafNode)
            {
                var draggedInstructionPath = draggedInstruction.Parent as RsPathProcedure;
                if (draggedInstructionPath != null && proc != null)
                {
                    if (draggedInstructionPath.ModuleName == proc.ModuleName)
                    {
                        draggedInstructionPath.Instructions.Remove(draggedInstruction);
                        proc.Instructions.Add(draggedInstruction, targetInstruction);
                    }
                    else
                    {
                        //target is main procedure + CursorPositionProc and draggedInstruction is not a MoveInstruction
                        CreateTargetAndInstruction(draggedInstruction, proc, targetInstruction,
                            draggedInstructionPath);
                    }
                }
            }
            else
            {
                // Otherwise MultiMoveNodeHelper performs the move, using the procedures, tasks and
                // both instructions resolved above.
                MultiMoveNodeHelper.UpdatedOnDrop(targetTask, draggedInstruction1,
                    proc, procInstNode, draggedInstruction, targetInstruction, targetIsPathOrProcSection);
            }
        }
        /// <summary>
        /// To reset ID argument to empty
        /// </summary>
        /// <param name="inst"></param>
        private static void ResetID(RsInstruction inst)
        {
            // Clears the ID argument and disables it, then redraws the instruction's browser node
            // so that the tree shows the change.
            inst.InstructionArguments["ID"].Value = string.Empty;
            inst.InstructionArguments["ID"].Enabled = false;
            NodeHelper.GetNodeFromUniqueId(inst.UniqueId).UpdateTreeNode();
        }
        /// <summary>
        /// To swaped selected dragged and dropped Instructions from Main procedure to other procedure
        /// </summary>
        /// <param name="draggedInstruction"></param>
        /// <param name="proc"></param>
        /// <param name="targetInstruction"></param>
        /// <param name="currentProcedure"></param>
        private static void CreateTargetAndInstruction(RsInstruction draggedInstruction, RsPathProcedure proc,
            RsInstruction targetInstruction, RsPathProcedure currentProcedure)
        {
            // Move instructions are rebuilt through ArcMoveInstruction, and any other instruction
            // is moved unchanged.
            if (draggedInstruction is RsMoveInstruction)
            {
                var instr = draggedInstruction as RsMoveInstruction;
                var tempInstr = new ArcMoveInstruction(instr);
                var toPoint = tempInstr.ToPoint;
                var cirPoint = tempInstr.CirPoint;
                // A move with neither a to point nor a circular point is left where it is.
                if (toPoint != null || cirPoint != null)
                {
                    // For a robtarget marked Local, a new target is created for the destination
                    // procedure with the same work object. It is added to the active task's
                    // targets before the instruction is recreated.
                    if (instr.GetToRobTarget().Local)
                    {
                        var tempTarget = tempInstr.CreateRsTarget(proc, toPoint, instr.GetWorkObject());
                        if (tempTarget == null) return;
                        ArcStation.Instance.ActiveTask.Task.Targets.Add(tempTarget);
                        // A to point without a circular point gives a linear move instruction on
                        // the new target. A circular point as well gives a circular move through a
                        // second new target. Any creation step that returns null stops here,
                        // before the source procedure is changed.
                        if (toPoint != null && cirPoint == null)
                        {
                            var moveInstruction = tempInstr.CreateMoveInstruction(instr, tempTarget);
                            if (moveInstruction == null) return;
                            UpdateProcedures(draggedInstruction, proc, targetInstruction, currentProcedure,
                                moveInstruction);
                            UpdateUI(proc, moveInstruction);
                        }
                        else if (toPoint != null)
                        {
                            var cirTarget = tempInstr.CreateRsTarget(proc, cirPoint, instr.GetWorkObject());
                            if (cirTarget == null) return;
                            ArcStation.Instance.ActiveTask.Task.Targets.Add(cirTarget);

                            var circularMoveInstruction =
                                tempInstr.CreateCircularMoveInstruction(instr, cirTarget, tempTarget);
                            if (circularMoveInstruction == null) return;
                            UpdateProcedures(draggedInstruction, proc, targetInstruction, currentProcedure,
                                circularMoveInstruction);

                            UpdateUI(proc, circularMoveInstruction);
                        }
                    }
                    else
                    {
                        // A target that is not local is referenced as it is, so the original
                        // instruction is moved unchanged.
                        UpdateProcedures(draggedInstruction, proc, targetInstruction, currentProcedure);
                        UpdateUI(proc, draggedInstruction as RsMoveInstruction);
                    }
                }
            }
            else
            {
                UpdateProcedures(draggedInstruction, proc, targetInstruction, currentProcedure);
                UpdateUI(proc, draggedInstruction);
            }
        }
        /// <summary>
        /// Do the api calls to move instructions from one procedure to other procedures
        /// </summary>
        /// <param name="draggedInstruction"></param>
        /// <param name="proc"></param>
        /// <param name="targetInstruction"></param>
        /// <param name="currentProcedure"></param>
        /// <param name="moveInstruction"></param>
        private static void UpdateProcedures(RsInstruction draggedInstruction, RsPathProcedure proc,
            RsInstruction targetInstruction, RsPathProcedure currentProcedure, RsMoveInstruction moveInstruction)
        {
            // The original is removed from its procedure, and the newly built instruction is
            // inserted at the anchor, or appended when there is no anchor.
            currentProcedure.Instructions.Remove(draggedInstruction);
            if (targetInstruction != null)
                proc.Instructions.Add(moveInstruction, targetInstruction);
            else
                proc.Instructions.Add(moveInstruction);
        }
        /// <summary>
        /// Do the api calls to move instructions from one procedure to other procedures
        /// </summary>
        /// <param name="draggedInstruction"></param>
        /// <param name="proc"></param>
        /// <param name="targetInstruction"></param>
        /// <param name="currentProcedure"></param>
        private static void UpdateProcedures(RsInstruction draggedInstruction, RsPathProcedure proc,
            RsInstruction targetInstruction, RsPathProcedure currentProcedure)
        {
            // Same move without rebuilding: the instruction itself is removed and then reinserted
            // at the anchor or at the end.
            currentProcedure.Instructions.Remove(draggedInstruction);
            if (targetInstruction != null)
                proc.Instructions.Add(draggedInstruction, targetInstruction);
            else
                proc.Instructions.Add(draggedInstruction);
        }
        /// <summary>
        /// Do the UI updates (Browser/InstructionList..etc... after dropping the instruction from one procedure to other procedures
        /// </summary>
        /// <param name="proc"></param>
        /// <param name="moveInstruction"></param>
        private static void UpdateUI(RsPathProcedure proc, RsInstruction moveInstruction)
        {
            // Makes the destination procedure active, clears the selection and refreshes the
            // browser. Only then is the moved instruction selected, so the selection is set on the
            // refreshed tree.
            ArcStation.Instance.ActiveTask.Task.ActivePathProcedure = proc;
            RobotStudio.Selection.SelectedObjects.Clear();
            UIManager.Instance.RefreshProjectBrowser();
            RobotStudio.Selection.SelectedObjects.Add(moveInstruction);
        }
    }
}
