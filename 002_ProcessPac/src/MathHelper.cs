/*
 * Static helpers that turn move instructions into animation path segments and edit targets' frames
 * and external axis values. Joint-move builders resolve each instruction end to joint values,
 * handling robots on tracks and work objects carried by a positioner, either in the same task or,
 * matched by sync identifier, in another MultiMove task. Linear and circular builders step an
 * ELVEVEL_IPOMatrix interpolation and solve inverse kinematics at each step, seeding each solve
 * with the previous joints. A solve with the wrong configuration falls back to a configuration
 * list, sometimes through a temporary target. Other helpers turn positioner axes, copy axis
 * values, spin targets and ray-cast parts.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using QualeLia.AdditionalTools;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.ProcessPac
{

    /// <summary>
    /// Has no fields. The only state shared between calls is the station itself, which several
    /// methods change: activation modes, instruction configurations, target frames and external
    /// axes, and temporary test targets.
    /// </summary>
    public static class MathHelper
    {

        /// <summary>
        /// Yields null for a null work object or for one with a programmed user frame. Otherwise it
        /// looks up the unit named by UserFrameMechanicalUnit, first among the mechanical units of
        /// the work object's own task and then in the controller's other tasks. FoundInOtherTask
        /// becomes true only when the match came from another task, so a non-null result with false
        /// means the positioner belongs to the same task.
        /// </summary>
        public static RsMechanicalUnit GetUserFrameMechanicalUnit(RsWorkObject WorkObject, out bool FoundInOtherTask)
        {
            // Note that this method returns the userframe positioner MechUnit if the UserFrame Data is not programmed
            // otherwise null if the user frame Data is defined.
            RsTask task;
            RsMechanicalUnit mechUnit = null;
            FoundInOtherTask = false;
            if (WorkObject != null)
            {
                if (!WorkObject.UserFrameProgrammed)
                {
                    task = WorkObject.GetInternalParentOfType<RsTask>();
                    mechUnit = GetMechUnitByName(task, WorkObject.UserFrameMechanicalUnit, out FoundInOtherTask);
                }
            }

            return mechUnit;
        }

        /// <summary>
        /// Same lookup as the overload above, but it reports the other task itself: CoordinatedTask
        /// stays null when the unit is found in the work object's own task. Callers therefore read
        /// "unit and task both set" as coordination with another MultiMove task, and "unit set,
        /// task null" as a positioner in the same task.
        /// </summary>
        public static RsMechanicalUnit GetUserFrameMechanicalUnit(RsWorkObject WorkObject, out RsTask CoordinatedTask)
        {
            // Note that this method returns the userframe positioner MechUnit if the UserFrame Data is not programmed
            // otherwise null if the user frame Data is defined.
            RsTask task;
            RsMechanicalUnit mechUnit = null;
            CoordinatedTask = null;

            if (WorkObject != null)
            {
                if (!WorkObject.UserFrameProgrammed)
                {
                    task = WorkObject.GetInternalParentOfType<RsTask>();
                    mechUnit = GetMechUnitByName(task, WorkObject.UserFrameMechanicalUnit, out CoordinatedTask);
                }
            }

            return mechUnit;
        }

        /// <summary>
        /// Frame of the unit's last active joint with every joint value at zero. It zeroes an array
        /// the length of the mechanism's joint list and passes it to the three-argument overload; a
        /// null unit gives the identity matrix.
        /// </summary>
        public static Matrix4 GetExtAxLastJointFrameAt_0(RsMechanicalUnit exMech)
        {
            if (exMech == null)
            {
                return Matrix4.Identity;
            }
            else
            {
                double[] JV = exMech.Mechanism.GetJointValues();
                for (int n = 0; n < JV.Length; n++)
                {
                    JV[n] = 0;
                }
                return GetExtAxLastJointFrame(exMech, JV);
            }
        }

        /// <summary>
        /// Frame of the unit's last active joint at the mechanism's present joint values. A null
        /// unit gives the identity, so callers can multiply by the result without a separate check.
        /// </summary>
        public static Matrix4 GetExtAxLastJointFrame(RsMechanicalUnit exMech)
        {
            if (exMech == null)
            {
                return Matrix4.Identity;
            }
            else
            {
                double[] JV = exMech.Mechanism.GetJointValues();
                return GetExtAxLastJointFrame(exMech, JV);
            }
        }

        /// <summary>
        /// Computes the world frame of the unit's last active joint for the given joint values, or
        /// the identity when the unit is null or the joint transform cannot be computed. jv may
        /// hold either one value per mechanism joint or only the values of the active joints; the
        /// non-track branch tells the two apart by comparing lengths with the mechanism's own joint
        /// array.
        /// </summary>
        public static Matrix4 GetExtAxLastJointFrame(RsMechanicalUnit exMech, double[] jv)
        {
            Matrix4 ToolFrame = Matrix4.Identity;

            if (exMech != null)
            {
                Matrix4 jtfAt0 = Matrix4.Identity;
                // For track-type units the frame does not come from the joint transform: the
                // unit's base frame is spun about its own Z axis through the chosen joint value.
                if (exMech.MechanicalUnitType == MechanicalUnitType.TrackMotion)
                {
                    // rotate around the base Z axis
                    int[] ActiveJoints = exMech.GetActiveJoints();
                    // GetActiveJoints is 1-based, so the last entry minus one is a 0-based joint
                    // index; with active joints {1, 2, 3}, i is 2.
                    int i = ActiveJoints[ActiveJoints.Length - 1] - 1;
                    // if only 1 joint value is passed, use it as the rotation
                    double rotateAng = 0;
                    // A one-element jv is taken as the angle directly, so callers may pass just
                    // the single active value. Any longer array is indexed at i, which must then
                    // lie inside it.
                    if (jv.Length == 1)
                    {
                        rotateAng = jv[0];
                    }
                    else
                    {
                        rotateAng = jv[i];
                    }
                    Matrix4 mx = exMech.BaseFrame.GlobalMatrix;
                    // Rotates about an axis through the frame's own origin, along its own Z, so
                    // the translation is kept and only the orientation changes.
                    mx.Rotate(mx.Translation, new Vector3(mx.z), rotateAng);
                    ToolFrame = mx;
                }
                else
                {
                    // Starts from the present joint values, so joints that are not active keep
                    // their present positions when jv holds only the active ones.
                    double[] jvkin = exMech.Mechanism.GetJointValues();
                    int[] ActiveJoints = exMech.GetActiveJoints();
                    int i = ActiveJoints[ActiveJoints.Length - 1] - 1;
                    // The lengths differ, so jv is taken as active values only and scattered into
                    // the full array at the 1-based active indices. With ActiveJoints {2, 3} and
                    // jv {0.1, 0.2}, jvkin[1] becomes 0.1 and jvkin[2] becomes 0.2, and the rest
                    // keep their present values.
                    if (jvkin.Length != jv.Length)
                    {
                        for (int j = 0; j < jv.Length; j++)
                        {
                            jvkin[ActiveJoints[j] - 1] = jv[j];
                        }
                        // GetJointTransform gives the joint frame relative to the mechanism, so
                        // the mechanism's global matrix is multiplied in front to reach world
                        // coordinates. If the call fails, the identity set at the top is returned.
                        if (exMech.Mechanism.GetJointTransform(i, jvkin, ref jtfAt0))
                        {
                            ToolFrame = exMech.Mechanism.Transform.GlobalMatrix.Multiply(jtfAt0);
                        }
                    }
                    else if (exMech.Mechanism.GetJointTransform(i, jv, ref jtfAt0))
                    {
                        // Same lengths: jv is used as a full joint array, with nothing merged.
                        ToolFrame = exMech.Mechanism.Transform.GlobalMatrix.Multiply(jtfAt0);
                    }
                }
            }

            return ToolFrame;
        }
        
        /// <summary>
        /// Like GetExtAxLastJointFrame, but the frame comes from forward kinematics of the whole
        /// mechanism instead of the last active joint's transform, and success is reported. A null
        /// unit or a track-type unit returns true. Other units return true only when forward
        /// kinematics reports NoError, and ToolFrame stays the identity otherwise. jv is always
        /// scattered by active-joint index here, so it must not be longer than the active-joint
        /// list.
        /// </summary>
        public static bool GetExtAxesToolFrame(RsMechanicalUnit exMech, double[] jv, out Matrix4 ToolFrame)
        {
            // Starts at NoError, so the paths that never run forward kinematics (null unit, track)
            // report success.
            ForwardKinematicsResult FkAt_0 = ForwardKinematicsResult.NoError;
            ToolFrame = Matrix4.Identity;
            if (exMech != null)
            {
                Matrix4 jtfAt0 = Matrix4.Identity;
                if (exMech.MechanicalUnitType == MechanicalUnitType.TrackMotion)
                {
                    // rotate around the base Z axis
                    int[] ActiveJoints = exMech.GetActiveJoints();
                    int i = ActiveJoints[ActiveJoints.Length - 1] - 1;
                    // if only 1 joint value is passed, use it as the rotation
                    double rotateAng = 0;
                    if (jv.Length == 1)
                    {
                        rotateAng = jv[0];
                    }
                    else
                    {
                        rotateAng = jv[i];
                    }
                    Matrix4 mx = exMech.BaseFrame.GlobalMatrix;
                    mx.Rotate(mx.Translation, new Vector3(mx.z), rotateAng);
                    ToolFrame = mx;
                }
                else
                {
                    double[] jvkin = exMech.Mechanism.GetJointValues();
                    int[] ActiveJoints = exMech.GetActiveJoints();
                    // Two active joints, with the second one at joint 5, get special handling.
                    // Joint 1 is zeroed, and each value is written both at its own index and two
                    // places lower. With ActiveJoints {4, 5}, jv[0] lands at indices 3 and 1 and
                    // jv[1] at indices 4 and 2.
                    if (ActiveJoints.Length == 2 && ActiveJoints[1] == 5)
                    {
                        jvkin[0] = 0;
                        for (int j = 0; j < jv.Length; j++)
                        {
                            jvkin[ActiveJoints[j] - 1] = jv[j];
                            jvkin[ActiveJoints[j] - 3] = jv[j];
                        }
                        // Forward kinematics is relative to the mechanism, hence the
                        // multiplication by its global matrix below.
                        jtfAt0 = exMech.Mechanism.CalculateForwardKinematics(jvkin, ref FkAt_0);
                        if (FkAt_0 == ForwardKinematicsResult.NoError)
                        {
                            ToolFrame = exMech.Mechanism.Transform.GlobalMatrix.Multiply(jtfAt0);
                        }
                    }
                    else
                    {
                        for (int j = 0; j < jv.Length; j++)
                        {
                            jvkin[ActiveJoints[j] - 1] = jv[j];
                        }
                        jtfAt0 = exMech.Mechanism.CalculateForwardKinematics(jvkin, ref FkAt_0);
                        if (FkAt_0 == ForwardKinematicsResult.NoError)
                        {
                            ToolFrame = exMech.Mechanism.Transform.GlobalMatrix.Multiply(jtfAt0);
                        }
                    }
                }
            }
            return (FkAt_0 == ForwardKinematicsResult.NoError);
        }

        /// <summary>
        /// Searches the given task's mechanical units first, so a unit of that task wins over a
        /// same-named unit elsewhere. It then searches every other task of the same controller in
        /// Tasks order and returns the first name match. CoordinatedTask is set only for a match
        /// outside the given task; null is returned when no task has the name.
        /// </summary>
        private static RsMechanicalUnit GetMechUnitByName(RsTask task, string MechUnitName, out RsTask CoordinatedTask)
        {
            CoordinatedTask = null;
            foreach (RsMechanicalUnit mechUnit in RsIrc5Controller.FindMechanicalUnitsByTask(task))
            {
                if (mechUnit.Name == MechUnitName)
                {
                    return mechUnit;
                }
            }
            //foreach multitasked
            RsIrc5Controller controller = task.GetInternalParentOfType<RsIrc5Controller>();
            // The controller is reached through the task's parents, and all of its tasks are
            // scanned in order.
            foreach (RsTask t in controller.Tasks)
            {
                // The given task was already searched above.
                if (!t.Equals(task))
                {
                    foreach (RsMechanicalUnit mechUnit in RsIrc5Controller.FindMechanicalUnitsByTask(t))
                    {
                        if (mechUnit.Name == MechUnitName)
                        {
                            CoordinatedTask = t;
                            return mechUnit;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same two-stage search as the overload above, with a flag in place of the matching task.
        /// </summary>
        private static RsMechanicalUnit GetMechUnitByName(RsTask task, string MechUnitName, out bool FoundInOtherTask)
        {
            FoundInOtherTask = false;
            foreach (RsMechanicalUnit mechUnit in RsIrc5Controller.FindMechanicalUnitsByTask(task))
            {
                if (mechUnit.Name == MechUnitName)
                {
                    return mechUnit;
                }
            }
            //foreach multitasked
            RsIrc5Controller controller = task.GetInternalParentOfType<RsIrc5Controller>();
            foreach (RsTask t in controller.Tasks)
            {
                if (!t.Equals(task))
                {
                    foreach (RsMechanicalUnit mechUnit in RsIrc5Controller.FindMechanicalUnitsByTask(t))
                    {
                        if (mechUnit.Name == MechUnitName)
                        {
                            FoundInOtherTask = true;
                            return mechUnit;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the unit of the given task whose mechanism equals Mechanism, or returns null;
        /// other tasks are not searched. Callers that chain GetLogicalAxis onto the result need the
        /// mover to be a unit of this task.
        /// </summary>
        public static RsMechanicalUnit GetMechUnitFromMechanism(RsTask task, Mechanism Mechanism)
        {
            foreach (RsMechanicalUnit mechUnit in RsIrc5Controller.FindMechanicalUnitsByTask(task))
            {
                if (mechUnit.Mechanism.Equals(Mechanism))
                {
                    return mechUnit;
                }
            }
            return null;
        }

        /// <summary>
        /// Treats Values as evenly spaced samples over t in [0, 1] and interpolates linearly
        /// between the two neighbours. A t at or beyond either end returns the list element itself,
        /// not a copy. With three arrays and t = 0.75: NumSegs is 2, NumSegs * t is 1.5, Index is 1
        /// and remainder is 0.5, so each entry is Values[1] + 0.5 * (Values[2] - Values[1]).
        /// </summary>
        public static double[] GetInterpolatedJointArray(List<double[]> Values, double t)
        {
            if (t >= 1)
            {
                return Values[Values.Count - 1];
            }
            else if (t <= 0)
            {
                return Values[0];
            }
            else
            {
                double NumSegs = Values.Count - 1;
                // Because t < 1 here, Index is at most NumSegs - 1, and Index + 1 stays inside the
                // list.
                int Index = (int)System.Math.Floor(NumSegs * t);
                double remainder = NumSegs * t - System.Math.Floor(NumSegs * t);
                // Zip pairs the later array (a) with the earlier one (b) and stops at the shorter
                // of the two.
                return Values[Index + 1].Zip(Values[Index], (a, b) =>
                {
                    return ((a - b) * remainder + b);
                }).ToArray();
            }
        }

        /// <summary>
        /// Interpolates between only the first two arrays of the pair's list and ignores any
        /// further ones. t is not clamped.
        /// </summary>
        public static double[] InterpolateJointValuePair(KeyValuePair<Mechanism, List<double[]>> Item, double t)
        {
            // Entries of the initial array equal to this marker are copied through instead of
            // blended; the final array is not checked for it.
            const double UnreachableArray = 9e9;
            double[] InitialValues = Item.Value[0];
            double[] InterpolatedValues = (double[])InitialValues.Clone();
            // With a single array in the list, the clone is returned unchanged whatever t is.
            if (Item.Value.Count > 1)
            {
                double[] FinalValues = Item.Value[1];
                for (int n = 0; n < InterpolatedValues.Length; n++)
                {
                    if (InitialValues[n] == UnreachableArray)
                    {
                        InterpolatedValues[n] = UnreachableArray;
                    }
                    else
                    {
                        // Linear blend: initial 0.2, final 0.6 and t = 0.25 give 0.75 * 0.2 + 0.25
                        // * 0.6 = 0.3.
                        InterpolatedValues[n] = (1 - t) * InitialValues[n] + t * FinalValues[n];
                    }
                }
            }
            return InterpolatedValues;
        }
        /// <summary>
        /// Blends two equal-length arrays entry by entry into a new array and throws
        /// ArgumentException on a length mismatch. As in InterpolateJointValuePair, only
        /// initialValues is checked for the marker, and a t outside [0, 1] extrapolates.
        /// </summary>
        public static double[] InterpolateArray(double[] initialValues, double[] targetValues, double t)
        {
            const double UnreachableArray = 9e9;

            if (initialValues.Length != targetValues.Length)
            {
                throw new ArgumentException("Non-matching array lengths.");
            }

            double[] interpolatedValues = new double[initialValues.Length];

            for (int n = 0; n < interpolatedValues.Length; n++)
            {
                if (initialValues[n] == UnreachableArray)
                {
                    interpolatedValues[n] = UnreachableArray;
                }
                else
                {
                    interpolatedValues[n] = (1 - t) * initialValues[n] + t * targetValues[n];
                }
            }

            return interpolatedValues;
        }

        /// <summary>
        /// Builds a joint-motion segment from the end of StartInstruction, or from the present
        /// robot state when it is null, to the end of instr. The segment gets the task mechanism's
        /// start values and external axis increments for both ends. When the end lies on a
        /// robtarget, it also gets end joints solved by inverse kinematics, taking into account
        /// positioners carrying the work object and tracks carrying the robot. If no end values are
        /// found, SegmentComplete is set false.
        /// </summary>
        public static async Task<AnimationPathSegment> GetAnimationJointPathSegment(this RsMoveInstruction instr, RsMoveInstruction StartInstruction)
        {
            AnimationPathSegment segment = new AnimationPathSegment(MotionType.Joint);
            try
            {
                RsTask task = instr.GetInternalParentOfType<RsTask>();
                RsTarget tEnd = instr.GetToTarget();
                RsJointTarget tEndJt = instr.GetToJointTarget();
                RsToolData tool = instr.GetToolData();
                // An instruction without its own tool data falls back to the task's active tool,
                // which the inverse kinematics below uses.
                if (tool == null)
                {
                    tool = task.ActiveTool;
                }
                Matrix4 startMatrix = Matrix4.Identity;
                Mechanism Mech = task.Mechanism;
                segment.MainMechanismName = Mech.Name;

                double[] startValues = new double[0];
                // Start on a robtarget: its world pose sets startMatrix, which is used only for
                // SegmentLength. The joint values come from GetMechanismJointValues, which may
                // update the start instruction's configuration.
                if (StartInstruction != null && StartInstruction.HasToRobTarget())
                {
                    RsTarget tStart = StartInstruction.GetToTarget();
                    startMatrix = tStart.Transform.GlobalMatrix;
                    GetExtAxAnimationPathIncrement(task, tStart.RobTarget.GetExternalAxes(true).GetAxisValues(), segment);
                    AnimationPoint animationPoint = await GetMechanismJointValues(StartInstruction);
                    startValues = animationPoint.JointValues;
                }
                else if (StartInstruction != null)
                {
                    // Start on a joint target: both pose and joint values are read from the stored
                    // joint target.
                    RsJointTarget tStart2 = StartInstruction.GetToJointTarget();
                    startMatrix = tStart2.GetGlobalMatrix();
                    startValues = tStart2.GetJointValues(task.Mechanism, true);
                    GetExtAxAnimationPathIncrement(task, tStart2.GetExternalAxes(true).GetAxisValues(), segment);
                }
                else
                {
                    // No start instruction: the segment starts from where the tool and robot are
                    // now, with the present values of the active external units.
                    startMatrix = tool.Frame.GlobalMatrix;
                    GetExtAxAnimationPathIncrement(task, segment);
                    startValues = Mech.GetJointValues();
                }
                // The start values go in before any end values, so each mechanism's list reads
                // start first.
                segment.AddMechanismPathIncrement(Mech, startValues);

                if (tEnd != null)
                {
                    // The end target's external axes are added as an increment before the robot's
                    // end joints are solved.
                    ExternalAxisValues extAxes = tEnd.RobTarget.GetExternalAxes(true);
                    GetExtAxAnimationPathIncrement(task, extAxes.GetAxisValues(), segment);

                    RsTask coordinatedTask = null;
                    RsMechanicalUnit coordinatedMechanicalUnit = GetUserFrameMechanicalUnit(instr.GetWorkObject(), out coordinatedTask);
                    // Coordinated from another MultiMove task: the positioner's end position comes
                    // from that task's matching sync instruction.
                    if (coordinatedMechanicalUnit != null && coordinatedTask != null)
                    {
                        // if the coordinated mechanical unit is disabled, enable it before doing any calculations
                        if (coordinatedMechanicalUnit.ActivationAllowed && coordinatedMechanicalUnit.ActivationMode == MechanicalUnitActivationMode.OnlyDisabled)
                        {
                            coordinatedMechanicalUnit.ActivationMode = MechanicalUnitActivationMode.Active;
                        }
                        Mechanism coordinatedMechanism = coordinatedMechanicalUnit.Mechanism;
                        RsPathProcedure rsPathProcedure = coordinatedTask.ActivePathProcedure;
                        int mergeValue = 0;
                        // This instruction's sync identifier and merge value select the partner
                        // instruction in the coordinated task's active path procedure. With no
                        // partner, the plain world solve further down is used.
                        string syncIdentifier = instr.GetSyncIdentName(out mergeValue);
                        RsMoveInstruction coordMoveInstruction = rsPathProcedure.GetMultiMoveMoveInstruction(syncIdentifier, mergeValue);
                        if (coordMoveInstruction != null)
                        {
                            // robot base, moved by a track if there is one
                            Matrix4 robotBaseGlobalMatrix = Mech.Transform.GlobalMatrix;
                            Matrix4 toolOffset = Matrix4.Identity;
                            // GetTrackAndOffset returns the mechanism carrying the robot, or null,
                            // and fills toolOffset. toolOffset is applied after the mover's
                            // forward kinematics to reach the robot base.
                            Mechanism robotMover = Mech.GetTrackAndOffset(ref toolOffset);
                            if (robotMover != null)
                            {
                                // The mover unit's logical axes may include -1 entries. When their
                                // count does not match the mover's joints, they are dropped, so
                                // {7, -1} against one track joint becomes {7}. If the counts still
                                // differ, the present base matrix is kept.
                                int[] LogicalAxis1 = GetMechUnitFromMechanism(task, robotMover).GetLogicalAxis();
                                double[] jV = robotMover.GetJointValues();
                                if (LogicalAxis1.Length != jV.Length)
                                {
                                    LogicalAxis1 = LogicalAxis1.Where(a => !(a == -1)).ToArray();
                                }
                                if (LogicalAxis1.Length == jV.Length)
                                {
                                    // The mover's joint values are read from the end target's
                                    // external axes at those logical axes, so the base is placed
                                    // where the track will be at the end of the move.
                                    jV = extAxes.GetAxisValues(LogicalAxis1);
                                    ForwardKinematicsResult robotMoverResult = ForwardKinematicsResult.NoError;
                                    Matrix4 robotMoverFrame = robotMover.CalculateForwardKinematics(jV, ref robotMoverResult);
                                    if (robotMoverResult == ForwardKinematicsResult.NoError)
                                    {
                                        robotBaseGlobalMatrix = robotMoverFrame * toolOffset;
                                    }
                                }
                            }

                            Matrix4 localBaseMatrix = Matrix4.Identity;
                            // Positioner frame at its present joint values. Its inverse takes the
                            // end target out of the present positioner pose before the target is
                            // carried to the positioner's end pose.
                            Matrix4 extAxisStartMatrix = GetExtAxLastJointFrame(coordinatedMechanicalUnit);
                            // The coordinated mechanism is a robot. Its start and end joints come
                            // from the partner instruction and the move before it, either solved
                            // by inverse kinematics or read from joint targets.
                            if (coordinatedMechanism.MechanismType == MechanismType.SerialKinematicsRobot)
                            {
                                // Both default to the present joints, so a missing prior
                                // instruction or a null StartInstruction leaves the coordinated
                                // start at the present pose.
                                double[] coordStartValues = coordinatedMechanism.GetJointValues();
                                double[] coordEndValues = coordinatedMechanism.GetJointValues();
                                RsMoveInstruction coordInstruction_1_2 = coordMoveInstruction.GetPriorMoveInstruction();
                                if (coordMoveInstruction.HasToRobTarget())
                                {
                                    RsTarget T10 = coordMoveInstruction.GetToTarget();
                                    RsToolData tool10 = coordMoveInstruction.GetToolData();
                                    coordEndValues = await coordinatedMechanism.CalculateInverseKinematicsAsync(T10, tool10, true);
                                }
                                else
                                {
                                    RsJointTarget JT = coordMoveInstruction.GetToJointTarget();
                                    coordEndValues = JT.GetJointValues(coordinatedMechanism, true);
                                }
                                // The coordinated start is taken from the move before the partner
                                // only when this segment itself has a start instruction.
                                if (StartInstruction != null && coordInstruction_1_2 != null)
                                {
                                    if (coordInstruction_1_2.HasToRobTarget())
                                    {
                                        RsTarget T12 = coordInstruction_1_2.GetToTarget();
                                        RsToolData tool12 = coordInstruction_1_2.GetToolData();
                                        coordStartValues = await coordinatedMechanism.CalculateInverseKinematicsAsync(T12, tool12, true);
                                    }
                                    else
                                    {
                                        RsJointTarget JT = coordInstruction_1_2.GetToJointTarget();
                                        coordStartValues = JT.GetJointValues(coordinatedMechanism, true);
                                    }
                                }
                                // Start and end are added in that order, which gives the
                                // coordinated mechanism a two-entry list.
                                segment.AddMechanismPathIncrement(coordinatedMechanism, coordStartValues);
                                segment.AddMechanismPathIncrement(coordinatedMechanism, coordEndValues);

                                // gBaseMatrix = positioner end frame * inverse(positioner present
                                // frame) * target world pose, that is, the target moved along with
                                // the positioner. localBaseMatrix then expresses that pose
                                // relative to the robot base found above.
                                Matrix4 Extlast = GetExtAxLastJointFrame(coordinatedMechanicalUnit, coordEndValues);
                                Matrix4 gBaseMatrix = Extlast.Multiply(extAxisStartMatrix.Inverse().Multiply(tEnd.Transform.GlobalMatrix));
                                localBaseMatrix = robotBaseGlobalMatrix.Inverse().Multiply(gBaseMatrix);
                                // The length is measured from the start pose to the moved target,
                                // not to the target's present position.
                                segment.SegmentLength = startMatrix.Translation.Distance(gBaseMatrix.Translation);
                            }
                            else if (coordinatedMechanism.MechanismType == MechanismType.TrackMotion)
                            {
                                // The coordinated mechanism is a track-type unit. The coordinated
                                // task's present active-unit values are added first, then the
                                // partner instruction's external axes, so the partner must be a
                                // joint-target move here.
                                GetExtAxAnimationPathIncrement(coordinatedTask, segment);
                                extAxes = coordMoveInstruction.GetToJointTarget().GetExternalAxes(true);
                                GetExtAxAnimationPathIncrement(coordinatedTask, extAxes.GetAxisValues(), segment);
                                // The partner's axis values are read at the unit's logical axes
                                // and give the track frame at the end of the move.
                                double[] jvs = extAxes.GetAxisValues(coordinatedMechanicalUnit.GetLogicalAxis());
                                Matrix4 LocalEntLast = GetExtAxLastJointFrame(coordinatedMechanicalUnit, jvs);
                                Matrix4 trackFrame = LocalEntLast.Multiply(extAxisStartMatrix.Inverse().Multiply(tEnd.Transform.GlobalMatrix));
                                localBaseMatrix = robotBaseGlobalMatrix.Inverse().Multiply(trackFrame);
                                segment.SegmentLength = startMatrix.Translation.Distance(trackFrame.Translation);
                            }

                            // Multi-axis robots solve with an arm angle taken from the end target.
                            // Other robots solve a pose and then check the configuration against
                            // the end target's.
                            double[] endValues = null;
                            if (task.Mechanism.MultiAxisRobot)
                            {
                                endValues = await CalculateInverseKinematicsAsyncMultiAxesRobot(task, Mech, localBaseMatrix, tool, false, tEnd);
                            }
                            else
                            {
                                endValues = await CalculateInverseKinematicsAsync(task, Mech, localBaseMatrix, tool, false, tEnd.RobTarget.ConfigurationData);
                            }
                            if (endValues != null)
                            {
                                segment.AddMechanismPathIncrement(Mech, endValues);
                            }
                            else
                            {
                                // No solution: the segment keeps only the start values and is
                                // marked incomplete.
                                segment.SegmentComplete = false;
                            }
                        }
                        else
                        {
                            // No partner instruction: the target is solved in world without moving
                            // any positioner, and the length is the straight distance from start
                            // to target.
                            segment.SegmentLength = startMatrix.Translation.Subtract(tEnd.Transform.GlobalMatrix.Translation).Length();
                            double[] endValues = await Mech.CalculateInverseKinematicsAsync(tEnd, tool, true);
                            // Direct inverse kinematics failed. All configurations for instr are
                            // listed, and the one whose text matches the target's configuration is
                            // used, or the first when none matches. An empty list leaves endValues
                            // null.
                            if (endValues == null)
                            {
                                // if not found, use the configuration matching the target
                                ConfigurationData[] jvsAllCnfgs = await Mech.GetAllConfigurationsAsync(instr, true);
                                if (jvsAllCnfgs.Length != 0)
                                {
                                    int rigth = 0;
                                    for (int wix = 0; wix < jvsAllCnfgs.Length; wix++)
                                    {
                                        if (tEnd.RobTarget.ConfigurationData.ToString() == jvsAllCnfgs[wix].ToString())
                                        {
                                            rigth = wix;
                                            break;
                                        }
                                    }
                                    endValues = jvsAllCnfgs[rigth].GetJointValues();
                                }
                            }
                            if (endValues != null)
                            {
                                segment.AddMechanismPathIncrement(Mech, endValues);
                            }
                            else
                            {
                                segment.SegmentComplete = false;
                            }
                        }
                    }
                    else if (coordinatedMechanicalUnit != null)
                    {
                        // coordinated workobject without a sync instruction, use the target external axes
                        Matrix4 robotBaseGlobalMatrix = Mech.Transform.GlobalMatrix;
                        // Positioner in the same task: its end position is read from the end
                        // target's own external axes. The robot base is recomputed here the same
                        // way as in the MultiMove branch above.
                        Matrix4 toolOffset = Matrix4.Identity;
                        Mechanism robotMover = Mech.GetTrackAndOffset(ref toolOffset);
                        if (robotMover != null)
                        {
                            int[] LogicalAxis1 = GetMechUnitFromMechanism(task, robotMover).GetLogicalAxis();
                            double[] jV = robotMover.GetJointValues();
                            if (LogicalAxis1.Length != jV.Length)
                            {
                                LogicalAxis1 = LogicalAxis1.Where(a => !(a == -1)).ToArray();
                            }
                            if (LogicalAxis1.Length == jV.Length)
                            {
                                jV = extAxes.GetAxisValues(LogicalAxis1);
                                ForwardKinematicsResult robotMoverResult = ForwardKinematicsResult.NoError;
                                Matrix4 robotMoverFrame = robotMover.CalculateForwardKinematics(jV, ref robotMoverResult);
                                if (robotMoverResult == ForwardKinematicsResult.NoError)
                                {
                                    robotBaseGlobalMatrix = robotMoverFrame * toolOffset;
                                }
                            }
                        }
                        Matrix4 extAxisStartMatrix = GetExtAxLastJointFrame(coordinatedMechanicalUnit);
                        double[] jVAx = extAxes.GetAxisValues(coordinatedMechanicalUnit.GetLogicalAxis());
                        // Positioner frame at the target's axis values. Combined with the inverse
                        // of the present frame, it carries the target from the present positioner
                        // pose to the pose the target was programmed with.
                        Matrix4 trackFrame = GetExtAxLastJointFrame(coordinatedMechanicalUnit, jVAx);
                        Matrix4 gBaseMatrix = trackFrame.Multiply(extAxisStartMatrix.Inverse().Multiply(tEnd.Transform.GlobalMatrix));
                        Matrix4 localBaseMatrix = robotBaseGlobalMatrix.Inverse().Multiply(gBaseMatrix);
                        segment.SegmentLength = startMatrix.Translation.Distance(gBaseMatrix.Translation);
                        // This overload takes the instruction and falls back to the instruction's
                        // configuration list when the direct solve gives another configuration.
                        double[] endValues = await CalculateInverseKinematicsAsync(instr, Mech, localBaseMatrix, tool, false, tEnd.RobTarget.ConfigurationData);
                        if (endValues != null)
                        {
                            segment.AddMechanismPathIncrement(Mech, endValues);
                        }
                        else
                        {
                            segment.SegmentComplete = false;
                        }
                    }
                    else
                    {
                        // Work object not carried by a positioner: a plain world solve, with the
                        // same configuration fallback as above.
                        segment.SegmentLength = startMatrix.Translation.Subtract(tEnd.Transform.GlobalMatrix.Translation).Length();
                        double[] endValues = await Mech.CalculateInverseKinematicsAsync(tEnd, tool, true);
                        if (endValues == null)
                        {
                            // if not found, use the configuration matching the target
                            ConfigurationData[] jvsAllCnfgs = await Mech.GetAllConfigurationsAsync(instr, true);
                            if (jvsAllCnfgs.Length != 0)
                            {
                                int rigth = 0;
                                for (int wix = 0; wix < jvsAllCnfgs.Length; wix++)
                                {
                                    if (tEnd.RobTarget.ConfigurationData.ToString() == jvsAllCnfgs[wix].ToString())
                                    {
                                        rigth = wix;
                                        break;
                                    }
                                }
                                endValues = jvsAllCnfgs[rigth].GetJointValues();
                            }
                        }
                        if (endValues != null)
                        {
                            segment.AddMechanismPathIncrement(Mech, endValues);
                        }
                        else
                        {
                            segment.SegmentComplete = false;
                        }
                    }
                }
                else if (tEndJt != null)
                {
                    // End on a joint target: external axes and robot joint values are read from
                    // it, with no inverse kinematics and no reachability check.
                    ExternalAxisValues extAx = tEndJt.GetExternalAxes(true);
                    GetExtAxAnimationPathIncrement(task, extAx.GetAxisValues(), segment);
                    segment.AddMechanismPathIncrement(Mech, tEndJt.GetJointValues(Mech, true));
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown; callers get whatever has been added to the
                // segment so far.
                ApplicationLogger.LogException(e);
            }
            return segment;
        }

        /// <summary>
        /// Builds a joint segment that moves from the present state to the end of MvInstr. Present
        /// values of active external units are added first, then the target's external axes. For
        /// the coordinated mechanism and the task mechanism, when set, the present joints and the
        /// resolved joints are added as start and end, and both ends are marked reachable.
        /// SegmentComplete is set false before the segment is returned. Without either target kind,
        /// a fresh empty segment is returned.
        /// </summary>
        public static async Task<AnimationPathSegment> GetAnimatedJointMove(this RsMoveInstruction MvInstr)
        {
            AnimationPathSegment jointMove = new AnimationPathSegment(MotionType.Joint);
            try
            {
                RsTask task = MvInstr.GetInternalParentOfType<RsTask>();
                Mechanism Mech = task.Mechanism;
                jointMove.MainMechanismName = Mech.Name;

                GetExtAxAnimationPathIncrement(task, jointMove);

                AnimationPoint MechanismExternalVals = new AnimationPoint();
                RsTarget tStart = MvInstr.GetToTarget();
                RsJointTarget StartJT = MvInstr.GetToJointTarget();
                if (tStart != null)
                {
                    MechanismExternalVals = await GetMechanismJointValues(MvInstr);

                    //Included jV from the targets
                    GetExtAxAnimationPathIncrement(task, tStart.RobTarget.GetExternalAxes(true).GetAxisValues(), jointMove);
                }
                else if (StartJT != null)
                {
                    MechanismExternalVals = new AnimationPoint(task.Mechanism, StartJT.GetJointValues(task.Mechanism, true));

                    //Included jV from the targets
                    GetExtAxAnimationPathIncrement(task, StartJT.GetExternalAxes(true).GetAxisValues(), jointMove);
                }
                else
                {
                    //No data found
                    return new AnimationPathSegment(MotionType.Joint);
                }

                // Coordinated mechanism first, then the task mechanism, each as present values
                // followed by resolved ones.
                if (MechanismExternalVals.CordinationdMechanism != null)
                {
                    jointMove.AddMechanismPathIncrement(MechanismExternalVals.CordinationdMechanism, MechanismExternalVals.CordinationdMechanism.GetJointValues());
                    jointMove.StartPointReachable = true;
                    jointMove.AddMechanismPathIncrement(MechanismExternalVals.CordinationdMechanism, MechanismExternalVals.CordinationdJointValues);
                    jointMove.EndPointReachable = true;
                }
                if (MechanismExternalVals.TaskMechanism != null)
                {
                    jointMove.AddMechanismPathIncrement(MechanismExternalVals.TaskMechanism, MechanismExternalVals.TaskMechanism.GetJointValues());
                    jointMove.StartPointReachable = true;
                    jointMove.AddMechanismPathIncrement(MechanismExternalVals.TaskMechanism, MechanismExternalVals.JointValues);
                    jointMove.EndPointReachable = true;
                }

                jointMove.SegmentComplete = false;
                return jointMove;
            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e);
            }
            return jointMove;
        }

        /// <summary>
        /// Builds a joint segment from the end of StartMvInstr to the end of MvInstr, resolving
        /// both ends through GetMechanismJointValues or stored joint targets. StartMvInstr is
        /// dereferenced directly, so a null start ends in the catch below with an empty segment.
        /// Each end is reachable when its resolved joint values exist. An unreachable end marks the
        /// segment incomplete and adds no end values.
        /// </summary>
        public static async Task<AnimationPathSegment> GetAnimatedJointMove(this RsMoveInstruction MvInstr, RsMoveInstruction StartMvInstr)
        {
            AnimationPathSegment jointMovePathSegment = new AnimationPathSegment(MotionType.Joint);
            try
            {
                RsTask task = MvInstr.GetInternalParentOfType<RsTask>();
                Mechanism mechanism = task.Mechanism;
                jointMovePathSegment.MainMechanismName = mechanism.Name;
                
                AnimationPoint StartJointValues = new AnimationPoint();
                RsTarget tStart = StartMvInstr.GetToTarget();
                RsJointTarget StartJT = StartMvInstr.GetToJointTarget();
                if (tStart != null)
                {
                    StartJointValues = await GetMechanismJointValues(StartMvInstr);
                    
                    //Included jV from the targets
                    GetExtAxAnimationPathIncrement(task, tStart.RobTarget.GetExternalAxes(true).GetAxisValues(), jointMovePathSegment);
                }
                else if (StartJT != null)
                {
                    StartJointValues = new AnimationPoint(task.Mechanism, StartJT.GetJointValues(task.Mechanism, true));

                    //Included jV from the targets
                    GetExtAxAnimationPathIncrement(task, StartJT.GetExternalAxes(true).GetAxisValues(), jointMovePathSegment);
                }

                //Set if there are valid start joints
                jointMovePathSegment.StartPointReachable = StartJointValues.JointValues != null;

                AnimationPoint EndJointValues = new AnimationPoint();
                RsTarget tEnd = MvInstr.GetToTarget();
                RsJointTarget EndJT = MvInstr.GetToJointTarget();
                if (tEnd != null)
                {
                    EndJointValues = await GetMechanismJointValues(MvInstr);

                    // need to initialize extax before adding in targets
                    if (jointMovePathSegment.MechanismList.Count == 0)
                    {
                        // The start branch normally fills MechanismList. When it did not, present
                        // external values are added here so the target's values have a start to
                        // move from.
                        GetExtAxAnimationPathIncrement(task, jointMovePathSegment);
                    }

                    //Included jV from the targets
                    GetExtAxAnimationPathIncrement(task, tEnd.RobTarget.GetExternalAxes(true).GetAxisValues(), jointMovePathSegment);
                }
                else if (EndJT != null)
                {
                    EndJointValues = new AnimationPoint(task.Mechanism, EndJT.GetJointValues(task.Mechanism, true));

                    // need to initialize extax before adding in targets
                    if (jointMovePathSegment.MechanismList.Count == 0)
                    {
                        GetExtAxAnimationPathIncrement(task, jointMovePathSegment);
                    }

                    //Included jV from the targets
                    GetExtAxAnimationPathIncrement(task, EndJT.GetExternalAxes(true).GetAxisValues(), jointMovePathSegment);
                }

                //Set if there are valid end joints
                jointMovePathSegment.EndPointReachable = EndJointValues.JointValues != null;

                // The coordinated mechanism is added only when the end is reachable. Its start is
                // the start point's coordinated values if that point had any, otherwise the
                // present joints.
                if (EndJointValues.CordinationdMechanism != null && jointMovePathSegment.EndPointReachable)
                {
                    // coordinated mechanism, only needed if EndPointReachable
                    if (StartJointValues.CordinationdMechanism != null)
                    {
                        jointMovePathSegment.AddMechanismPathIncrement(StartJointValues.CordinationdMechanism, StartJointValues.CordinationdJointValues);
                    }
                    else
                    {
                        jointMovePathSegment.AddMechanismPathIncrement(EndJointValues.CordinationdMechanism, EndJointValues.CordinationdMechanism.GetJointValues());
                    }
                    jointMovePathSegment.AddMechanismPathIncrement(EndJointValues.CordinationdMechanism, EndJointValues.CordinationdJointValues);

                }
                // The task mechanism's start is added only for a reachable start, so a segment can
                // hold an end without a start.
                if (jointMovePathSegment.StartPointReachable)
                {
                    jointMovePathSegment.AddMechanismPathIncrement(StartJointValues.TaskMechanism, StartJointValues.JointValues);
                }
                if (jointMovePathSegment.EndPointReachable)
                {
                    jointMovePathSegment.AddMechanismPathIncrement(EndJointValues.TaskMechanism, EndJointValues.JointValues);
                }
                else
                {
                    jointMovePathSegment.SegmentComplete = false;
                }
                return jointMovePathSegment;
            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e);
            }
            return jointMovePathSegment;
        }

        /// <summary>
        /// Builds a joint segment holding only external axis increments: the start instruction's
        /// joint-target external axes, or present values when there is no start, followed by the
        /// end joint target's. The robot mechanism itself gets no values. StartInstruction must end
        /// on a joint target; otherwise the exception is logged and the partial segment is
        /// returned.
        /// </summary>
        public static AnimationPathSegment GetExternalAxesAnimationJointPathSegment(this RsMoveInstruction instr, RsMoveInstruction StartInstruction)
        {
            AnimationPathSegment segment = new AnimationPathSegment(MotionType.Joint);
            try
            {
                RsTask task = instr.GetInternalParentOfType<RsTask>();
                RsJointTarget t = instr.GetToJointTarget();
                Mechanism Mech = task.Mechanism;
                segment.MainMechanismName = Mech.Name;
                if (StartInstruction != null)
                {
                    RsJointTarget tStart2 = StartInstruction.GetToJointTarget();
                    tStart2.GetJointValues(task.Mechanism, true);
                    GetExtAxAnimationPathIncrement(task, tStart2.GetExternalAxes(true).GetAxisValues(), segment);
                }
                else
                {
                    GetExtAxAnimationPathIncrement(task, segment);
                }
                if (t != null)
                {
                    ExternalAxisValues extAx = t.GetExternalAxes(true);
                    GetExtAxAnimationPathIncrement(task, extAx.GetAxisValues(), segment);
                }
            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e);
            }
            return segment;
        }

        /// <summary>
        /// Resolves the joint values an instruction's end puts on the task's robot. When the work
        /// object is carried by a positioner in another task, it also resolves them for that
        /// coordinated mechanism. Robtargets go through inverse kinematics with the track and
        /// positioner cases below; joint targets are read directly. For joint motions, and after
        /// the fallback in the last branch, a differing configuration is written back to the
        /// instruction under undo. A null instruction gives a default point.
        /// </summary>
        private static async Task<AnimationPoint> GetMechanismJointValues(RsMoveInstruction MvInstr)
        {
            AnimationPoint retAnimate = new AnimationPoint();
            if (MvInstr == null)
            {
                return retAnimate;
            }
            RsTask task = MvInstr.GetInternalParentOfType<RsTask>();
            Mechanism mechanism = task.Mechanism;

            if (MvInstr.HasToRobTarget())
            {
                // Handle MultiMove when using tracks, coordinated WorkObjects same for all tasks, but can be
                // on a non-coordinated task, use Sync messages to find the coordinated task for the coordinated mechUnit
                RsTask coordinatedTask = null;
                RsMechanicalUnit coordinatedMechanicalUnit = MathHelper.GetUserFrameMechanicalUnit(MvInstr.GetWorkObject(), out coordinatedTask);
                if (coordinatedMechanicalUnit != null && coordinatedTask != null)
                {
                    int mergeValue = 0;
                    string syncIdentifier = MvInstr.GetSyncIdentName(out mergeValue);
                    RsMoveInstruction coordMoveInstruction = coordinatedTask.ActivePathProcedure.GetMultiMoveMoveInstruction(syncIdentifier, mergeValue);
                    // A partner that is reachable, has stored joint values and has an Executed
                    // configuration status gives a first coordinated point from those stored
                    // values. The branches below may replace it.
                    if (coordMoveInstruction != null && coordMoveInstruction.HasToRobTarget())
                    {
                        RsRobTarget rsCoordMoverTarget = coordMoveInstruction.GetToRobTarget();
                        double[] coordJointValues = rsCoordMoverTarget.ConfigurationData.GetJointValues();
                        if (coordMoveInstruction.Reachable == ReachabilityState.Reachable && coordJointValues.Length > 0 && rsCoordMoverTarget.ConfigurationStatus == ConfigurationStatus.Executed)
                        {
                            retAnimate = new AnimationPoint(coordinatedTask.Name, coordinatedTask.Mechanism, coordJointValues);
                        }
                    }
                }

                RsToolData tool = MvInstr.GetToolData();
                RsTarget target = MvInstr.GetToTarget();
                // The target's configuration is the one the solves below must match.
                ConfigurationData robCnfg = target.RobTarget.ConfigurationData;
                double[] jv = robCnfg.GetJointValues();
                ExternalAxisValues extAxes = target.RobTarget.GetExternalAxes(true);
                if (coordinatedMechanicalUnit != null && coordinatedTask != null)
                {
                    // if the CoordinatedMechanicalUnit is disabled, then enable before doing any calcs
                    if (coordinatedMechanicalUnit.ActivationAllowed && coordinatedMechanicalUnit.ActivationMode == MechanicalUnitActivationMode.OnlyDisabled)
                    {
                        coordinatedMechanicalUnit.ActivationMode = MechanicalUnitActivationMode.Active;
                    }
                    Mechanism coordinatedMechanism = coordinatedMechanicalUnit.Mechanism;
                    RsPathProcedure rsPathProcedure = coordinatedTask.ActivePathProcedure;
                    int mergeValue = 0;
                    string syncIdentifier = MvInstr.GetSyncIdentName(out mergeValue);
                    RsMoveInstruction coordMoveInstruction = rsPathProcedure.GetMultiMoveMoveInstruction(syncIdentifier, mergeValue);
                    if (coordMoveInstruction != null)
                    {
                        bool isMovedByTrack = false;
                        // The robot's base in world, placed by the track at the target's external
                        // axis values when a track carries it.
                        Matrix4 robotBaseGlobalMatrix = GetTaskMechanismBaseLocation(task, extAxes, out isMovedByTrack);
                        Matrix4 gWorldBaseMatrix = Matrix4.Identity;
                        Matrix4 gExtAxisStartMatrix = MathHelper.GetExtAxLastJointFrame(coordinatedMechanicalUnit);
                        if (coordinatedMechanism.MechanismType == MechanismType.SerialKinematicsRobot)
                        {
                            double[] jvs = coordinatedMechanism.GetJointValues();
                            if (coordMoveInstruction.HasToRobTarget())
                            {
                                RsTarget T10 = coordMoveInstruction.GetToTarget();
                                RsToolData tool10 = coordMoveInstruction.GetToolData();
                                jvs = await coordinatedMechanism.CalculateInverseKinematicsAsync(T10, tool10, true);
                            }
                            else
                            {
                                RsJointTarget JT = coordMoveInstruction.GetToJointTarget();
                                jvs = JT.GetJointValues(coordinatedMechanism, true);
                            }

                            // Same construction as in GetAnimationJointPathSegment: the target is
                            // carried from the present positioner pose to its end pose, then
                            // expressed in the robot base frame.
                            Matrix4 Extlast = GetExtAxLastJointFrame(coordinatedMechanicalUnit, jvs);
                            Matrix4 gBaseMatrix = Extlast.Multiply(gExtAxisStartMatrix.Inverse().Multiply(target.Transform.GlobalMatrix));
                            gWorldBaseMatrix = robotBaseGlobalMatrix.Inverse().Multiply(gBaseMatrix);

                            // The coordinated point records the partner robot's solved joints and
                            // replaces the stored values taken above.
                            retAnimate = new AnimationPoint(coordinatedTask.Name, coordinatedMechanism, jvs);
                        }
                        else if (coordinatedMechanism.MechanismType == MechanismType.TrackMotion)
                        {
                            // For a track-type coordinated unit, the axis values come from the
                            // partner's joint target, and the point also records the unit.
                            extAxes = coordMoveInstruction.GetToJointTarget().GetExternalAxes(true);

                            double[] jvs = extAxes.GetAxisValues(coordinatedMechanicalUnit.GetLogicalAxis());
                            Matrix4 LocalEntLast = GetExtAxLastJointFrame(coordinatedMechanicalUnit, jvs);
                            Matrix4 trackFrame = LocalEntLast.Multiply(gExtAxisStartMatrix.Inverse().Multiply(target.Transform.GlobalMatrix));
                            gWorldBaseMatrix = robotBaseGlobalMatrix.Inverse().Multiply(trackFrame);
                            retAnimate = new AnimationPoint(coordinatedTask.Name, coordinatedMechanism, jvs, coordinatedMechanicalUnit);
                        }
                        if (task.Mechanism.MultiAxisRobot)
                        {
                            jv = await CalculateInverseKinematicsAsyncMultiAxesRobot(task, mechanism, gWorldBaseMatrix, tool, false, target);
                        }
                        else
                        {
                            jv = await CalculateInverseKinematicsAsync(task, mechanism, gWorldBaseMatrix, tool, false, robCnfg);
                        }
                        if (jv != null)
                        {
                            // Joint values are converted to a configuration and back, so the
                            // values returned are those of currentconfigData rather than jv
                            // itself.
                            ConfigurationData currentconfigData = mechanism.GetConfiguration(jv);
                            // Only joint motions get their configuration and status rewritten, and
                            // only when they differ from the solved ones.
                            if (MvInstr.GetMotionType() == MotionType.Joint && MvInstr.ConfigurationAndOrStatusNeedToBeUpdated(currentconfigData, ConfigurationStatus.Executed))
                            {
                                // update the Rapid Instruction, using undo now, so it doesn't effect Animation Routine
                                ProcessPacHelper.WithUndoAppend("Updated Configuration: ", () =>
                                {
                                    MoveToHelper.SetToPointConfiguration(MvInstr, currentconfigData, ConfigurationStatus.Executed);
                                });
                            }

                            // Handle positioners for MultiMove tasks
                            retAnimate.UpdateMainValues(mechanism, currentconfigData.GetJointValues());
                            // Returns inside the branch. With no solution, control falls to the
                            // final return, and the point holds only the coordinated values.
                            return retAnimate;
                        }
                    }
                    else
                    {
                        // No partner instruction: a plain world solve, falling back to the listed
                        // configuration whose text matches the target's, or to the first one.
                        jv = await mechanism.CalculateInverseKinematicsAsync(target, tool, true);
                        if (jv == null)
                        {
                            // if not found, use the configuration matching the target
                            ConfigurationData[] jvsAllCnfgs = await mechanism.GetAllConfigurationsAsync(MvInstr, true);
                            if (jvsAllCnfgs.Length != 0)
                            {
                                int rigth = 0;
                                for (int wix = 0; wix < jvsAllCnfgs.Length; wix++)
                                {
                                    if (target.RobTarget.ConfigurationData.ToString() == jvsAllCnfgs[wix].ToString())
                                    {
                                        rigth = wix;
                                        break;
                                    }
                                }
                                jv = jvsAllCnfgs[rigth].GetJointValues();
                            }
                        }
                        if (jv != null)
                        {
                            ConfigurationData currentconfigData = mechanism.GetConfiguration(jv);
                            if (MvInstr.GetMotionType() == MotionType.Joint && MvInstr.ConfigurationAndOrStatusNeedToBeUpdated(currentconfigData, ConfigurationStatus.Executed))
                            {
                                // update the Rapid Instruction, using undo now, so it doesn't effect Animation Routine
                                ProcessPacHelper.WithUndoAppend("Updated Configuration: ", () =>
                                {
                                    MoveToHelper.SetToPointConfiguration(MvInstr, currentconfigData, ConfigurationStatus.Executed);
                                });
                            }
                            return new AnimationPoint(mechanism, currentconfigData.GetJointValues());
                        }
                    }
                }
                else if(coordinatedMechanicalUnit != null)
                {
                    // sync instruction not available, but need to handle coordinated workobjects
                    // get local frame.  This needs to have the same reference frame as the workobject and robot, NOT tgt coords.
                    bool IsMovedByTrack = false;
                    // Positioner in the same task: the robot base comes from the track at the
                    // target's axes, the positioner is carried to the target's own axis values,
                    // and the solve is done in the base frame.
                    Matrix4 robotBaseGlobalMatrix = GetTaskMechanismBaseLocation(task, extAxes, out IsMovedByTrack);
                    Matrix4 localBaseMatrix = Matrix4.Identity;
                    Matrix4 extAxisStartMatrix = MathHelper.GetExtAxLastJointFrame(coordinatedMechanicalUnit);
                    double[] jVAx = extAxes.GetAxisValues(coordinatedMechanicalUnit.GetLogicalAxis());

                    // project track config
                    Matrix4 trackFrame = MathHelper.GetExtAxLastJointFrame(coordinatedMechanicalUnit, jVAx);
                    Matrix4 gBaseMatrix = trackFrame.Multiply(extAxisStartMatrix.Inverse().Multiply(target.Transform.GlobalMatrix));
                    localBaseMatrix = robotBaseGlobalMatrix.Inverse().Multiply(gBaseMatrix);
                    jv = await CalculateInverseKinematicsAsync(MvInstr, mechanism, localBaseMatrix, tool, false, robCnfg);
                    if (jv != null)
                    {
                        // need to calc config so table doesn't go into config mismatch.
                        ConfigurationData currentconfigData = mechanism.GetConfiguration(jv);
                        if (MvInstr.GetMotionType() == MotionType.Joint && MvInstr.ConfigurationAndOrStatusNeedToBeUpdated(currentconfigData, ConfigurationStatus.Executed))
                        {
                            // update the Rapid Instruction, using undo now, so it doesn't effect Animation Routine
                            ProcessPacHelper.WithUndoAppend("Updated Configuration: ", () =>
                            {
                                MoveToHelper.SetToPointConfiguration(MvInstr, currentconfigData, ConfigurationStatus.Executed);
                            });
                        }
                        return new AnimationPoint(mechanism, currentconfigData.GetJointValues());
                    }
                }
                else
                {
                    // The out flag is GetTaskMechanismBaseLocation's IsMovedByTrack. Only a
                    // track-moved base needs the local solve; otherwise the target is solved in
                    // world directly.
                    bool foundTask = false;
                    Matrix4 robotBaseGlobalMatrix = GetTaskMechanismBaseLocation(task, extAxes, out foundTask);
                    if (foundTask)
                    {
                        // get local frame.  This needs to have the same reference frame as the workobject and robot, NOT tgt coords.
                        Matrix4 localBaseMatrix = robotBaseGlobalMatrix.Inverse().Multiply(target.Transform.GlobalMatrix);
                        jv = await CalculateInverseKinematicsAsync(MvInstr, mechanism, localBaseMatrix, tool, false, robCnfg);
                    }
                    else
                    {
                        jv = await task.Mechanism.CalculateInverseKinematicsAsync(target, tool, true);
                    }

                    // Set when the fallback picks the first listed configuration, which is then
                    // written to the instruction even for non-joint motions.
                    bool forceConfigurationUpdate = false;
                    if (jv == null)
                    {
                        // if not found, use the first of all configurations
                        ConfigurationData[] jvsAllCnfgs = await task.Mechanism.GetAllConfigurationsAsync(MvInstr, true);
                        // Unlike the branches above, this fallback does not look for a matching
                        // configuration text; it takes the first listed one.
                        if (jvsAllCnfgs != null && jvsAllCnfgs.Length != 0)
                        {
                            jv = jvsAllCnfgs[0].GetJointValues();
                            forceConfigurationUpdate = true;
                        }
                    }
                    if (jv != null)
                    {
                        ConfigurationData currentconfigData = mechanism.GetConfiguration(jv);
                        if (forceConfigurationUpdate || (MvInstr.GetMotionType() == MotionType.Joint && MvInstr.ConfigurationAndOrStatusNeedToBeUpdated(currentconfigData, ConfigurationStatus.Executed)))
                        {
                            // update the Rapid Instruction, using undo now, so it doesn't effect Animation Routine
                            ProcessPacHelper.WithUndoAppend("Updated Configuration: ", () =>
                            {
                                MoveToHelper.SetToPointConfiguration(MvInstr, currentconfigData, ConfigurationStatus.Executed);
                            });
                        }
                        retAnimate = new AnimationPoint(mechanism, currentconfigData.GetJointValues());
                    }
                }
            }
            else if (mechanism.MechanismType == MechanismType.TrackMotion)
            {
                // Non-robtarget instructions read joint values from their joint target; this
                // branch and the next do the same thing.
                RsJointTarget target = MvInstr.GetToJointTarget();
                retAnimate = new AnimationPoint(mechanism, target.GetJointValues(mechanism, true));
            }
            else
            {
                //for non robottargets
                RsJointTarget target = MvInstr.GetToJointTarget();
                retAnimate = new AnimationPoint(mechanism, target.GetJointValues(mechanism, true));
            }
            return retAnimate;
        }

        /// <summary>
        /// Returns the task robot's base in world. With a track, the mover's joint values are taken
        /// from extAx at the mover unit's logical axes, dropping -1 entries when the count is off.
        /// The base then becomes mover world frame * mover forward kinematics * toolOffset, and
        /// IsMovedByTrack is set. A count mismatch or kinematics error leaves the robot's present
        /// global matrix and a false flag.
        /// </summary>
        private static Matrix4 GetTaskMechanismBaseLocation(RsTask task, ExternalAxisValues extAx, out bool IsMovedByTrack)
        {
            // returns the task mechanism base location in world
            IsMovedByTrack = false;
            Matrix4 robotBaseGlobalMatrix = task.Mechanism.Transform.GlobalMatrix;
            Matrix4 toolOffset = Matrix4.Identity;
            Mechanism robotMover = task.Mechanism.GetTrackAndOffset(ref toolOffset);

            if (robotMover != null)
            {
                int[] LogicalAxis1 = GetMechUnitFromMechanism(task, robotMover).GetLogicalAxis();
                double[] jV = robotMover.GetJointValues();
                if (LogicalAxis1.Length != jV.Length)
                {
                    LogicalAxis1 = LogicalAxis1.Where(a => !(a == -1)).ToArray();
                }
                if (LogicalAxis1.Length == jV.Length)
                {
                    jV = extAx.GetAxisValues(LogicalAxis1);
                    ForwardKinematicsResult robotMoverAt0 = ForwardKinematicsResult.NoError;
                    Matrix4 robotMoverAt0_0 = robotMover.CalculateForwardKinematics(jV, ref robotMoverAt0);
                    if (robotMoverAt0 == ForwardKinematicsResult.NoError)
                    {
                        Matrix4 robotMoverRobot0 = robotMoverAt0_0 * toolOffset;
                        robotBaseGlobalMatrix = robotMover.Transform.GlobalMatrix * robotMoverRobot0;
                        IsMovedByTrack = true;
                    }
                }
            }
            return robotBaseGlobalMatrix;
        }

        /// <summary>
        /// Solves pose, given in the mechanism's frame, for the tool and accepts the result only if
        /// its configuration text equals Config's. Otherwise it lists all configurations of instr
        /// and returns the one whose text matches, or the first listed. When that list is null or
        /// empty, the first solve's result is returned even if its configuration differs, and it
        /// may be null.
        /// </summary>
        private static async Task<double[]> CalculateInverseKinematicsAsync(RsMoveInstruction instr, Mechanism mechanism, Matrix4 pose, RsToolData tool, bool FixedObject, ConfigurationData Config)
        {
            double[] jointValues = await mechanism.CalculateInverseKinematicsAsync(pose, tool.Frame.Matrix, FixedObject);
            if (jointValues != null && jointValues.Length > 0)
            {
                // Test if the configuration is the same as desired.
                ConfigurationData checkRobotConfig = mechanism.GetConfiguration(jointValues);
                // Configurations are compared through their ToString text, so two match exactly
                // when their printed forms are identical.
                if (Config.ToString() == checkRobotConfig.ToString())
                {
                    return jointValues;
                }
            }

            // get all configurations and find the matching one
            ConfigurationData[] jointValues2 = await mechanism.GetAllConfigurationsAsync(instr, true);
            if (jointValues2 != null && jointValues2.Length > 0)
            {
                int rigth = 0;
                for (int wix = 0; wix < jointValues2.Length; wix++)
                {
                    if (Config.ToString() == jointValues2[wix].ToString())
                    {
                        rigth = wix;
                        break;
                    }
                }
                jointValues = jointValues2[rigth].GetJointValues();
            }

            return jointValues;
        }

        /// <summary>
        /// Solve for multi-axis robots: the task mechanism is solved with a preferred joint set and
        /// an arm angle, then checked against the reference target's configuration. On a mismatch,
        /// a temporary target is added in world at the pose, and all configurations are listed for
        /// it with the tool. The target is then removed, and the matching or first configuration is
        /// used. A null or empty list leaves the first solve's result.
        /// </summary>
        private static async Task<double[]> CalculateInverseKinematicsAsyncMultiAxesRobot(RsTask task, Mechanism mechanism, Matrix4 pose, RsToolData tool, bool FixedObject, RsTarget ReferenceTarget)
        {
            ExternalAxisValues extAxes = ReferenceTarget.RobTarget.GetExternalAxes(true);
            ConfigurationData config = ReferenceTarget.RobTarget.ConfigurationData;
            double[] preferedConfiguration = config.GetJointValues();
            // A reference target without stored joint values seeds the solve with the robot's
            // present joints.
            if (preferedConfiguration.Length == 0)
            {
                preferedConfiguration = task.Mechanism.GetJointValues();
            }
            // the arm angle is taken from the first external axis of the reference target
            double[] armAngle = new double[] { extAxes.Eax_a };
            // The solve runs on task.Mechanism, while the configuration check below uses the
            // mechanism argument.
            double[] jointValues = await task.Mechanism.CalculateInverseKinematicsAsync(pose, preferedConfiguration, armAngle, tool.Frame.Matrix, false);
            if (jointValues != null && jointValues.Length > 0)
            {
                // Test if the configuration is the same as desired.
                ConfigurationData checkRobotConfig = mechanism.GetConfiguration(jointValues);
                if (config.ToString() == checkRobotConfig.ToString())
                {
                    return jointValues;
                }
            }

            RsTarget testTarget = null;
            // The pose is relative to the mechanism, so it is moved to world before the test
            // target is created.
            Matrix4 poseInWorld = mechanism.Transform.GlobalMatrix.Multiply(pose);
            // Adding and removing the test target each go through their own undo step, and the
            // configuration listing in between uses that target.
            ProcessPacHelper.WithUndoAppend("Add TestTarget", () =>
            {
                testTarget = MoveToHelper.AddTestTarget(task, poseInWorld, config, extAxes, true);
            });

            // get all configurations and find the matching one
            ConfigurationData[] jointValues2 = await mechanism.GetAllConfigurationsAsync(testTarget, tool, true);

            // remove Test Target
            ProcessPacHelper.WithUndoAppend("Remove TestTarget", () =>
            {
                MoveToHelper.RemoveTestTarget(task, testTarget);
            });

            if (jointValues2 != null && jointValues2.Length > 0)
            {
                int rigth = 0;
                for (int wix = 0; wix < jointValues2.Length; wix++)
                {
                    if (config.ToString() == jointValues2[wix].ToString())
                    {
                        rigth = wix;
                        break;
                    }
                }
                jointValues = jointValues2[rigth].GetJointValues();
            }

            return jointValues;
        }

        /// <summary>
        /// Task overload of the configuration-matching solve. Instead of an instruction's
        /// configuration list, it places a temporary target at the world pose in the task's wobj0
        /// work object and lists all configurations for it with the tool. It then removes the
        /// target again, each change in its own undo step. Matching and the null-list case behave
        /// as in the instruction overload.
        /// </summary>
        private static async Task<double[]> CalculateInverseKinematicsAsync(RsTask task, Mechanism mechanism,
                                                                 Matrix4 pose, RsToolData tool, bool FixedObject, ConfigurationData Config)
        {
            double[] jointValues = await mechanism.CalculateInverseKinematicsAsync(pose, tool.Frame.Matrix, FixedObject);
            if (jointValues != null && jointValues.Length > 0)
            {
                // Test if the configuration is the same as desired.
                ConfigurationData checkRobotConfig = mechanism.GetConfiguration(jointValues);
                if (Config.ToString() == checkRobotConfig.ToString())
                {
                    return jointValues;
                }
            }

            // a test target is needed when the IK cannot be solved without using all configurations
            ConfigurationData[] jointValues2;      
            RsTarget testTarget = null;
            RsWorkObject wObj0 = task.GetWorkObjectByName("wobj0");
            Matrix4 poseInWorld = mechanism.Transform.GlobalMatrix.Multiply(pose);

            ProcessPacHelper.WithUndoAppend("Add TestTarget", () =>
            {
                testTarget = MoveToHelper.AddTestTarget(wObj0, poseInWorld);
            });

            jointValues2 = await mechanism.GetAllConfigurationsAsync(testTarget, tool, true);

            // remove Test Target
            ProcessPacHelper.WithUndoAppend("Remove TestTarget", () =>
            {
                MoveToHelper.RemoveTestTarget(task, testTarget);
            });

            if (jointValues2 != null && jointValues2.Length > 0)
            {
                int rigth = 0;
                for (int wix = 0; wix < jointValues2.Length; wix++)
                {
                    if (Config.ToString() == jointValues2[wix].ToString())
                    {
                        rigth = wix;
                        break;
                    }
                }
                jointValues = jointValues2[rigth].GetJointValues();
            }
            return jointValues;
        }

        /// <summary>
        /// Builds a linear or circular path segment from the end of StartInstruction to the end of
        /// instr. Poses are interpolated with ELVEVEL_IPOMatrix, and each step is solved with
        /// ELVEVEL_KinSolver, seeded by the previous step's joints. A move with a via target runs
        /// as two linear legs. External axes are interpolated alongside. When the work object is
        /// carried by a positioner, each step's pose is carried by the positioner's interpolated
        /// frame. A step that cannot be solved marks the segment incomplete.
        /// </summary>
        public static async Task<AnimationPathSegment> GetAnimationLinCircPathSegment(this RsMoveInstruction instr
            , RsMoveInstruction StartInstruction, ConfigurationData StartConfigData
            , bool IsMainMechanism = false, double MaxDistIpoPos = 1, double MaxDistIpoOri = 0.1)
        {
            const double IpoDistFactor = 1000;
            // Increments per interpolation step: the defaults 1 and 0.1 give 1 / 1000 = 0.001 and
            // 0.1 degrees = 0.001745 radians.
            double LinIncrement = MaxDistIpoPos / IpoDistFactor;
            double AngIncrement = MaxDistIpoOri * 0.017453292519943295; // degrees to radians
            int loopCt = 1;
            List<RsTarget> TargetPath = new List<RsTarget>();

            RsTask task = instr.GetInternalParentOfType<RsTask>();
            Mechanism mechanism = task.Mechanism;
            RsToolData tool = instr.GetToolData();
            AnimationPathSegment segment = new AnimationPathSegment(MotionType.Linear);
            // No start instruction: the segment is returned empty, before any target data is set.
            if (StartInstruction == null)
            {
                return segment;
            }
            if (IsMainMechanism)
            {
                segment.MainMechanismName = mechanism.Name;
            }
            RsTarget EndTarget = instr.GetToTarget();
            RsWorkObject workObject = instr.GetWorkObject();
            segment.TargetDataToPoint = new AnimationSegmentTargetData(EndTarget.UniqueId);
            // Circular moves put the circle point first in TargetPath and keep loopCt at 1. A via
            // point instead sets loopCt to 2, so the two entries become two legs.
            if (instr.GetMotionType() == MotionType.Circular)
            {
                segment.MotionType = MotionType.Circular;
                RsTarget midTarget = instr.GetCirTarget();
                TargetPath.Add(midTarget);
                segment.TargetDataMidPoint = new AnimationSegmentTargetData(midTarget.UniqueId);
            }
            else
            {
                RsTarget midTarget = instr.GetViaTarget();
                if (midTarget != null)
                {
                    TargetPath.Add(midTarget);
                    loopCt = 2;
                    segment.TargetDataMidPoint = new AnimationSegmentTargetData(midTarget.UniqueId);
                }
            }
            TargetPath.Add(EndTarget);

            // robot on a track
            Matrix4 toolOffset = Matrix4.Identity;
            // With a robot-carrying mechanism, the solver is built with it, and its unit is kept
            // so track values can be read at each step.
            Mechanism robotMover = mechanism.GetTrackAndOffset(ref toolOffset);
            RsMechanicalUnit robotMUnit = null;
            ELVEVEL_KinSolver kinSolver;
            if (robotMover != null)
            {
                kinSolver = new ELVEVEL_KinSolver(task.Mechanism, robotMover);
                robotMUnit = MathHelper.GetMechUnitFromMechanism(task, robotMover);
            }
            else
            {
                kinSolver = new ELVEVEL_KinSolver(task.Mechanism);
            }

            // coordinated mechanism of a MultiMove task
            double[] coordStartValues = null;
            double[] coordEndValues = null;
            RsTask multiMoveTask = null;
            // Positioner in another MultiMove task: its start and end values default to that
            // task's present external values. They are replaced by the partner instruction's
            // values, and those of the move before it, when the sync identifier is not empty and a
            // partner exists.
            RsMechanicalUnit coordMechUnit = MathHelper.GetUserFrameMechanicalUnit(instr.GetWorkObject(), out multiMoveTask);
            Mechanism coordMechanism = null;
            if (coordMechUnit != null && multiMoveTask != null)
            {
                double[] presentValues = MoveToHelper.GetPresentEaxValues(multiMoveTask);
                coordStartValues = presentValues;
                coordEndValues = presentValues;
                coordMechanism = coordMechUnit.Mechanism;
                int mergeId = 0;
                string syncIdent = instr.GetSyncIdentName(out mergeId);
                // and update with coordinated values if MultiMove Task
                if (syncIdent.Length > 0)
                {
                    RsMoveInstruction coordMoveInstruction = multiMoveTask.ActivePathProcedure.GetMultiMoveMoveInstruction(syncIdent, mergeId);
                    if (coordMoveInstruction != null)
                    {
                        RsMoveInstruction coordInstruction_1_2 = coordMoveInstruction.GetPriorMoveInstruction();
                        // For a robot the values are joints; for other mechanisms they are the
                        // full external axis array of the joint target.
                        coordStartValues = await GetJointValuesForInstruction(multiMoveTask, coordMechanism, coordInstruction_1_2);
                        coordEndValues = await GetJointValuesForInstruction(multiMoveTask, coordMechanism, coordMoveInstruction);
                    }
                }
            }

            // A mechanism attached in the station to another mechanism, without a coordinated
            // track, uses as its base the robot's frame taken at the carrier's home position.
            // Otherwise the task frame is the base.
            bool nonCoordTrack = robotMover == null && GetNonCoordMechanismMover(task.Mechanism) != null;
            Matrix4 robotBaseGlobalMatrix = nonCoordTrack ? GetNonCoordTaskFrame(task.Mechanism, nonCoordTrack) : task.Frame;
            // StartConfigData seeds the first solve. When it holds no joint values, the start
            // target's stored values or the resolved start replace it below.
            double[] robotJoints = StartConfigData.GetJointValues();
            double[] axisStartValues = MoveToHelper.GetPresentEaxValues(task);
            // The default start pose is the tool's present world frame; both start branches below
            // replace it.
            Matrix4 mIpoStart = tool.Frame.GlobalMatrix;
            Matrix4 mEnd = Matrix4.Identity;

            //manage possible start points and verify joint motion is complete
            RsTarget tStart = StartInstruction.GetToTarget();
            RsJointTarget tStartJt = StartInstruction.GetToJointTarget();
            RsToolData startTool = StartInstruction.GetToolData();
            // Robtarget start: the start pose is the target within its work object, with the user
            // frame applied first when it is programmed. The start counts as reachable if the
            // instruction is reachable, if its stored joints lie within 0.5 degrees of the robot's
            // present joints, or if GetMechanismJointValues resolves joints for it.
            if (tStart != null)
            {
                RsRobTarget tStartRob = StartInstruction.GetToRobTarget();
                axisStartValues = tStartRob.GetExternalAxes(true).GetAxisValues();

                mIpoStart = tStart.WorkObject.ObjectFrame.Matrix * tStart.Transform.Matrix;
                if (tStart.WorkObject.UserFrameProgrammed)
                {
                    mIpoStart = tStart.WorkObject.UserFrame.Matrix * mIpoStart;
                }
                if (StartInstruction.Reachable == ReachabilityState.Reachable)
                {
                    if (robotJoints.Length == 0)
                    {
                        robotJoints = tStartRob.ConfigurationData.GetJointValues();
                    }
                    segment.StartPointReachable = true;
                }
                else
                {
                    // The start instruction is not marked reachable, so its stored joints are
                    // compared with the robot's present joints before a full resolve is tried.
                    double[] startValues = task.Mechanism.GetJointValues();
                    if (MathHelper.IsMatchingJointValueArrays(tStartRob.ConfigurationData.GetJointValues(), startValues))
                    {
                        if (robotJoints.Length == 0)
                        {
                            robotJoints = tStartRob.ConfigurationData.GetJointValues();
                        }
                        segment.StartPointReachable = true;
                    }
                    else
                    {
                        // Last resort: resolve the start through GetMechanismJointValues, which
                        // may rewrite the start instruction's configuration.
                        AnimationPoint animationPoint = await GetMechanismJointValues(StartInstruction);
                        if (animationPoint.JointValues != null && animationPoint.JointValues.Length > 0)
                        {
                            if (robotJoints.Length == 0)
                            {
                                robotJoints = animationPoint.JointValues;
                            }
                            segment.StartPointReachable = true;
                        }
                    }
                }
            }
            else if (tStartJt != null)
            {
                // Joint-target start: reachable when its world position is more than 0.001 from
                // the origin. The TCP pose is expressed relative to the base chosen above, and the
                // joint target's joints seed the solver.
                Matrix4 startGlobalMatrix = tStartJt.GetGlobalMatrix();
                segment.StartPointReachable = startGlobalMatrix.Translation.Length() > 0.001;
                axisStartValues = tStartJt.GetExternalAxes(true).GetAxisValues();
                Matrix4 startTcp = startGlobalMatrix.Multiply(tool.Frame.Matrix);
                mIpoStart = robotBaseGlobalMatrix.Inverse().Multiply(startTcp);
                robotJoints = tStartJt.GetJointValues(task.Mechanism, true);
            }
            else
            {
                // A start with neither target kind yields an empty segment.
                return segment;
            }

            ELVEVEL_IPOMatrix mTempIpoMatrix = null;
            double segmentLength = 0;
            RsTarget TargetArc = TargetPath[0];
            bool isCircle = false;
            // Exactly two path entries with loopCt 1 means a circle point; the arc length comes
            // from the three-point circle.
            if (TargetPath.Count == 2 && loopCt == 1)
            {
                mTempIpoMatrix = GetCircInterpolatedPathSegment(startTool, tool, mIpoStart, TargetPath[0], TargetPath[1], LinIncrement, AngIncrement, out segmentLength);
                TargetArc = TargetPath[1];
                isCircle = true;
            }
            else
            {
                // Linear leg to TargetPath[0], which is the via point on two-leg moves; mEnd is
                // kept as the start of the second leg.
                mEnd = TargetArc.WorkObject.ObjectFrame.Matrix * TargetArc.Transform.Matrix;
                if (TargetArc.WorkObject.UserFrameProgrammed)
                {
                    mEnd = TargetArc.WorkObject.UserFrame.Matrix * mEnd;
                }
                mTempIpoMatrix = new ELVEVEL_IPOMatrix(startTool, tool, mIpoStart, mEnd, LinIncrement, AngIncrement);
                segmentLength = mIpoStart.Translation.Distance(mEnd.Translation);
            }
            double[] axisEndValues = TargetArc.RobTarget.GetExternalAxes(true).GetAxisValues();
            segment.SegmentLength += segmentLength;

            for (int ii = 0; ii < loopCt; ii++)
            {
                // Second leg of a via move: external axes run from the via target's values to the
                // end target's, and poses from mEnd to the end target, with the same tool at both
                // ends.
                if (ii == 1) // need to do this for 2nd 2 point segment 
                {
                    axisStartValues = TargetArc.RobTarget.GetExternalAxes(true).GetAxisValues();
                    TargetArc = TargetPath[1];
                    axisEndValues = TargetArc.RobTarget.GetExternalAxes(true).GetAxisValues();

                    Matrix4 mSecondEnd = TargetArc.WorkObject.ObjectFrame.Matrix * TargetArc.Transform.Matrix;
                    if (TargetArc.WorkObject.UserFrameProgrammed)
                    {
                        mSecondEnd = TargetArc.WorkObject.UserFrame.Matrix * mSecondEnd;
                    }
                    mTempIpoMatrix = new ELVEVEL_IPOMatrix(tool, tool, mEnd, mSecondEnd, LinIncrement, AngIncrement);
                }
                for (int j = 0; j < mTempIpoMatrix.Count; j++)
                {
                    // Step fraction: with 5 steps, t runs 0, 0.25, 0.5, 0.75, 1, and it is used
                    // for both the external axes and any positioner values.
                    double t = (double)j / (double)(mTempIpoMatrix.Count - 1);
                    double[] CalculatedAxisValues = MathHelper.InterpolateArray(axisStartValues, axisEndValues, t);
                    MathHelper.GetExtAxAnimationPathIncrement(task, CalculatedAxisValues, segment);

                    Matrix4 mIpo = Matrix4.Identity;
                    // Robot-held work object: the interpolated pose is used as is, with no base or
                    // positioner frame applied.
                    if (workObject.RobotHold)
                    {
                        mIpo = mTempIpoMatrix.ExecuteStep(j);
                    }
                    else if (coordMechUnit != null && multiMoveTask != null)
                    {
                        // Positioner in another task: its values are interpolated between the
                        // partner's start and end, and each step's pose is premultiplied by the
                        // positioner's frame at those values. A robot partner is recorded as joint
                        // increments. Other mechanisms go through the external axis increment and
                        // are mapped to the unit's logical axes.
                        double[] CalculatedMultiMoveRobot = MathHelper.InterpolateArray(coordStartValues, coordEndValues, t);
                        double[] multipyRobsetJV = null;
                        Matrix4 mStep = mTempIpoMatrix.ExecuteStep(j);
                        if (coordMechanism.MechanismType == MechanismType.SerialKinematicsRobot)
                        {
                            multipyRobsetJV = CalculatedMultiMoveRobot;
                            segment.AddMechanismPathIncrement(coordMechanism, multipyRobsetJV);
                        }
                        else
                        {
                            MathHelper.GetExtAxAnimationPathIncrement(multiMoveTask, CalculatedMultiMoveRobot, segment);
                            ExternalAxisValues dataAsJv = new ExternalAxisValues();
                            ExternalAxisValues.SetAxisValues(ref dataAsJv, CalculatedMultiMoveRobot);
                            multipyRobsetJV = dataAsJv.GetAxisValues(coordMechUnit.GetLogicalAxis());
                        }
                        Matrix4 EndForCoordDisp = Matrix4.Identity;
                        // If forward kinematics fails, mIpo stays the identity for this step.
                        if (MathHelper.GetExtAxesToolFrame(coordMechUnit, multipyRobsetJV, out EndForCoordDisp))
                        {
                            mIpo = EndForCoordDisp.Multiply(mStep);
                        }
                    }
                    else if (coordMechUnit != null)
                    {
                        // Positioner in the same task: its frame follows this task's own
                        // interpolated external axes.
                        Matrix4 mStep = mTempIpoMatrix.ExecuteStep(j);
                        ExternalAxisValues dataAsJv = new ExternalAxisValues();
                        ExternalAxisValues.SetAxisValues(ref dataAsJv, CalculatedAxisValues);
                        double[] multipyRobsetJV = dataAsJv.GetAxisValues(coordMechUnit.GetLogicalAxis());
                        Matrix4 EndForCoordDisp = Matrix4.Identity;
                        if (MathHelper.GetExtAxesToolFrame(coordMechUnit, multipyRobsetJV, out EndForCoordDisp))
                        {
                            mIpo = EndForCoordDisp.Multiply(mStep);
                        }
                    }
                    else
                    {
                        // No positioner: the pose is placed on the robot base frame chosen above.
                        mIpo = robotBaseGlobalMatrix * mTempIpoMatrix.ExecuteStep(j);
                    }

                    ELVEVEL_KinResult kinResult;
                    try
                    {
                        // Without seed joints the solver cannot start, so the error is logged and
                        // the segment is returned incomplete.
                        if (robotJoints.Length == 0)
                        {
                            ApplicationLogger.LogError("Config Data not available, Set instruction configuration");
                            segment.SegmentComplete = false;
                            return segment;
                        }
                        // With a track, the track's values for this step are taken from the
                        // interpolated external axes at the track unit's logical axes and passed
                        // to the solver.
                        if (robotMover != null)
                        {
                            ExternalAxisValues trackAxes = new ExternalAxisValues();
                            ExternalAxisValues.SetAxisValues(ref trackAxes, CalculatedAxisValues);
                            double[] trackValues = trackAxes.GetAxisValues(robotMUnit.GetLogicalAxis());
                            kinResult = await kinSolver.KinInverseAsync(tool, robotJoints, trackValues, mIpo);
                        }
                        else
                        {
                            kinResult = await kinSolver.KinInverseAsync(tool, robotJoints, mIpo);
                        }
                    }
                    catch
                    {
                        segment.SegmentComplete = false;
                        return segment;
                    }

                    // A solved step is recorded and becomes the seed of the next, so the path
                    // keeps to one branch of solutions.
                    if (MathHelper.IsReachable(kinSolver.ParentMechanismRobot, kinResult))
                    {
                        segment.AddMechanismPathIncrement(kinSolver.ParentMechanismRobot, kinResult.Joints);
                        robotJoints = kinResult.Joints;
                        // On a circle, the first solved step past t = 0.49 stores the circle
                        // point's configuration. On other moves, the last step stores the end
                        // configuration. On a circle, the last step stores the end configuration
                        // unless it is the step that first passed 0.49.
                        if (isCircle && t > 0.49)
                        {
                            isCircle = false;
                            segment.TargetDataMidPoint.ConfigData = kinSolver.ParentMechanismRobot.GetConfiguration(kinResult.Joints);
                        }
                        else if (j == (mTempIpoMatrix.Count - 1))
                        {
                            segment.TargetDataToPoint.ConfigData = kinSolver.ParentMechanismRobot.GetConfiguration(kinResult.Joints);
                        }
                    }
                    else
                    {
                        // An unsolvable step ends only the current leg's loop; on a two-leg move
                        // the next leg still runs.
                        segment.SegmentComplete = false;
                        break;
                    }

                    // ValidSegmentRange is the solved share of the leg: after step j = 2 of 10, it
                    // is 3 / 10 = 0.3.
                    segment.ValueCount = j + 1;
                    segment.ValidSegmentRange = (double)(j + 1) / (double)mTempIpoMatrix.Count;
                }
            }
            // EndPointReachable is set however the loops ended; SegmentComplete carries any
            // failure.
            segment.EndPointReachable = true;

            return segment;
        }

        /// <summary>
        /// Matches when both arrays are non-null, non-empty and of equal length, and every pair
        /// differs by at most 0.5 degrees in radians. 1.000 and 1.008 match; 1.000 and 1.009 do
        /// not.
        /// </summary>
        private static bool IsMatchingJointValueArrays(double[] array1, double[] array2)
        {
            if (array1 == null || array2 == null)
            {
                return false;
            }
            // allowed difference of 0.5 degrees
            double initialDiff = 0.008726646259971648;

            // Different lengths or zero-length arrays, no match.
            if (array1.Length != array2.Length || array1.Length == 0)
            {
                return false;
            }

            for (int i = 0; i < array1.Length; i++)
            {
                if (System.Math.Abs(array1[i] - array2[i]) > initialDiff)
                {
                    // return with first non-matching value
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A solution counts when its joint array is valid and either within limits or, when
        /// flagged outside limits, still gives a valid array after conversion through the
        /// mechanism's configuration.
        /// </summary>
        private static bool IsReachable(Mechanism Mech, ELVEVEL_KinResult KinResult)
        {
            if (!MoveToHelper.IsValidJointArray(KinResult.Joints))
            {
                return false;
            }
            if (!KinResult.OutsideLimits)
            {
                return true;
            }
            double[] values = Mech.GetConfiguration(KinResult.Joints).GetJointValues();
            return MoveToHelper.IsValidJointArray(values);
        }

        /// <summary>
        /// Values for a coordinated mechanism at an instruction's end. Robots read a joint target
        /// or solve the robtarget with the instruction's tool. Other mechanisms take the joint
        /// target's full external axis array, so they need a joint target. A null instruction gives
        /// the present joints or the task's present external values.
        /// </summary>
        private static async Task<double[]> GetJointValuesForInstruction(RsTask task, Mechanism Mech, RsMoveInstruction MvInst)
        {
            double[] values = null;
            if (MvInst != null)
            {
                RsJointTarget jt = MvInst.GetToJointTarget();
                if (Mech.MechanismType == MechanismType.SerialKinematicsRobot)
                {
                    if (jt != null)
                    {
                        values = jt.GetJointValues(Mech, true);
                    }
                    else
                    {
                        RsTarget tt = MvInst.GetToTarget();
                        RsToolData tool = MvInst.GetToolData();
                        values = await Mech.CalculateInverseKinematicsAsync(tt, tool, true);
                    }
                }
                else
                {
                    values = jt.GetExternalAxes(true).GetAxisValues();
                }
            }
            else
            {
                if (Mech.MechanismType == MechanismType.SerialKinematicsRobot)
                {
                    values = Mech.GetJointValues();
                }
                else
                {
                    values = MoveToHelper.GetPresentEaxValues(task);
                }
            }

            return values;
        }

        /// <summary>
        /// Multi-axis variant of the linear and circular builder. Each step is solved with the
        /// mechanism's own seeded solve and an arm angle interpolated from the start's first
        /// external axis to the end target's. A positioner in another MultiMove task is driven by a
        /// joint segment built between the partner instructions. A solution must have seven values,
        /// and a jump of more than pi on the third joint between steps ends the leg.
        /// </summary>
        public static async Task<AnimationPathSegment> GetAnimationLinCircPathSegmentMultiAxesRobot(this RsMoveInstruction MvInstr, RsMoveInstruction StartInstruction, ConfigurationData StartConfigData,
                                                                                 bool MainMechanism = false, double MaxDistIpoPos = 5, double MaxDistIpoOri = 5)
        {
            const double IpoDistFactor = 1000;
            double LinIncrement = MaxDistIpoPos / IpoDistFactor;
            // The defaults 5 and 5 give 0.005 per step and 5 degrees = 0.0873 radians.
            double AngIncrement = MaxDistIpoOri * 0.017453292519943295; // degrees to radians
            int loopCt = 1;
            List<RsTarget> TargetPath = new List<RsTarget>();

            RsTask task = MvInstr.GetInternalParentOfType<RsTask>();
            Mechanism mechanism = task.Mechanism;
            RsToolData tool = MvInstr.GetToolData();

            AnimationPathSegment segment = new AnimationPathSegment();
            if (MainMechanism)
            {
                segment.MainMechanismName = mechanism.Name;
            }
            RsTarget EndTarget = MvInstr.GetToTarget();
            RsWorkObject workObject = MvInstr.GetWorkObject();
            segment.TargetDataToPoint = new AnimationSegmentTargetData(EndTarget.UniqueId);
            if (MvInstr.GetMotionType() == MotionType.Circular)
            {
                RsTarget midTarget = MvInstr.GetCirTarget();
                TargetPath.Add(midTarget);
                segment.TargetDataMidPoint = new AnimationSegmentTargetData(midTarget.UniqueId);
            }
            else
            {
                RsTarget midTarget = MvInstr.GetViaTarget();
                if (midTarget != null)
                {
                    TargetPath.Add(midTarget);
                    loopCt = 2;
                    segment.TargetDataMidPoint = new AnimationSegmentTargetData(midTarget.UniqueId);
                }
            }

            // The positioner's motion comes from GetAnimatedJointMove between the partner of
            // StartInstruction and the partner of MvInstr. Without both partners, the joint
            // segment stays empty and the positioner is not applied.
            RsTask multiMoveTask = null;
            RsMechanicalUnit multipyRobset = MathHelper.GetUserFrameMechanicalUnit(MvInstr.GetWorkObject(), out multiMoveTask);
            AnimationPathSegment jointMovePathSegmentMultipy = new AnimationPathSegment(MotionType.Joint);
            if (multipyRobset != null && multiMoveTask != null)
            {
                // joint move of the coordinated MultiMove task, used for the positioner
                int mergeId = 0;
                string syncIdent = MvInstr.GetSyncIdentName(out mergeId);
                RsPathProcedure coordPathProcedure = multiMoveTask.ActivePathProcedure;
                RsMoveInstruction coordMoveInstruction = coordPathProcedure.GetMultiMoveMoveInstruction(syncIdent, mergeId);
                if (coordMoveInstruction != null)
                {
                    mergeId = 0;
                    syncIdent = StartInstruction.GetSyncIdentName(out mergeId);
                    RsMoveInstruction coordStartInstruction = coordPathProcedure.GetMultiMoveMoveInstruction(syncIdent, mergeId);
                    if (coordStartInstruction != null)
                    {
                        jointMovePathSegmentMultipy = await GetAnimatedJointMove(coordMoveInstruction, coordStartInstruction);
                    }
                }
            }
            TargetPath.Add(EndTarget);

            // Built without a track; only its ParentMechanismRobot is used here, to record steps.
            ELVEVEL_KinSolver kinSolver = new ELVEVEL_KinSolver(task.Mechanism);
            // The task frame is the base used when there is neither a robot hold nor a positioner
            // segment.
            Matrix4 robotBaseGlobalMatrix = task.Frame;
            double[] robotJointsStart = StartConfigData.GetJointValues();
            double[] axisStartValues = MoveToHelper.GetPresentEaxValues(task);
            Matrix4 startMatrix = tool.Frame.GlobalMatrix;
            Matrix4 mEnd = Matrix4.Identity;
            double taskLogicalAx1Start = 0;
            // The arm angle for the end comes from the end target's first external axis; the start
            // value is set below from the start target.
            double taskLogicalAx1End = EndTarget.RobTarget.GetExternalAxes(true).Eax_a;
            RsToolData startTool = StartInstruction.GetToolData();

            //manage possible start points and verify joint motion is complete
            RsTarget tStart = StartInstruction.GetToTarget();
            RsJointTarget tStartJt = StartInstruction.GetToJointTarget();
            if (tStart != null)
            {
                RsRobTarget tStartRob = StartInstruction.GetToRobTarget();
                taskLogicalAx1Start = tStartRob.GetExternalAxes(true).Eax_a;
                axisStartValues = tStartRob.GetExternalAxes(true).GetAxisValues();

                startMatrix = tStart.WorkObject.ObjectFrame.Matrix * tStart.Transform.Matrix;
                if (tStart.WorkObject.UserFrameProgrammed)
                {
                    startMatrix = tStart.WorkObject.UserFrame.Matrix * startMatrix;
                }
                if (StartInstruction.Reachable == ReachabilityState.Reachable)
                {
                    if (robotJointsStart.Length == 0)
                    {
                        robotJointsStart = tStartRob.ConfigurationData.GetJointValues();
                    }
                    segment.StartPointReachable = true;
                }
                else
                {
                    double[] startValues = task.Mechanism.GetJointValues();
                    if (MathHelper.IsMatchingJointValueArrays(tStartRob.ConfigurationData.GetJointValues(), startValues))
                    {
                        if (robotJointsStart.Length == 0)
                        {
                            robotJointsStart = tStartRob.ConfigurationData.GetJointValues();
                        }
                        segment.StartPointReachable = true;
                    }
                    else
                    {
                        AnimationPoint animationPoint = await GetMechanismJointValues(StartInstruction);
                        if (animationPoint.JointValues != null && animationPoint.JointValues.Length > 0)
                        {
                            if (robotJointsStart.Length == 0)
                            {
                                robotJointsStart = animationPoint.JointValues;
                            }
                            segment.StartPointReachable = true;
                        }
                    }
                }
            }
            else if (tStartJt != null)
            {
                // Joint-target start: reachable when its world position is more than 0.001 from
                // the origin. The TCP pose is expressed relative to the robot's own frame.
                Matrix4 startGlobalMatrix = tStartJt.GetGlobalMatrix();
                segment.StartPointReachable = startGlobalMatrix.Translation.Length() > 0.001;

                taskLogicalAx1Start = tStartJt.GetExternalAxes(true).Eax_a;
                axisStartValues = tStartJt.GetExternalAxes(true).GetAxisValues();

                Matrix4 startMatrixGlobal = startGlobalMatrix.Multiply(tool.Frame.Matrix);
                Matrix4 mRobotAndExternalAxesInverse = mechanism.Transform.GlobalMatrix.Inverse();
                startMatrix = mRobotAndExternalAxesInverse.Multiply(startMatrixGlobal);
                robotJointsStart = tStartJt.GetJointValues(task.Mechanism, true);
            }
            else
            {
                return segment;
            }

            ELVEVEL_IPOMatrix mTempIpoMatrix = null;
            double segmentLength = 0;
            RsTarget TargetArc = TargetPath[0];
            bool isCircle = false;
            if (TargetPath.Count == 2 && loopCt == 1)
            {
                mTempIpoMatrix = GetCircInterpolatedPathSegment(startTool, tool, startMatrix,
                    TargetPath[0], TargetPath[1], LinIncrement, AngIncrement, out segmentLength);
                TargetArc = TargetPath[1];
                isCircle = true;
            }
            else
            {
                mEnd = TargetArc.WorkObject.ObjectFrame.Matrix * TargetArc.Transform.Matrix;
                if (TargetArc.WorkObject.UserFrameProgrammed)
                {
                    mEnd = TargetArc.WorkObject.UserFrame.Matrix * mEnd;
                }
                mTempIpoMatrix = new ELVEVEL_IPOMatrix(startTool, tool, startMatrix, mEnd, LinIncrement, AngIncrement);
                segmentLength = startMatrix.Translation.Distance(mEnd.Translation);
            }
            double[] axisEndValues = TargetArc.RobTarget.GetExternalAxes(true).GetAxisValues();
            segment.SegmentLength += segmentLength;

            for (int ii = 0; ii < loopCt; ii++)
            {
                if (ii == 1) // need to do this for 2nd 2 point segment 
                {
                    axisStartValues = TargetArc.RobTarget.GetExternalAxes(true).GetAxisValues();
                    TargetArc = TargetPath[1];
                    axisEndValues = TargetArc.RobTarget.GetExternalAxes(true).GetAxisValues();

                    Matrix4 mSecondEnd = TargetArc.WorkObject.ObjectFrame.Matrix * TargetArc.Transform.Matrix;
                    if (TargetArc.WorkObject.UserFrameProgrammed)
                    {
                        mSecondEnd = TargetArc.WorkObject.UserFrame.Matrix * mSecondEnd;
                    }
                    mTempIpoMatrix = new ELVEVEL_IPOMatrix(tool, tool, mEnd, mSecondEnd, LinIncrement, AngIncrement);
                }
                for (int j = 0; j < mTempIpoMatrix.Count; j++)
                {
                    double t = (double)j / (double)(mTempIpoMatrix.Count - 1);
                    double[] CalculatedAxisValues = MathHelper.InterpolateArray(axisStartValues, axisEndValues, t);
                    MathHelper.GetExtAxAnimationPathIncrement(task, CalculatedAxisValues, segment);

                    Matrix4 mIpo = Matrix4.Identity;
                    if (workObject.RobotHold)
                    {
                        mIpo = mTempIpoMatrix.ExecuteStep(j);
                    }
                    else if (jointMovePathSegmentMultipy.MechanismList.Count == 1)       // used for positioner
                    {
                        // Used only when the positioner segment holds exactly one mechanism. Its
                        // two-entry list is blended at t, the positioner frame at those values
                        // carries the step pose, and the values are recorded under the coordinated
                        // task's mechanism.
                        Matrix4 mStep = mTempIpoMatrix.ExecuteStep(j);
                        double[] CalculatedPositionerValues = MathHelper.InterpolateJointValuePair(jointMovePathSegmentMultipy.MechanismList.Last(), t);
                        Matrix4 EndForCoordDisp = Matrix4.Identity;
                        if (MathHelper.GetExtAxesToolFrame(multipyRobset, CalculatedPositionerValues, out EndForCoordDisp))
                        {
                            mIpo = EndForCoordDisp.Multiply(mStep);
                            segment.AddMechanismPathIncrement(multiMoveTask.Mechanism, CalculatedPositionerValues);
                        }
                    }
                    else
                    {
                        mIpo = robotBaseGlobalMatrix * mTempIpoMatrix.ExecuteStep(j);
                    }

                    double[] jVz = null;
                    try
                    {
                        // Arm angle for this step: start 10, end 30 and t = 0.25 give 15.
                        double TempA = GetInterpolatedValue(taskLogicalAx1Start, taskLogicalAx1End, t);
                        double[] JAx = new double[] { TempA };
                        // The solver works in the mechanism's frame, so the world step pose is
                        // brought into it first, and the previous step's joints are the seed.
                        Matrix4 localPose = mechanism.Transform.GlobalMatrix.Inverse().Multiply(mIpo);
                        jVz = await mechanism.CalculateInverseKinematicsAsync(localPose, robotJointsStart, JAx, tool.Frame.Matrix, false);
                    }
                    catch
                    {
                        segment.SegmentComplete = false;
                        return segment;
                    }

                    if (jVz != null && jVz.Length == 7)
                    {
                        // the internal axis flips 360 degrees when it reaches pi
                        double internalAxisValueChange = System.Math.Abs(robotJointsStart[2] - jVz[2]);
                        // Compares the third joint (index 2) with the previous accepted step's.
                        // 3.0 followed by -3.0 is a change of 6.0, above pi, and ends the leg as
                        // incomplete. The first step, j = 0, is not checked.
                        if (j > 0 && internalAxisValueChange > System.Math.PI)
                        {
                            segment.SegmentComplete = false;
                            ApplicationLogger.LogInfo($"Step {j} internalAxisValueChange: {internalAxisValueChange} Axis flipped");
                            break;
                        }
                        segment.AddMechanismPathIncrement(kinSolver.ParentMechanismRobot, jVz);
                        robotJointsStart = jVz;
                        if (isCircle && t > 0.49)
                        {
                            isCircle = false;
                            segment.TargetDataMidPoint.ConfigData = mechanism.GetConfiguration(jVz);
                        }
                        else if (j == (mTempIpoMatrix.Count - 1))
                        {
                            segment.TargetDataToPoint.ConfigData = mechanism.GetConfiguration(jVz);
                        }
                    }
                    else
                    {
                        segment.SegmentComplete = false;
                        break;
                    }

                    segment.ValueCount = j + 1;
                }
            }
            segment.EndPointReachable = true;

            return segment;
        }

        /// <summary>
        /// Linear blend of two values; a t outside [0, 1] extrapolates.
        /// </summary>
        private static double GetInterpolatedValue(double Start, double End, double t)
        {
            return ((1 - t) * Start + t * End);
        }

        /// <summary>
        /// Builds the circular interpolation through Circ to End, with each target placed in its
        /// work object frame and the user frame applied first when programmed. SegmentLength is the
        /// arc length of a three-point circle through mStart's position and the circle and end
        /// targets' world positions, or 0 when no circle is found.
        /// </summary>
        private static ELVEVEL_IPOMatrix GetCircInterpolatedPathSegment(
                    RsToolData eng_tool, RsToolData tool, Matrix4 mStart,
                    RsTarget Circ,
                    RsTarget End,
                   double LinIncrement, double AngIncrement, out double SegmentLength)
        {
            SegmentLength = 0;
            Matrix4 CircFrame = Circ.WorkObject.ObjectFrame.Matrix * Circ.Transform.Matrix;
            if (Circ.WorkObject.UserFrameProgrammed)
            {
                CircFrame = Circ.WorkObject.UserFrame.Matrix * CircFrame;
            }

            Matrix4 mEnd = End.WorkObject.ObjectFrame.Matrix * End.Transform.Matrix;
            if (End.WorkObject.UserFrameProgrammed)
            {
                mEnd = End.WorkObject.UserFrame.Matrix * mEnd;
            }

            ELVEVEL_IPOMatrix MoveSegment = new ELVEVEL_IPOMatrix(eng_tool, tool, mStart, CircFrame,
                mEnd, LinIncrement, AngIncrement);
            double circleRadius = 0;
            Vector3 point1;
            point1 = new Vector3();
            Vector3 point2;
            point2 = new Vector3();
            if (DRAVEVIO.Robotics.Math.MathFunctions.ThreePointCircle(mStart.Translation,
                    Circ.Transform.GlobalMatrix.Translation,
                    End.Transform.GlobalMatrix.Translation,
                    ref circleRadius,
                     ref point1, ref point2)
                )
            {
                // arc length =  radius * angle

                Vector3 Vector1 = mStart.Translation.Subtract(point1);
                Vector3 Vector2 = Circ.Transform.GlobalMatrix.Translation.Subtract(point1);
                Vector3 Vector3 = End.Transform.GlobalMatrix.Translation.Subtract(point1);
                double ang1 = Vector1.Angle(Vector2);
                double ang2 = Vector2.Angle(Vector3);
                // Radius 0.1 with two sweeps of pi/4 each gives 0.1 * pi/2, about 0.157.
                SegmentLength = circleRadius * (ang1 + ang2);
            }

            return MoveSegment;
        }

        /// <summary>
        /// Linear interpolation from Start to End's world pose; SegmentLength is the straight
        /// distance between their positions.
        /// </summary>
        public static ELVEVEL_IPOMatrix GetLinInterpolatedPathSegment2(Matrix4 Start,
                    RsTarget End,
                   double LinIncrement, double AngIncrement, out double SegmentLength)
        {
            ELVEVEL_IPOMatrix MoveSegment = new ELVEVEL_IPOMatrix(Start,
                End.Transform.GlobalMatrix, LinIncrement, AngIncrement);

            Vector3 mStart = Start.Translation;
            SegmentLength = mStart.Distance(End.Transform.GlobalMatrix.Translation);

            return MoveSegment;
        }

        /// <summary>
        /// Adds one increment of present joint values for each active unit of the task. It skips
        /// the task's own mechanism unless that is a track, and also skips conveyors, the named
        /// single axes of multi-axis robots, and mechanisms with seven or more active joints.
        /// Always returns true.
        /// </summary>
        public static bool GetExtAxAnimationPathIncrement(RsTask task, AnimationPathSegment AnimationPathSegment)
        {
            foreach (RsMechanicalUnit mechanicalUnit in MechanismHelper.GetMechanicalUnitsOfMode(task, MechanicalUnitActivationMode.Active))
            {
                Mechanism Mech = mechanicalUnit.Mechanism;
                if (Mech != null)
                {
                    // Do not add the task mechanism, as it has been added already, except when it is a track.
                    // Conveyors and single axes of multi axis robots are not animated.
                    if (!Mech.Equals(task.Mechanism) || Mech.MechanismType == MechanismType.TrackMotion)
                    {
                        // Mechanisms with seven or more active joints are left out, along with
                        // conveyors and the named single axes.
                        if (!mechanicalUnit.IsConveyor() && !(IsMultiAxisRobotSingleAxis(mechanicalUnit)) && Mech.NumActiveJoints < 7)
                        {
                            double[] jv = Mech.GetJointValues();
                            AnimationPathSegment.AddMechanismPathIncrement(Mech, jv);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Adds one increment per active unit whose logical axes 7 and up are present in
        /// externalAxisValues, writing them over the mechanism's present joints. Logical axis 8
        /// reads externalAxisValues[1], and the marker value 9e9 is skipped. A unit with no usable
        /// value gets no increment. Unlike the overload above, the task's own mechanism is not
        /// skipped. Always returns true.
        /// </summary>
        public static bool GetExtAxAnimationPathIncrement(RsTask task, double[] externalAxisValues, AnimationPathSegment AnimationPathSegment)
        {
            const double UnreachableValue = 9e9;
            foreach (RsMechanicalUnit mechanicalUnit in MechanismHelper.GetMechanicalUnitsOfMode(task, MechanicalUnitActivationMode.Active))
            {
                Mechanism Mech = mechanicalUnit.Mechanism;
                // Conveyors and single axes of multi axis robots are not animated.
                if (Mech != null)
                {
                    if (mechanicalUnit.IsConveyor() == false && !IsMultiAxisRobotSingleAxis(mechanicalUnit) && Mech.NumActiveJoints < 7)
                    {
                        int[] LogicalAxis = mechanicalUnit.GetLogicalAxis();
                        // GetMechanismJointIndex entries are used as 0-based indexes into the
                        // joint array and paired with logical axes by position.
                        int[] ActiveJoints = mechanicalUnit.GetMechanismJointIndex();
                        double[] jv = Mech.GetJointValues();
                        bool trackMove = false;
                        for (int j = 0; j < LogicalAxis.Length && j < ActiveJoints.Length; j++)
                        {
                            // Logical axes below 7 are not read from externalAxisValues.
                            if (LogicalAxis[j] >= 7)
                            {
                                if (externalAxisValues[LogicalAxis[j] - 7] != UnreachableValue && ActiveJoints[j] < jv.Length)
                                {
                                    trackMove = true;
                                    jv[ActiveJoints[j]] = externalAxisValues[LogicalAxis[j] - 7];
                                }
                            }
                        }
                        if (trackMove)
                            AnimationPathSegment.AddMechanismPathIncrement(Mech, jv);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True only for track-type units named ROB_1_7, ROB_L_7 or ROB_R_7; these are left out of
        /// the external axis increments.
        /// </summary>
        private static bool IsMultiAxisRobotSingleAxis(RsMechanicalUnit MechUnit)
        {
            if (MechUnit.MechanicalUnitType != MechanicalUnitType.TrackMotion)
            {
                return false;
            }

            if (MechUnit.Name == "ROB_1_7")
            {
                return true;
            }
            else if (MechUnit.Name == "ROB_L_7")
            {
                return true;
            }
            else if (MechUnit.Name == "ROB_R_7")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Finds the mechanism that a station-level mechanism is attached to: the first attachment
        /// whose child is this mechanism gives its parent's parent. It returns null when that is
        /// not a mechanism, when the mechanism is not directly under the station, or when no
        /// attachment matches.
        /// </summary>
        private static Mechanism GetNonCoordMechanismMover(Mechanism mechanism)
        {
            if (mechanism == null)
            {
                return null;
            }
            if (!(mechanism.Parent is Station))
            {
                return null;
            }
            foreach (Attachment attach in ((Station)mechanism.Parent).Attachments)
            {
                if ((attach != null) && (attach.AttachmentChild != null) && (attach.AttachmentParent != null) && (attach.AttachmentChild.Equals(mechanism)))
                {
                    return attach.AttachmentParent.Parent as Mechanism;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the mechanism's world frame with its carrier at the carrier's home position, or
        /// the identity when the flag is false or there is no carrier. The carrier is moved home,
        /// the frame is read, and the carrier's previous values are restored, so the read must stay
        /// between the two SetJointValues calls. With no home position, the frame is read at the
        /// present values.
        /// </summary>
        private static Matrix4 GetNonCoordTaskFrame(Mechanism mechanism, bool NonCoordTrack)
        {
            if (!NonCoordTrack)
            {
                return Matrix4.Identity;
            }
            if (mechanism == null)
            {
                return Matrix4.Identity;
            }
            Mechanism ncm = GetNonCoordMechanismMover(mechanism);
            if (ncm == null)
            {
                return Matrix4.Identity;
            }
            double[] currentValues = ncm.GetJointValues();
            double[] zeroJv = ncm.GetHomePosition();
            // Only if a home position is available
            if (zeroJv.Length != 0)
            {
                ncm.SetJointValues(zeroJv, false);
            }
            Matrix4 ncFrame = mechanism.Transform.GlobalMatrix;
            ncm.SetJointValues(currentValues, false);

            return ncFrame;
        }

        /// <summary>
        /// Builds a frame at translation whose Z axis follows z1 and whose X axis follows xv with
        /// its component along z1 removed. It uses two FromTwoPointXZ calls, where the second point
        /// sets X and the third sets Z: the first call takes X along z1, and the second swaps that
        /// frame's X and Z.
        /// </summary>
        public static Matrix4 SpinAroundZVtoXV(Vector3 translation, Vector3 z1, Vector3 xv)
        {
            Matrix4 spunFrame = Matrix4.FromTwoPointXZ(translation, translation.Add(z1), translation.Add(xv));
            return Matrix4.FromTwoPointXZ(translation, translation.Add(new Vector3(spunFrame.z)), translation.Add(new Vector3(spunFrame.x)));
        }

        /// <summary>
        /// Collects every target of the instructions and passes them on together; null or empty
        /// lists do nothing.
        /// </summary>
        public static void SetTargetsToGravityPositionAction(List<RsMoveInstruction> Instructions)
        {
            List<RsTarget> targets = new List<RsTarget>();
            if (Instructions != null && Instructions.Count > 0)
            {
                foreach (RsMoveInstruction instr in Instructions)
                {
                    targets.AddRange(instr.GetAllTargets());
                }
                SetTargetsToGravityPosition(targets);
            }
        }
 
        /// <summary>
        /// Turns the positioner axes stored in each target by angles from CalcGravityPositionAngle
        /// and writes the results into the target's external axes. Only targets whose work object
        /// has no programmed user frame take part. The positioner is set up once, from the first
        /// such target whose unit is found in the same task with one or two active axes. That setup
        /// is used for all later targets. Any exception logs one message and stops the rest.
        /// </summary>
        public static void SetTargetsToGravityPosition(List<RsTarget> tgts)
        {
            if (tgts == null || tgts.Count == 0)
            {
                return;
            }
            RsTarget target;
            // The first target's task is used for the positioner lookup for all targets.
            RsTask task = tgts[0].GetInternalParentOfType<RsTask>();
            try
            {
                // These values persist across the loop. After setup, jvs carries the adjusted axis
                // values from one target to the next, so each target starts from the values left
                // by the one before.
                RsMechanicalUnit mechUnit1 = null;
                bool doubleRotationTrack = false;
                int[] logAx = null;
                bool trackInit = false;
                // initialize these values outside the loop
                int ax1IndexToMU = 1;
                int ax2IndexToMU = 2;
                Matrix4 jt = Matrix4.Identity;
                double[] jvs = null;

                for (int i = 0; i < tgts.Count; i++)
                {
                    target = tgts[i];
                    if (target.WorkObject != null && !target.WorkObject.UserFrameProgrammed)
                    {
                        if (!trackInit)                             // only calculate for the first MU and assume others are equal
                        {
                            // MultiMove tasks are treated as subtasks.
                            bool foundInOtherTask = false;
                            // A unit found in another task, or no unit at all, skips this target,
                            // and setup is tried again on the next one.
                            mechUnit1 = GetMechUnitByName(task, target.WorkObject.UserFrameMechanicalUnit, out foundInOtherTask);
                            if (mechUnit1 == null || foundInOtherTask)
                            {
                                continue;
                            }
                            int[] lg = mechUnit1.GetActiveJoints();
                            logAx = mechUnit1.GetLogicalAxis();
                            jvs = mechUnit1.Mechanism.GetJointValues();
                            // Two active axes: jt is the world frame of the second axis at present
                            // values. Before any target is handled, the first axis is turned by
                            // the tilt of that frame's Z about the first axis, plus or minus a
                            // right angle.
                            if (logAx.Length == 2 && lg.Length == 2)
                            {
                                doubleRotationTrack = true;
                                ax1IndexToMU = lg[0] - 1;
                                ax2IndexToMU = lg[1] - 1;
                                Matrix4 jtTemp = Matrix4.Identity;
                                if (mechUnit1.Mechanism.GetJointTransform(ax2IndexToMU, jvs, ref jtTemp))
                                {
                                    jt = mechUnit1.Mechanism.Transform.GlobalMatrix.Multiply(jtTemp);
                                }

                                // Only calc for ax1 position
                                Matrix4 jt0 = Matrix4.Identity;
                                if (mechUnit1.Mechanism.GetJointTransform(ax1IndexToMU, jvs, ref jt0))
                                {
                                    Matrix4 jt1A = mechUnit1.Mechanism.Transform.GlobalMatrix.Multiply(jt0);
                                    Matrix4 jt1B = Matrix4.FromTwoPointXZ(jt1A.Translation, jt1A.Translation.Add(new Vector3(jt1A.z)), jt1A.Translation.Add(new Vector3(0.0, 0.0, 1.0)));
                                    Matrix4 jt1R = jt1B.Inverse().Multiply(jt);

                                    Vector3 zAx = new Vector3(jt1R.z);
                                    double gravityAngle = System.Math.Atan2(zAx.y, zAx.z);
                                    // A gravityAngle of 0.3 adds 0.3 - pi/2 = -1.271; a
                                    // gravityAngle of -0.3 adds -0.3 + pi/2 = 1.271.
                                    double posCorrection = gravityAngle > 0 ? -System.Math.PI / 2 : System.Math.PI / 2;
                                    jvs[ax1IndexToMU] += gravityAngle + posCorrection;
                                }
                            }
                            else if (logAx.Length == 1 && lg.Length == 1)
                            {
                                // One active axis: jt is the world frame of that axis at present
                                // values.
                                doubleRotationTrack = false;
                                jvs = mechUnit1.Mechanism.GetJointValues();
                                ax1IndexToMU = lg[0] - 1;
                                Matrix4 jt0 = Matrix4.Identity;
                                if (mechUnit1.Mechanism.GetJointTransform(ax1IndexToMU, jvs, ref jt0))
                                {
                                    jt = mechUnit1.Mechanism.Transform.GlobalMatrix.Multiply(jt0);
                                }
                            }
                            else
                            {
                                // Unknown Track? continue
                                continue;
                            }
                            trackInit = true;
                        }

                        Mechanism mech = mechUnit1.Mechanism;
                        if (doubleRotationTrack)
                        {
                            Matrix4 platter = Matrix4.Identity;
                            // Two-axis order: turn axis 2 for the target, then axis 1 using the
                            // target as moved by axis 2, then axis 2 again for the new axis-1
                            // position. Each step recomputes the target carried by the platter
                            // before the next angle is measured. Both final values go to the
                            // target's logical axes.
                            Matrix4 targetOnPlatter = UpdatedTargetLocation(mech, ax2IndexToMU, jvs, jt, target.Transform.GlobalMatrix, out platter);
                            jvs[ax2IndexToMU] += CalcGravityPositionAngle(platter, targetOnPlatter);
                            targetOnPlatter = UpdatedTargetLocation(mech, ax2IndexToMU, jvs, jt, target.Transform.GlobalMatrix, out platter);

                            Matrix4 jt1Local = Matrix4.Identity;
                            if (mech.GetJointTransform(ax1IndexToMU, jvs, ref jt1Local))
                            {
                                jvs[ax1IndexToMU] += CalcGravityPositionAngle(mech.Transform.GlobalMatrix.Multiply(jt1Local), targetOnPlatter);
                                targetOnPlatter = UpdatedTargetLocation(mech, ax2IndexToMU, jvs, jt, target.Transform.GlobalMatrix, out platter);
                                jvs[ax2IndexToMU] += CalcGravityPositionAngle(platter, targetOnPlatter);
                                SetExternbalAxisValue(target, logAx[0], jvs[ax1IndexToMU]);
                                SetExternbalAxisValue(target, logAx[1], jvs[ax2IndexToMU]);
                            }
                        }
                        else  //  single rotation track
                        {
                            Matrix4 platter = Matrix4.Identity;
                            // Single axis: one correction for this target, written to its logical
                            // axis.
                            Matrix4 targetOnPlatter = UpdatedTargetLocation(mech, ax1IndexToMU, jvs, jt, target.Transform.GlobalMatrix, out platter);
                            jvs[ax1IndexToMU] += CalcGravityPositionAngle(platter, targetOnPlatter);
                            SetExternbalAxisValue(target, logAx[0], jvs[ax1IndexToMU]);
                        }
                    }
                }
            }
            catch
            {
                // Only a generic message is logged; targets after the failing one are left
                // unchanged.
                Logger.AddMessage("Error.");
            }
        }

        /// <summary>
        /// Computes the angle, about the joint axis, of the target's negative Z in a frame whose X
        /// is the joint's Z and whose Z leans toward world up. The component along the joint axis
        /// is removed before atan2(y, z); a negative Z of (0, 1, 0) in that frame gives pi/2. A
        /// projection shorter than 0.001, or any exception, gives 0.
        /// </summary>
        private static double CalcGravityPositionAngle(Matrix4 JointTransform, Matrix4 TargetTransform)
        {
            double angle = 0;
            try
            {
                Matrix4 jointFrame = Matrix4.FromTwoPointXZ(JointTransform.Translation, JointTransform.Translation.Add(new Vector3(JointTransform.z)), JointTransform.Translation.Add(new Vector3(0.0, 0.0, 1.0)));
                Matrix4 targetInJoint = jointFrame.Inverse().Multiply(TargetTransform);
                Vector3 zAx = new Vector3(targetInJoint.z);
                Vector3 negZ = zAx.Multiply(-1.0);
                negZ.x = 0;
                if (negZ.Length() >= 0.001)
                {
                    angle = System.Math.Atan2(negZ.y, negZ.z);
                }
            }
            catch
            {
            }
            return angle;
        }

        /// <summary>
        /// Angle between the frame's negative Z and world Z (0, 0, 1); a frame whose Z points
        /// straight down gives 0.
        /// </summary>
        public static double AngleBetweenNegZ_WorldZ(Matrix4 GlobalMatrix)
        {
            Vector3 dx = new Vector3(0.0, 0.0, 1.0);
            Vector3 zAx = new Vector3(GlobalMatrix.z);
            Vector3 negZ = zAx.Multiply(-1.0);
            return negZ.Angle(dx);
        }

        /// <summary>
        /// Carries mTarget along with the platter: the target is expressed relative to
        /// PlatterStart, then placed on the joint's world frame at JointValues, which is also
        /// returned in Platter. If the joint transform fails, both results are the identity.
        /// </summary>
        private static Matrix4 UpdatedTargetLocation(Mechanism Mech, int JointIndex, double[] JointValues, Matrix4 PlatterStart, Matrix4 mTarget, out Matrix4 Platter)
        {
            Matrix4 LocalTargetStart = PlatterStart.Inverse().Multiply(mTarget);

            Matrix4 PlatterLocalStart = Matrix4.Identity;
            Platter = Matrix4.Identity;
            if (Mech.GetJointTransform(JointIndex, JointValues, ref PlatterLocalStart))
            {
                Platter = Mech.Transform.GlobalMatrix.Multiply(PlatterLocalStart);
                return Platter.Multiply(LocalTargetStart);
            }
            else
            {
                return Matrix4.Identity;
            }
        }

        /// <summary>
        /// Writes an angle in radians, converted to degrees, into the external axis matching
        /// logical axes 7 to 12 (7 is Eax_a, 12 is Eax_f). Any other logical axis writes the values
        /// back unchanged.
        /// </summary>
        private static void SetExternbalAxisValue(RsTarget tgt, int LogicalAxis, double ValueInSI)
        {
            ExternalAxisValues eav = tgt.RobTarget.GetExternalAxes(false);
            switch (LogicalAxis)
            {
                case 7:
                    {
                        eav.Eax_a = Globals.RadToDeg(ValueInSI);
                        break;
                    }
                case 8:
                    {
                        eav.Eax_b = Globals.RadToDeg(ValueInSI);
                        break;
                    }
                case 9:
                    {
                        eav.Eax_c = Globals.RadToDeg(ValueInSI);
                        break;
                    }
                case 10:
                    {
                        eav.Eax_d = Globals.RadToDeg(ValueInSI);
                        break;
                    }
                case 11:
                    {
                        eav.Eax_e = Globals.RadToDeg(ValueInSI);
                        break;
                    }
                case 12:
                    {
                        eav.Eax_f = Globals.RadToDeg(ValueInSI);
                        break;
                    }
            }
            tgt.RobTarget.SetExternalAxes(eav, false);
        }

        /// <summary>
        /// Applies ModPosExtAxesOnInstruction to each instruction; null or empty lists do nothing.
        /// </summary>
        public static void ModPosExtAxesOnInstructionList(List<RsMoveInstruction> Instructions, bool IncludeExtAxes, bool IncludeTrack)
        {
            if (Instructions != null && Instructions.Count > 0)
            {
                foreach (RsMoveInstruction Instruction in Instructions)
                {
                    ModPosExtAxesOnInstruction(Instruction, IncludeExtAxes, IncludeTrack);
                }
            }
        }

        /// <summary>
        /// Only instructions with a robtarget are changed, and all their targets get the present
        /// axis values.
        /// </summary>
        public static void ModPosExtAxesOnInstruction(RsMoveInstruction Instruction, bool IncludeExtAxes, bool IncludeTrack)
        {
            if (Instruction.HasToRobTarget())
            {
                List<RsTarget> targets = Instruction.GetAllTargets();
                for (int n = 0; n < targets.Count; n++)
                {
                    ModPosExtAxesOnTarget(targets[n], IncludeExtAxes, IncludeTrack);
                }
            }
        }

        /// <summary>
        /// Copies the present joint values of the task's active units, other than the robot's
        /// track, into the target's external axes. With IncludeTrack, it also copies the track's
        /// values from its single unit. The target is written only if at least one unit's values
        /// were copied.
        /// </summary>
        public static void ModPosExtAxesOnTarget(RsTarget tgt, bool IncludeExtAxes, bool IncludeTrack)
        {
            bool AxesChanged = false;
            ExternalAxisValues extAxCurrent = tgt.RobTarget.GetExternalAxes(true);
            RsTask task = tgt.GetInternalParentOfType<RsTask>();
            string trackName = string.Empty;
            Matrix4 toolOffset = Matrix4.Identity;
            Mechanism robotMover = task.Mechanism.GetTrackAndOffset(ref toolOffset);
            List<RsMechanicalUnit> mechanicalUnits = new List<RsMechanicalUnit>();
            if (robotMover != null)
            {
                trackName = robotMover.Name;
            }
            if (IncludeExtAxes)
            {
                mechanicalUnits = MechanismHelper.GetMechanicalUnitsOfMode(task, MechanicalUnitActivationMode.Active).ToList();
                for (int n = 0; n < mechanicalUnits.Count; n++)
                {
                    // Units are told apart from the track by mechanism name. With no track, the
                    // name is empty and every active unit is copied.
                    if (mechanicalUnits[n].Mechanism.Name != trackName)
                    {
                        double[] jv = mechanicalUnits[n].Mechanism.GetJointValues();
                        int[] logicalAx = mechanicalUnits[n].GetLogicalAxis();
                        int[] activeJoints = mechanicalUnits[n].GetActiveJoints();

                        // When joint and logical axis counts differ, only active joints are kept,
                        // by their 1-based index: activeJoints {1, 3} with six joints give {jv[0],
                        // jv[2]}, and an index past the array gives 0.
                        if (jv.Length != logicalAx.Length)
                        {
                            double[] activeVal = new double[logicalAx.Length];
                            for (int j = 0; j < activeJoints.Length; j++)
                            {
                                // GetActiveJoints is base 1, the joint list is base 0.
                                if (activeJoints[j] - 1 < jv.Length)
                                {
                                    activeVal[j] = jv[activeJoints[j] - 1];
                                }
                                else
                                {
                                    activeVal[j] = 0;
                                }
                            }
                            ExternalAxisValues.SetAxisValues(ref extAxCurrent, activeVal, logicalAx);
                        }
                        else
                        {
                            ExternalAxisValues.SetAxisValues(ref extAxCurrent, jv, logicalAx);
                        }
                        AxesChanged = true;
                    }
                }
            }
            if (IncludeTrack && (robotMover != null))
            {
                // The track's values go in only when exactly one mechanical unit belongs to the
                // mover.
                RsMechanicalUnit[] trackMechUnit = MechanismHelper.GetMechanicalUnits(robotMover);
                if (trackMechUnit.Length == 1)
                {
                    double[] jv = robotMover.GetJointValues();
                    int[] logicalAx = trackMechUnit[0].GetLogicalAxis();
                    ExternalAxisValues.SetAxisValues(ref extAxCurrent, jv, logicalAx);
                    AxesChanged = true;
                }
            }
            if (AxesChanged)
            {
                tgt.RobTarget.SetExternalAxes(extAxCurrent, true);
            }
        }

        /// <summary>
        /// Spins every target of the instructions so its X axis follows WorldX_Vector while its Z
        /// axis is kept.
        /// </summary>
        public static void ModPosTargetXVectOnInstructionList(List<RsMoveInstruction> Instructions, Vector3 WorldX_Vector)
        {
            if (Instructions != null && Instructions.Count > 0)
            {
                foreach (RsMoveInstruction Instruction in Instructions)
                {
                    foreach (RsTarget tgt in Instruction.GetAllTargets())
                    {
                        ModPosTargetXVect(tgt, WorldX_Vector);
                    }
                }
            }
        }

        /// <summary>
        /// A target whose work object has a programmed user frame, or is robot-held, is spun in
        /// world directly. For a target carried by a positioner, the vector is first expressed in
        /// the positioner frame at the target's axis values, then taken to world at the
        /// positioner's present position. Without a positioner unit nothing changes.
        /// </summary>
        private static void ModPosTargetXVect(RsTarget Target, Vector3 WorldX_Vector)
        {
            Matrix4 mNew;
            RsWorkObject workObject = Target.WorkObject;
            if (workObject.UserFrameProgrammed || workObject.RobotHold)
            {
                Vector3 yOrigWorld = new Vector3(Target.Transform.GlobalMatrix.z);
                Matrix4 target = Target.Transform.GlobalMatrix;
                mNew = SpinAroundZVtoXV(target.Translation, yOrigWorld, WorldX_Vector);
                UpdateTargetFrame(Target, mNew, ConfigurationStatus.ServoEnabled);
            }
            else
            {
                bool foundInOtherTask = false;
                RsMechanicalUnit mechUnit = MathHelper.GetUserFrameMechanicalUnit(workObject, out foundInOtherTask);
                if (mechUnit != null)
                {
                    double[] jvs = Target.RobTarget.GetExternalAxes(true).GetAxisValues(mechUnit.GetLogicalAxis());
                    // the world X vector expressed in the positioner frame at the target's axis values
                    Matrix4 TrackToolFrame = Matrix4.Identity;
                    // If either forward kinematics call fails, the target is left unchanged.
                    if (MathHelper.GetExtAxesToolFrame(mechUnit, jvs, out TrackToolFrame))
                    {
                        Matrix4 TrackWP_Local6 = TrackToolFrame.Inverse();
                        Vector3 TOrigInTrack = TrackWP_Local6.MultiplyVector(WorldX_Vector);
                        // and back into world at the present positioner position
                        Matrix4 TrackPresentFrame = Matrix4.Identity;
                        if (MathHelper.GetExtAxesToolFrame(mechUnit, mechUnit.Mechanism.GetJointValues(), out TrackPresentFrame))
                        {
                            Vector3 TrackTinW_pos = TrackPresentFrame.MultiplyVector(TOrigInTrack);
                            Vector3 yOrigWorld = new Vector3(Target.Transform.GlobalMatrix.z);
                            Matrix4 target = Target.Transform.GlobalMatrix;
                            mNew = SpinAroundZVtoXV(target.Translation, yOrigWorld, TrackTinW_pos);
                            UpdateTargetFrame(Target, mNew, ConfigurationStatus.ServoEnabled);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Spins the start instruction's target so its X follows the active tool's X axis. It then
        /// spins the targets of later move instructions up to EndIndex to the start target's X
        /// direction, carried through the positioner from each target's axis values to the present
        /// ones. Each target change is its own undo step, and exceptions are swallowed.
        /// </summary>
        private static void ModPosSelectedTargetsTool_X(RsMoveInstruction StartInstruction, int EndIndex)
        {
            try
            {
                RsPathProcedure path = StartInstruction.GetInternalParentOfType<RsPathProcedure>();
                RsTask task = path.GetInternalParentOfType<RsTask>();
                RsTarget tStart = StartInstruction.GetToTarget();
                Matrix4 toolFrame = task.ActiveTool.Frame.GlobalMatrix;
                Vector3 point, vector, vector2;
                point = tStart.Transform.GlobalMatrix.Translation;
                vector = new Vector3(tStart.Transform.GlobalMatrix.z);
                vector2 = new Vector3(toolFrame.x);
                Matrix4 mUpdatedSpin = SpinAroundZVtoXV(point, vector, vector2);

                ProcessPacHelper.WithUndo("Spin " + tStart.Name, () =>
                {
                    UpdateTargetFrame(tStart, mUpdatedSpin, ConfigurationStatus.ServoEnabled);
                });
                int StartIndex = StartInstruction.GetPathMoveInstructionIndex();
                if (StartIndex < EndIndex)
                {
                    // it is possible for the TCP to be on a frame other than the Workobject, so 
                    // use the tool at the XVector of the ToolFrame
                    Vector3 vectX = new Vector3(tStart.Transform.GlobalMatrix.x);
                    bool foundInOtherTask = false;
                    RsMechanicalUnit userMech = MathHelper.GetUserFrameMechanicalUnit(StartInstruction.GetWorkObject(), out foundInOtherTask);
                    // Positioner frame at present values. With no positioner, this and the
                    // per-target frames are the identity, and the vector passes through unchanged.
                    Matrix4 LocalFrameUSER = MathHelper.GetExtAxLastJointFrame(userMech);
                    for (int j = (StartIndex + 1); j <= EndIndex; j++)
                    {
                        // Instructions are picked by their TypeDisplayName text; others in the
                        // range are skipped.
                        if (path.Instructions[j].TypeDisplayName == "RsMoveInstruction")
                        {
                            RsMoveInstruction instr = (RsMoveInstruction)path.Instructions[j];
                            RsTarget tstartR = instr.GetToTarget();
                            // Positioner frame at this target's stored axis values. Its inverse
                            // takes the start X direction into the positioner frame, and
                            // LocalFrameUSER takes it back to world at the present position.
                            Matrix4 TrackWP_Local0 = MathHelper.GetExtAxLastJointFrame(userMech, tstartR.RobTarget.GetExternalAxes(true).GetAxisValues());
                            // The values to local frame
                            Matrix4 TrackWP_Local6 = TrackWP_Local0.Inverse();
                            Vector3 TOrigInTrack = TrackWP_Local6.MultiplyVector(vectX);
                            Vector3 TOrigInTrackToLocal = LocalFrameUSER.MultiplyVector(TOrigInTrack);
                            point = tstartR.Transform.GlobalMatrix.Translation;
                            vector = new Vector3(tstartR.Transform.GlobalMatrix.z);
                            mUpdatedSpin = SpinAroundZVtoXV(point, vector, TOrigInTrackToLocal);
                            ProcessPacHelper.WithUndo("Spin " + tstartR.Name, () =>
                            {
                                UpdateTargetFrame(tstartR, mUpdatedSpin, ConfigurationStatus.ServoEnabled);
                            });
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the target's world frame, configuration status and external axes; a null target
        /// does nothing.
        /// </summary>
        public static void UpdateTargetFrame(RsTarget Target, Matrix4 frame, ExternalAxisValues ExtAx, ConfigurationStatus ConfigStatus, bool convertFromSIToRapidData)
        {
            if (Target == null)
            {
                return;
            }
            Target.Transform.GlobalMatrix = frame;
            Target.RobTarget.ConfigurationStatus = ConfigStatus;
            Target.RobTarget.SetExternalAxes(ExtAx, convertFromSIToRapidData);
        }
        /// <summary>
        /// Same as above, but external axes are left untouched.
        /// </summary>
        public static void UpdateTargetFrame(RsTarget Target, Matrix4 frame, ConfigurationStatus ConfigStatus)
        {
            if (Target == null)
            {
                return;
            }
            Target.Transform.GlobalMatrix = frame;
            Target.RobTarget.ConfigurationStatus = ConfigStatus;
        }

        /// <summary>
        /// Casts a short ray near PointOnWire in a frame whose X follows PathTangent and whose Z
        /// follows NormalVector. When SeamOpening is positive, that frame is first turned about X
        /// by ProcessSide * SeamOpening. It takes the surface point and normal of the nearest part
        /// hit. Outputs start as the inputs and change only on a hit, and exceptions return false.
        /// ClosePart keeps the part hit for the next call.
        /// </summary>
        public static bool GetUpdatedNormalVector(Station stn, List<string> ExcluedPartList, Vector3 PointOnWire, Vector3 NormalVector,
           Vector3 PathTangent, double ProcessSide, out Vector3 PointOnSurface, out Vector3 UpdatedNormalVector, double SearchLocationSearchFrame_Y, ref Part ClosePart, out double DistToSearchStart, double ProjectedDistToSearchStart, double SeamOpening, Color color)
        {
            bool FoundSurface = false;
            UpdatedNormalVector = NormalVector;
            PointOnSurface = PointOnWire;
            DistToSearchStart = ProjectedDistToSearchStart;
            try
            {
                //Create Matrix at Origin, Z at original Normal, and X along wire path
                Matrix4 mat = Matrix4.FromTwoPointXZ(PointOnWire, PointOnWire.Add(PathTangent), PointOnWire.Add(NormalVector));
                if (SeamOpening > 0)
                {
                    mat.Rotate(mat.Translation, new Vector3(mat.x), ProcessSide * SeamOpening);
                }
                // The ray runs from +0.01 to -0.01 along the frame's Z and crosses Y at 20
                // degrees. ProcessSide 1 and SearchLocationSearchFrame_Y 0.005 give a start Y of
                // 0.005 + 0.00364 = 0.00864 and an end Y of 0.005 - 0.00364 = 0.00136. Only values
                // above 0.01 are capped; smaller ones, including negative ones, pass through.
                double RayLength_X = 0.01;
                Vector3 SearchLocationSearchFrame_ObjCoord;
                double dist_y = SearchLocationSearchFrame_Y > 0.01 ? 0.01 : SearchLocationSearchFrame_Y;      //maximum search frame y offset = 10mm
                dist_y *= ProcessSide;
                double FWA_offset_Deg = 20;
                var FWAOffsetRad = FWA_offset_Deg * System.Math.PI / 180;
                double offset_y = dist_y + ProcessSide * System.Math.Tan(FWAOffsetRad) * RayLength_X;
                double offset_y2 = dist_y + (-1 * ProcessSide) * System.Math.Tan(FWAOffsetRad) * RayLength_X;
                SearchLocationSearchFrame_ObjCoord = new Vector3(0, offset_y, RayLength_X);
                Vector3 SearchLocationSearchFrame_ObjCoord2 = new Vector3(0, offset_y2, -1 * RayLength_X);
                Vector3 NormalVectorUpdated;
                Vector3 PointOnSurfaceUpdated;
                double ProjectedIntersectionPointDistance = 0;
                // ProjectedDistToSearchStart lets the kept part be reused only if its hit lies
                // within 0.002 of the expected distance.
                if (GetNormalToSurfaceAlongVector(stn, ExcluedPartList, mat.MultiplyPoint(SearchLocationSearchFrame_ObjCoord),
                    mat.MultiplyPoint(SearchLocationSearchFrame_ObjCoord2), out PointOnSurfaceUpdated, out NormalVectorUpdated,
                    ref ClosePart, out ProjectedIntersectionPointDistance, ProjectedDistToSearchStart))
                {
                    PointOnSurface = PointOnSurfaceUpdated;
                    UpdatedNormalVector = NormalVectorUpdated;
                    DistToSearchStart = ProjectedIntersectionPointDistance;
                    FoundSurface = true;
                }
            }
            catch
            {

            }
            return FoundSurface;
        }

        /// <summary>
        /// Probes the surface beside PointOnWire twice, at side offsets d2 and 2 * d2 along
        /// ProcessSide, casting from PointerVector's length above the point to 0.004 below it along
        /// the pointer. If both probes hit and their normals differ by more than 0.1, the farther
        /// probe's point and normal are used; otherwise the nearer one's. Returns false, with
        /// outputs equal to the inputs, when the first probe finds nothing.
        /// </summary>
        public static bool GetBasePlateNormal(Station stn, List<string> ExcluedPartList, Vector3 PointOnWire, Vector3 PointerVector,
            Vector3 PathTangent, double ProcessSide, out Vector3 PointOnSurface, out Vector3 NormalVector)
        {
            bool FoundSurface = false;
            NormalVector = PointerVector;
            PointOnSurface = PointOnWire;
            try
            {
                // d2 is a tenth of the pointer length, but at least 0.002: a pointer of 0.05 gives
                // 0.005, and one of 0.01 gives 0.002.
                double d2 = PointerVector.Length();
                d2 = d2 / 10;
                d2 = d2 < 0.002 ? 0.002 : d2;
                Vector3 profileSearchLocationStart_ObjCord = new Vector3(0, d2 * ProcessSide, PointerVector.Length());
                Vector3 profileSearchLocationEnd_ObjCord = new Vector3(0, d2 * ProcessSide, -0.004);
                //Create Matrix at Origin, Z at original Normal, and X along wire path
                Matrix4 mat = Matrix4.FromTwoPointXZ(PointOnWire, PointOnWire.Add(PathTangent), PointOnWire.Add(PointerVector));
                Vector3 PointOnSurfaceUpdated;
                Vector3 NormalVectorUpdated;
                // A new Part is passed in, and the search below tests its Parent for null to mean
                // "no kept part", so the first probe searches the whole station.
                Part FoudPart = new Part();
                double Hitlen = PointerVector.Length();
                double dist = 0;
                if (GetNormalToSurfaceAlongVector(stn, ExcluedPartList, mat.MultiplyPoint(profileSearchLocationStart_ObjCord),
                    mat.MultiplyPoint(profileSearchLocationEnd_ObjCord), out PointOnSurfaceUpdated, out NormalVectorUpdated,
                    ref FoudPart, out dist, Hitlen))
                {
                    // The second probe expects a hit near the first one's distance and tries the
                    // same part first.
                    Hitlen = dist;
                    profileSearchLocationStart_ObjCord = new Vector3(0, d2 * 2 * ProcessSide, PointerVector.Length());
                    profileSearchLocationEnd_ObjCord = new Vector3(0, d2 * 2 * ProcessSide, -0.004);

                    Vector3 NormalVectorUpdated2;
                    Vector3 PointOnSurfaceUpdated2;
                    if (GetNormalToSurfaceAlongVector(stn, ExcluedPartList, mat.MultiplyPoint(profileSearchLocationStart_ObjCord),
                        mat.MultiplyPoint(profileSearchLocationEnd_ObjCord), out PointOnSurfaceUpdated2, out NormalVectorUpdated2,
                        ref FoudPart, out dist, Hitlen))
                    {
                        double ang1 = NormalVectorUpdated.Angle(NormalVectorUpdated2);
                        if (ang1 > 0.1)
                        {
                            PointOnSurface = PointOnSurfaceUpdated2;
                            NormalVector = NormalVectorUpdated2;
                        }
                        else
                        {
                            PointOnSurface = PointOnSurfaceUpdated;
                            NormalVector = NormalVectorUpdated;
                        }
                    }
                    else
                    {
                        PointOnSurface = PointOnSurfaceUpdated;
                        NormalVector = NormalVectorUpdated;
                    }
                    FoundSurface = true;
                }
            }
            catch
            {

            }
            return FoundSurface;
        }

        /// <summary>
        /// A hidden part is invisible. Otherwise the visibility of its Group parents decides; when
        /// there are several, the last one in GetAllParents order wins.
        /// </summary>
        private static bool IsPartVisible(Part part)
        {
            bool PartIsVisible = part.Visible;
            if (PartIsVisible == false)
            {
                return PartIsVisible;
            }
            foreach (ProjectObject parent in part.GetAllParents(false))
            {
                if (parent.TypeDisplayName == "Group")
                {
                    PartIsVisible = ((GraphicComponent)parent).Visible;
                }
            }

            return PartIsVisible;
        }

        /// <summary>
        /// Finds the surface point and normal where the ray from Start toward End first meets a
        /// part. A kept FoundPart, one with a parent, is tried first and kept when its hit lies
        /// within 0.002 of ProjectedDistToSearchStart. Otherwise every visible part with geometry
        /// that is not in ExcluedPartList is intersected, and the nearest hit closer than End is
        /// chosen. Returns true only when the chosen part yields a normal.
        /// </summary>
        private static bool GetNormalToSurfaceAlongVector(Station Stn, List<string> ExcluedPartList, Vector3 Start, Vector3 End, out Vector3 HitPoint,
              out Vector3 HitNormal, ref Part FoundPart, out double DistToSearchStart, double ProjectedDistToSearchStart)
        {
            bool FoundSurface = false;
            DistToSearchStart = ProjectedDistToSearchStart;

            double dist = double.MaxValue;
            Vector3 Dirvect = End.Subtract(Start).Normalized();
            Vector3 closePoint = Start;
            HitNormal = Start;
            HitPoint = Start;
            if (FoundPart.Parent != null)
            {
                // first try the part found last time
                Vector3 HitPoint3 = default(Vector3);
                Face Face1 = default(Face);
                if (FoundPart.IntersectRay(Start, Dirvect, ref HitPoint3, ref Face1))
                {
                    closePoint = HitPoint3;
                    // Against a projection of 0.010, a hit at 0.0115 is kept, while one at 0.013
                    // drops the kept part and triggers the full search.
                    DistToSearchStart = Start.Distance(HitPoint3);
                    // check if hit significantly different from projected distance
                    if (System.Math.Abs(DistToSearchStart - ProjectedDistToSearchStart) > 0.002)
                    {
                        FoundPart = new Part();
                    }
                }
                else
                {
                    FoundPart = new Part();
                }
            }
            if (FoundPart.Parent == null)
            {
                Face FoundFace = default(Face);
                Vector3 closePoint2 = default(Vector3);
                foreach (Part part in Stn.FindGraphicComponentsByType(typeof(Part)))
                {
                    // Parts are skipped when they have no geometry, are hidden by themselves or a
                    // group, are excluded by UniqueId, or are missed by the ray.
                    if (part.HasGeometry == false ||
                        IsPartVisible(part) == false ||
                        ExcluedPartList.Contains(part.UniqueId) ||
                        (part.IntersectRay(Start, Dirvect, ref closePoint2, ref FoundFace) == false))
                    {
                        continue;
                    }

                    // Only hits nearer than any earlier one, and nearer than End, count, so the
                    // search is limited to the Start-End span even though IntersectRay casts a
                    // ray.
                    if (Start.Distance(closePoint2) < dist && Start.Distance(closePoint2) < Start.Distance(End))
                    {
                        dist = Start.Distance(closePoint2);
                        DistToSearchStart = dist;
                        FoundPart = part;
                        closePoint = closePoint2;
                    }
                }
            }
            Face Face = default(Face);
            if (FoundPart.Parent != null)
            {
                if (FoundPart.HasGeometry)
                {
                    // The normal is taken at the hit point found above, whether it came from the
                    // kept part or from the search.
                    FoundSurface = FoundPart.TryGetNormalToSurface(closePoint, ref HitPoint, ref HitNormal, ref Face);
                }
            }
            return FoundSurface;
        }

        /// <summary>
        /// Returns the partner move instruction in another MultiMove task, or null otherwise. The
        /// partner is matched by this instruction's sync identifier and merge value in that task's
        /// active path procedure, and only when the work object is carried by a unit of that task.
        /// </summary>
        public static RsMoveInstruction GetCoordRsMoveInstruction(RsMoveInstruction mvInstr)
        {
            if (mvInstr == null)
            {
                return null;
            }
            RsTask CoordinatedTask = null;
            RsMechanicalUnit mechUnit = MathHelper.GetUserFrameMechanicalUnit(mvInstr.GetWorkObject(), out CoordinatedTask);
            RsMoveInstruction CoordinatedMvInstr = null;
            if (mechUnit != null && CoordinatedTask != null)
            {
                int mergeValue = 0;
                string syncIdentifier = string.Empty;
                syncIdentifier = mvInstr.GetSyncIdentName(out mergeValue);

                CoordinatedMvInstr = CoordinatedTask.ActivePathProcedure.GetMultiMoveMoveInstruction(syncIdentifier, mergeValue);
                if (CoordinatedMvInstr != null)
                {
                    return CoordinatedMvInstr;
                }
            }
            return null;
        }
    }
}
