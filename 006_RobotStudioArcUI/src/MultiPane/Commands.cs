using System;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser;
using RobotStudio.API.Internal;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using System.Windows;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.PowerPacComponents;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.MultiPane
{
    public static class Commands
    {
        public static void InsertWaitSyncTaskInstruction()
        {
            /*
             * Command to insert a WaitSyncTask instruction for all the tasks in the tasklist when the command fires. The command validates the selections from programming browser
             * to only select one node per task. Logs a message if 2 or more nodes are selected in the same task and the command doesnt insert the instruction.
             * Ensures its a valid selection. It adds a single instruction per task. Clears the selection after the command is complete.
             */
            UpdateSelectedObjectsFromMultiPane();
            if (!IsValidSelectionForWaitSyncInstruction(DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects))
            {
                DRAVEVIO.Robotics.RobotStudio.Logger.AddMessage("Invalid selection. Multiple selection made under a Task.", LogMessageSeverity.Warning);
                return;
            }
            string unusedSyncId;
            if (!GetUnusedSyncId(DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.FirstOrDefault() as ProjectObject,out unusedSyncId))
            {
                DRAVEVIO.Robotics.RobotStudio.Logger.AddMessage("Unused Sync ID is not available. Please create new Sync IDs in tasks", LogMessageSeverity.Information);
                return;
            }
            foreach (ProjectObject pObj in DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects)
            {
                var task = pObj.GetInternalParentOfType<RsTask>();
                if (task == null)
                    return;
                RsInstructionTemplate instructionTemplate = ArcHelperFunctions.GetRsInstructionTemplate("WaitSyncTask");
                RsActionInstruction actionInstruction = new RsActionInstruction(task, instructionTemplate.Parent.Name, instructionTemplate.Name);
                instructionTemplate.UIVisible = true;
                RsPathProcedure procedure = pObj.GetInternalParentOfType<RsPathProcedure>();
                var priorInstruction = (pObj as RsInstruction).GetPriorInstruction();
                actionInstruction.InstructionArguments["SyncId"].Value = unusedSyncId;
                actionInstruction.InstructionArguments["TaskList"].Value = "tsAllTasks";
                if (procedure == null)
                    return;
                procedure.Instructions.Add(actionInstruction, priorInstruction ?? pObj as RsInstruction);
                DRAVEVIO.Robotics.RobotStudio.Logger.AddMessage("WaitSyncTask instruction " + actionInstruction.DisplayName + " is added in Task " + task.DisplayName, LogMessageSeverity.Information);
            }
            DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Clear();
            if (GenericTreeViewModel.MultiSelectedElements != null)
                GenericTreeViewModel.MultiSelectedElements.Clear();
        }       
        private static ITreeNode GetCurrentTaskNode(RsTask rsTask)
        {
            //Gets the current task node from MultiMoveBrowserViewModel which has the selected task node details.
            ITreeNode currentTaskNode = null;
            if (MultiMoveBrowserViewModel.SelectedTaskNodes != null)
            {
                foreach (ITreeNode i in MultiMoveBrowserViewModel.SelectedTaskNodes)
                {
                    if (i.InstanceName == rsTask.DisplayName)
                    {
                        currentTaskNode = i;
                        break;
                    }
                }
            }
            return currentTaskNode;
        }

        private static bool CheckSyncInstructionsWithinSyncInstructions(RsInstruction targetInstruction, RsPathProcedure proc)
        {
            /* Method to check whether the target instruction lies within a SyncMoveOn/Off pair.
             * Looking upwards from the target instruction in the procedure, it returns true if a SyncMoveOn
             * is met before a SyncMoveOff, and false otherwise.
             */

            bool hasSync = false;
            if (targetInstruction != null)
            {
                int lastMoveInstrIdx = proc.Instructions.IndexOf(targetInstruction);
                if (lastMoveInstrIdx > 0)
                {
                    for (int i = lastMoveInstrIdx; i >= 0; i--)
                    {
                        if (proc.Instructions[i].DisplayName.Contains("SyncMoveOn"))
                        {
                            hasSync = true;
                            return hasSync;
                        }
                        else if (proc.Instructions[i].DisplayName.Contains("SyncMoveOff"))
                        {
                            hasSync = false;
                            return hasSync;
                        }
                    }
                }
            }
            return hasSync;
        }

        private static void UpdateSelectedObjectsFromMultiPane()
        {
            /* Method to updated selected objects with the selection made in the programming browser
             */
            try
            {
                if (GenericTreeViewModel.MultiSelectedElements != null && GenericTreeViewModel.MultiSelectedElements.Count > 1)
                {
                    DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Clear();

                    foreach (DRAVEVIO.Robotics.PowerPacComponents.TreeView.ITreeNode node in GenericTreeViewModel.MultiSelectedElements)
                    {
                         MultiMoveNodeHelper.AddSelectedNode(node);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }
        }
        public static void InsertSyncInstructions()
        {

            /* Method to insert a pair of SyncMove instructions. SyncMoveOn and SyncOffinstructions will be inserted before and after selected move instructions on a per task basis.
             * if selections are made in multiple tasks simultaneously the command inserts these pair of sync move aroud the selected instruction for only the tasks where a selection is made.
             * eg - 
                Move L -> 1
                Move J -> 2
                Move L -> 3
                Move L -> 4
                Move L -> 5 -> task 2
                Move L -> 1
                Move J -> 2
                Move L -> 3
                Move L -> 4
                Move L -> 5 -> task 3
             * 
             * if 3 and 4 are selected under both tasks SyncMove instructions will be inserted before instruvtion 3 and after instruction 4. 
             * Multiple move insructions in a procedure can be selected and the command will be added around the selected move instructions. eg

                Move L -> 1
                Move J -> 2
                SyncMoveOn -> 3
                Move L -> 4
                Move L -> 5
                SyncMoveOff -> 6
                Move L -> 7
                Move L -> 8 -> task 2
                Move L -> 1
                Move J -> 2
                SyncMoveOn -> 3
                Move L -> 4
                Move L -> 5
                SyncMoveOff -> 6
                Move L -> 7
                Move L -> 8 -> task 3
             * Validations :
             * ---------------
               -> Command does not allow to insert SyncMove instructions if a pair of SyncMove instructions is not already present in between the selections eg
               Move L -> 1
                Move J -> 2
                SyncMoveOn -> 3
                Move L -> 4
                Move L -> 5
                Move L -> 6
                Move J -> 7  and this command is invoked for 4 and 5, the command will fail with a message logged because selections have an existing syncmove instructions already
               -> Command does not allow to insert if there exists a SyncMove instruction in the procedures between which we are trying to insert SyncOn/off
               eg -
                Move L -> 1
                Move J -> 2
                Move L -> 3
                Move L -> 5 -> in task 1
                Move L -> 1
                Move J -> 2
                SyncMoveOn -> 3
                Move L -> 5
                Move L -> 6
                SyncMoveOff -> 7
                Move L -> 8  -> in task 2
                If we try to insert a SyncMove instruction workflow is not allowed for this.
             * */
            UpdateSelectedObjectsFromMultiPane();
            // run validation
            if (!IsValidSelectionForSyncMoveInstructions(DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects))
            {
                DRAVEVIO.Robotics.RobotStudio.Logger.AddMessage("Invalid selection.", LogMessageSeverity.Warning);
                return;
            }
            // find the unused Sync ids in all the tasks
            List<string> syncIndexes;
            if (!GetUnusedSyncIDsForSyncInstructions(DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.FirstOrDefault() as ProjectObject, out syncIndexes))
            {
                DRAVEVIO.Robotics.RobotStudio.Logger.AddMessage("Unused Sync IDs are not available for both SyncMoveOn and SyncMoveOff. Please create new Sync IDs in tasks", LogMessageSeverity.Information);
                return;
            }
                bool sameTask = true;
                string prevTask = string.Empty;
                foreach (ProjectObject pObj in DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects)
                {
                    if (prevTask == string.Empty)
                    {
                        prevTask = (pObj.GetInternalParentOfType<RsTask>()).Name;
                    }
                    else if (!prevTask.Equals((pObj.GetInternalParentOfType<RsTask>()).Name))
                    {
                        sameTask = false;
                        break;
                    }
                }
                if (sameTask)
                {
                    RsPathProcedure proc = (DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.First() as ProjectObject).GetInternalParentOfType<RsPathProcedure>();
                    if (proc == null)
                    {
                        Logger.AddMessage("No valid procedure found", LogMessageSeverity.Information);
                        return;
                    }
                    RsTask task = (DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.First() as ProjectObject).GetInternalParentOfType<RsTask>();
                    if (CheckSyncInstructionsWithinSyncInstructions(NodeHelper.GetRsInstruction((DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.First() as RsInstruction).UniqueId), proc))
                    {
                        //If a SyncMove instruction pair exists already within selection we break out
                        Helper.OutputLog(LogMessageSeverity.Warning, ResManager.GetString("SYNC_WITHIN_SYNC_NOT_ALLOW"));
                        UIHelper.ShowAWPPMessageBox(ResManager.GetString("SYNC_WITHIN_SYNC_NOT_ALLOW"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                InsertSyncMoveOnInstruction(task, DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.FirstOrDefault() as ProjectObject, syncIndexes[0]);
                if ((DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.LastOrDefault() as ProjectObject).GetInternalParentOfType<RsPathProcedure>() != null)
                    InsertSyncMoveOffInstruction(task, DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.LastOrDefault() as ProjectObject, syncIndexes[1]);
                else
                    InsertSyncMoveOffInstruction(task, DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.FirstOrDefault() as ProjectObject, syncIndexes[1]);
                ReComputeIds(true);
                }
                else
                {
                    foreach (ProjectObject pObj in DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects)
                    {
                        var task = pObj.GetInternalParentOfType<RsTask>();
                        var proc = pObj.GetInternalParentOfType<RsPathProcedure>();

                    if (proc == null)
                    {
                        Logger.AddMessage("No valid procedure found", LogMessageSeverity.Information);
                        return;
                    }
                    if (CheckSyncInstructionsWithinSyncInstructions(NodeHelper.GetRsInstruction(((ProjectObject)(pObj as DRAVEVIO.Robotics.RobotStudio.Stations.RsInstruction)).UniqueId), proc))
                    {
                        //If a SyncMove instruction pair exists already within selection we break out
                        Helper.OutputLog(LogMessageSeverity.Warning, ResManager.GetString("SYNC_WITHIN_SYNC_NOT_ALLOW"));
                        return;
                    }
                    InsertSyncMoveOnInstruction(task, pObj, syncIndexes[0]);
                        InsertSyncMoveOffInstruction(task, pObj, syncIndexes[1]);

                        ReComputeIds(false, pObj);
                    }
                } 
            //refresh the tree post insertion
            if (MultiMoveBrowserViewModel.SelectedTaskNodes != null)
            {
                UIManager.Instance.ProgramBrowser.RefreshProjectTreeNodes();
            }
            DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Clear();
            if (GenericTreeViewModel.MultiSelectedElements != null)
                GenericTreeViewModel.MultiSelectedElements.Clear();
        }
        private static void InsertSyncMoveOnInstruction(RsTask task,ProjectObject pObj, string syncIndex)
        {
            /* Method to insert SyncMoveOn instructions 
             */
            RsPathProcedure procedure = pObj.GetInternalParentOfType<RsPathProcedure>();
            RsInstructionTemplate instructionTemplate = ArcHelperFunctions.GetRsInstructionTemplate("SyncMoveOn");
            RsActionInstruction actionInstruction = new RsActionInstruction(task, instructionTemplate.Parent.Name, instructionTemplate.Name);
            instructionTemplate.UIVisible = true;
            var currTgtInstrPosition = (pObj as RsInstruction).GetPriorInstruction();
            actionInstruction.InstructionArguments["SyncId"].Value = syncIndex;
            actionInstruction.InstructionArguments["TaskList"].Value = "tsAllTasks";
            if(currTgtInstrPosition == null)
            {
                procedure.Instructions.Insert(procedure.Instructions.IndexOf(pObj as RsInstruction), actionInstruction);
            }
            else
            {
                procedure.Instructions.Add(actionInstruction, currTgtInstrPosition ?? pObj as RsInstruction);
            }
            
            Logger.AddMessage("SyncMoveOn instruction " + actionInstruction.DisplayName + " is added in Task " + task.DisplayName, LogMessageSeverity.Information);
            MultiMoveNodeHelper.CheckSyncInstructionWithinArcStartAndArcEndOrNot(actionInstruction, procedure);
        }
        private static void InsertSyncMoveOffInstruction(RsTask task, ProjectObject pObj, string syncIndex)
        {
            // insert the SyncMoveOff instructions
            RsPathProcedure procedure = pObj.GetInternalParentOfType<RsPathProcedure>();
            RsInstructionTemplate instructionTemplate = ArcHelperFunctions.GetRsInstructionTemplate("SyncMoveOff");
            RsActionInstruction actionInstruction = new RsActionInstruction(task, instructionTemplate.Parent.Name, instructionTemplate.Name);
            instructionTemplate.UIVisible = true;
            actionInstruction.InstructionArguments["SyncId"].Value = syncIndex;
            procedure.Instructions.Add(actionInstruction, pObj as RsInstruction);

            Logger.AddMessage("SyncMoveOff instruction " + actionInstruction.DisplayName + " is added in Task " + task.DisplayName, LogMessageSeverity.Information);
            MultiMoveNodeHelper.CheckSyncInstructionWithinArcStartAndArcEndOrNot(actionInstruction, procedure);
        }
        private static void ReComputeIds(bool sameTask, ProjectObject pObj = null)
        {
            /* Method to recompute the ids
             */
            if (!sameTask)
            {
                int id = 1;
                UpdateIds(pObj as RsInstruction, id);
            }
            else
            {
                int id = 1;
                foreach (var instr in DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects)
                {
                    UpdateIds((instr as ProjectObject) as RsInstruction, id);
                    id++;
                }
            }
        }
        private static void UpdateIds(RsInstruction inst, int id)
        {
            // update ids
            if (inst != null && inst.InstructionArguments.Contains("ID"))
            {
                inst.InstructionArguments["ID"].Value = id.ToString();
                inst.InstructionArguments["ID"].Enabled = true;
                NodeHelper.GetNodeFromUniqueId(inst.UniqueId).UpdateTreeNode();
            }
        }
        private static bool IsValidSelectionForWaitSyncInstruction(ProjectSelection selection)
        {
            /* Method to validaate the selections from programming browser
             */
            List<string> listTasks = new List<string>();
            foreach (var obj in selection)
            {
                var task = (obj as ProjectObject).GetInternalParentOfType<RsTask>();
                if (listTasks.Contains(task.Name))
                    return false;
                listTasks.Add(task.Name);
            }
            return true;
        }
        private static bool IsValidSelectionForSyncMoveInstructions(ProjectSelection selection)
        {
            Dictionary<string, int> dictTaskCount = new Dictionary<string, int>();
            List<int> indexes = new List<int>();

            foreach (ProjectObject obj in selection)
            {
                var task = obj.GetInternalParentOfType<RsTask>();
                if (!dictTaskCount.ContainsKey(task.Name))
                    dictTaskCount.Add(task.Name, 1);
                else
                    dictTaskCount[task.Name]++;
                indexes.Add(obj.GetInternalParentOfType<RsPathProcedure>().GetPathInstructionIndex(obj as DRAVEVIO.Robotics.RobotStudio.Stations.RsInstruction));
            }
            if (dictTaskCount.Count == 1)
            {
                for (int i = 0; i < indexes.Count - 1; i++)
                {
                    if (indexes[i + 1] - indexes[i] != 1)
                        return false;
                }
            }
            else
            {
                return dictTaskCount.All(task => task.Value <= 1);
            }
            return true;
        }
        private static bool GetUnusedSyncId(ProjectObject pObj, out string unusedSyncId)
        {
            var task = pObj.GetInternalParentOfType<RsTask>();
            return task.GetUnusedSyncId(out unusedSyncId);
        }
        private static bool GetUnusedSyncIDsForSyncInstructions(ProjectObject pObj,out List<string> unusedSyncIds)
        {
            unusedSyncIds = new List<string>();
            var task = pObj.GetInternalParentOfType<RsTask>();
            var unusedCommonSyncIds = task.GetUnusedAndAvailableSyncIdsInAllTasks();
            if (unusedCommonSyncIds.Count >= 2)
            {
                unusedSyncIds.Add(unusedCommonSyncIds[0]);
                unusedSyncIds.Add(unusedCommonSyncIds[1]);
                return true;
            }
            return false;
        }
        public static void DeleteSelectedInstructions()
        {
            /* Method to delete the selected instructions and refresh the project browser.
             */
            UpdateSelectedObjectsFromMultiPane();
            var selections = DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects;
            if (selections.Count > 0)
            {
                foreach (object item in selections)
                {
                    RemoveSelectedInstruction(item);
                }
                UIManager.Instance.RefreshProjectBrowser();
            }
        }
        private static void RemoveSelectedInstruction(Object instr)
        {
            if (instr is RsInstruction)
            {
                RsInstruction instruction = (instr as RsInstruction);
                RsPathProcedure procedure = instruction.GetInternalParentOfType<RsPathProcedure>();
                if (procedure != null)
                {
                    if (instruction.DisplayName.Contains("SyncMoveOn") | instruction.DisplayName.Contains("SyncMoveOff"))
                        MultiMoveNodeHelper.RemoveSyncInstructionsTogether(instruction, procedure);
                    else
                        procedure.Instructions.Remove(instruction);
                    DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Remove(instruction);
                }
            }
        }
    }
}
