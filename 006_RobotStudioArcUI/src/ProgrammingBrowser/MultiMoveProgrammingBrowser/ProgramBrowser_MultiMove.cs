/*
 * Builds the tree nodes for the multi-move program browser and keeps their selection state in step
 * with the station's selection. InitializeTreeNode creates one task node for each task of the
 * active controller. Each task node gets one procedure node per path, and each procedure node gets
 * instruction nodes through CreateArcStrokeNodes, NodesWithoutProcessSection and AddInstructions.
 * RefreshProjectTreeNodes rebuilds MultiMoveBrowserViewModel.AllTaskNodes, then CreateNode moves
 * the rebuilt children onto the matching entries of SelectedTaskNodes. The selection handlers find
 * the node whose GUID matches the selected object among SelectedTaskNodes and set its IsSelected
 * flag.
 */
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser
{
    /// <summary>
    /// The class has no fields of its own. Every node list it reads or writes is static on
    /// MultiMoveBrowserViewModel, so all instances work on the same tree.
    /// </summary>
    public class ProgramBrowser
    {
        public ProgramBrowser()
        {

        }
        /// <summary>
        /// Initialize the Tree Nodes
        /// </summary>
        public ObservableCollection<ITreeNode> InitializeTreeNode(out ObservableCollection<ITreeNode> tasks)
        {
            // These are the nodes selected in the path browser. Below they only decide which of
            // the rebuilt task nodes are returned through the tasks out parameter.
            var selectedNodes = UIManager.Instance.PowerPacPathBrowser.SelectedNodes();
            ObservableCollection<ITreeNode> tasksSelected = new ObservableCollection<ITreeNode> { };
            ObservableCollection<ITreeNode> listOfTask = new ObservableCollection<ITreeNode> { };

            try
            {
                // Nodes that are not NodeTask, and tasks that are not motion tasks, are dropped
                // here.
                var motionTasksSelected =
                    from node in selectedNodes
                    let selectNode = node as NodeTask
                    where (selectNode != null)
                    where selectNode.RefTask.Task.IsMotionTask
                    select selectNode.RefTask;                

                List<ArcTask> selectedTaskNodeList = motionTasksSelected.ToList();

                //Build the task nodes for all tasks of the active controller
                var controller = ArcStation.Instance.Controllers.ToList().Find(x => x.ID.Equals(ArcStation.Instance.ActiveController.ID));

                // A new NodeTask is created for each task. The pair keeps the source task so that
                // its programs can be walked in the loop below.
                var tasknodeList = from task in controller.Tasks
                                   let taskNode = new NodeTask(task) as ITreeNode
                                   select new { RsTask = task, taskNode = taskNode };


                foreach (var item in tasknodeList)
                {
                    NodeTask tasknode = item.taskNode as NodeTask;
                    tasknode.StartExpanded = true;

                    // Flattens every path of every program of the task into one sequence, pairing
                    // each path with a new NodeProcedure in the order of programs and then of
                    // paths.
                    var programNodeList = from path in item.RsTask.Programs.Cast<ArcProgram>().SelectMany(
                                         program => program.PathCollection.Cast<ArcPath>(), (program, path) => new { program, path })
                                          let procNode = new NodeProcedure(path.path) as ITreeNode
                                          select new { path, procedureNode = procNode };

                    foreach (var nodeProcedure in programNodeList)
                    {
                        var nodeProc = nodeProcedure.procedureNode as NodeProcedure;
                        // Procedures start collapsed unless the check below finds an earlier node
                        // to copy from.
                        nodeProc.StartExpanded = false;

                        //keep the expanded state of an existing node
                        if (MultiMoveBrowserViewModel.SelectedTaskNodes != null)
                        {
                            // A node with the same UID from the previous build carries its
                            // IsExpanded state over, so a procedure left open stays open after a
                            // rebuild. This check is skipped while SelectedTaskNodes is null.
                            var nodeAccordingToUid = NodeHelper.GetNodeFromUniqueId(nodeProc.UID);
                            if (nodeAccordingToUid != null)
                            {
                                nodeProc.IsExpanded = nodeAccordingToUid.IsExpanded;
                            }
                        }
                        tasknode.AddChild(nodeProc);
                        
                        // Fills the procedure node with its instruction children after it has been
                        // attached to the task node.
                        CreateArcStrokeNodes(nodeProc);

                    }
                    listOfTask.Add(tasknode);
                }


                // Joins selected tasks to built nodes by name, so the result follows the order of
                // selectedTaskNodeList. For example, tasks selected as B then A give [B, A], even
                // if listOfTask holds [A, B].
                var finalTaskList = (from  selectedTask in selectedTaskNodeList
                                     from task in listOfTask
                                     where selectedTask.Name == task.InstanceName
                                     select  task);


                foreach (var item in finalTaskList)
                { tasksSelected.Add(item); }

                // The caller gets all task nodes as the return value and only the selected ones
                // through tasks.
                tasks = tasksSelected;
                return listOfTask;
            }
            catch (Exception e)
            {
                // After a failure, tasks is null, while the return value still holds any task
                // nodes that were added before the exception.
                Helper.OutputLog(LogMessageSeverity.Error, e.ToString());
                tasks = null;
                return listOfTask;
            }
        }

        /// <summary>
        /// Acts only when the task has an active path procedure. The task node whose InstanceName
        /// equals the task name turns bold, along with its child procedure whose GUID matches,
        /// which is also expanded. Every other task node and all of its children are set to normal
        /// weight.
        /// </summary>
        public void HighlightActiveTaskAndPathProcedure(RsTask rsTask)
        {
            if (rsTask.ActivePathProcedure != null)
            {
                foreach (var selectedTaskNode in MultiMoveBrowserViewModel.SelectedTaskNodes)
                {
                    if (selectedTaskNode.InstanceName == rsTask.Name)
                    {
                        (selectedTaskNode as NodeTask).ItemFontWeight = FontWeights.Bold;
                        foreach (var item in selectedTaskNode.ChildNodes)
                        {
                            // The UniqueId string is parsed into a Guid on each comparison, so a
                            // value that is not a GUID throws here.
                            if (item.GUID == new Guid(rsTask.ActivePathProcedure.UniqueId))
                            {
                                (item as NodeProcedure).ItemFontWeight = FontWeights.Bold;
                                (item as NodeProcedure).IsExpanded = true;
                                // Stops at the first matching child. Other children of the
                                // matching task keep whatever weight they already had.
                                break;
                            }
                        }
                    }
                    else
                    {
                        (selectedTaskNode as NodeTask).ItemFontWeight = FontWeights.Normal;
                        foreach (var item in selectedTaskNode.ChildNodes)
                        {
                            (item as NodeProcedure).ItemFontWeight = FontWeights.Normal;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the child nodes of the matching task nodes onto the selected task nodes.
        /// </summary>
        public void CreateNode()
        {
            // nodes[k] and selectedIndices[k] stay paired: the k-th match and the position in
            // SelectedTaskNodes it belongs to. With selected [A, C] and all [A, B], nodes is [A]
            // and selectedIndices is [0], so C is left untouched.
            ObservableCollection<ITreeNode> nodes = new ObservableCollection<ITreeNode>();
            List<int> selectedIndices = new List<int>();
            for (int j = 0; j < MultiMoveBrowserViewModel.SelectedTaskNodes.Count; j++)
            {
                for (int i = 0; i < MultiMoveBrowserViewModel.AllTaskNodes.Count; i++)
                {
                    if (MultiMoveBrowserViewModel.SelectedTaskNodes[j].InstanceName == MultiMoveBrowserViewModel.AllTaskNodes[i].InstanceName)
                    {
                        nodes.Add(MultiMoveBrowserViewModel.AllTaskNodes[i]);
                        selectedIndices.Add(j);
                        // Only the first node in AllTaskNodes with a matching InstanceName is
                        // used.
                        break;
                    }
                }
            }

            for (int i = 0; i < nodes.Count; i++)
            {
                ITreeNode tasknode = MultiMoveBrowserViewModel.SelectedTaskNodes[selectedIndices[i]];
                // Old children are cleared first so that the rebuilt children replace them instead
                // of being appended.
                tasknode.ChildNodes.Clear();
                for (int j = 0; j < nodes[i].ChildNodes.Count; j++)
                {
                    tasknode.AddChild(nodes[i].ChildNodes[j]);
                }
                MultiMoveBrowserViewModel.SelectedTaskNodes[selectedIndices[i]] = tasknode;
            }
        }
        /// <summary>
        /// Reinitialises the arc objects, then rebuilds AllTaskNodes, but only when it already
        /// holds nodes. The tasks out value is not used here.
        /// </summary>
        internal void RefreshProjectTreeNodes()
        {
            try
            {
                UIManager.Instance.InitArcObjects();
                if (MultiMoveBrowserViewModel.AllTaskNodes != null && MultiMoveBrowserViewModel.AllTaskNodes.Count > 0)
                {
                    MultiMoveBrowserViewModel.AllTaskNodes.Clear();
                    MultiMoveBrowserViewModel.AllTaskNodes = InitializeTreeNode(out ObservableCollection<ITreeNode> tasks);
                    // The selection handlers are detached while CreateNode replaces the children
                    // and attached again afterwards. Because of this -= then += pairing, one
                    // subscription is left even if none existed before.
                    Selection.SelectedObjects.ObjectAdded -= new SelectionEventHandler(this.SelectedObjects_ObjectAdded);
                    Selection.SelectedObjects.ObjectRemoved -= new SelectionEventHandler(this.Selection_ObjectRemoved);
                    CreateNode();
                    Selection.SelectedObjects.ObjectAdded += new SelectionEventHandler(this.SelectedObjects_ObjectAdded);
                    Selection.SelectedObjects.ObjectRemoved += new SelectionEventHandler(this.Selection_ObjectRemoved);
                }
            }
            catch(Exception ex)
            {
                // Failures are logged at Information level with only the message, not the stack
                // trace.
                Helper.OutputLog(LogMessageSeverity.Information, ex.Message);
            }
        }
        /// <summary>
        /// method to Create Arc Strokes nodes
        /// </summary>
        /// <param name="nodeProcedure"></param>
        public void CreateArcStrokeNodes(NodeProcedure nodeProcedure)
        {
            var path = nodeProcedure.RefPath;

            // Every path element becomes part of the procedure node's children.
            NodesWithoutProcessSection(path, nodeProcedure);          
        }

        /// <summary>
        /// method to Nodes Without ProcessSection
        /// </summary>
        /// <param name="path"></param>
        /// <param name="nodeProc"></param>
        private void NodesWithoutProcessSection(ArcPath path, NodeProcedure nodeProc)
        {
            // The foreach casts each element to ArcProcessSection, so an element of any other type
            // throws InvalidCastException. That exception is not caught here and reaches the catch
            // in InitializeTreeNode.
            foreach (ArcProcessSection pathElement in path.PathElements)
            {
                AddInstructions(pathElement, nodeProc);
            }
        }

        /// <summary>
        /// Method to subscribe to selection events.
        /// </summary>
        internal void SubscribeSelectionEvents()
        {
            // Each call adds another pair of handlers, so calls should be balanced with
            // UnsubscribeSelectionEvents.
            Selection.SelectedObjects.ObjectRemoved += new SelectionEventHandler(this.Selection_ObjectRemoved);
            Selection.SelectedObjects.ObjectAdded += new SelectionEventHandler(this.SelectedObjects_ObjectAdded);
        }
        
        /// <summary>
        /// Method to unsubscribe to selection events.
        /// </summary>
        internal void UnsubscribeSelectionEvents()
        {
            // A new delegate for the same method on the same instance compares equal, so these
            // lines remove the handlers added earlier.
            Selection.SelectedObjects.ObjectRemoved -= new SelectionEventHandler(this.Selection_ObjectRemoved);
            Selection.SelectedObjects.ObjectAdded -= new SelectionEventHandler(this.SelectedObjects_ObjectAdded);
            if (GenericTreeViewModel.MultiSelectedElements != null)
            {
                GenericTreeViewModel.MultiSelectedElements.Clear();
            }
        }


        /// <summary>
        /// Method to trigger when any object added to selection list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {
            // A selection that is not a ProjectObject becomes null, and GetSelectedNode then
            // returns null, so nothing is marked.
            RobotStudio.ProjectObject selectingObjects = e.SelectionObject as ProjectObject;
            var node = GetSelectedNode(selectingObjects);
            if (node != null)
            {
                node.IsSelected = true;
            }
        }

        /// <summary>
        /// To verify if move instruction or user action instruction exist as children for given path node
        /// </summary>
        /// <param name="inst"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        private bool CheckInstructionExist(RsInstruction inst, ITreeNode node)
        {
            bool exist = false;

            // Checks only the direct children of node, comparing each child's GUID with the
            // instruction's UniqueId. It returns true at the first match.
            for (int i = 0; i < node.ChildNodes.Count; ++i)
            {
                if (node.ChildNodes[i].GUID == new Guid(inst.UniqueId))
                {
                    exist = true;
                    return exist;
                }
            }
            return exist;          
        }

        /// <summary>
        /// Method to trigger when any object removed from selection list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void Selection_ObjectRemoved(object sender, SelectionEventArgs e)
        {
            RobotStudio.ProjectObject selectingObjects = e.SelectionObject as ProjectObject;
            var node = GetSelectedNode(selectingObjects);
            if (node != null)
            {
                // The node flag is cleared first, and then Remove is called on the selection for
                // the same object.
                node.IsSelected = false;
                Selection.SelectedObjects.Remove(selectingObjects);
            }
        }
        /// <summary>
        /// Method to get particular Path node, when corresponding object is selected in 3D area.
        /// </summary>
        /// <param name="selectedObject"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public RsPathProcedure GetNode(RsPathProcedure selectedObject, out ITreeNode node)
        {
            // Searches only the procedure children of the selected task nodes. On a match it
            // returns selectedObject itself together with the tree node. A null input, or no
            // match, gives null for both.
            RsPathProcedure returnNode = null;
            try
            {
                if (selectedObject != null)
                {
                    foreach (var selectedTaskNode in MultiMoveBrowserViewModel.SelectedTaskNodes)
                    {
                        foreach (var item in selectedTaskNode.ChildNodes)
                        {
                            if (item.GUID == (new Guid(((ProjectObject)selectedObject).UniqueId)))
                            {
                                node = item;
                                return selectedObject;
                            }
                        }
                    }
                }
                node = null;
                return returnNode;
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.ToString());
                node = null;
                return returnNode;
            }
        }



        /// <summary>
        /// Method to get particular Tree node, when corresponding object is selected in 3D area.
        /// </summary>
        /// <param name="selectedObject"></param>
        /// <returns></returns>
        public ITreeNode GetSelectedNode(ProjectObject selectedObject)
        {
            // Searches three levels in order: each selected task node, then its procedure
            // children, then each procedure's instruction children. The first GUID match wins, so
            // a task node is returned before any of its descendants.
            ITreeNode node = null;
            try
            {
                if (selectedObject != null)
                {
                    foreach (var selectedTaskNode in MultiMoveBrowserViewModel.SelectedTaskNodes)
                    {
                        if (selectedTaskNode.GUID == (new Guid(selectedObject.UniqueId)))
                        {
                            return selectedTaskNode;
                        }

                        foreach (var item in selectedTaskNode.ChildNodes)
                        {
                            if (item.GUID == new Guid(selectedObject.UniqueId))
                            {
                                return item;
                            }

                            // The UniqueId is parsed again for every child compared, and a string
                            // that is not a GUID throws into the catch below.
                            var instNode = from inst in item.ChildNodes
                                           where inst.GUID == new Guid(selectedObject.UniqueId)
                                           select inst;

                            foreach (var instruction in instNode)
                            {
                                if (instruction != null)
                                {
                                    return instruction;
                                }
                            }
                        }
                    }
                }
                return node;
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.ToString());
                return node;
            }
        }
        /// <summary>
        /// Add MoveInst/ActionInst as Child node 
        /// </summary>
        /// <param name="pathElement">Process section holding the instructions to be added</param>
        /// <param name="nodeProc">Procedure node receiving the child nodes</param>
        private static void AddInstructions(ArcProcessSection pathElement, object nodeProc)
        {
            // ArcL moves become collapsed NodeArcL nodes, other moves become expanded NodeMove
            // nodes, and action instructions become expanded NodeAction nodes. Any other content
            // is skipped. The nodes are added straight to ChildNodes, not through AddChild.
            try
            {
                foreach (var strokeContents in pathElement.ArcStrokeContents)
                {
                    if (strokeContents is ArcMoveInstruction)
                    {
                        ArcMoveInstruction inst = strokeContents as ArcMoveInstruction;
                        // Only the ArcL type gets its own node class. Every other move type falls
                        // through to NodeMove.
                        if (inst.Type == MoveInstructionType.ArcL)
                        {
                            NodeArcL node = new NodeArcL(inst) { StartExpanded = false };
                            (nodeProc as NodeProcedure).ChildNodes.Add(node);
                        }
                        else
                        {
                            NodeMove node = new NodeMove(inst) {  StartExpanded = true};
                            (nodeProc as NodeProcedure).ChildNodes.Add(node);
                        }
                    }
                    else if (strokeContents is ArcActionInstruction)
                    {
                        NodeAction node = new NodeAction(strokeContents as ArcActionInstruction) { StartExpanded = true };
                        (nodeProc as NodeProcedure).ChildNodes.Add(node);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends processing of this section only. The caller still goes on with
                // the next process section.
                Helper.OutputLog(LogMessageSeverity.Error, ex.ToString());
            }
        }
    }
}
