/*
 * Holds one point of a process path as a frame stored relative to a wire part's world matrix, plus
 * a tool target offset and XYS orientation applied on top of that frame. Each constructor converts
 * a world frame into this relative form by left-multiplying with the inverse wire matrix.
 * CopyInWorld and GetReferenceFrame multiply by the wire matrix to return to world coordinates, so
 * both sides need the same wire matrix. GetTargetFrame derives the tool target from the stored
 * frame, and the approach/departure methods build further frames from that target.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.ProcessPac
{
    /// <summary>Sub-component of a Process Path Section.
    /// </summary>
    public class PpProcessPoint
    {
        /// <summary>
        /// When true, GetTargetFrame spins the target about its own z so that its x follows
        /// X_VectInWorld. Only SetTargetAngleXYS or the copy methods change it.
        /// </summary>
        private bool SetTargetXToX_VectInWorld;

        /// <summary>Reference position and orientation, as a transform of its parent.
        /// </summary>
        public Matrix4 ReferenceFrame { get; set; }
        public PpInstructionType InstructionType { get; set; } = PpInstructionType.ProcVia;
        public MotionType MotionType { get; set; } = MotionType.Linear;
        public Vector3 TargetTranslation { get; set; }
        public Vector3 TargetOrientXYS { get; set; }

        /// <summary>
        /// Defaults to the unit x direction, and is used in the same coordinates as ReferenceFrame
        /// without passing through any wire matrix.
        /// </summary>
        private Vector3 X_VectInWorld = new Vector3(1, 0, 0);

        public PpProcessPoint() { }
        public PpProcessPoint(Matrix4 WireMatrix, Matrix4 ReferenceFrame, PpInstructionType InstructionType, MotionType MotionType)
        {
            Matrix4 WF = ReferenceFrame;
            // The incoming frame is made rigid before storing, so scaling or shear in it does not
            // reach the stored relative frame.
            if (!WF.IsRigid()) WF.CleanRigid();
            this.ReferenceFrame = WireMatrix.Inverse().Multiply(WF);
            this.InstructionType = InstructionType;
            this.MotionType = MotionType;
        }

        public PpProcessPoint(Matrix4 WireMatrix, Matrix4 ReferenceFrame, Matrix4 ReferenceFrameNext, PpInstructionType InstructionType, MotionType MotionType)
        {
            // The new x direction is the sum of this frame's and the next frame's x axes. For
            // example, (1,0,0) and (0,1,0) give (1,1,0), a direction between the two; the current
            // z axis serves as the z hint.
            Vector3 x1 = new Vector3(ReferenceFrame.x);
            Vector3 x2 = new Vector3(ReferenceFrameNext.x);
            Vector3 vect = x1.Add(x2);
            Matrix4 matrix = Matrix4.FromTwoPointXZ(ReferenceFrame.Translation, ReferenceFrame.Translation.Add(vect),
                                                    ReferenceFrame.Translation.Add(new Vector3(ReferenceFrame.z)));

            this.ReferenceFrame =
                WireMatrix.Inverse()
                          .Multiply(matrix);
            this.InstructionType = InstructionType;
            this.MotionType = MotionType;
        }

        public PpProcessPoint(Matrix4 WireMatrix, Matrix4 ReferenceFrame, Matrix4 ReferenceFrame2, double Offset, PpInstructionType InstructionType, MotionType MotionType)
        {
            Vector3 vec;
            Matrix4 matrix;
            // For zero or negative Offset, vec points from the second frame's origin to this
            // one's; for positive Offset it is flipped to point toward the second frame.
            Vector3 vec1 = ReferenceFrame.Translation;
            vec1 = vec1.Subtract(ReferenceFrame2.Translation);
            vec = vec1.Normalized();
            if (Offset > 0.0)
            {
                vec1 = ReferenceFrame2.Translation;
                vec1 = vec1.Subtract(ReferenceFrame.Translation);
                vec = vec1.Normalized();
            }
            Vector3 translation = ReferenceFrame.Translation;
            vec1 = ReferenceFrame.Translation;
            Vector3 translation2 = vec1.Add(vec);
            vec1 = ReferenceFrame.Translation;
            Vector3 translation3 = vec1.Add(new Vector3(ReferenceFrame.z));
            matrix = Matrix4.FromTwoPointXZ(translation, translation2, translation3);
            // Because the x axis and the sign flip together, the origin moves |Offset| toward the
            // second frame either way. Offset 0.005 moves along an x that points toward it, and
            // Offset -0.005 moves against an x that points away; only the x direction of the
            // result differs.
            matrix.TranslateLocal(Offset, 0.0, 0.0);
            this.ReferenceFrame = WireMatrix.Inverse().Multiply(matrix);
            this.InstructionType = InstructionType;
            this.MotionType = MotionType;
        }

        public PpProcessPoint Copy()
        {
            return new PpProcessPoint
            {
                InstructionType = InstructionType,
                MotionType = MotionType,
                ReferenceFrame = ReferenceFrame,
                TargetTranslation = TargetTranslation,
                TargetOrientXYS = TargetOrientXYS,
                X_VectInWorld = X_VectInWorld,
                SetTargetXToX_VectInWorld = SetTargetXToX_VectInWorld
            };
        }

        /// <summary>
        /// The copy's ReferenceFrame is already in world coordinates, so it must not be passed
        /// through GetReferenceFrame with the wire matrix again.
        /// </summary>
        public PpProcessPoint CopyInWorld(Matrix4 WireMatrix)
        {
            return new PpProcessPoint
            {
                InstructionType = InstructionType,
                MotionType = MotionType,
                ReferenceFrame = WireMatrix.Multiply(ReferenceFrame),
                TargetTranslation = TargetTranslation,
                TargetOrientXYS = TargetOrientXYS,
                X_VectInWorld = X_VectInWorld,
                SetTargetXToX_VectInWorld = SetTargetXToX_VectInWorld
            };
        }

        public Matrix4 GetReferenceFrame(Matrix4 WireMatrix)
        {
            return WireMatrix.Multiply(ReferenceFrame);
        }
        public void SetReferenceFrame(Matrix4 WireMatrix, Matrix4 ReferenceFrame)
        {
            this.ReferenceFrame = WireMatrix.Inverse().Multiply(ReferenceFrame);
        }

        public void SetTargetOffset(Vector3 TargetOffset)
        {
            TargetTranslation = (TargetOffset);
        }

        public void SetTargetAngleXYS(Vector3 TargetOrientXYS, Vector3 X_VectInWorld, bool SetTargetXToX_VectInWorld)
        {
            this.X_VectInWorld = X_VectInWorld;
            this.SetTargetXToX_VectInWorld = SetTargetXToX_VectInWorld;
            this.TargetOrientXYS = (TargetOrientXYS);
        }

        public Matrix4 GetTargetFrame()
        {
            // GetProcessTargetFrame applies TargetTranslation and TargetOrientXYS to the stored
            // frame, so the result is in the same coordinates as ReferenceFrame.
            Matrix4 TargetFrame = ReferenceFrame.GetProcessTargetFrame(TargetTranslation, TargetOrientXYS);
            if (SetTargetXToX_VectInWorld)
                return SpinAroundZVtoXV(TargetFrame.Translation, new Vector3(TargetFrame.z), X_VectInWorld);
            return TargetFrame;
        }

        public void UpdateReferenceFrameZV(Vector3 zv)
        {
            ReferenceFrame = Matrix4.FromTwoPointXZ(ReferenceFrame.Translation, ReferenceFrame.Translation.Add(new Vector3(ReferenceFrame.x)),
                                                    ReferenceFrame.Translation.Add(zv));
        }
        public static Matrix4 SpinAroundZVtoXV(Vector3 translation, Vector3 z1, Vector3 xv)
        {
            // The first frame uses z1 as its x and xv as its z hint. The second swaps the roles,
            // taking the first frame's z as x and its x (z1) as z hint, so z1 ends up as the z
            // hint and xv decides where x points.
            Matrix4 matrix = Matrix4.FromTwoPointXZ(translation, translation.Add(z1), translation.Add(xv));
            return Matrix4.FromTwoPointXZ(translation, translation.Add(new Vector3(matrix.z)), translation.Add(new Vector3(matrix.x)));
        }

        public Matrix4 GetAppDepTargetFrame(double Offset)
        {
            Matrix4 TargetFrame = GetTargetFrame();
            TargetFrame.TranslateLocal(0, 0, -Offset);
            return TargetFrame;
        }

        public Matrix4 GetAppDepTargetFrame(Vector3 ToolPosition, double ProcessSide)
        {
            Matrix4 RCS = GetTargetFrame();

            Matrix4 inverted = GetAppDepRCS();
            inverted = inverted.Inverse();
            Matrix4 point = inverted.Multiply(RCS);
            // The y of ToolPosition is negated and mirrored by ProcessSide, while x and z pass
            // through. For example, y 0.02 gives -0.02 with ProcessSide 1 and 0.02 with
            // ProcessSide -1; the target's orientation is kept.
            double translationY = ToolPosition.y * ProcessSide * -1;
            point.Translation = new Vector3(ToolPosition.x, translationY, ToolPosition.z);
            inverted = GetAppDepRCS();
            RCS = inverted.Multiply(point);
            return RCS;
        }

        public Matrix4 GetAppDepRCS()
        {
            Matrix4 ToolFrame = GetTargetFrame();
            // Origin and x come from the stored reference frame, and the z hint is the opposite of
            // the target's z. This frame therefore changes whenever the target settings change.
            return Matrix4.FromTwoPointXZ(ReferenceFrame.Translation, ReferenceFrame.Translation.Add(new Vector3(ReferenceFrame.x)),
                                          ReferenceFrame.Translation.Add(new Vector3(-ToolFrame.z)));
        }

        public double GetSegmentLength(Matrix4 NextReferenceFrame)
        {
            // NextReferenceFrame must be in the same coordinates as the stored frame; only the
            // origins are compared and orientation is ignored.
            Vector3 vec2 = NextReferenceFrame.Translation;
            vec2 = vec2.Subtract(ReferenceFrame.Translation);
            return vec2.Length();
        }
    }

    /// <summary>
    /// Plain data holder for a section move. ToolPosition starts as identity, and JointValues stays
    /// null until assigned.
    /// </summary>
    public class PpProcessPathSectionMoveResult
    {
        public bool Success { get; set; }
        public bool Canceled { get; set; }
        public double Parameter { get; set; }
        public double ParameterIncrement { get; set; }
        public double NominalAngleChange { get; set; }
        public int LoopCount { get; set; }
        public Vector3 ToolAngleXYS { get; set; }
        public Matrix4 ToolPosition { get; set; } = Matrix4.Identity;
        public double[] JointValues { get; set; }
    }
}
