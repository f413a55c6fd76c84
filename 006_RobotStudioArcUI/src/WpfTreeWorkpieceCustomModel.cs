/*
 * Sets the drag-and-drop rules for the workpiece tree and carries out the move.
 * GetDropTargetFeedback and Drop apply the same test: the target must be a droppable
 * ComponentsBrowserNode, every dragged object must cast to ComponentsBrowserNode, and each must be
 * draggable. Drop then places each dragged node next to or under the target, inside a single undo
 * step. Exceptions are logged, and the result is Illegal feedback or no move.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DRAVEVIO.Robotics.RobotStudio.UI;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public class WpfTreeWorkpieceCustomModel : WpfTreeModel
    {
        /// <summary>
        /// Method to get the drag status
        /// </summary>
        /// <param name="selectedNodes">array of selected node</param>
        /// <returns>bool indicating item were dragged</returns>
        bool CanDrag(object[] selectedNodes)
        {
           bool draggedStatus = false;
            if (selectedNodes == null)
            {
                return draggedStatus;
            }
            try
            {
                // An empty array passes because All is true for no elements; a null element throws
                // inside the lambda and is caught, giving false.
                draggedStatus = selectedNodes.Cast<ComponentsBrowserNode>().All(node => node.Draggable == true);
            }
            catch
            {
                draggedStatus = false;
            }
            return draggedStatus;
        }

        /// <summary>
        /// Method to get the drop status
        /// </summary>
        /// <param name="selectedNodes">array of selected node</param>
        /// <returns>bool indicating item were dragged</returns>
        bool CanDrop(object[] selectedNodes)
        {
            bool droppedStatus = false;
            if (selectedNodes == null)
            {
                return droppedStatus;
            }
            try
            {
                droppedStatus = selectedNodes.Cast<ComponentsBrowserNode>().All(node => node.Droppable == true);
            }
            catch
            {
                droppedStatus = false;
            }
            return droppedStatus;
        }

        /// <summary>
        /// Method to check while drag and drop of the workpiecetree.
        /// </summary>
        /// <param name="selectedNodes">selectedNodes</param>
        /// <returns>bool</returns>
        bool IsAllWpfArcInstructionNode(object[] selectedNodes)
        {
            bool isAllWpfArcInstructionNode = false;
            if (selectedNodes == null)
            {
                return false;
            }
            try
            {
                // ToList forces the lazy Cast so an InvalidCastException is thrown inside this
                // try; null elements pass the cast and still count as valid here.
                List<ComponentsBrowserNode> lst = selectedNodes.Cast<ComponentsBrowserNode>().ToList();
                isAllWpfArcInstructionNode = true;
            }
            catch
            {
                isAllWpfArcInstructionNode = false;
            }
            return isAllWpfArcInstructionNode;
        }

        /// <summary>
        /// Method to get the feedback while dragging over a node
        /// </summary>
        /// <param name="target">target node</param>
        /// <param name="draggedObjects">dragged nodes</param>
        /// <param name="copy">copy</param>
        /// <returns>DropTargetFeedback</returns>
        protected override DropTargetFeedback GetDropTargetFeedback(object target, object[] draggedObjects, bool copy)
        {
            try
            {
                // Null and empty drags are rejected here because CanDrag alone would return true
                // for an empty array.
                if (draggedObjects == null)
                {
                    return DropTargetFeedback.Illegal;
                }
                else if (draggedObjects.Length == 0)
                {
                    return DropTargetFeedback.Illegal;
                }
                else if (target is ComponentsBrowserNode)
                {
                    if (IsAllWpfArcInstructionNode(draggedObjects))
                    {
                        // The copy flag does not change the result; the only allowed feedback is
                        // Move.
                        if (((ComponentsBrowserNode)target).Droppable && CanDrag(draggedObjects))
                        {
                            return DropTargetFeedback.Move;
                        }
                        else
                        {
                            return DropTargetFeedback.Illegal;
                        }
                    }
                    else
                    {
                        return DropTargetFeedback.Illegal;
                    }
                }
                else
                {
                    return DropTargetFeedback.Illegal;
                }
            }
            catch (System.Exception E)
            {
                Common.Helper.ErrorLog(E);
                return DropTargetFeedback.Illegal;
            }
        }

        /// <summary>
        /// Method to Drop
        /// </summary>
        /// <param name="target">target node</param>
        /// <param name="draggedObjects">dragged nodes</param>
        /// <param name="copy">copy</param>
        protected override void Drop(object target, object[] draggedObjects, bool copy)
        {
            try
            {
                if (target is ComponentsBrowserNode)
                {
                    if (IsAllWpfArcInstructionNode(draggedObjects))
                    {
                        ComponentsBrowserNode dro = (ComponentsBrowserNode)target;
                        if (dro.Droppable && CanDrag(draggedObjects))
                        {
                            // The undo step opens only once the drop is accepted; UndoStepEnd in
                            // the finally block runs on every path out of the try, including after
                            // a logged exception.
                            Common.PPUndo.UndoStepStart("Drag and Drop",false);
                            WpfTreeNode dropNode = (WpfTreeNode)target;
                            for (int i = 0; i < draggedObjects.ToList().Count; i++)
                            {
                                // Dragged objects that are not WpfTreeNode are skipped without
                                // stopping the loop.
                                WpfTreeNode dragNode = draggedObjects[i] as WpfTreeNode;

                                if (dragNode != null)
                                {
                                    //Remove dragged node from its parent
                                    WpfTreeNode oldParent = dropNode.Parent;
                                    // oldParent is the drop target's parent; a target without a
                                    // parent leaves the dragged node where it is.
                                    if (oldParent != null)
                                    {
                                        int insertIndex = 0;
                                        if (dragNode.Parent == dropNode.Parent)
                                        {
                                            dragNode.Remove();

                                            // Example: siblings [A, B, C] with A dropped on B;
                                            // after the removal the list is [B, C], B is at index
                                            // 0, and A is inserted at 1, giving [B, A, C].
                                            insertIndex = oldParent.Children.IndexOf(dropNode);
                                            oldParent.Children.Insert(insertIndex + 1, dragNode);
                                            // After each insert the list's DisplayOrder is set to
                                            // Sorted.
                                            oldParent.Children.DisplayOrder = DisplayOrder.Sorted;

             
                                        }
                                        else
                                        {
                                            dragNode.Remove();
                                            // For a leaf target the node becomes its next sibling;
                                            // for any other target it is appended as the target's
                                            // last child.
                                            if (dro.LeafNode)
                                            {
                                                insertIndex = oldParent.Children.IndexOf(dropNode) + 1;
                                                dropNode.Parent.Children.Insert(insertIndex, dragNode);
                                                dropNode.Parent.Children.DisplayOrder = DisplayOrder.Sorted;

                                            }
                                            else
                                            {
                                                insertIndex = dropNode.Children.Count;
                                                dropNode.Children.Insert(insertIndex, dragNode);
                                                dropNode.Children.DisplayOrder = DisplayOrder.Sorted;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return;
            }
            catch (System.Exception E)
            {
                Common.Helper.ErrorLog(E);
            }
            finally
            {
                // Pairs with UndoStepStart above so the drag's changes form one undo entry.
                Common.PPUndo.UndoStepEnd();
            }
        }
    }
}
