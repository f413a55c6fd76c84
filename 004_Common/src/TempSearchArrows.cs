/*
 * Draws a temporary preview of a search move in the station view: a blue arrow from the hit point
 * along the search direction, a frame at the search reference, and cyan arrows linking the search
 * to neighbouring move targets. Every graphic drawn is kept in _TempGraphicList, so Clear and
 * Dispose can delete them. ShowSearchVectors clears first, so each call replaces the previous
 * preview, and IsShown reports whether any graphic is still listed.
 */
using System.Collections.Generic;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using System.Drawing;
using DRAVEVIO.Robotics.Math;
using System;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    public class TempSearchArrows : IDisposable
    {
        /// <summary>
        /// Holds every graphic drawn by ShowSearchVectors; only Clear deletes them and resets the
        /// list.
        /// </summary>
        private readonly List<TemporaryGraphic>  _TempGraphicList = new List<TemporaryGraphic>();

        public TempSearchArrows()
        {}

        public void Dispose()
        {
            Clear();
        }

        public void Clear()
        {
            // Exceptions are swallowed; if a Delete throws, the remaining deletes and the list
            // reset are skipped, so those entries stay listed for the next Clear.
            try
            {
                foreach (TemporaryGraphic graphic in _TempGraphicList)
                {
                    graphic.Delete();
                }
                _TempGraphicList.Clear();
            }
            catch { }
        }

        public bool IsShown()
        {
            return _TempGraphicList.Count > 0;
        }

        public void ShowSearchVectors(Vector3 HitPoint, Vector3 NormalVector, double SearchLength, Matrix4 SearchReference, bool InsertBefore, RsInstruction SelectedInstruction)
        {
            // Clearing happens before the null check, so a null instruction still removes the
            // previous preview.
            Clear();
            if (SelectedInstruction == null) return;

            var temporaryGraphicCollection = ProcessPacHelper.GetTemporaryGraphicCollection(false);
            // The end point is HitPoint + NormalVector * SearchLength; the normal is not
            // normalised here, so its length scales the arrow.
            Vector3 EndPoint = HitPoint.Add(NormalVector.Multiply(SearchLength));
            Vector3 StartPoint = HitPoint;
            // Arrow radius is a quarter of the search length, clamped to 0.003–0.014. Example:
            // length 0.02 gives 0.005, 0.1 gives 0.014, 0.008 gives 0.003.
            double ArrowRadius = (SearchLength / 4 > 0.014 ? 0.014 : SearchLength / 4);
            if (ArrowRadius < 0.003) ArrowRadius = 0.003;

            // Start point to end Point
            _TempGraphicList.Add(temporaryGraphicCollection.DrawArrow(StartPoint, EndPoint, ArrowRadius, 3, Color.Blue));

            // Search reference
            _TempGraphicList.Add(temporaryGraphicCollection.DrawFrame(SearchReference, 0.01, 3));

            // Start point to last search instruction
            if ((SelectedInstruction != null) &&
                (SelectedInstruction.TypeDisplayName == "RsMoveInstruction"))
            {
                RsMoveInstruction moveInstr = (RsMoveInstruction)SelectedInstruction;
                Vector3 FromPoint = new Vector3();
                Vector3 ToPoint = new Vector3();
                // Inserting before links the search start to the selected target; inserting after
                // links the selected target to the search end.
                if (InsertBefore)
                {
                    FromPoint = StartPoint;
                    ToPoint = GetGlobalTranslation(moveInstr, false);
                }
                else
                {
                    FromPoint = GetGlobalTranslation(moveInstr, false);
                    ToPoint = EndPoint;
                }

                // Connector arrows shorter than 0.001 are not drawn, and in that case the
                // neighbour arrow below is skipped too.
                if (FromPoint.Subtract(ToPoint).Length() > 0.001)
                {
                    _TempGraphicList.Add(temporaryGraphicCollection.DrawArrow(ToPoint, FromPoint, ArrowRadius, 3, Color.Cyan));

                    if (InsertBefore)
                    {
                        // Inserting before also links the search end to the prior move's target;
                        // inserting after links the next move's target to the search start.
                        RsMoveInstruction prevMoveInstr = moveInstr.GetPriorMoveInstruction();
                        if (prevMoveInstr != null)
                        {
                            ToPoint = EndPoint;
                            FromPoint = GetGlobalTranslation(prevMoveInstr, false);
                            _TempGraphicList.Add(temporaryGraphicCollection.DrawArrow(ToPoint, FromPoint, ArrowRadius, 3, Color.Cyan));
                        }
                    }
                    else
                    {
                        RsMoveInstruction nextMoveInstr = moveInstr.GetNextMoveInstruction();
                        if (nextMoveInstr != null)
                        {
                            FromPoint = StartPoint;
                            ToPoint = GetGlobalTranslation(nextMoveInstr, false);
                            _TempGraphicList.Add(temporaryGraphicCollection.DrawArrow(ToPoint, FromPoint, ArrowRadius, 3, Color.Cyan));
                        }
                    }
                }
            }
        }

        private Vector3 GetGlobalTranslation(RsMoveInstruction mvInst, bool GetViaPoint)
        {
            Matrix4 mTarget = new Matrix4();
            // The via target is used only when requested and present, otherwise the to-target;
            // joint-target moves use the joint target's global matrix. A robtarget move without a
            // target gives the translation of a new Matrix4.
            if (mvInst.HasToRobTarget())
            {
                RsTarget TargetToMove = null;
                if (GetViaPoint)
                    TargetToMove = mvInst.GetViaTarget();
                if (TargetToMove == null)
                    TargetToMove = mvInst.GetToTarget();
                if (TargetToMove != null)
                    mTarget = TargetToMove!.Transform!.GlobalMatrix;
            }
            else
            {
                // Get axis values from jointTarget
                mTarget = mvInst.GetToJointTarget().GetGlobalMatrix();
            }
            return mTarget.Translation;
        }
    }
}
