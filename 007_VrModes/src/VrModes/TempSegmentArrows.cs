/*
 * Previews where a new target, path segment or process path would sit by drawing cyan arrows, or a
 * translucent sphere, in the station's temporary graphics. Each Show method first clears what the
 * last call drew. It then resolves the selected instruction to a move instruction; every method
 * except ShowNewPoint falls back to the prior move instruction when the selection is not one.
 * World positions come from GetGlobalTranslation, and every drawn graphic is kept in one list, so
 * Clear and Dispose can delete exactly what this instance created.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    public class TempSegmentArrows : IDisposable
    {
        /// <summary>
        /// Holds graphical data for the temporary graphics.
        /// </summary>
        private readonly List<TemporaryGraphic> _TempGraphicList =
            new List<TemporaryGraphic>();

        /// <summary><see cref="System.IDisposable.Dispose"/></summary>
        public void Dispose()
        {
            // Disposing deletes any preview graphics still shown by this instance.
            Clear();
        }

        public TempSegmentArrows() { }

        public void Clear()
        {
            // Exceptions from Delete are swallowed. If one occurs before the list is cleared, the
            // entries stay in the list and the next Clear tries to delete them again.
            try
            {
                foreach (TemporaryGraphic tg in _TempGraphicList)
                {
                    tg.Delete();
                }
                // Emptying the list after deletion keeps later Clear calls from deleting the same
                // graphics twice.
                _TempGraphicList.Clear();
            }
            catch { }
        }

        /// <summary>
        /// Draws at most one arrow, between NewPosition and the to-target position of the selected
        /// move instruction. A selection that is not a move instruction gets no graphics, with no
        /// fallback to a prior move.
        /// </summary>
        public void ShowNewPoint(RsInstruction SelectedInstruction, Vector3 NewPosition)
        {
            Clear();                                                         //Clear graphics

            // Clear has already run, so a null selection leaves nothing on screen.
            if (SelectedInstruction == null) return;

            TemporaryGraphicCollection coll = ProcessPacHelper.GetTemporaryGraphicCollection(false);

            // Both ends start at NewPosition, so the arrow has zero length unless an end is
            // replaced by a target position.
            Vector3 fromPos = NewPosition;
            Vector3 toPos = NewPosition;

            RsMoveInstruction mvInst = null;

            // The type is matched by its display name string; any other instruction leaves mvInst
            // null.
            if (SelectedInstruction.TypeDisplayName == "RsMoveInstruction")
            {
                mvInst = (RsMoveInstruction)SelectedInstruction;
            }

            if (mvInst != null)
            {
                //Arrow from current point to new point
                toPos = GetGlobalTranslation(mvInst, false);

                // Skips arrows shorter than 0.001; for example, a NewPosition 0.0005 from the
                // target draws nothing.
                if (toPos.Subtract(fromPos).Length() > 0.001)
                {
                    // The returned graphic is stored so that Clear can delete it on the next call.
                    _TempGraphicList.Add(coll.DrawArrow(fromPos, toPos, 0.016, 3, System.Drawing.Color.Cyan));
                }
            }
        }

        /// <summary>
        /// With InsertBefore, the arrows are selected move (via or to point) to NewPosition, then
        /// NewPosition to the prior move's to point. Otherwise they are NewPosition to the selected
        /// move's to point, then the next move's via or to point to NewPosition.
        /// </summary>
        public void ShowNewPathSegment(RsInstruction SelectedInstruction, Vector3 NewPosition, bool InsertBefore)
        {
            Clear();                                                         //Clear graphics

            if (SelectedInstruction == null) return;

            TemporaryGraphicCollection coll = ProcessPacHelper.GetTemporaryGraphicCollection(false);

            Vector3 fromPos = NewPosition;
            Vector3 toPos = NewPosition;

            RsMoveInstruction mvInst = null;

            if (SelectedInstruction.TypeDisplayName == "RsMoveInstruction")
            {
                mvInst = (RsMoveInstruction)SelectedInstruction;
            }
            else
            {
                // A non-move selection uses the closest earlier move instruction. If there is
                // none, mvInst stays null and nothing is drawn.
                mvInst = SelectedInstruction.GetPriorMoveInstruction();
            }

            if (mvInst != null)
            {
                if (InsertBefore)
                {
                    // Passing true returns the via target's position when the instruction has one,
                    // and the to target otherwise.
                    fromPos = GetGlobalTranslation(mvInst, true);
                }
                else
                {
                    toPos = GetGlobalTranslation(mvInst, false);
                }

                // The second arrow is only considered when the first one is longer than the
                // threshold, so a zero-length first segment suppresses both.
                if (toPos.Subtract(fromPos).Length() > 0.001)
                {
                    //Arrow from the selected point to new point
                    _TempGraphicList.Add(coll.DrawArrow(fromPos, toPos, 0.016, 3, System.Drawing.Color.Cyan));

                    //Arrow from the new point to prior or next point (one or the other depending on insert mode)
                    if (InsertBefore)
                    {
                        // If no earlier move exists, only the first arrow is drawn.
                        RsMoveInstruction priorMvInst = mvInst.GetPriorMoveInstruction();
                        if (priorMvInst != null)
                        {
                            fromPos = NewPosition;
                            toPos = GetGlobalTranslation(priorMvInst, false);
                            _TempGraphicList.Add(coll.DrawArrow(fromPos, toPos, 0.016, 3, System.Drawing.Color.Cyan));
                        }
                    }
                    else
                    {
                        RsMoveInstruction nextMvInst = mvInst.GetNextMoveInstruction();
                        if (nextMvInst != null)
                        {
                            toPos = NewPosition;
                            fromPos = GetGlobalTranslation(nextMvInst, true);
                            _TempGraphicList.Add(coll.DrawArrow(fromPos, toPos, 0.016, 3, System.Drawing.Color.Cyan));
                        }
                    }
                }
            }
        }

        //Runs on mouse move events
        public void ShowNewPathSegment(RsInstruction SelectedInstruction, Vector3 SearchStartPos, Vector3 NewPosition, bool InsertBefore)
        {
            // Same as the overload above, but SearchStartPos is placed between the selected move
            // and NewPosition. An extra arrow, drawn from NewPosition to SearchStartPos, is always
            // added once the first arrow passes the length check.
            Clear();                                                         //Clear graphics

            if (SelectedInstruction == null) return;

            TemporaryGraphicCollection coll = ProcessPacHelper.GetTemporaryGraphicCollection(false);

            // With InsertBefore, the NewPosition end stays and the other end becomes the move's
            // via or to point. Without it, the SearchStartPos end stays and the move's to point
            // replaces the other end.
            Vector3 fromPos = InsertBefore ? NewPosition : SearchStartPos;
            Vector3 toPos = InsertBefore ? NewPosition : SearchStartPos;

            RsMoveInstruction mvInst = null;

            if (SelectedInstruction.TypeDisplayName == "RsMoveInstruction")
            {
                mvInst = (RsMoveInstruction)SelectedInstruction;
            }
            else
            { 
                mvInst = SelectedInstruction.GetPriorMoveInstruction();
            }

            if (mvInst != null)
            { 
                if (InsertBefore)
                { 
                    fromPos = GetGlobalTranslation(mvInst, true);
                }
                else
                { 
                    toPos = GetGlobalTranslation(mvInst, false);
                }

                if (toPos.Subtract(fromPos).Length() > 0.001)
                { 
                    //Arrow from the selected point to new point
                    _TempGraphicList.Add(coll.DrawArrow(fromPos, toPos, 0.016, 3, System.Drawing.Color.Cyan));
                    // This arrow is drawn in both insert modes and is not itself checked against
                    // the 0.001 threshold.
                    _TempGraphicList.Add(coll.DrawArrow(NewPosition, SearchStartPos, 0.016, 3, System.Drawing.Color.Cyan));

                    //Arrow from the new point to prior or next point (one or the other depending on insert mode)
                    if (InsertBefore)
                    {
                        RsMoveInstruction priorMvInst = mvInst.GetPriorMoveInstruction();
                        if (priorMvInst != null)
                        {
                            // The prior-move arrow starts at SearchStartPos rather than
                            // NewPosition, unlike in the three-argument overload.
                            fromPos = SearchStartPos;
                            toPos = GetGlobalTranslation(priorMvInst, false);
                            _TempGraphicList.Add(coll.DrawArrow(fromPos, toPos, 0.016, 3, System.Drawing.Color.Cyan));
                        }
                    }
                    else
                    { 
                        RsMoveInstruction nextMvInst = mvInst.GetNextMoveInstruction();
                        if (nextMvInst != null)
                        {
                            toPos = NewPosition;
                            fromPos = GetGlobalTranslation(nextMvInst, true);
                            _TempGraphicList.Add(coll.DrawArrow(fromPos, toPos, 0.016, 3, System.Drawing.Color.Cyan));
                        }
                    }
                }
            }
        }


        //Runs on mouse move events
        public void ShowPathSegmentToNewProcessPath(RsInstruction SelectedInstruction, PpProcessPathSection ProcessPath)
        {
            // Connects the surrounding move instructions to a process path's start and end points.
            // When the path has no preview or generated points yet, it only marks the selected
            // move's to point with a sphere.
            Clear();                                                         //Clear graphics

            if (SelectedInstruction == null) return;

            TemporaryGraphicCollection coll = ProcessPacHelper.GetTemporaryGraphicCollection(false);

            // Start and end points are read from ProcessPoints only in preview mode or once points
            // are generated. Otherwise the else branch draws the sphere instead.
            if (ProcessPath.InPreviewMode() || ProcessPath.ProcessPointsGenerated())
            {
                //Two arrows, one from the previous movement point to process path start, one from process path end to next movement point
                RsMoveInstruction Mv1Ins = null;

                if (SelectedInstruction.TypeDisplayName == "RsMoveInstruction")
                {
                    Mv1Ins = (RsMoveInstruction)SelectedInstruction;
                }
                else
                { 
                    Mv1Ins = SelectedInstruction.GetPriorMoveInstruction();
                }

                if (Mv1Ins != null)
                {
                    //Prior move instruction, show arrow to process path start
                    Vector3 fromPos = GetGlobalTranslation(Mv1Ins, false);
                    Vector3 toPos = ProcessPath.ProcessPoints.GetProcessPathStart();

                    // The process path start is passed as the first point and the move position as
                    // the second.
                    _TempGraphicList.Add(coll.DrawArrow(toPos, fromPos, 0.016, 3, System.Drawing.Color.Cyan));

                    //See if there is another move instruction following the search start point
                    RsMoveInstruction Mv2Ins = Mv1Ins.GetNextMoveInstruction();
                    if (Mv2Ins != null)
                    {
                        //Move instruction following the search start point, show arrow from process path end point to this move instruction
                        toPos = GetGlobalTranslation(Mv2Ins, true);
                        // The next move's via or to point is passed first and the path end second,
                        // in the same order as the arrow above.
                        fromPos = ProcessPath.ProcessPoints.GetProcessPathEnd();

                        _TempGraphicList.Add(coll.DrawArrow(toPos, fromPos, 0.016, 3, System.Drawing.Color.Cyan));
                    }
                }
                else
                {
                    //See if there is another move instruction following the search start point
                    RsMoveInstruction Mv2Ins = SelectedInstruction.GetNextMoveInstruction();
                    // With no earlier move instruction, the following move is still linked to the
                    // path end so the exit segment remains visible.
                    if (Mv2Ins != null)
                    {
                        //Move instruction following the search start point, show arrow from process path end point to this move instruction
                        Vector3 fromPos = GetGlobalTranslation(Mv2Ins, true);
                        Vector3 toPos = ProcessPath.ProcessPoints.GetProcessPathEnd();

                        _TempGraphicList.Add(coll.DrawArrow(fromPos, toPos, 0.016, 3, System.Drawing.Color.Cyan));
                    }
                }
            }
            else
            {
                //Current move instruction, show point where process path will start
                RsMoveInstruction Mv1Ins = null;
                
                if (SelectedInstruction.TypeDisplayName == "RsMoveInstruction")
                {
                    Mv1Ins = (RsMoveInstruction)SelectedInstruction;
                }
                else
                {
                    Mv1Ins = SelectedInstruction.GetPriorMoveInstruction();
                }

                if (Mv1Ins != null)
                {
                    Vector3 fromPos = GetGlobalTranslation(Mv1Ins, false);

                    // A sphere of radius 0.015 in cyan with alpha 175 out of 255 (partly
                    // transparent) marks where the process path would begin.
                    _TempGraphicList.Add(coll.DrawSphere(fromPos, 0.015, System.Drawing.Color.FromArgb(175, System.Drawing.Color.Cyan)));
                }
            }
        }


        /// <summary>
        /// Returns the world translation of a move instruction. Robtarget moves use the via target
        /// when GetViaPoint is true and one exists, and the to target otherwise. Joint moves use
        /// the joint target's global matrix and ignore GetViaPoint.
        /// </summary>
        private Vector3 GetGlobalTranslation(RsMoveInstruction mvInst, bool GetViaPoint)
        {
            Matrix4 framePos = new Matrix4();

            if (mvInst.HasToRobTarget())
            {
                //Cartesian move instruction, get translation from target
                RsTarget tgt = null;
                if (GetViaPoint)
                { 
                    tgt = mvInst.GetViaTarget();
                }
                // This is also reached when GetViaPoint is false, since tgt is then still null.
                if (tgt == null) 
                {
                    tgt = mvInst.GetToTarget();
                }

                if (tgt != null)
                    framePos = tgt.Transform.GlobalMatrix;
            }
            else
            {
                //Axis move instruction, get translation from joint target
                framePos = mvInst.GetToJointTarget().GetGlobalMatrix();
            }

            // If a robtarget move had neither target, this is the translation of the
            // default-constructed Matrix4.
            return framePos.Translation;
        }
    }
}
