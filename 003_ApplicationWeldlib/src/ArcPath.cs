/*
 * Wraps one path procedure of a robot program and rewrites the orientations of its targets in
 * place. Most methods walk Path.Instructions, wrap each RsMoveInstruction in a new
 * ArcMoveInstruction, and act on its ToPoint; some also use its CirPoint, joint target or tool
 * data, and non-move instructions are skipped except where action instructions are checked for
 * procedure calls. The first AdjustSpinAngle overload spreads a spin angle over the targets by arc
 * length and uses CalcAngleSign to choose the rotation sign. The second overload turns given
 * targets towards a frame built by GetBestTCPFrame. Flip, rotate and delete requests are passed
 * down to the process sections held in PathElements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    /// <summary>
    /// Holds two references to the same procedure, both taken from the constructor's path argument:
    /// the base project object, read through Path and ID, and m_path, read by Name and
    /// SetActiveProcedure.
    /// </summary>
    public class ArcPath : ArcProjectObject
    {
        #region Variables

        /// <summary>
        /// Process sections of this path; it starts empty, and the flip, rotate and delete methods
        /// and GetArcStrokeCount only act on what it holds.
        /// </summary>
        PathElementsCollection m_Arcstrokes = new PathElementsCollection();
        RsPathProcedure m_path;
        ArcProgram _mProgram;

        #endregion

        #region Properties

        /// <summary>
        /// Null when the base project object is not an RsPathProcedure; ID and most methods read it
        /// directly, so they need a procedure to be set.
        /// </summary>
        public RsPathProcedure Path
        {
            get
            {
                return this.ProjectObject as RsPathProcedure;
            }
        }

        public override string ID
        {
            get
            {
                return Path.UniqueId;
            }
        }

        public PathElementsCollection PathElements
        {
            get
            {
                return m_Arcstrokes;
            }
        }

        /// <summary>
        /// Reads and writes go to m_path; with no procedure the getter yields an empty string, and
        /// the setter ignores null or empty names, so the procedure is never renamed to blank.
        /// </summary>
        public override string Name
        {
            get
            {
                if (m_path != null)
                {
                    return m_path.Name;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                if (m_path != null && !string.IsNullOrEmpty(value))
                {
                    m_path.Name = value;
                }
            }
        }

        /// <summary>
        /// Takes the lowest ConfigurationStatus over all move instructions, starting from Good, so
        /// a path without move instructions reports Good; each move is wrapped anew to read its
        /// status.
        /// </summary>
        public ConfigurationStatus TargetsConfigStatus
        {
            get
            {
                var result = ConfigurationStatus.Good;
                foreach (var item in Path.Instructions)
                {
                    var m = item as RsMoveInstruction;
                    if (m != null)
                    {
                        var tg = new ArcMoveInstruction(m);
                        if (result > tg.TargetsConfigStatus)
                        {
                            result = tg.TargetsConfigStatus;
                            // Once NotApplicable is reached the scan stops and that value is
                            // returned.
                            if(result == ConfigurationStatus.NotApplicable)
                            {
                                break;
                            }
                        }
                    }
                }
                return result;
            }
        }

        #endregion

        #region Constructors

        public ArcPath(ArcProgram program, RsPathProcedure path)
            : base(path)
        {
            m_path = path;
            _mProgram = program;
        }
 
        #endregion

        #region Methods

        /// <summary>
        /// This process set orientations of targets, spread by a given angle.
        /// </summary>
        /// <param name="rangeAngle">Given angle.</param>
        /// <returns>true if the process is successful.</returns>
        public bool AdjustSpinAngle(double rangeAngle, bool keepCenterPoint, bool isConvex)
        {
            // Any exception in the steps below is swallowed, and the method then returns false.
            try
            {
                var path = Path;
                var targets = new List<RsTarget>();
                var lengths = new List<double>();
                var fullLength = 0.0;
                var lastMove = 0.0;
                RsTarget startPoint = null;
                RsTarget lastTarget = null;
                RsTarget hookTarget = null;
                var sumLength = 0.0;
                RsTarget centerPoint = null;
                RsTarget target1 = null;
                RsTarget target2 = null;
                var centerIndex = -1;
                // Collects each move instruction's ToPoint in instruction order; lastMove and
                // fullLength both add up straight-line distances between consecutive ToPoints, so
                // for targets at x = 0, 10, 20, 30 both end at 30.
                foreach (var instruction in path.Instructions)
                {
                    var instMove = instruction as RsMoveInstruction;
                    if (instMove != null)
                    {
                        var threadDB = (new ArcMoveInstruction(instMove)).ToPoint;
                        targets.Add(threadDB);
                        if (targets.Count > 1)
                            lastMove = lastMove + threadDB.Transform.Matrix.Translation.Distance(targets[targets.Count - 2].Transform.Matrix.Translation);
                        var target = new ArcTarget(threadDB);
                        if (startPoint == null)
                            startPoint = threadDB;
                        if (lastTarget != null)
                            fullLength = fullLength + threadDB.Transform.Matrix.Translation.Distance(lastTarget.Transform.Matrix.Translation);
                        if (startPoint != null)
                            lastTarget = threadDB;
                        else
                            lastTarget = null;

                    }
                }

                // With no move instructions there is nothing to spin, so the method reports
                // failure.
                if (targets.Count == 0)
                    return false;

                // Fallbacks for the start and end targets when the loop did not set them;
                // startPoint then takes the first target and the total length comes from lastMove.
                if (startPoint == null)
                {
                    startPoint = targets[0];
                    fullLength = lastMove;
                }
                if (lastTarget == null)
                    lastTarget = targets[targets.Count - 1];

                // Builds lengths[j], the running path length from the first target to target j,
                // and picks as center the first target whose running length reaches half of
                // fullLength; for the x = 0, 10, 20, 30 example, lengths is 0, 10, 20, 30 and the
                // center is index 2, because 20 >= 15.
                for (var j = 0; j < targets.Count; j++)
                {
                    var target = targets[j];
                    var atarget = new ArcTarget(target);

                    if (target == startPoint)
                        target1 = target;
                    else if (target == lastTarget)
                        target2 = target;

                    if (hookTarget != null)
                    {
                        sumLength = sumLength + target.Transform.Matrix.Translation.Distance(hookTarget.Transform.Matrix.Translation);
                        lengths.Add(sumLength);
                    }
                    else if (target2 != null)
                        lengths.Add(sumLength);
                    else
                        lengths.Add(0.0);

                    // hookTarget holds the previous target only after the start is seen and before
                    // the end, so the next iteration adds exactly one segment length.
                    if (target1 != null && target2 == null)
                        hookTarget = target; // if startpoint & Not targetpoint2.
                    else
                        hookTarget = null;

                    if (sumLength >= fullLength / 2 && centerPoint == null)
                    {
                        centerPoint = target;
                        centerIndex = j;
                    }
                }

                var centerZdgAngle = 0.0;

                // With keepCenterPoint, the center target's current spin (the Z angle from
                // ArcTargetMath) is saved before the reset below and later added to every target,
                // so the center keeps its spin.
                if (keepCenterPoint)
                {
                    var centerTargetMath = new ArcTargetMath(centerPoint);
                    centerZdgAngle = centerTargetMath.AngleXYS.z;
                }

                // Sets every target's spin about its tool Z axis to zero, so the spread below
                // starts from one common reference.
                for (var j = 0; j < targets.Count; j++)
                {
                    var target = targets[j];
                    var tcpFrame = target.Transform.Matrix;

                    var targetMath = new ArcTargetMath(target);
                    var angleXYS = targetMath.AngleXYS;

                    angleXYS.z = 0; // angle for Z of TCP to Zero
                    targetMath.AngleXYS = angleXYS;
                    targetMath.UpdateTarget(target);

                }

                // With no range and no center to keep, the zeroed spins are the whole result.
                if (rangeAngle == 0.0 && keepCenterPoint == false)
                    return true;


                //TCP dynamically changed according to the angle

                var centerPointTCP = (centerPoint != null) ? centerPoint.Transform.Matrix : Matrix4.Identity;
                // Reference point for the sign test: the center frame moved along its local
                // negative Y by the mean spacing fullLength / targets.Count, for example 30 / 4 =
                // 7.5.
                var centerPointTCP1 = centerPointTCP;
                centerPointTCP1.TranslateLocal(0, -1 * fullLength / targets.Count, 0);

                // The sign stays +1 when the center is the first target, since there is no
                // previous target to test; otherwise CalcAngleSign gives +1 or -1 from the side of
                // the local frame at the center on which the previous target lies.
                var zdgRound = 1;
                if (centerIndex > 0)
                {
                    zdgRound = CalcAngleSign(centerPointTCP1.Translation, centerPointTCP.Translation, targets[centerIndex - 1].Transform.Matrix.Translation, new Vector3(targets[centerIndex - 1].Transform.Matrix.z));

                }

                // Spin grows linearly with arc length measured from the center, because both
                // branches reduce to rangeAngle * (lengths[j] - lengths[centerIndex]) /
                // fullLength, so the first and last targets differ by rangeAngle; with rangeAngle
                // 0.6, lengths 0, 10, 20, 30 and center 2, the angles are -0.4, -0.2, 0 and 0.2.
                for (var j = 0; j < targets.Count; j++)
                {
                    if (targets[j] != null)
                    {
                        var target = targets[j];
                        var diffAngle = 0.0;

                        if (j <= centerIndex)
                        {
                            var angleArc = rangeAngle * lengths[centerIndex] / fullLength;

                            diffAngle = -1 * angleArc * (lengths[centerIndex] - lengths[(j)]) / lengths[centerIndex];
                        }
                        else
                            diffAngle = rangeAngle * (fullLength - lengths[centerIndex]) / fullLength * (lengths[(j)] - lengths[centerIndex]) / (fullLength - lengths[centerIndex]);

                        var targetTCP = target.Transform.Matrix;
                        // Adds the saved center spin, which is zero unless keepCenterPoint is set,
                        // then rotates each target about its own Z axis at its own position;
                        // isConvex reverses the direction on top of the zdgRound sign.
                        diffAngle = diffAngle + centerZdgAngle;
                        if (isConvex)
                            targetTCP.Rotate(targetTCP.Translation, new Vector3(targetTCP.z), -1 * zdgRound * diffAngle);
                        else
                            targetTCP.Rotate(targetTCP.Translation, new Vector3(targetTCP.z), 1 * zdgRound * diffAngle);
                        target.Transform.Matrix = targetTCP;
                    }
                }
                return true;

            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// For each given target, replaces its global frame with the frame from GetBestTCPFrame,
        /// tilted so that its Z axis matches the target's current Z; the target keeps its position
        /// and tool direction, while its spin about Z follows the robot-derived frame.
        /// </summary>
        public void AdjustSpinAngle(RsTarget[] targets, Matrix4 robotGlobalFrame, Matrix4 homePositionTCP)
        {
            foreach (RsTarget target in targets)
            {
                Vector3 targetLocation = target.Transform.GlobalMatrix.Translation;
                Matrix4 tcpFrame = GetBestTCPFrame(targetLocation, robotGlobalFrame, homePositionTCP);

                Vector3 z1 = new Vector3(tcpFrame.z);
                Vector3 z2 = new Vector3(target.Transform.GlobalMatrix.z);

                // The rotation that takes z1 onto z2 is angle about z1 × z2; no rotation is
                // applied when the two axes already coincide.
                double angle = z1.Angle(z2);
                Vector3 rotationAxis = z1.Cross(z2);

                if (Globals.AlmostEquals(angle, 0) == false)
                {
                    // there are two candidates for normalized rotation axis if the angle is 180 degrees
                    if (Globals.AlmostEquals(angle, System.Math.PI) == true)
                    {
                        // At 180 degrees the cross product is zero, so the frame's own Y axis is
                        // used as the turning axis.
                        rotationAxis = new Vector3(tcpFrame.y);
                        rotationAxis.Normalize();

                        // rotate around 180 degrees
                        tcpFrame.Rotate(tcpFrame.Translation, rotationAxis, System.Math.PI);
                    }
                    else
                    {
                        rotationAxis.Normalize();


                        if (z1.Cross(z2).Dot(rotationAxis) < 0)
                            angle *= -1.0;

                        tcpFrame.Rotate(tcpFrame.Translation, rotationAxis, angle);
                    }
                }

                // The position comes from GetBestTCPFrame, which already places the frame at this
                // target's location.
                target.Transform.GlobalMatrix = tcpFrame;
            }
        }

        /// <summary>
        /// Rotates each move instruction's ToPoint in place by angle, about one of its own axes
        /// through its own position; an axis value the switch does not handle leaves targets
        /// unchanged, and any exception silently ends the pass.
        /// </summary>
        public void RotateAlongLocalAxis(double angle, eAxis axis)
        {
            try
            {
                var path = Path;

                int instructionCount = path.Instructions.Count;
                for (int i = 0; i < instructionCount; i++)
                {
                    var targetObj = path.Instructions[i] as RsMoveInstruction;
                    if (targetObj != null)
                    {
                        var threadDB = new ArcMoveInstruction(targetObj).ToPoint;
                        Matrix4 targetMatrix = threadDB.Transform.Matrix;

                        switch (axis)
                        {
                            case eAxis.Z: targetMatrix.Rotate(targetMatrix.Translation, new Vector3(targetMatrix.z), angle);
                                break;
                            case eAxis.Y: targetMatrix.Rotate(targetMatrix.Translation, new Vector3(targetMatrix.y), angle);
                                break;
                            case eAxis.X: targetMatrix.Rotate(targetMatrix.Translation, new Vector3(targetMatrix.x), angle);
                                break;

                        }
                        // Assigning the rotated matrix back is the step that updates the target.
                        threadDB.Transform.Matrix = targetMatrix;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method to retrieve all move instruction ToPoint and CirPoint targets.
        /// </summary>
        /// <returns>Array of RsTarget</returns>
        public RsTarget[] GetAllToPointAndCirPointTargets()
        {
            // For each move instruction, the ToPoint comes before its CirPoint and null ones are
            // left out, so a move with both points adds two entries.
            var path = this.Path;
            int instructionCount = path.Instructions.Count;
            List<RsTarget> targetCollection = new List<RsTarget>();
            for (int i = 0; i < instructionCount; i++)
            {
                RsMoveInstruction moveInstruction = path.Instructions[i] as RsMoveInstruction;
                if (moveInstruction != null)
                {
                    ArcMoveInstruction arcMoveInstruction = new ArcMoveInstruction(moveInstruction);
                    if (arcMoveInstruction.ToPoint != null)
                    {
                        targetCollection.Add(arcMoveInstruction.ToPoint);
                    }
                    if (arcMoveInstruction.CirPoint != null)
                    {
                        targetCollection.Add(arcMoveInstruction.CirPoint);
                    }                    
                }
            }
            return targetCollection.ToArray();
        }

        /// <summary>
        /// Method to retrieve all move instruction ToJointTarget RsJointTargets only.
        /// </summary>
        /// <returns>Array of RsJointTargets</returns>
        public RsJointTarget[] GetAllJointTargets()
        {
            RsPathProcedure path = this.Path;
            int instructionCount = path.Instructions.Count;
            List<RsJointTarget> targetCollection = new List<RsJointTarget>();
            for (int i = 0; i < instructionCount; i++)
            {
                RsMoveInstruction mi = path.Instructions[i] as RsMoveInstruction;
                if (mi != null)
                {
                    ArcMoveInstruction ami = new ArcMoveInstruction(mi);
                    // Moves without a joint target are skipped, so the array can be shorter than
                    // the number of moves.
                    if (ami.ToJointTarget != null)
                    {
                        targetCollection.Add(ami.ToJointTarget);
                    }
                }
            }
            return targetCollection.ToArray();
        }

        /// <summary>
        /// Method to retrieve the tool data of the first move instruction.
        /// </summary>
        /// <returns>RsToolData of the first move instruction, otherwise null</returns>
        public RsToolData GetToolDataInFirstMoveInstruction()
        {
            RsToolData rt = null;
            var path = this.Path;
            int instructionCount = path.Instructions.Count;
            for (int i = 0; i < instructionCount; i++)
            {
                var mi = path.Instructions[i] as RsMoveInstruction;
                if (mi != null)
                {
                    ArcMoveInstruction ami = new ArcMoveInstruction(mi);
                    rt = ami.ToolData;
                    // Stops at the first move instruction even when its ToolData is null; later
                    // moves are not consulted.
                    break;
                }
            }
            return rt;
        }

        /// <summary>
        /// Builds an orientation for a target by turning the home TCP frame, in robot base
        /// coordinates, first about the robot Z axis and then about a horizontal axis, until the
        /// home TCP's direction from the robot origin points at the target; the result is placed on
        /// the target and returned in world coordinates. Example: home TCP at (1, 0, 1) and target
        /// at (0, 1, 1) give a horizontal angle of +PI/2 and a vertical angle of 0.
        /// </summary>
        private Matrix4 GetBestTCPFrame(Vector3 targetLocation, Matrix4 robotGlobalFrame, Matrix4 homePositionTCP)
        {
            // The created tcp frame pointing towards the targetLocation and the z-axis of the frame is aligned along the local z-axis of the robot.

            targetLocation = targetLocation.TransformPoint(Matrix4.Identity, robotGlobalFrame);
            // inverse transformation
            homePositionTCP = robotGlobalFrame.Inverse().Multiply(homePositionTCP);

            Matrix4 retVal;

            // robotXVector is the home TCP position seen from the robot origin, the direction from
            // which both angles are measured.
            Vector3 robotXVector = homePositionTCP.Translation;

            // if the virtual robot is very near its gobal frame,
            // its TCP could be on its global coordinate origin for 
            // some real robots which have a singeular pole on its global coordinate origin.
            if ((robotXVector.x == 0) && (robotXVector.y == 0))
            {
                // Setting x to 1 gives a horizontal direction when the home TCP lies on the robot
                // Z axis, where the XY angle would be undefined.
                robotXVector.x = 1;
            }


            Vector3 target1 = targetLocation;
            Vector3 normal = Vector3.ZVector;

            double horizontalAngle = 0;
            double verticalAngle = 0;
            Vector3 rotationAxis1 = new Vector3(0, 0, 0);
            // robotYVector is horizontal and perpendicular to the target direction, and it is the
            // axis for the vertical tilt.
            Vector3 robotYVector = Vector3.ZVector.Cross(target1);


            normal.Normalize();
            robotYVector.Normalize();

            // Check if x and y are zero in the target1 vector or in the robotXVector
            if ((((target1.x == 0) && (target1.y == 0)) || ((robotXVector.x == 0) && (robotXVector.y == normal.y))))
            {
                // For a target straight above or below the robot origin there is no horizontal
                // turn, Y is fixed, and the tilt is a quarter turn whose sign depends on whether
                // the target is higher or lower than the home TCP; equal heights leave both angles
                // at zero.
                robotYVector = Vector3.YVector;

                if (targetLocation.z > homePositionTCP.Translation.z)
                {
                    verticalAngle = (-1) * (System.Math.PI / 2);
                }
                else if (targetLocation.z < homePositionTCP.Translation.z)
                {
                    verticalAngle = (System.Math.PI / 2);
                }
            }
            else
            {
                Vector3 onlyxyRobotXVector = new Vector3(robotXVector.x, robotXVector.y, 0);
                Vector3 onlyxyTarget1 = new Vector3(target1.x, target1.y, 0);
                // Signed angle in the XY plane from the home TCP direction to the target
                // direction, positive when it runs counterclockwise seen from +Z.
                horizontalAngle = onlyxyRobotXVector.Angle(onlyxyTarget1);

                if ((onlyxyRobotXVector.Cross(onlyxyTarget1)).Dot(normal) < 0)
                    horizontalAngle = horizontalAngle * (-1.0);

                Matrix4 frame = new Matrix4(robotXVector);
                rotationAxis1 = new Vector3(0, 0, 0);
                // Turns the home TCP position about the robot Z axis by the horizontal angle; the
                // vertical angle is then what is left between that turned vector and the target,
                // signed by robotYVector.
                frame.Rotate(rotationAxis1, normal, horizontalAngle);
                Vector3 robotXVectorDot = frame.Translation;
                verticalAngle = robotXVectorDot.Angle(target1);

                if ((robotXVectorDot.Cross(target1)).Dot(robotYVector) < 0)
                    verticalAngle = verticalAngle * (-1.0);

            }



            // Applies the same two rotations about the robot origin to the home TCP frame itself,
            // then moves the frame onto the target and back to world coordinates.
            retVal = homePositionTCP;

            retVal.Rotate(rotationAxis1, normal, horizontalAngle);
            retVal.Rotate(rotationAxis1, robotYVector, verticalAngle);

            retVal.Translation = targetLocation;

            // Transform to world system.
            retVal = robotGlobalFrame.Multiply(retVal);

            return retVal;
        }

        /// <summary>
        /// Calculate angle to be positive or negative
        /// </summary>
        /// <param name="Trans">trans is an object coordinte of target start point</param>
        /// <param name="PosX">posx is a coordinate of target, next after "Trans" </param>
        /// <param name="NormalPos">normalpos is posx-trans 1 to +1</param>
        /// <param name="zv">is zaxis of target is transformed to global coordinate</param>
        /// <returns></returns>
        private int CalcAngleSign(Vector3 Trans, Vector3 PosX, Vector3 NormalPos, Vector3 zv)
        {
            //Directions in local coordinate.                    
            Vector3 xv = PosX - Trans;
            // Builds a frame at Trans with x toward PosX, y = zv × x and z = x × y, then reports
            // on which side of its local Y the point NormalPos lies: -1 when the local y is
            // negative, otherwise +1, including a point exactly on the plane.
            xv.Normalize();

            Vector3 yv = zv;
            yv.Normalize();
            var y1v = yv.Cross(xv);

            yv = xv.Cross(y1v);

            // Make a transformation matrix.
            Matrix4 matrix = new Matrix4(Trans);
            matrix.x = new Vector4(xv, 0);
            matrix.y = new Vector4(y1v, 0);
            matrix.z = new Vector4(yv, 0);

            var retVal = 1;  // 1
            // clac -1, 1    obj NormalPos , in local coordinate The
            if (matrix.Inverse().MultiplyPoint(NormalPos).y < 0) retVal = -1; // -1

            return retVal; //  if > 0 , circule rotate Right
        }

        /// <summary>
        /// Update synchronisation references.
        /// </summary>
        /// <param name="RealControllerMode"></param>
        /// <param name="UpdatedData"></param>
        public void UpdateSyncReferences(bool RealControllerMode, Hashtable UpdatedData)
        {
            // Passes this procedure's module name to each move instruction's own sync update; any
            // exception ends the pass and is swallowed, so later instructions are not visited.
            try
            {
                if (this.Path != null)
                {
                    for (int i = 0; i < this.Path.Instructions.Count; i++)
                    {
                        if (this.Path.Instructions[i] is RsMoveInstruction)
                        {
                            ArcMoveInstruction MoveInstruction = new ArcMoveInstruction((RsMoveInstruction)this.Path.Instructions[i]);
                            MoveInstruction.UpdateSyncReferences(this.Path.ModuleName, RealControllerMode, UpdatedData);
                        }
                        else
                        {
                            ArcActionInstruction ActionInstruction = new ArcActionInstruction((RsActionInstruction)this.Path.Instructions[i]);
                        }
                    }
                }

            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Find procedure calls
        /// </summary>
        /// <returns></returns>
        public ArrayList FindPathProcCalls()
        {
            // Collects the names of called path procedures from action instructions, each name
            // once and in order of first call; the list is empty when there are no instructions or
            // no calls.
            ArrayList PathProceduresCalled = new ArrayList();

            if (this.Path.Instructions.Count > 0)
            {
                for (int i = 0; i < this.Path.Instructions.Count; i++)
                {
                    if (this.Path.Instructions[i] is RsActionInstruction)
                    {
                        ArcActionInstruction ActionInstruction = new ArcActionInstruction((RsActionInstruction)this.Path.Instructions[i]);
                        if ((ActionInstruction.IsPathProcedureCall)
                            && (!PathProceduresCalled.Contains(((ProjectObject)ActionInstruction.ActionInstruction).Name)))
                        {
                            PathProceduresCalled.Add(((ProjectObject)ActionInstruction.ActionInstruction).Name);
                        }
                    }
                }
            }
            return PathProceduresCalled;
        }

        /// <summary>
        /// Gets the arc stroke count in the path.
        /// </summary>
        /// <returns></returns>
        public int GetArcStrokeCount()
        {
            // Returns the largest number found between the first and second '_' in the names of
            // arc-stroke sections, or 0 when there are none; for names X_2, X_5 and X_3 it returns
            // 5.
            int arcCount = 0;
            try
            {
                foreach (var item in this.PathElements)
                {
                    if (item.IsArcStroke)
                    {

                        string[] subCount = item.Name.Split('_');
                        if (arcCount == 0)
                        {
                            arcCount = int.Parse(subCount[1]);
                        }
                        if (int.Parse(subCount[1]) >= arcCount)
                        {
                            arcCount = int.Parse(subCount[1]);
                        }
                    }
                }
                return arcCount;
            }
            catch (Exception ex)
            {
                // A name without '_', or a second part that is not a number, ends the scan; the
                // largest value found so far is logged past and returned.
                Helper.ErrorLog(ex);
                return arcCount;
            }
        }

        /// <summary>
        /// Makes this procedure the active one of the task that holds it, so the procedure's parent
        /// must be an RsTask.
        /// </summary>
        public void SetActiveProcedure()
        {
            (this.m_path.Parent as RsTask).ActivePathProcedure = this.m_path;
        }

        /// <summary>
        /// Flip and rotate requests go to every process section, which passes them on only to its
        /// move instructions.
        /// </summary>
        public void Flip180()
        {
            RsTarget rsTarget = new RsTarget(new RsWorkObject(), new RsRobTarget());
            PathElements.Flip180();
        }

        public void RotateClockwise()
        {
            RsTarget rsTarget = new RsTarget(new RsWorkObject(), new RsRobTarget());
            PathElements.RotateClockwise();
        }

        public void RotateCounterClockwise()
        {
            RsTarget rsTarget = new RsTarget(new RsWorkObject(), new RsRobTarget());
            PathElements.RotateCounterClockwise();
        }

        /// <summary>
        /// Internal, so only this assembly can delete targets; the request goes down through every
        /// process section.
        /// </summary>
        internal void DeleteTargets()
        {
            PathElements.DeleteTargets();
        }

        public bool Contains(ArcProjectObject inst)
        {
            return false;
        }

        /// <summary>
        /// Sets visibility on every ToPoint and CirPoint of the move instructions; joint targets
        /// are not touched.
        /// </summary>
        public void ShowHideTargets(bool show)
        {
            foreach (var item in GetAllToPointAndCirPointTargets())
            {
                item.Visible = show;
            }
        }

        public void Simulate()
        {
        }

        #endregion
    }
}
