/*
 * Manages an ordered list of process points and a second list of frames, both stored relative to
 * the wire part's global matrix so they follow the part when it moves. Getters and setters convert
 * to and from world coordinates on each call. Target offsets and orientations are pushed to all
 * points together, with separate overrides for the first and last point, and via points can be
 * derived part way along a segment. UpdateReferenceFrameToObject walks the process points while
 * advancing through the frame list, probing station geometry for normals and rewriting the z hint
 * in both lists. ShowTemporaryGraphics draws the points, and ClearTemporaryGraphics or Clear
 * removes them.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public class PpProcessPoints
    {
        /// <summary>
        /// Every graphic drawn here is recorded so that ClearTemporaryGraphics can delete it later.
        /// </summary>
        private readonly List<TemporaryGraphic> _temporaryGraphics = new List<TemporaryGraphic>();

        public bool ShowDebugInformation { get; set; }
        public List<PpProcessPoint> List = new List<PpProcessPoint>();
        /// <summary>
        /// Frames in wire-part coordinates, stepped through by index in
        /// UpdateReferenceFrameToObject. There, entries 0 and Count-1 are only rewritten from their
        /// neighbours.
        /// </summary>
        private readonly List<Matrix4> _MatrixList = new List<Matrix4>();
        public double TempGraphicSize { get; set; } = 0.02;
        /// <summary>
        /// Only the two-argument constructor sets this. Every method that converts frames reads its
        /// Transform, so the parameterless constructor leaves those methods without a part.
        /// </summary>
        private Part _WirePart;
        public List<RsPointType> PointTypes { get; set; } = new List<RsPointType>();
        /// <summary>
        /// The distance window IsAtNextPoint uses to decide that a process point has reached a
        /// frame-list entry.
        /// </summary>
        private double _ConstantDistance = 0.002;

        public PpProcessPoints() { }

        /// <param name="WirePart">Stations component</param>
        public PpProcessPoints(Part WirePart, double TempGraphicSize)
        {
            _WirePart = WirePart;
            this.TempGraphicSize = TempGraphicSize;
        }
        public void Clear()
        {
            // Removes the drawings as well as both lists and the point types, so a following
            // ShowTemporaryGraphics starts from nothing.
            PointTypes.Clear();
            _MatrixList.Clear();
            ClearTemporaryGraphics();
            List.Clear();
        }

        public Vector3 GetProcessPathStart()
        {
            // With an empty frame list, the default Vector3 is returned instead of reading an
            // entry.
            Vector3 result = new Vector3();
            if (_MatrixList.Count > 0)
            {
                result = GetMatrixListFrame(0).Translation;
            }
            return result;
        }

        public Vector3 GetProcessPathEnd()
        {
            Vector3 result = new Vector3();
            if (_MatrixList.Count > 0)
            {
                result = GetMatrixListFrame(_MatrixList.Count - 1).Translation;
            }
            return result;
        }

        public int MatrixListCount => _MatrixList.Count;

        public void MatrixListAdd(Matrix4 RCS)
        {
            // Stored relative to the part, so GetMatrixListFrame later returns it moved with the
            // part's current global matrix.
            _MatrixList.Add(_WirePart.Transform.GlobalMatrix.Inverse().Multiply(RCS));
        }

        public void SetMatrixListFrame(Matrix4 RCS, int Index)
        {
            _MatrixList[Index] = _WirePart.Transform.GlobalMatrix.Inverse().Multiply(RCS);
        }

        public Matrix4 GetMatrixListFrame(int ItemIndex)
        {
            return _WirePart.Transform.GlobalMatrix.Multiply(_MatrixList[ItemIndex]);
        }

        public PpProcessPoint GetProcessPointCopyInWorld(int ItemIndex)
        {
            return List[ItemIndex].CopyInWorld(_WirePart.Transform.GlobalMatrix);
        }

        public PpProcessPoint GetProcessViaPointCopyInWorldAfter(int ItemIndex, double DistanceAfter)
        {
            // Works on a copy in wire-part coordinates and leaves the stored point untouched;
            // ItemIndex + 1 must exist.
            PpProcessPoint processViaPoint = List[ItemIndex].Copy();
            processViaPoint.InstructionType = PpInstructionType.ProcVia;
            // Via points take the target values last set by SetTargetToolPosition, not those of
            // the copied point.
            processViaPoint.TargetTranslation = ViaTargetTranslation;
            processViaPoint.TargetOrientXYS = ViaTargetOrientXYS;
            Vector3 transToEnd;
            Matrix4 matrix = List[ItemIndex + 1].ReferenceFrame;
            Vector3 translation = matrix.Translation;
            transToEnd = translation.Subtract(List[ItemIndex].ReferenceFrame.Translation);
            // The segment must exceed DistanceAfter by more than 0.01. A 0.1 segment with
            // DistanceAfter 0.02 gives a point 0.02 along it, while a 0.025 segment gives null.
            if (transToEnd.Length() > DistanceAfter + 0.01)
            {
                transToEnd.Normalize();
                matrix = processViaPoint.ReferenceFrame;
                translation = matrix.Translation;
                Vector3 vec2 = translation.Add(transToEnd.Multiply(DistanceAfter));
                // Only the origin moves; the orientation is rebuilt from the original quaternion.
                processViaPoint.ReferenceFrame = new Matrix4(vec2, processViaPoint.ReferenceFrame.Quaternion);
                return processViaPoint.CopyInWorld(_WirePart.Transform.GlobalMatrix);
            }
            return null;
        }
        public PpProcessPoint GetProcessViaPointCopyInWorldBefore(int ItemIndex, double DistanceBefore)
        {
            PpProcessPoint processViaPoint = List[ItemIndex].Copy();
            processViaPoint.InstructionType = PpInstructionType.ProcVia;
            processViaPoint.TargetTranslation = ViaTargetTranslation;
            processViaPoint.TargetOrientXYS = ViaTargetOrientXYS;
            Vector3 transToBegin;
            Matrix4 matrix = List[ItemIndex].ReferenceFrame;
            Vector3 translation = matrix.Translation;
            // ItemIndex must be at least 1. The direction runs from the previous point to this
            // one, and the via point is moved back against it by DistanceBefore under the same
            // 0.01 margin.
            transToBegin = translation.Subtract(List[ItemIndex - 1].ReferenceFrame.Translation);
            if (transToBegin.Length() > DistanceBefore + 0.01)
            {
                transToBegin.Normalize();
                matrix = processViaPoint.ReferenceFrame;
                translation = matrix.Translation;
                Vector3 vec2 = translation.Subtract(transToBegin.Multiply(DistanceBefore));
                processViaPoint.ReferenceFrame = new Matrix4(vec2, processViaPoint.ReferenceFrame.Quaternion);
                return processViaPoint.CopyInWorld(_WirePart.Transform.GlobalMatrix);
            }
            return null;
        }
        public Matrix4 GetReferenceFrame(int ItemIndex)
        {
            // An out-of-range index returns identity rather than throwing, and SetReferenceFrame
            // silently ignores one.
            if (ItemIndex >= 0 && ItemIndex < List.Count)
            {
                return List[ItemIndex].GetReferenceFrame(_WirePart.Transform.GlobalMatrix);
            }
            return Matrix4.Identity;
        }

        public void SetReferenceFrame(int ItemIndex, Matrix4 ReferenceFrame)
        {
            if (ItemIndex >= 0 && ItemIndex < List.Count)
            {
                List[ItemIndex].SetReferenceFrame(_WirePart.Transform.GlobalMatrix, ReferenceFrame);
            }
        }

        public void ClearTemporaryGraphics()
        {
            foreach (TemporaryGraphic graphic in _temporaryGraphics)
                graphic.Delete();
            _temporaryGraphics.Clear();
        }

        /// <summary>
        /// ReferenceFrame is a world frame; the point constructor converts it to wire-part
        /// coordinates.
        /// </summary>
        public void AddProcessPoint(Matrix4 ReferenceFrame, PpInstructionType InstructionType, MotionType MotionType)
        {
            List.Add(new PpProcessPoint(_WirePart.Transform.GlobalMatrix, ReferenceFrame, InstructionType, MotionType));
        }
        public void AddProcessPoint(Matrix4 ReferenceFrame, Matrix4 ReferenceFrameNext, PpInstructionType InstructionType, MotionType MotionType)
        {
            List.Add(new PpProcessPoint(_WirePart.Transform.GlobalMatrix, ReferenceFrame, ReferenceFrameNext, InstructionType, MotionType));
        }

        public void AddProcessPoint(Matrix4 ReferenceFrame, Matrix4 ReferenceFrame2, double Offset, PpInstructionType InstructionType, MotionType MotionType)
        {
            List.Add(new PpProcessPoint(_WirePart.Transform.GlobalMatrix, ReferenceFrame, ReferenceFrame2, Offset, InstructionType, MotionType));
        }
        /// <summary>
        /// Set by SetTargetToolPosition and read by the two via-point methods.
        /// </summary>
        public Vector3 ViaTargetTranslation { get; set; }
        public Vector3 ViaTargetOrientXYS { get; set; }

        public void SetTargetAngleXYS(Vector3 TargetOrientXYS, Vector3 X_VectInWorld, bool SetTargetXToX_VectInWorld)
        {
            for (int i = 0; i < List.Count; i++)
            {
                List[i].SetTargetAngleXYS(TargetOrientXYS, X_VectInWorld, SetTargetXToX_VectInWorld);
            }
        }
        public void SetStartTargetToolPosition(Vector3 TargetOffset, Vector3 TargetOrientXYS, Vector3 X_VectInWorld, bool SetTargetXToX_VectInWorld)
        {
            // The list must not be empty. SetTargetToolPosition overwrites every point, including
            // the first and last, so call this and SetEndTargetToolPosition after it.
            List[0].SetTargetOffset(TargetOffset);
            List[0].SetTargetAngleXYS(TargetOrientXYS, X_VectInWorld, SetTargetXToX_VectInWorld);
        }

        public void SetTargetToolPosition(Vector3 TargetOffset, Vector3 TargetOrientXYS, Vector3 X_VectInWorld, bool SetTargetXToX_VectInWorld)
        {
            ViaTargetTranslation = TargetOffset;
            ViaTargetOrientXYS = TargetOrientXYS;
            for (int i = 0; i < List.Count; i++)
            {
                List[i].SetTargetOffset(TargetOffset);
                List[i].SetTargetAngleXYS(TargetOrientXYS, X_VectInWorld, SetTargetXToX_VectInWorld);
            }
        }

        public void SetEndTargetToolPosition(Vector3 TargetOffset, Vector3 TargetOrientXYS, Vector3 X_VectInWorld, bool SetTargetXToX_VectInWorld)
        {
            List[List.Count - 1].SetTargetOffset(TargetOffset);
            List[List.Count - 1].SetTargetAngleXYS(TargetOrientXYS, X_VectInWorld, SetTargetXToX_VectInWorld);
        }

        public void ShowTemporaryGraphics()
        {
            // Earlier drawings are deleted first, so repeated calls do not pile up.
            ClearTemporaryGraphics();
            double GraphicRCS_Size = TempGraphicSize;
            bool ReduceGraphicSize = false;
            Color CurrentColor = Color.Cyan;

            TemporaryGraphicCollection Graphics = ProcessPacHelper.GetTemporaryGraphicCollection(false);
            for (int i = 0; i < List.Count; i++)
            {
                Matrix4 ReferenceFrame = GetReferenceFrame(i);
                // The first point gets an extra red arrow along its x axis ending at its origin,
                // and a half-size circle. Later points default to size 0.3 and yellow.
                if (i == 0)
                {
                    GraphicRCS_Size = TempGraphicSize * .50;
                    ReduceGraphicSize = false;
                    Vector3 endPos = ReferenceFrame.Translation.Add(new Vector3(ReferenceFrame.x).Multiply(TempGraphicSize));
                    _temporaryGraphics.Add(Graphics.DrawArrow(endPos, ReferenceFrame.Translation, TempGraphicSize * .2, 2,
                                                             GetIndicatorColor(Color.Red)));
                }
                else
                {
                    GraphicRCS_Size = TempGraphicSize * .30;
                    CurrentColor = Color.Yellow;
                }

                // ReduceGraphicSize is not reset between later points, so a run of Joint points
                // alternates colour. The first is drawn maroon, the next takes the else branch and
                // stays yellow, and the third is maroon again.
                if (List[i].MotionType == MotionType.Joint && ReduceGraphicSize == false)
                {
                    GraphicRCS_Size = TempGraphicSize * .30;
                    ReduceGraphicSize = true;
                    CurrentColor = Color.Maroon;
                }
                else
                {
                    ReduceGraphicSize = false;
                }

                // A ProcEnd point overrides both size (0.4) and colour (yellow), whatever was
                // chosen before.
                if (List[i].InstructionType == PpInstructionType.ProcEnd)
                {
                    GraphicRCS_Size = TempGraphicSize * .4;
                    CurrentColor = Color.Yellow;
                }
                // A point whose drawing throws is skipped, and the loop carries on with the next
                // point.
                try
                {
                    // The circle's frame takes the point's z as x and its x as z hint; each point
                    // also gets a blue arrow along its z.
                    Matrix4 matrix = Matrix4.FromTwoPointXZ(
                                               ReferenceFrame.Translation,
                                               ReferenceFrame.Translation.Add(new Vector3(ReferenceFrame.z)),
                                               ReferenceFrame.Translation.Add(new Vector3(ReferenceFrame.x)));
                    _temporaryGraphics.Add(Graphics.DrawSurfaceCircle(matrix, GraphicRCS_Size, GetIndicatorColor(CurrentColor)));
                    Vector3 endPos = ReferenceFrame.Translation.Add(new Vector3(ReferenceFrame.z).Multiply(TempGraphicSize));
                    _temporaryGraphics.Add(Graphics.DrawArrow(endPos, ReferenceFrame.Translation, TempGraphicSize * .2, 2,
                                                             GetIndicatorColor(Color.Blue)));
                }
                catch
                {
                }
            }
        }
        private static Color GetIndicatorColor(Color Color)
        {
            // Alpha 175 keeps the colour but makes it partly transparent.
            Color = Color.FromArgb(175, Color);
            return Color;
        }

        private bool IsAtNextPoint(Matrix4 NextPoint, Matrix4 TestPoint, double ConstantDistance)
        {
            bool Result = false;

            // TestPoint is expressed in NextPoint's frame. Its x translation is then the distance
            // ahead of or behind NextPoint along that point's x axis, and the x component of its x
            // axis measures how closely the two x directions agree.
            var toTest = NextPoint.Inverse().Multiply(TestPoint);
            // A point ahead within the window needs agreement above 0.2, and one behind within 1.5
            // times the window needs above 0.75. With a window of 0.002, x 0.001 with agreement
            // 0.5 passes, x -0.0025 needs agreement above 0.75, and x -0.004 fails.
            if (toTest.Translation.x >= 0 && toTest.Translation.x < ConstantDistance)
            {
                if (new Vector3(toTest.x).x > 0.2)
                {
                    Result = true;
                }
            }
            else
            {
                if (toTest.Translation.x < 0 && System.Math.Abs(toTest.Translation.x) <= ConstantDistance * 1.5)
                {
                    if (new Vector3(toTest.x).x > 0.75)
                    {
                        Result = true;
                    }
                }
            }
            return Result;
        }

        /// <param name="ProcessSide"></param>
        public void UpdateReferenceFrameToObject(
                    Vector3 BasePlateNormal,
                    bool SetAll_RCS_Z_To_Center,
                    List<string> ExcluedPartList,
                    double ProcessSide,
                    double SearchLocationSearchFrame_Y,
                    double SeamOpening)
        {
            // The station owning the wire part supplies the geometry the normal probes search.
            Station Station = _WirePart.GetInternalParentOfType<Station>();
            Color ErrorTempGraphicColor = Color.Cyan;
            int itemCount = 0;
            // We need to remember the RCS for scanning direction across indexed occurrences
            Vector3 Y_Axis_Normal = BasePlateNormal;
            Vector3 PrevY_Dir_Normal = BasePlateNormal;
            Part WirePart = new Part();
            // Seed passed to the probes, replaced by the distance from each successful probe in
            // the frame-list loop.
            double PrevMinDistanceToTarget = 0.010;
            // Starts at 0, so the first advance moves to entry 1 and entry 0 is never probed
            // itself.
            int indexFixedDistList = 0;
            TemporaryGraphicCollection Graphics = ProcessPacHelper.GetTemporaryGraphicCollection(false);

            for (int i = 0; i < List.Count; i++)
            {
                Matrix4 NominalStartMatrix = GetReferenceFrame(i), CleanedPoint = NominalStartMatrix;
                double minDistanceToTarget = 0.0;
                Vector3 SurfaceLocation = new Vector3();
                bool NextPointFound = false;

                // Before advancing, the current entry is tested again, so several process points
                // can match the same frame-list entry.
                if (indexFixedDistList >= 1)
                {
                    NextPointFound = IsAtNextPoint(GetMatrixListFrame(indexFixedDistList), NominalStartMatrix, _ConstantDistance);
                }
                // Advances at most to Count - 2, probing each entry passed on the way; with 5
                // entries it visits 1, 2 and 3. With fewer than 3 entries it never runs, and the
                // first and last points keep BasePlateNormal.
                while (!NextPointFound && indexFixedDistList < _MatrixList.Count - 2)
                {
                    indexFixedDistList++;
                    Matrix4 NominalEndMatrix = GetMatrixListFrame(indexFixedDistList);

                    NextPointFound = IsAtNextPoint(NominalEndMatrix, NominalStartMatrix, _ConstantDistance);

                    Vector3 CopiedEndMatrix = new Vector3(NominalEndMatrix.x);
                    Color ColorGraphicStartPoint = NextPointFound ? Color.DarkBlue : Color.Yellow;
                    // Each visited entry is probed on ProcessSide, whether or not it matched. Only
                    // a successful probe updates the previous normal and distance.
                    if (MathHelper.GetUpdatedNormalVector(Station, ExcluedPartList, NominalEndMatrix.Translation, PrevY_Dir_Normal, CopiedEndMatrix, ProcessSide,
                                                           out SurfaceLocation, out Y_Axis_Normal, SearchLocationSearchFrame_Y, ref WirePart, out minDistanceToTarget, PrevMinDistanceToTarget,
                                                            0, ColorGraphicStartPoint))
                    {
                        PrevMinDistanceToTarget = minDistanceToTarget;
                        PrevY_Dir_Normal = Y_Axis_Normal;

                        if (SetAll_RCS_Z_To_Center)
                        {
                            Vector3 Y_Dir_Opposite_Normal = new Vector3(0, 0, 0);
                            double minDistanceToOppositeTarget = 0.0;
                            Part PartTriggeringCollision = new Part();
                            // The opposite side is probed with -ProcessSide and SeamOpening, and
                            // the two normals are summed and normalized so the z hint lies between
                            // them. A failed opposite probe keeps the one-sided normal.
                            if (MathHelper.GetUpdatedNormalVector(Station, ExcluedPartList, NominalEndMatrix.Translation, PrevY_Dir_Normal, CopiedEndMatrix, -ProcessSide,
                                                                  out SurfaceLocation, out Y_Dir_Opposite_Normal, SearchLocationSearchFrame_Y, ref PartTriggeringCollision, out minDistanceToOppositeTarget, PrevMinDistanceToTarget,
                                                                  SeamOpening, Color.Green))
                            {
                                Y_Axis_Normal = Y_Axis_Normal.Add(Y_Dir_Opposite_Normal);
                                Y_Axis_Normal = Y_Axis_Normal.Normalized();
                            }
                        }
                        // The entry keeps its origin and x axis, and the found normal becomes its
                        // z hint.
                        SetMatrixListFrame(
                            Matrix4.FromTwoPointXZ(
                                NominalEndMatrix.Translation,
                                NominalEndMatrix.Translation.Add(new Vector3(NominalEndMatrix.x)),
                                NominalEndMatrix.Translation.Add(Y_Axis_Normal)), indexFixedDistList);
                        SurfaceLocation = NominalEndMatrix.Translation.Add(new Vector3(GetMatrixListFrame(indexFixedDistList).z).Multiply(TempGraphicSize * .75));
                        if (ShowDebugInformation)
                            _temporaryGraphics.Add(Graphics.DrawArrow(SurfaceLocation, NominalEndMatrix.Translation, .001, 1,
                                                                 GetIndicatorColor(Color.Blue)));
                        // The end entries are never visited, so entry 1 passes its normal to entry
                        // 0 and entry Count-2 passes its normal to entry Count-1.
                        if (indexFixedDistList == 1 || indexFixedDistList == _MatrixList.Count - 2)
                        {
                            int IndexItem = indexFixedDistList == 1 ? 0 : _MatrixList.Count - 1;
                            Matrix4 item = GetMatrixListFrame(IndexItem);
                            SetMatrixListFrame(
                                Matrix4.FromTwoPointXZ(
                                    item.Translation,
                                    item.Translation.Add(new Vector3(item.x)),
                                    item.Translation.Add(Y_Axis_Normal)), IndexItem);
                        }
                    }
                }
                if (ShowDebugInformation) Logger.AddMessage(new LogMessage(string.Format($"indexFixedDistList {indexFixedDistList} itemCount {itemCount}")));
                // Middle points are probed at their own origin with their own x axis. Unlike the
                // frame-list pass, a success here does not update PrevY_Dir_Normal or the previous
                // distance.
                Vector3 vect = new Vector3(NominalStartMatrix.x);
                // The first and last points take the latest normal from the frame-list pass
                // instead of probing themselves.
                if (i == 0)
                {
                    Matrix4 matrix = Matrix4.FromTwoPointXZ(
                        NominalStartMatrix.Translation,
                        NominalStartMatrix.Translation.Add(new Vector3(NominalStartMatrix.x)),
                        NominalStartMatrix.Translation.Add(Y_Axis_Normal));
                    CleanedPoint = matrix;
                }
                else if (i == List.Count - 1)
                {
                    Matrix4 matrix = Matrix4.FromTwoPointXZ(
                        NominalStartMatrix.Translation,
                        NominalStartMatrix.Translation.Add(new Vector3(NominalStartMatrix.x)),
                        NominalStartMatrix.Translation.Add(Y_Axis_Normal));
                    CleanedPoint = matrix;
                }
                else if (MathHelper.GetUpdatedNormalVector(Station, ExcluedPartList, NominalStartMatrix.Translation, PrevY_Dir_Normal, vect,
                        ProcessSide, out SurfaceLocation, out Y_Axis_Normal, SearchLocationSearchFrame_Y, ref WirePart, out minDistanceToTarget, PrevMinDistanceToTarget, 0,
                        Color.Cyan))
                {
                    if (SetAll_RCS_Z_To_Center)
                    {
                        Vector3 Y_Dir_Opposite_Normal = new Vector3(0, 0, 0);
                        Part WirePart2 = new Part();
                        if (MathHelper.GetUpdatedNormalVector(Station, ExcluedPartList, NominalStartMatrix.Translation, PrevY_Dir_Normal, vect,
                                                              -ProcessSide, out SurfaceLocation, out Y_Dir_Opposite_Normal, SearchLocationSearchFrame_Y, ref WirePart2,
                                                              out minDistanceToTarget, PrevMinDistanceToTarget, SeamOpening, Color.Green))
                        {
                            Y_Axis_Normal = Y_Axis_Normal.Add(Y_Dir_Opposite_Normal);
                            Y_Axis_Normal = Y_Axis_Normal.Normalized();
                        }
                    }
                    Matrix4 matrix = Matrix4.FromTwoPointXZ(
                        NominalStartMatrix.Translation,
                        NominalStartMatrix.Translation.Add(new Vector3(NominalStartMatrix.x)),
                        NominalStartMatrix.Translation.Add(Y_Axis_Normal));
                    CleanedPoint = matrix;
                }
                else
                {
                    // When the probe fails, the last normal accepted in the frame-list pass is
                    // used.
                    Matrix4 matrix = Matrix4.FromTwoPointXZ(
                        NominalStartMatrix.Translation,
                        NominalStartMatrix.Translation.Add(new Vector3(NominalStartMatrix.x)),
                        NominalStartMatrix.Translation.Add(PrevY_Dir_Normal));
                    CleanedPoint = matrix;
                }
                // The rebuilt world frame, with its origin and x axis unchanged, is converted back
                // to wire-part coordinates.
                SetReferenceFrame(i, CleanedPoint);
                itemCount++;
            }
        }
    }
}
