/*
 * Previews and runs mechanism motion for a station. MoveToInstruction builds animation segments
 * for a move instruction and for matching instructions in synchronized tasks. It joint-moves each
 * mechanism to its segment start, runs the animation, and writes the reached configuration back
 * into the robtargets under undo. JumpToMoveAsync and MoveToCircLinAsync step a robot and its
 * external axes through interpolated joint or Cartesian poses, appending steps to
 * MoveToSegmentRecorder.Steps. Other helpers compute reference configurations, map logical
 * external axes 7 and up onto device joints, add and remove temporary test targets, search
 * configurations or shift a track when a pose is out of reach, and check configuration candidates
 * along linear and circular moves.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;

using QualeLia.AdditionalTools;

using RobotStudio.API.Internal;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.ProcessPac
{
    /// <summary>
    /// Holds no fields; its methods act on the objects passed in or reachable from them, plus the
    /// shared MoveToSegmentRecorder.Steps list.
    /// </summary>
    public static class MoveToHelper
    {
        /// <summary>
        /// Plans and plays the preview of one move instruction and returns what happened. With
        /// MoveFromPresentLocation false the segment starts at the prior move instruction. When the
        /// planned start is reported unreachable, a joint move from the present pose replaces it
        /// and MovedFromPresentLocation is set to true. An AnimationPointStart above zero resumes a
        /// run part way instead of first joint-moving mechanisms to their start. Exceptions are
        /// logged and the result filled so far is returned, so callers get a result object even on
        /// failure.
        /// </summary>
        public static async Task<SegmentMoveResult> MoveToInstruction(RsMoveInstruction mv, CancellationToken Token, int AnimationSpeed, bool MoveFromPresentLocation, bool UpdateController = false, double AnimationPointStart = 0.0, bool VrMode = false)
        {
            SegmentMoveResult ret = new SegmentMoveResult();
            List<AnimationPathSegment> segmentList = new List<AnimationPathSegment>();
            try
            {
                // The task owning mv supplies the mechanism whose type picks the robot branch or
                // the external-axis device branch below; other mechanism types build no segments.
                RsTask task = mv.GetInternalParentOfType<RsTask>();
                RsMoveInstruction mvBefore = null;
                if (!MoveFromPresentLocation)
                {
                    // Looked up only when the move should start from the previous instruction; a
                    // null here skips the prior-to-current segment and leads to the present-pose
                    // variants below.
                    mvBefore = mv.GetPriorMoveInstruction();
                }
                // Names of tasks synchronized with mv; AddSegmentsFromOtherTasks uses this list to
                // add one segment per partner task, so synced mechanisms animate together with the
                // main one.
                List<string> syncTaskList = await mv.GetSyncTasksList();
                AnimationPathSegment mainSegment = new AnimationPathSegment();
                if (task.Mechanism.MechanismType == MechanismType.Robot)
                {
                    ret = new SegmentMoveResult(mvBefore, mv);
                    if (mvBefore != null)
                    {
                        ret.StartPointDisplayName = mvBefore.DisplayName;

                        // A joint move, or a move whose to-point is not a robtarget, is previewed
                        // as a joint interpolation from the prior instruction. The result end is
                        // labelled Joint, so the caller knows no Cartesian path was followed.
                        if (mv.GetMotionType() == MotionType.Joint || !mv.HasToRobTarget())
                        {
                            mainSegment = await MathHelper.GetAnimatedJointMove(mv, mvBefore);
                            segmentList.Add(mainSegment);
                            List<AnimationPathSegment> segments = await AddSegmentsFromOtherTasks(mv, mvBefore, syncTaskList);
                            if (segments.Count > 0)
                            {
                                segmentList.AddRange(segments);
                            }
                            ret.MoveToResultEnd.MotionType = MotionType.Joint;
                        }
                        else
                        {
                            // Before the linear or circular segment is computed, all robtargets of
                            // mv are reset to ConfigurationStatus.NotState in one undo step,
                            // unless the instruction is marked unreachable. The block after the
                            // animation writes the reached configurations back as Valid.
                            if (mv.Reachable != ReachabilityState.Unreachable)
                            {
                                ProcessPacHelper.WithUndo("Updated configuration status: " + mv.Name,
                                                     (() =>
                                                     {
                                                         SetAllTargetsConfigurationStatus(mv, ConfigurationStatus.NotState);
                                                     }));

                            }
                            if (task.Mechanism.MultiAxisRobot)
                            {
                                // Multi-axis robots use their own segment builder;
                                // default(ConfigurationData) is passed instead of a reference
                                // configuration, and the true flag and the two 5 arguments are
                                // passed as given.
                                mainSegment = await MathHelper.GetAnimationLinCircPathSegmentMultiAxesRobot(mv, mvBefore, default(ConfigurationData), true, 5, 5);
                            }
                            else
                            {
                                mainSegment = await MathHelper.GetAnimationLinCircPathSegment(mv, mvBefore, default(ConfigurationData), true);
                            }
                            // A segment with one value or none has nothing to animate, so neither
                            // it nor the synced-task segments are added; mainSegment is still kept
                            // for the reachability checks below.
                            if (mainSegment.ValueCount > 1)
                            {
                                segmentList.Add(mainSegment);
                                List<AnimationPathSegment> segments = await AddSegmentsFromOtherTasks(mv, mvBefore, syncTaskList);
                                if (segments.Count > 0)
                                {
                                    segmentList.AddRange(segments);
                                }
                            }
                        }
                    }

                    // Fallback when the planned segment cannot start where it should. The whole
                    // plan is discarded and replaced by a joint move from the present pose to mv,
                    // marked complete. Synced tasks are also planned from their present poses
                    // (null start). This also runs when no prior segment was built and the fresh
                    // mainSegment reports an unreachable start.
                    if (!mainSegment.StartPointReachable)
                    {
                        mainSegment = await MathHelper.GetAnimatedJointMove(mv);
                        mainSegment.SegmentComplete = true;
                        segmentList.Clear();
                        segmentList.Add(mainSegment);
                        ret.MovedFromPresentLocation = true;
                        ret.MoveToResultEnd.MotionType = MotionType.Joint;
                        List<AnimationPathSegment> segments = await AddSegmentsFromOtherTasks(mv, null, syncTaskList);
                        if (segments.Count > 0)
                        {
                            segmentList.AddRange(segments);
                        }
                    }
                }
                else if (task.Mechanism.MechanismType == MechanismType.Device)
                {
                    if (mvBefore != null)
                    {
                        ret = new SegmentMoveResult(mvBefore, mv);
                        // External-axis previews from the prior instruction are built only when no
                        // resume point is given; with AnimationPointStart above zero nothing is
                        // added in this branch.
                        if (AnimationPointStart == 0.0)
                        {
                            // A complete device segment is marked reachable at both ends by hand,
                            // so the start and end checks below go on to run the animation.
                            mainSegment = MathHelper.GetExternalAxesAnimationJointPathSegment(mv, mvBefore);
                            if (mainSegment.SegmentComplete)
                            {
                                mainSegment.StartPointReachable = true;
                                mainSegment.EndPointReachable = true;
                                segmentList.Clear();
                                segmentList.Add(mainSegment);
                                ret.MovedFromPresentLocation = false;
                                ret.MoveToResultEnd.MotionType = MotionType.Joint;
                                List<AnimationPathSegment> segments = await AddSegmentsFromOtherTasks(mv, mvBefore, syncTaskList);
                                if (segments.Count > 0)
                                {
                                    segmentList.AddRange(segments);
                                }
                            }
                        }
                    }
                    else
                    {
                        // No prior instruction: the device joint-moves from its present axis
                        // values, hence MovedFromPresentLocation is true.
                        ret = new SegmentMoveResult(null, mv);
                        mainSegment = MathHelper.GetExternalAxesAnimationJointPathSegment(mv, null);
                        if (mainSegment.SegmentComplete)
                        {
                            mainSegment.StartPointReachable = true;
                            mainSegment.EndPointReachable = true;
                            segmentList.Clear();
                            segmentList.Add(mainSegment);
                            ret.MovedFromPresentLocation = true;
                            ret.MoveToResultEnd.MotionType = MotionType.Joint;
                            List<AnimationPathSegment> segments = await AddSegmentsFromOtherTasks(mv, null, syncTaskList);
                            if (segments.Count > 0)
                            {
                                segmentList.AddRange(segments);
                            }
                        }
                    }
                }

                // One animation plays all collected segments together; AnimationSpeed and VrMode
                // are handed to it unchanged.
                PpLinearCircSegmentAnimation animation = new PpLinearCircSegmentAnimation(AnimationSpeed, VrMode);
                if (segmentList.Count > 0)
                {
                    animation.AddSegments(segmentList);
                }
                if (mainSegment.StartPointReachable)
                {
                    // A positive AnimationPointStart resumes playback at that point and skips the
                    // approach move. Otherwise every mechanism in segmentList is first joint-moved
                    // to the first value of its own segment, so the main run begins from a
                    // consistent pose.
                    if (AnimationPointStart > 0)
                    {
                        animation.SetAnimationStartPoint(AnimationPointStart);
                    }
                    else if (segmentList.Count > 0)
                    {
                        ret.MoveToResultStart = await JointMoveMechanismsToStartPosition(segmentList, VrMode);
                    }
                    // Run is awaited only when the end point is reachable; otherwise
                    // MoveToResultEnd keeps its earlier value and the Complete check below decides
                    // the outcome.
                    if (mainSegment.EndPointReachable)
                    {
                        ret.MoveToResultEnd = await animation.Run(Token, UpdateController);
                    }
                }
                // Write-back happens only when the animation finished and the segment was
                // complete; any other outcome sets MoveFailed and NoSolution on the end result.
                if (ret.MoveToResultEnd.Complete && mainSegment.SegmentComplete)
                {
                    // The reached configuration is compared with the stored one and Valid first,
                    // so a target that already matches gets no undo entry.
                    if (mv.ConfigurationAndOrStatusNeedToBeUpdated(ret.MoveToResultEnd.ConfigData, ConfigurationStatus.Valid))
                    {
                        if (task.Mechanism.MultiAxisRobot)
                        {
                            // Read after the run, so the arm value stored into external axis a of
                            // the targets is the one the robot ended at.
                            double armAngleInDeg = GetPresentMultiAxisRobotArmAngle(task.Mechanism);
                            ProcessPacHelper.WithUndo("Updated configuration: " + ret.ToPointDisplayName,
                                (() =>
                                {
                                    UpdateTargetConfigurations(mv, mainSegment, armAngleInDeg);
                                }));
                        }
                        else
                        {
                            ProcessPacHelper.WithUndo("Updated configuration: " + ret.ToPointDisplayName,
                                (() =>
                                {
                                    UpdateTargetConfigurations(mv, mainSegment);
                                }));
                        }
                    }
                }
                else
                {
                    ret.MoveToResultEnd.MoveFailed = true;
                    ret.MoveToResultEnd.NoSolution = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the preview here; ret keeps whatever was assigned before the
                // throw.
                ApplicationLogger.LogException("MoveToHelper.MoveToInstruction", ex);
            }
            return ret;
        }

        /// <summary>
        /// Returns the present arm value of a multi-axis robot: the third ref argument filled by
        /// ControllerHelper.GetArmPlaneInfo, passed through Globals.RadToDeg. It returns 0.0 for
        /// other mechanisms or when GetArmPlaneInfo reports failure, so 0 cannot be told apart from
        /// a real zero reading. GetPresentEaxValues stores the same value into external axis index
        /// 0.
        /// </summary>
        public static double GetPresentMultiAxisRobotArmAngle(Mechanism mech)
        {
            if (!mech.MultiAxisRobot)
            {
                return 0.0;
            }
            DRAVEVIO.Robotics.Math.Matrix4 m1 = new Matrix4();
            DRAVEVIO.Robotics.Math.Matrix4 m2 = new Matrix4();
            double BaseToWristDistance = 0;
            double wristLength = 0;
            int ArmAngleMode = 0;
            if (!ControllerHelper.GetArmPlaneInfo(mech, ref m1, ref m2, ref BaseToWristDistance, ref wristLength, ref ArmAngleMode))
            {
                return 0.0;
            }
            return Globals.RadToDeg(BaseToWristDistance);
        }

        /// <summary>
        /// For each planned segment, builds a joint segment from the mechanism's present joints to
        /// the segment's first value (To: 0). The segment's mechanism name is kept, so the
        /// animation drives the right mechanism. All are played together, and awaiting Run(false)
        /// makes the main animation start only after every mechanism has reached its start.
        /// </summary>
        private static async Task<MoveToResult> JointMoveMechanismsToStartPosition(List<AnimationPathSegment> SegmentList, bool VrMode)
        {
            List<AnimationPathSegment> startPositionSegments = new List<AnimationPathSegment>();
            foreach (AnimationPathSegment apNext in SegmentList)
            {
                AnimationPathSegment apNew = apNext.GetJointSegmentPresentToSelected(To: 0);
                apNew.MainMechanismName = apNext.MainMechanismName;
                startPositionSegments.Add(apNew);
            }
            // Speed 10 is fixed for this approach move, independent of the caller's
            // AnimationSpeed.
            PpLinearCircSegmentAnimation animation = new PpLinearCircSegmentAnimation(10, VrMode);
            animation.AddSegments(startPositionSegments);
            return await animation.Run(false);
        }

        /// <summary>
        /// Returns segments for the other synchronized tasks, matched to MvInstrction by sync
        /// ident. Fewer than two task names means there is no partner, so the list comes back
        /// empty. The main task and the task that owns the work object's user-frame mechanical unit
        /// are skipped; only complete segments are returned.
        /// </summary>
        private static async Task<List<AnimationPathSegment>> AddSegmentsFromOtherTasks(RsMoveInstruction MvInstrction, RsMoveInstruction StartMvInstrction, List<string> TaskList)
        {
            List<AnimationPathSegment> newSegments = new List<AnimationPathSegment>();
            if (TaskList.Count < 2)
            {
                return newSegments;
            }
            RsTask coordTask = null;
            // coordTask is the task whose mechanical unit carries the work object's user frame;
            // its name is excluded in the loop below, as is the main task's.
            MathHelper.GetUserFrameMechanicalUnit(MvInstrction.GetWorkObject(), out coordTask);
            string coordTaskName = string.Empty;
            if (coordTask != null)
            {
                coordTaskName = coordTask.Name;
            }
            RsTask mainTask = MvInstrction.GetInternalParentOfType<RsTask>();

            foreach (string taskName in TaskList)
            {
                if (coordTaskName != taskName && mainTask.Name != taskName)
                {
                    RsMoveInstruction mvInstrction = GetSyncedInstruction(MvInstrction, taskName);
                    if (mvInstrction != null)
                    {
                        RsTask syncTask = mvInstrction.GetInternalParentOfType<RsTask>();
                        AnimationPathSegment animationSegment = null;
                        RsMoveInstruction priorInstruction = mvInstrction.GetPriorMoveInstruction();
                        RsMoveInstruction syncPriorInstruction = null;
                        // The partner's own prior move is used as its segment start only if it
                        // equals the instruction synced with StartMvInstrction in that same task.
                        // Otherwise syncPriorInstruction ends up null and the partner's segment
                        // starts from its present pose. Equals on a null argument is false, so a
                        // missing match also leaves it null.
                        if (StartMvInstrction != null && priorInstruction != null)
                        {
                            syncPriorInstruction = GetSyncedInstruction(StartMvInstrction, taskName);
                            bool SyncedInstructionsIdentical = priorInstruction.Equals(syncPriorInstruction);
                            if (syncPriorInstruction != null && !SyncedInstructionsIdentical)
                            {
                                syncPriorInstruction = null;
                            }
                        }

                        if (syncTask.Mechanism.MechanismType == MechanismType.Robot)
                        {
                            // Robot partners use joint interpolation for joint moves or when no
                            // matching start exists. Otherwise they use linear/circular segments:
                            // the multi-axis builder when the main task's robot is multi-axis, or
                            // the ordinary builder with 1 and 0.1 for work objects with a
                            // programmed user frame. Any other case falls back to joint
                            // interpolation.
                            if (mvInstrction.GetMotionType() == MotionType.Joint || syncPriorInstruction == null)
                            {
                                animationSegment = await MathHelper.GetAnimationJointPathSegment(mvInstrction, syncPriorInstruction);
                            }
                            else if (mainTask.Mechanism.MultiAxisRobot)
                            {
                                animationSegment = await MathHelper.GetAnimationLinCircPathSegmentMultiAxesRobot(mvInstrction, syncPriorInstruction, default(ConfigurationData), false, 5, 5);
                            }
                            else if (mvInstrction.GetWorkObject().UserFrameProgrammed)
                            {
                                animationSegment = await MathHelper.GetAnimationLinCircPathSegment(mvInstrction, syncPriorInstruction, default(ConfigurationData), false, 1, 0.1);
                            }
                            else
                            {
                                animationSegment = await MathHelper.GetAnimationJointPathSegment(mvInstrction, syncPriorInstruction);
                            }
                        }
                        else if (syncTask.Mechanism.MechanismType == MechanismType.Device)
                        {
                            // Device partners use external-axis joint interpolation from the
                            // matching start, or from the present values when it is null.
                            animationSegment = MathHelper.GetExternalAxesAnimationJointPathSegment(mvInstrction, syncPriorInstruction);
                        }
                        // Null or incomplete segments are dropped without notice, so a partner
                        // that cannot be planned does not move in the preview.
                        if (animationSegment != null && animationSegment.SegmentComplete)
                        {
                            newSegments.Add(animationSegment);
                        }
                    }
                }
            }

            return newSegments;
        }

        /// <summary>
        /// Finds the instruction in task TaskName that carries the same sync ident name and index
        /// as MvInstruction. Returns null when MvInstruction has an empty sync ident, when no other
        /// task of the controller has that name, or when that task has no match. The loop stops at
        /// the first task with the name.
        /// </summary>
        private static RsMoveInstruction GetSyncedInstruction(RsMoveInstruction MvInstruction, string TaskName)
        {
            RsMoveInstruction syncedMoveInstruction = null;
            int instIndex = 0;
            // instIndex is filled together with the ident name and passed on unchanged to the
            // lookup in the other task.
            string syncIdentName = MvInstruction.GetSyncIdentName(out instIndex);
            if (syncIdentName.Length > 0)
            {
                RsTask mainTask = MvInstruction.GetInternalParentOfType<RsTask>();
                foreach (RsTask tsk in mainTask.GetInternalParentOfType<RsIrc5Controller>().Tasks)
                {
                    if (!tsk.Equals(mainTask) && tsk.Name == TaskName)
                    {
                        // Only the other task's active path procedure is searched, so partners in
                        // other procedures are not found.
                        syncedMoveInstruction = tsk.ActivePathProcedure.GetMultiMoveMoveInstruction(syncIdentName, instIndex);
                        break;
                    }
                }
            }
            return syncedMoveInstruction;
        }

        /// <summary>
        /// Returns five speed settings built from levels 1 to 5 in ascending order;
        /// IncMoveToSpeedSetting derives the actual values from the level.
        /// </summary>
        public static List<IncMoveToSpeedSetting> GetMoveToSpeedSettingList()
        {
            List<IncMoveToSpeedSetting> speedLs = new List<IncMoveToSpeedSetting>();
            for (int i = 1; i < 6; i++)
            {
                IncMoveToSpeedSetting speedSetting = new IncMoveToSpeedSetting(i);
                speedLs.Add(speedSetting);
            }
            return speedLs;
        }

        public static IncMoveToSpeedSetting GetFastMoveToSpeedSetting()
        {
            // A fixed setting with a 5 ms wait between steps (TimeSpan arguments are days, hours,
            // minutes, seconds, milliseconds); the remaining numbers are passed to the constructor
            // as given.
            return new IncMoveToSpeedSetting(new TimeSpan(0, 0, 0, 0, 5), 0.006, 0.01047197551196598, 0.06981317007977318, 10);
        }

        /// <summary>
        /// Adds a temporary robtarget to the task's data declarations, named through
        /// GetValidRapidName from the base pVrTest. It wraps the robtarget in an RsTarget on the
        /// task's wobj0, placed at TestPosition in world coordinates. The caller owns the result
        /// and must undo it with RemoveTestTarget, which removes both the target and its
        /// declaration.
        /// </summary>
        public static RsTarget AddTestTarget(RsTask Task, Matrix4 TestPosition)
        {
            RsRobTarget targetTest = new RsRobTarget();
            targetTest.Name = Task.GetValidRapidName("pVrTest", "_", 10);
            Task.DataDeclarations.Add(targetTest);
            // wobj0 is looked up by name in the task's module scope and cast directly to
            // RsWorkObject.
            RsTarget ev = new RsTarget((RsWorkObject)Task.FindDataDeclarationFromModuleScope("wobj0"), targetTest);
            ev.Transform.GlobalMatrix = TestPosition;
            Task.Targets.Add(ev);
            return ev;
        }

        /// <summary>
        /// Same as the first overload, but the robtarget also carries ExtAx and ReferenceConfig
        /// before it is placed; ConvertFromSIToRapid is forwarded to SetExternalAxes.
        /// </summary>
        public static RsTarget AddTestTarget(RsTask Task, Matrix4 TestPosition, ConfigurationData ReferenceConfig, ExternalAxisValues ExtAx, bool ConvertFromSIToRapid)
        {
            RsRobTarget targetTest = new RsRobTarget();
            targetTest.Name = Task.GetValidRapidName("pVrTest", "_", 10);
            Task.DataDeclarations.Add(targetTest);
            targetTest.SetExternalAxes(ExtAx, ConvertFromSIToRapid);
            targetTest.ConfigurationData = ReferenceConfig;
            RsTarget rsTarget = new RsTarget((RsWorkObject)Task.FindDataDeclarationFromModuleScope("wobj0"), targetTest);
            rsTarget.Transform.GlobalMatrix = TestPosition;
            Task.Targets.Add(rsTarget);
            return rsTarget;
        }

        /// <summary>
        /// Variant that places the target on the given work object and takes the task from that
        /// work object.
        /// </summary>
        public static RsTarget AddTestTarget(RsWorkObject wobj, Matrix4 TestPosition)
        {
            RsRobTarget targetTest = new RsRobTarget();
            RsTask task = wobj.GetInternalParentOfType<RsTask>();
            targetTest.Name = task.GetValidRapidName("pVrTest", "_", 10);
            task.DataDeclarations.Add(targetTest);
            RsTarget ev = new RsTarget(wobj, targetTest);
            ev.Transform.GlobalMatrix = TestPosition;
            task.Targets.Add(ev);
            return ev;
        }

        /// <summary>
        /// Removes the target first and then its robtarget declaration, the reverse of the order in
        /// which AddTestTarget adds them.
        /// </summary>
        public static void RemoveTestTarget(RsTask Task, RsTarget targetTest)
        {
            RsRobTarget targetTestPos = targetTest.RobTarget;
            Task.Targets.Remove(targetTest);
            Task.DataDeclarations.Remove(targetTestPos);
        }

        /// <summary>
        /// Moves the task's mechanism so the active tool reaches ToPosition and returns whether the
        /// final animation succeeded. A direct inverse-kinematics solution is tried first unless
        /// AlwaysSearchBestConfig is set. If that is skipped or yields nothing, a temporary test
        /// target is created and all configurations are listed and ranked against ReferenceConfig.
        /// As a last resort a track is shifted toward the goal before retrying. Exceptions are
        /// logged and false is returned.
        /// </summary>
        public static async Task<bool> TryMoveTaskRobotToPosition(RsTask task, Matrix4 ToPosition, ConfigurationData ReferenceConfig, bool AlwaysSearchBestConfig, bool PrioritizeAxis5, ExternalAxisValues ExtAxSI, bool UpdateController = false)
        {
            bool ret = false;
            try
            {
                Matrix4 matPose = Matrix4.Identity;
                Matrix4 matTool = Matrix4.Identity;
                // With a robot-held tool, the pose is ToPosition in the robot base frame and the
                // tool is the tool frame's local matrix. With a stationary tool the roles swap:
                // the pose is the fixed tool frame in base coordinates, and the tool matrix is
                // ToPosition seen from tool0's global frame. The same inverse-kinematics call then
                // serves both cases.
                if (task.ActiveTool.RobotHold)
                {
                    Matrix4 mMcSIg = task.Mechanism.Transform.GlobalMatrix;
                    mMcSIg = mMcSIg.Inverse();
                    matPose = mMcSIg.Multiply(ToPosition);
                    matTool = task.ActiveTool.Frame.Matrix;
                }
                else
                {
                    Matrix4 mMcSIg = task.Mechanism.Transform.GlobalMatrix;
                    mMcSIg = mMcSIg.Inverse();
                    matPose = mMcSIg.Multiply(task.ActiveTool.Frame.GlobalMatrix);
                    RsToolData toolData = task.FindDataDeclarationFromModuleScope("tool0") as RsToolData;
                    mMcSIg = toolData.Frame.GlobalMatrix;
                    mMcSIg = mMcSIg.Inverse();
                    matTool = mMcSIg.Multiply(ToPosition);
                }
                // Present joints are passed as the seed to the multi-axis solver below.
                double[] presentJointValues = task.Mechanism.GetJointValues();
                bool canReach = await task.Mechanism.CanReachAsync(matPose, matTool);
                double[] moveToJointValues = null;

                // The direct solution is skipped when AlwaysSearchBestConfig is set, so in that
                // case the configuration ranking below runs unconditionally.
                if (canReach && !AlwaysSearchBestConfig)
                {
                    if (task.Mechanism.MultiAxisRobot)
                    {
                        Matrix4 mTranslateToShoulder = new Matrix4();
                        Matrix4 mShoulderToWrist = new Matrix4();
                        double armAngle = 0;
                        double wristLength = 0;
                        int armAngleMode = 0;
                        if (ControllerHelper.GetArmPlaneInfo(task.Mechanism, ref mTranslateToShoulder, ref mShoulderToWrist, ref armAngle, ref wristLength, ref armAngleMode))
                        {
                            // An Eax_a of exactly 9E+09 keeps the arm value read from
                            // GetArmPlaneInfo; any other value replaces it and is passed as the
                            // single extra solver value.
                            if (ExtAxSI.Eax_a != 9E+09)
                            {
                                armAngle = ExtAxSI.Eax_a;
                            }
                            moveToJointValues = await task.Mechanism.CalculateInverseKinematicsAsync(matPose, presentJointValues, new double[] { armAngle }, matTool, false);
                        }
                    }
                    else
                    {
                        moveToJointValues = await task.Mechanism.CalculateInverseKinematicsAsync(matPose, matTool, false);
                    }
                }

                // Search path: a temporary test target at ToPosition is added with WithUndoAppend
                // and used for GetAllConfigurationsAsync. It is removed again at the end of this
                // block, whether or not a solution was found.
                if (moveToJointValues == null || AlwaysSearchBestConfig)
                {
                    RsTarget targetTest = null;
                    // For a multi-axis robot with a given arm value, the test target also carries
                    // ExtAxSI and ReferenceConfig and sits on wobj0; otherwise it is a bare target
                    // on the active work object.
                    if (task.Mechanism.MultiAxisRobot && ExtAxSI.Eax_a != 9E+09)
                    {
                        ProcessPacHelper.WithUndoAppend("Add TestTarget",
                                    (() =>
                                    {
                                        targetTest = AddTestTarget(task, ToPosition, ReferenceConfig, ExtAxSI, false); // keep them as is !!
                                    }));
                    }
                    else
                    {
                        ProcessPacHelper.WithUndoAppend("Add TestTarget",
                                    (() =>
                                    {
                                        targetTest = AddTestTarget(task.ActiveWorkObject, ToPosition);
                                    }));
                    }
                    // A null or empty result leaves moveToJointValues null, which leads to the
                    // track attempt below.
                    ConfigurationData[] configList = await task.Mechanism.GetAllConfigurationsAsync(targetTest, task.ActiveTool, true);

                    if (configList != null && configList.Length > 0)
                    {
                        // Candidates are ranked against the present and the reference
                        // configuration with PrioritizeAxis5 forwarded, and the first entry after
                        // GetSolutionList is taken.
                        PpConfigurationSelectionTools configSelection = new PpConfigurationSelectionTools(configList, task.Mechanism.GetConfiguration(), ReferenceConfig, "NoTarget", true, PrioritizeAxis5);
                        configSelection.GetSolutionList();
                        ConfigurationData cd = configSelection.ConfigurationDatas[0].ConfigurationData;
                        moveToJointValues = cd.GetJointValues();
                    }
                    Matrix4 mOffsetToolTrackSIg = new Matrix4();
                    // The track is moved only when no configuration was found and the robot sits
                    // on a track. The needed translation is the vector from the present tool
                    // position to ToPosition. TryToMoveRobotGantry applies it for robot-type
                    // tracks and TryToMoveExtAxesGantry otherwise. After a successful shift, the
                    // configurations are listed again for the same test target.
                    Mechanism mechTrack = task.Mechanism.GetTrackAndOffset(ref mOffsetToolTrackSIg);
                    if (moveToJointValues == null && mechTrack != null)
                    {
                        Vector3 VectTranslation = ToPosition.Translation.Subtract(task.ActiveTool.Frame.GlobalMatrix.Translation);
                        bool TranslationFound = false;
                        if (mechTrack.MechanismType == MechanismType.Robot)
                        {
                            TranslationFound = await TryToMoveRobotGantry(mechTrack, VectTranslation);
                        }
                        else
                        {
                            TranslationFound = await TryToMoveExtAxesGantry(mechTrack, VectTranslation, ToPosition.Translation);
                        }
                        if (TranslationFound)
                        {
                            configList = await task.Mechanism.GetAllConfigurationsAsync(targetTest, task.ActiveTool, true);
                            if (configList != null && configList.Length > 0 && TranslationFound)
                            {
                                PpConfigurationSelectionTools configSelection = new PpConfigurationSelectionTools(configList, task.Mechanism.GetConfiguration(), ReferenceConfig, "NoTarget", true);
                                configSelection.GetSolutionList();
                                ConfigurationData cd = configSelection.ConfigurationDatas[0].ConfigurationData;
                                moveToJointValues = cd.GetJointValues();
                            }
                        }
                    }
                    ProcessPacHelper.WithUndoAppend("Remove TestTarget",
                                   (() =>
                                   {
                                       RemoveTestTarget(task, targetTest);
                                   }));
                }
                if (moveToJointValues != null)
                {
                    // Joint move to the chosen solution at speed setting 5; its success is the
                    // method's result.
                    ret = await AnimateRobotJointMoveRS(task.Mechanism, moveToJointValues, 5, UpdateController);
                }
            }
            catch (Exception ex)
            {
                Logger.AddMessage(new LogMessage("MoveActiveMechanismToPosition Error " + ex.Message));
            }
            return ret;
        }

        /// <summary>
        /// Moves an external-axis gantry so the tool shifts by Translation toward TargetPosGlobal,
        /// then animates it at speed 5. Prismatic joints are moved directly along their axis.
        /// Revolute joints with a non-zero range are stepped one degree at a time while the
        /// forward-kinematics position gets closer to TargetPosGlobal. Returns the animation
        /// result, or false after a logged exception.
        /// </summary>
        private static async Task<bool> TryToMoveExtAxesGantry(Mechanism Gantry, Vector3 Translation, Vector3 TargetPosGlobal)
        {
            bool ret = false;
            try
            {
                // Joint types, start values and limits are indexed in parallel; MoveJointValues
                // starts from a separate GetJointValues call and collects the new values.
                JointType[] jointTypes = Gantry.GetJointTypes();
                double[] StartJointValues = Gantry.GetJointValues();
                double[] MoveJointValues = Gantry.GetJointValues();
                double[] LowerBounds = null;
                double[] UpperBounds = null;
                // Limits are queried at the present joint values, so joint-dependent limits are
                // evaluated for the starting pose.
                Gantry.GetJointLimits(StartJointValues, ref LowerBounds, ref UpperBounds);
                for (int i = 0; i < jointTypes.Length; i++)
                {
                    if (jointTypes[i] == JointType.Prismatic)
                    {
                        Matrix4 m1 = Gantry.Transform.GlobalMatrix;
                        Matrix4 m2 = m1.Multiply(Gantry.GetJointTransform(i));
                        m2.Clean();
                        // v1 is the joint's z axis in world coordinates, from the gantry's global
                        // matrix times the joint transform. Example: a joint whose z points along
                        // world -Y, with Translation.y 0.3, has its joint value reduced by 0.3 by
                        // GetUpdatedJointValue, before clamping.
                        Vector3 v1 = new Vector3(m2.z);
                        MoveJointValues[i] = GetUpdatedJointValue(v1, StartJointValues[i], LowerBounds[i], UpperBounds[i], Translation);
                    }
                    else
                    {
                        // Non-prismatic joints whose limits are equal keep their present value.
                        if (System.Math.Abs(UpperBounds[i] - LowerBounds[i]) > 0)
                        {
                            CKT_KinSolver kSolver = new CKT_KinSolver(Gantry);
                            bool KinResult = false;
                            Matrix4 m1 = kSolver.KinForward(StartJointValues, ref KinResult);
                            Vector3 v1 = TargetPosGlobal;
                            double dDist = m1.Translation.Distance(v1);
                            double prevDist = dDist;
                            // The step is pi/180, one degree in radians. A trial step is applied
                            // first, and if it increases the distance the sign is flipped. The
                            // trial step stays in MoveJointValues, so after a flip the first loop
                            // step brings the joint back to its start value.
                            double inc = (1d / 180d) * System.Math.PI;
                            MoveJointValues[i] = MoveJointValues[i] + inc;
                            m1 = kSolver.KinForward(MoveJointValues, ref KinResult);
                            dDist = m1.Translation.Distance(v1);
                            if (dDist > prevDist)
                            {
                                inc = inc * -1;
                            }
                            // dDist is reset to prevDist so the loop condition holds on entry. The
                            // loop then steps while the distance does not grow, and it clamps to
                            // the limit and stops when the upper or lower bound is passed.
                            dDist = prevDist;
                            while (dDist <= prevDist)
                            {
                                prevDist = dDist;
                                MoveJointValues[i] = MoveJointValues[i] + inc;
                                if (MoveJointValues[i] > UpperBounds[i])
                                {
                                    MoveJointValues[i] = UpperBounds[i];
                                    break;
                                }
                                if (MoveJointValues[i] < LowerBounds[i])
                                {
                                    MoveJointValues[i] = LowerBounds[i];
                                    break;
                                }
                                m1 = kSolver.KinForward(MoveJointValues, ref KinResult);
                                dDist = m1.Translation.Distance(v1);
                            }
                        }
                    }
                }
                ret = await AnimateRobotJointMoveRS(Gantry, MoveJointValues, 5);
            }
            catch (Exception ex)
            {
                Logger.AddMessage(new LogMessage("TryToMoveExtAxesGantry Error " + ex.Message));
            }
            return ret;
        }

        /// <summary>
        /// Moves a robot-type track or gantry so its forward pose shifts by Translation. It tries
        /// the full translation, then 90 %, 80 % and so on while the scale is at least 0.1. The
        /// first inverse-kinematics result that is within limits and has finite joints is animated.
        /// Returns the animation result, or false when no scale succeeds or an exception is logged.
        /// </summary>
        private static async Task<bool> TryToMoveRobotGantry(Mechanism Gantry, Vector3 Translation)
        {
            bool ret = false;
            try
            {
                CKT_KinSolver kinSolver = new CKT_KinSolver(Gantry);
                double[] PresentjointValues = Gantry.GetJointValues();
                bool KinResult = false;
                Matrix4 m1 = kinSolver.KinForward(PresentjointValues, ref KinResult);
                double dScale = 1d;
                bool bSuccess = false;
                while (!bSuccess && dScale >= 0.1)
                {
                    Vector3 vTrans = Translation.Multiply(dScale);
                    dScale -= 0.1;
                    Matrix4 m2 = m1;
                    m2.Translation = m1.Translation.Add(vTrans);
                    // Each attempt moves the present forward pose m1 by the scaled translation and
                    // asks for inverse kinematics seeded with the present joints.
                    CKT_KinResult res = await kinSolver.KinInverseAsync(PresentjointValues, m2);
                    bSuccess = (!res.OutsideLimits) && MoveToHelper.IsValidJointArray(res.Joints);
                    if ((bSuccess))
                    {
                        double[] TargetJointValues = res.Joints;
                        // For a four-joint solution the fourth joint is set to 0 before animating.
                        if (TargetJointValues.Length == 4)
                        {
                            TargetJointValues[3] = 0;
                        }
                        ret = await AnimateRobotJointMoveRS(Gantry, TargetJointValues, 5);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddMessage(new LogMessage("TryToMoveRobotGantry Error " + ex.Message));
            }
            return ret;
        }

        /// <summary>
        /// Returns the prismatic joint value that moves the joint along Translation. The axis
        /// direction is compared with +X, -X, +Y, -Y, +Z and -Z in that order; the first whose
        /// angle is below 0.1 adds or subtracts the matching Translation component. Other
        /// directions leave the value unchanged. The result is clamped to [Min, Max]. Example:
        /// present 1.0, axis (1,0,0), Translation.x 0.4 and Max 1.2 gives 1.4, clamped to 1.2.
        /// </summary>
        public static double GetUpdatedJointValue(Vector3 AxisDirection, double PresentValue, double Min, double Max, Vector3 Translation)
        {
            double updatedValue = PresentValue;
            if (AxisDirection.Angle(new Vector3(1, 0, 0)) < 0.1)
            {
                updatedValue = PresentValue + Translation.x;
            }
            else if (AxisDirection.Angle(new Vector3(-1, 0, 0)) < 0.1)
            {
                updatedValue = PresentValue - Translation.x;
            }
            else if (AxisDirection.Angle(new Vector3(0, 1, 0)) < 0.1)
            {
                updatedValue = PresentValue + Translation.y;
            }
            else if (AxisDirection.Angle(new Vector3(0, -1, 0)) < 0.1)
            {
                updatedValue = PresentValue - Translation.y;
            }
            else if (AxisDirection.Angle(new Vector3(0, 0, 1)) < 0.1)
            {
                updatedValue = PresentValue + Translation.z;
            }
            else if (AxisDirection.Angle(new Vector3(0, 0, -1)) < 0.1)
            {
                updatedValue = PresentValue - Translation.z;
            }
            if (updatedValue > Max)
            {
                updatedValue = Max;
            }
            else if (updatedValue < Min)
            {
                updatedValue = Min;
            }
            return updatedValue;
        }

        /// <summary>
        /// Returns the reference configuration for a new or edited target and outputs the matching
        /// external axes. Defaults are the mechanism's present configuration and the task's present
        /// external axis values. Unless UsePresentMechanismConfig is set, they are replaced by
        /// those of a prior move instruction. That is the move before SelectedInstruction when
        /// InsertBefore is set, otherwise SelectedInstruction itself if it is a move instruction,
        /// otherwise the move before it.
        /// </summary>
        public static ConfigurationData GetReferenceConfiguration(RsTask task, RsInstruction SelectedInstruction, bool UsePresentMechanismConfig, bool InsertBefore, out ExternalAxisValues ExtAxSI)
        {
            ConfigurationData configDataSI = new ConfigurationData();
            ExtAxSI = new ExternalAxisValues();
            configDataSI = task.Mechanism.GetConfiguration();
            double[] extAxSI = task.GetExternalAxisJointValues();
            ExternalAxisValues.SetAxisValues(ref ExtAxSI, extAxSI);

            if (!UsePresentMechanismConfig)
            {
                if (SelectedInstruction != null)
                {
                    RsMoveInstruction priorMoveInst = null;
                    if (InsertBefore)
                    {
                        priorMoveInst = SelectedInstruction.GetPriorMoveInstruction();
                    }
                    else
                    {
                        // The move-instruction test compares the TypeDisplayName string rather
                        // than the C# type.
                        if (SelectedInstruction.TypeDisplayName == "RsMoveInstruction")
                        {
                            priorMoveInst = (RsMoveInstruction)SelectedInstruction;
                        }
                        else
                        {
                            priorMoveInst = SelectedInstruction.GetPriorMoveInstruction();
                        }
                    }
                    if (priorMoveInst != null)
                    {
                        if (priorMoveInst.HasToRobTarget())
                        {
                            // A robtarget supplies its stored configuration; a joint target has
                            // none, so its joint values are converted into a configuration by the
                            // mechanism.
                            ExtAxSI = priorMoveInst.GetToRobTarget().GetExternalAxes(true);
                            configDataSI = priorMoveInst.GetToRobTarget().ConfigurationData;
                        }
                        else
                        {
                            ExtAxSI = priorMoveInst.GetToJointTarget().GetExternalAxes(true);
                            double[] jvs = priorMoveInst.GetToJointTarget().GetJointValues(task.Mechanism, true);
                            configDataSI = task.Mechanism.GetConfiguration(jvs);
                        }
                    }
                }
            }
            return configDataSI;
        }

        /// <summary>
        /// Joint animation from the present joints straight to jvTo. The duration is the largest
        /// joint change divided by 10, at least 0.1, cut into 5 ms frames. Example: a largest
        /// change of 2.0 gives Totdur 0.2 and about 40 frames. The loop runs loopCount + 1 times,
        /// so the final frames repeat t = 1. Returns the result of the last SetJointValuesAsync.
        /// </summary>
        public static async Task<bool> AnimateRobotJointMoveRSOrg(Mechanism Mech, double[] jvTo)
        {
            double[] jvStart = Mech.GetJointValues();
            bool AnimateOK = false;
            double MaxRange = jvStart.Zip(jvTo, (i, t) => (System.Math.Abs(t - i))).Max();
            double Totdur = MaxRange / 10d;
            // 10 * 5000 ticks of 100 ns each is 5 ms between frames.
            TimeSpan delay = new TimeSpan(10 * 5000);

            if (Totdur < 0.1)
            {
                Totdur = 0.1;
            }
            int loopCount = (int)System.Math.Truncate(Totdur / 0.005);
            for (int i = 0; i <= loopCount; i++)
            {
                // t starts at 1/loopCount rather than 0 and is capped at 1, so the first frame
                // already moves and the last lands exactly on jvTo.
                double t = (i + 1) / (double)loopCount;
                if (t > 1)
                {
                    t = 1;
                }
                AnimateOK = Mech.SetJointValuesAsync(InterpolateArray(jvStart, jvTo, t), false).Result;
                GraphicControl.ActiveGraphicControl.Update();
                await Task.Delay(delay);
            }
            return AnimateOK;
        }

        /// <summary>
        /// Joint-moves Mech to jvTo through PpRobotAnimator at the given speed setting. The token
        /// comes from a local source that nothing here cancels, so this move runs to its end; the
        /// overload taking a CancellationToken allows stopping it.
        /// </summary>
        public static async Task<bool> AnimateRobotJointMoveRS(Mechanism Mech, double[] jvTo, int SpeedSetting = 10, bool UpdateController = false)
        {
            PpRobotAnimator jointMoveRobot = new PpRobotAnimator(Mech);
            jointMoveRobot.SetTargetJointValues(jvTo);
            CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
            return await jointMoveRobot.AnimateRobotAsync(SpeedSetting, cancelTokenSource.Token, UpdateController);
        }

        public static async Task<bool> AnimateRobotJointMoveRS(Mechanism Mech, double[] jvTo, int SpeedSetting, CancellationToken Token)
        {
            PpRobotAnimator jointMoveRobot = new PpRobotAnimator(Mech);
            jointMoveRobot.SetTargetJointValues(jvTo);
            return await jointMoveRobot.AnimateRobotAsync(SpeedSetting, Token);
        }

        /// <summary>
        /// Puts the task's robot at ToPosition without animation. It uses the same base-frame pose
        /// and tool matrices as TryMoveTaskRobotToPosition, checks reachability, takes one
        /// inverse-kinematics solution, sets it with SetJointValuesAsync and redraws. Returns false
        /// when the pose is not reachable or has no solution.
        /// </summary>
        public static async Task<bool> TryMoveRobotToLocation(RsTask task, Matrix4 ToPosition)
        {
            bool MoveOk = false;
            Matrix4 matPose = Matrix4.Identity;
            Matrix4 matTool = Matrix4.Identity;
            if (task.ActiveTool.RobotHold)
            {
                Matrix4 mMcSIg = task.Mechanism.Transform.GlobalMatrix;
                mMcSIg = mMcSIg.Inverse();
                matPose = mMcSIg.Multiply(ToPosition);
                matTool = task.ActiveTool.Frame.Matrix;
            }
            else
            {
                Matrix4 mMcSIg = task.Mechanism.Transform.GlobalMatrix;
                mMcSIg = mMcSIg.Inverse();
                matPose = mMcSIg.Multiply(task.ActiveTool.Frame.GlobalMatrix);
                RsToolData toolData = task.FindDataDeclarationFromModuleScope("tool0") as RsToolData;
                mMcSIg = toolData.Frame.GlobalMatrix;
                mMcSIg = mMcSIg.Inverse();
                matTool = mMcSIg.Multiply(ToPosition);
            }
            bool bCanReach = await task.Mechanism.CanReachAsync(matPose, matTool);
            double[] tJointValues;
            tJointValues = null;
            if (bCanReach)
            {
                tJointValues = await task.Mechanism.CalculateInverseKinematicsAsync(matPose, matTool, false);
                if (tJointValues != null)
                {
                    MoveOk = await task.Mechanism.SetJointValuesAsync(tJointValues);
                    GraphicControl.UpdateAll();
                }
            }
            return MoveOk;
        }

        /// <summary>
        /// Moves the instruction's mechanism to its to-point in joint space, without following the
        /// programmed path. Devices step their external axes to the joint target. Robots take joint
        /// values from the target's stored configuration or from inverse kinematics, check them
        /// against the stored configuration, and step robot joints and external axes together.
        /// Cancellation stops stepping and sets Canceled. A successful robot move returns a
        /// MoveToResult with the reached configuration.
        /// </summary>
        public static async Task<MoveToResult> JumpToMoveAsync(this RsMoveInstruction instr, CancellationToken Token, IncMoveToSpeedSetting SpeedSetting, bool UpdateController)
        {
            MoveToResult mtRes = new MoveToResult();

            try
            {
                RsTask task = instr.GetInternalParentOfType<RsTask>();
                Mechanism mech = task.Mechanism;
                // A device mechanism takes its end values from the joint target's external axes.
                if (mech.MechanismType == MechanismType.Device)
                {
                    mech.GetJointValues();
                    double[] StartEaxValues = GetPresentEaxValues(task);
                    ExternalAxisValues extAxesTo = instr.GetToJointTarget().GetExternalAxes(true);
                    double[] extAxesEnd = extAxesTo.GetAxisValues();
                    // JointMoveArray gets the step limit SpeedSetting.MaxJointOri and decides
                    // through MakeIncrementalMove whether to step or to jump straight to the end
                    // values.
                    JointMoveArray moveDevice = new JointMoveArray(StartEaxValues, extAxesEnd, SpeedSetting.MaxJointOri);
                    if (moveDevice.MakeIncrementalMove)
                    {
                        while (!moveDevice.MoveComplete)
                        {
                            if (Token.IsCancellationRequested)
                            {
                                mtRes.Canceled = true;
                                break;
                            }
                            // The controller is updated only with the last increment:
                            // LastMoveIncrement & UpdateController is a plain boolean AND, so
                            // intermediate steps move only the station.
                            await JumpEaxValuesAsyncRecorded(task, moveDevice.GetNexEaxJointValues(true), moveDevice.LastMoveIncrement & UpdateController);
                            if (moveDevice.MoveComplete)
                            {
                                break;
                            }
                            await Task.Delay(SpeedSetting.ThreadWaitTime);
                        }
                    }
                    else
                    {
                        await JumpEaxValuesAsyncRecorded(task, extAxesEnd, UpdateController);
                    }
                }
                else
                {
                    // Robot branch: start values are the present robot joints and external axes.
                    double[] jvStart = mech.GetJointValues();
                    double[] extAxesStart = GetPresentEaxValues(task);
                    RsToolData tool = instr.GetToolData();
                    Matrix4 mPosEndGS = new Matrix4();
                    double[] jvTo;
                    double[] extAxesEnd;
                    if (instr.HasToRobTarget())
                    {
                        RsTarget tEnd = instr.GetToTarget();
                        RsRobTarget RtTo = tEnd.RobTarget;
                        ExternalAxisValues ExtAxToRobTarget = RtTo.GetExternalAxes(true);
                        extAxesEnd = ExtAxToRobTarget.GetAxisValues();

                        // External axes are set to the robtarget's values before the robot joints
                        // are worked out.
                        await MechanismHelper.JumpEaxAsync(tEnd, false);

                        string configToData = tEnd.RobTarget.ConfigurationData.ToString();
                        jvTo = tEnd.RobTarget.ConfigurationData.GetJointValues();
                        // Stored configuration joint values are used only when they exist and the
                        // target's status is Valid; otherwise inverse kinematics of the target
                        // with the instruction's tool is tried.
                        if (jvTo.Length == 0 || tEnd.RobTarget.ConfigurationStatus != ConfigurationStatus.Valid)
                        {
                            jvTo = await mech.CalculateInverseKinematicsAsync(tEnd, tool, true);
                        }
                        ConfigurationData configFromJointValues = new ConfigurationData();
                        if (jvTo != null)
                        {
                            configFromJointValues = mech.GetConfiguration(jvTo);
                            // Configurations are compared by their ToString text. On a mismatch
                            // the difference is logged and the joint values are dropped, so the
                            // search below looks for a solution with the stored configuration.
                            if (configToData != configFromJointValues.ToString())
                            {
                                Logger.AddMessage(new LogMessage(tEnd.Name + " Config missmatch " + configToData + " Found " + configFromJointValues.ToString()));
                                jvTo = null;
                            }
                        }
                        if (jvTo == null)
                        {
                            // Searches all configurations for the instruction and takes the one
                            // whose text equals the stored configuration, or index 0 when none
                            // matches. With no configurations the method returns the default
                            // result without moving the robot joints.
                            ConfigurationData[] confList = await task.Mechanism.GetAllConfigurationsAsync(instr, true);
                            if (confList.Length > 0)
                            {
                                int iSolotion = 0;
                                for (int i = 0; i < confList.Length; i++)
                                {
                                    if (configToData == confList[i].ToString())
                                    {
                                        iSolotion = i;
                                        Logger.AddMessage(new LogMessage(tEnd.Name + " Search solution " + configToData));
                                        break;
                                    }
                                }
                                jvTo = confList[iSolotion].GetJointValues();
                            }
                            else
                            {
                                return mtRes;
                            }
                        }
                        mPosEndGS = tEnd.Transform.GlobalMatrix;
                    }
                    else
                    {
                        RsJointTarget tEnd = instr.GetToJointTarget();
                        ExternalAxisValues ExtAxToRobTarget = tEnd.GetExternalAxes(true);
                        extAxesEnd = ExtAxToRobTarget.GetAxisValues();
                        // For joint targets, the end pose comes from forward kinematics and the
                        // robot joints are read directly from the target.
                        mPosEndGS = GetJointTargetPosition(instr);
                        jvTo = tEnd.GetRobotAxes(true).GetAxisValues();
                    }
                    // The move is planned in joint space. JointMove holds the interpolated robot
                    // joints, and EaxJointMove gets the same number of entries (steps =
                    // JointMove.Length - 1), so robot and external axes advance together.
                    JointMoveArray moveRobot = new JointMoveArray(task.ActiveTool.Frame.GlobalMatrix, mPosEndGS);
                    moveRobot.JointMove = GetInterpolatedJointMove(jvStart, jvTo, SpeedSetting.MaxJointOri);
                    moveRobot.EaxJointMove = GetEaxJointMoveArray(extAxesStart, extAxesEnd, moveRobot.JointMove.Length - 1);
                    if (moveRobot.MakeIncrementalMove)
                    {
                        while (!moveRobot.MoveComplete)
                        {
                            if (Token.IsCancellationRequested)
                            {
                                mtRes.Canceled = true;
                                break;
                            }
                            // Each step sets the external axes first, then adds the robot joints
                            // to the same recording step. The step is appended to
                            // MoveToSegmentRecorder.Steps before the robot is set, so the recorder
                            // holds one entry per step with every moved mechanism.
                            PathSegmentStep stepRecording = await JumpEaxValuesAsyncRecorded(task, moveRobot.GetNexEaxJointValues(), moveRobot.LastMoveIncrement & UpdateController);
                            double[] JvSet = moveRobot.GetNexJointValues();
                            stepRecording.AddMechanismStep(new PathSegmentMechanismStep(task.Name, true, mech.Name, JvSet));
                            MoveToSegmentRecorder.Steps.Add(stepRecording);
                            // A failed set stops the loop; the result turns successful only when
                            // the set succeeds on the final step.
                            bool TargetSet = await mech.SetJointValuesAsync(JvSet, moveRobot.LastMoveIncrement & UpdateController);
                            if (TargetSet && moveRobot.MoveComplete)
                            {
                                mtRes = new MoveToResult(mech.GetConfiguration());
                            }
                            if (!TargetSet || moveRobot.MoveComplete)
                            {
                                break;
                            }
                            await Task.Delay(SpeedSetting.ThreadWaitTime);
                        }
                    }
                    else
                    {
                        // Non-incremental case: the external axes take their next values once,
                        // then the robot jumps to jvTo, with nothing recorded.
                        await JumpEaxValuesAsync(task, moveRobot.GetNexEaxJointValues(), UpdateController);
                        if (await mech.SetJointValuesAsync(jvTo, UpdateController))
                        {
                            mtRes = new MoveToResult(mech.GetConfiguration());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddMessage(new LogMessage("JumpToMoveAsync Error " + ex.Message));
            }
            return mtRes;
        }

        /// <summary>
        /// Linear blend per element: (1 - t) * initial + t * target. t = 0 returns the initial
        /// values, t = 1 the targets, and values outside 0..1 extrapolate. Example: [0, 10] to [2,
        /// 20] at t = 0.25 gives [0.5, 12.5]. Arrays of different length throw ArgumentException.
        /// </summary>
        public static double[] InterpolateArray(double[] initialValues, double[] targetValues, double t)
        {
            if (initialValues.Length != targetValues.Length)
            {
                throw new ArgumentException("Non-matching array lengths.");
            }

            double[] interpolatedArray = new double[initialValues.Length];
            for (int i = 0; i < interpolatedArray.Length; i++)
            {
                interpolatedArray[i] = (1 - t) * initialValues[i] + t * targetValues[i];
            }

            return interpolatedArray;
        }

        /// <summary>
        /// Returns the world pose of the instruction's joint target: forward kinematics in the
        /// mechanism frame, mapped to world by the mechanism's global matrix. When forward
        /// kinematics fails, a new default Matrix4 is returned.
        /// </summary>
        private static Matrix4 GetJointTargetPosition(RsMoveInstruction MvInstruction)
        {
            Matrix4 ret = new Matrix4();
            RsJointTarget jTarget = MvInstruction.GetToJointTarget();
            Mechanism mech = MvInstruction.GetInternalParentOfType<RsTask>().Mechanism;
            ForwardKinematicsResult fwdResult = ForwardKinematicsResult.Success;
            double[] jv = jTarget.GetJointValues(mech, true);
            Matrix4 fwdMatrix = mech.CalculateForwardKinematics(jv, ref fwdResult);
            if (fwdResult != ForwardKinematicsResult.Failed)
            {
                ret = mech.Transform.GlobalMatrix.Multiply(fwdMatrix);
            }
            return ret;
        }

        /// <summary>
        /// True only for a non-empty array whose entries are all finite; null, empty, NaN or
        /// infinite entries give false. Used to reject solver output before it reaches a mechanism.
        /// </summary>
        public static bool IsValidJointArray(double[] JointArray)
        {
            if (JointArray == null)
            {
                return false;
            }
            if (JointArray.Length < 1)
            {
                return false;
            }
            for (int i = 0; i < JointArray.Length; i++)
            {
                if (double.IsNaN(JointArray[i]))
                {
                    return false;
                }
                if (double.IsInfinity(JointArray[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves the robot along the instruction's Cartesian path in small interpolated steps: a
        /// straight line to the to-target, two lines through a via target, or an arc through the
        /// circle target. CKT_KinSolver solves each step, including the track when one exists.
        /// Without a track, each step is recorded in MoveToSegmentRecorder.Steps before it is set.
        /// External axes are interpolated alongside. A solver exception sets MoveFailed and returns
        /// at once.
        /// </summary>
        public static async Task<MoveToResult> MoveToCircLinAsync(this RsMoveInstruction instr, CancellationToken Token, IncMoveToSpeedSetting SpeedSetting)
        {
            MoveToResult mtRes = new MoveToResult();

            try
            {
                List<RsTarget> TargetList = new List<RsTarget>();
                int segmentCount = 1;

                RsTask task = instr.GetInternalParentOfType<RsTask>();
                Mechanism mech = task.Mechanism;
                RsToolData toolData = instr.GetToolData();
                // Circular: TargetList becomes [circle target, to-target] with one segment.
                // Otherwise a via target gives [via, to] with two segments, and without one the
                // list is [to] alone.
                if (instr.GetMotionType() == MotionType.Circular)
                {
                    RsTarget cirTarget = instr.GetCirTarget();
                    TargetList.Add(cirTarget);
                }
                else
                {
                    RsTarget vTarget = instr.GetViaTarget();
                    if (vTarget != null)
                    {
                        TargetList.Add(vTarget);
                        segmentCount = 2;
                    }
                }
                TargetList.Add(instr.GetToTarget());
                // Cancellation is checked only for a single-target linear move; via and circular
                // moves run to their end.
                bool LinMove = TargetList.Count == 1;
                Matrix4 mOffsetToolTrackSIg = new Matrix4();
                Mechanism mechTrack = mech.GetTrackAndOffset(ref mOffsetToolTrackSIg);
                CKT_KinSolver kSolver;
                if (mechTrack != null)
                {
                    kSolver = new CKT_KinSolver(task.Mechanism, mechTrack);
                }
                else
                {
                    kSolver = new CKT_KinSolver(task.Mechanism);
                }
                for (int i = 0; i < segmentCount; i++)
                {
                    // The start pose is read anew for each segment, after the moves of the
                    // previous segment.
                    Matrix4 mTool = toolData.Frame.GlobalMatrix;
                    double[] jvTrack = GetPresentEaxValues(task);
                    RsTarget tEnd = TargetList[i];
                    CKT_IPOMatrix ipoMatrix;
                    double SegmentLength = 0;
                    // The circular case interpolates the arc from the start through TargetList[0]
                    // to TargetList[1] and ends at the to-target. MaxDistIpoPos and MaxDistIpoOri
                    // are passed as the linear and angular increments.
                    if ((TargetList.Count == 2) && (instr.GetMotionType() == MotionType.Circular))
                    {
                        ipoMatrix = GetCircInterpolatedPathSegment(mTool, TargetList[0], TargetList[1], SpeedSetting.MaxDistIpoPos, SpeedSetting.MaxDistIpoOri, out SegmentLength);
                        tEnd = TargetList[1];
                    }
                    else
                    {
                        ipoMatrix = GetLinInterpolatedPathSegment(mTool, TargetList[i], SpeedSetting.MaxDistIpoPos, SpeedSetting.MaxDistIpoOri, out SegmentLength);
                    }

                    Matrix4 mPosEndSI = tEnd.Transform.GlobalMatrix;
                    Matrix4 mPosEndGS_Inv = mPosEndSI.Inverse();
                    ExternalAxisValues ExtAxToRobTarget = tEnd.RobTarget.GetExternalAxes(true);
                    double[] extAxesEnd = ExtAxToRobTarget.GetAxisValues();

                    JointMoveArray moveRobot = new JointMoveArray(mTool, tEnd.Transform.GlobalMatrix);
                    // External axes get ipoMatrix.Count entries, one per Cartesian step,
                    // interpolated from the present values to the end target's.
                    moveRobot.EaxJointMove = GetEaxJointMoveArray(jvTrack, extAxesEnd, ipoMatrix.Count - 1);

                    for (int ii = 0; ii < ipoMatrix.Count; ii++)
                    {
                        if (LinMove && Token.IsCancellationRequested)
                        {
                            mtRes.Canceled = true;
                            break;
                        }

                        PathSegmentStep stepRecording = await JumpEaxValuesAsyncRecorded(task, moveRobot.GetNexEaxJointValues(true), false);
                        Matrix4 mRobTo = ipoMatrix.ExecuteStep(ii);
                        Matrix4 mPosEnd = tEnd.Transform.GlobalMatrix.Multiply(mPosEndGS_Inv.Multiply(mRobTo));
                        if (mechTrack != null)
                        {
                            double[] jvEAxisTrack = kSolver.ParentMechanismTrack.GetJointValues();
                            try
                            {
                                // With a track, the solver also gets the present track joints, and
                                // no recording is made. Any solver exception sets MoveFailed and
                                // ends the whole method.
                                CKT_KinResult res = await kSolver.KinInverseAsync(toolData, kSolver.ParentMechanismRobot.GetJointValues(), jvEAxisTrack, mPosEnd);
                                bool TargetSet = await mech.SetJointValuesAsync(res.Joints, false);
                                if ((TargetSet) && (ii == ipoMatrix.Count - 1))
                                {
                                    mtRes = new MoveToResult(mech.GetConfiguration());
                                }
                            }
                            catch
                            {
                                mtRes.MoveFailed = true;
                                return mtRes;
                            }
                        }
                        else
                        {
                            CKT_KinResult res;
                            try
                            {
                                res = await kSolver.KinInverseAsync(toolData, kSolver.ParentMechanismRobot.GetJointValues(), mPosEnd);
                            }
                            catch
                            {
                                mtRes.MoveFailed = true;
                                return mtRes;
                            }
                            // An out-of-limits or non-finite solution ends this segment's loop;
                            // the outer loop still goes on to the next segment.
                            if (res.OutsideLimits || !MoveToHelper.IsValidJointArray(res.Joints))
                            {
                                break;
                            }
                            stepRecording.AddMechanismStep(new PathSegmentMechanismStep(task.Name, true, mech.Name, res.Joints));
                            MoveToSegmentRecorder.Steps.Add(stepRecording);
                            bool TargetSet = await mech.SetJointValuesAsync(res.Joints, false);
                            // The last step of the segment sets the success result; intermediate
                            // steps redraw and wait ThreadWaitTime; a failed set ends the segment.
                            if (TargetSet && ii == ipoMatrix.Count - 1)
                            {
                                mtRes = new MoveToResult(mech.GetConfiguration());
                            }
                            else if (TargetSet && ii < ipoMatrix.Count - 1)
                            {
                                GraphicControl.ActiveGraphicControl.Update();
                                await Task.Delay(SpeedSetting.ThreadWaitTime);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddMessage(new LogMessage("MoveToCircLinAsync Error " + ex.Message));
            }
            return mtRes;
        }

        /// <summary>
        /// Stores ConfigData and ConfStatus on the instruction's to-robtarget. A null instruction,
        /// or one without a to-robtarget, is left unchanged; exceptions are logged, not thrown.
        /// </summary>
        public static void SetToPointConfiguration(RsMoveInstruction instruction, ConfigurationData ConfigData, ConfigurationStatus ConfStatus)
        {
            try
            {
                if (instruction == null)
                {
                    return;
                }
                RsRobTarget tar = instruction.GetToRobTarget();
                if (tar != null)
                {
                    tar.ConfigurationData = ConfigData;
                    tar.ConfigurationStatus = ConfStatus;
                }
            }
            catch (Exception ex)
            {
                Logger.AddMessage(new LogMessage("SetToPointConfiguration Error " + ex.Message));
            }
        }

        /// <summary>
        /// Splits the move from Start to To into StepCount equal steps per axis and returns
        /// floor(StepCount) + 1 arrays, the first equal to Start. Entries whose Start value is
        /// 9E+09 are carried through as 9E+09 in every array. Example: Start [0, 9E+09], To [10, 5]
        /// and StepCount 4 give increments of 2.5 and arrays [0, 9E+09], [2.5, 9E+09] up to [10,
        /// 9E+09].
        /// </summary>
        public static IncJointMove[] GetEaxJointMoveArray(double[] Start, double[] To, double StepCount)
        {
            List<IncJointMove> ret = new List<IncJointMove>();

            double[] jvInc = new double[Start.Length];
            for (int j = 0; j < Start.Length; j++)
            {
                if (Start[j] != 9E+09)
                {
                    jvInc[j] = (To[j] - Start[j]) / StepCount;
                }
            }
            for (int i = 0; i <= StepCount; i++)
            {
                double[] jvNext = new double[Start.Length];
                for (int j = 0; j < Start.Length; j++)
                {
                    if (Start[j] != 9E+09)
                    {
                        jvNext[j] = Start[j] + (jvInc[j] * i);
                    }
                    else
                    {
                        jvNext[j] = 9E+09;
                    }
                }
                IncJointMove iMove = new IncJointMove(jvNext);
                ret.Add(iMove);
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Returns the present external axes, converted to RAPID units, as ExternalAxisValues; the
        /// task's external-axis array must hold at least six values. With JointMove false, a
        /// multi-axis robot's arm value lands in Eax_a.
        /// </summary>
        public static ExternalAxisValues GetPresentExternalAxes(RsTask task, bool JointMove = false)
        {
            double[] axes = GetPresentEaxValues(task, true, JointMove);
            return new ExternalAxisValues()
            {
                Eax_a = axes[0],
                Eax_b = axes[1],
                Eax_c = axes[2],
                Eax_d = axes[3],
                Eax_e = axes[4],
                Eax_f = axes[5],
            };
        }

        public static double[] GetPresentEaxValues(RsTask task)
        {
            return GetPresentEaxValues(task, false, false);
        }

        /// <summary>
        /// Starts from the task's external-axis joint values and overwrites them from each active
        /// mechanical unit. For a multi-axis robot, unless JointMove is set, index 0 receives the
        /// third ref value of GetArmPlaneInfo, in degrees when ConvertToRapid is set. For other
        /// units, each logical axis number of 7 or more writes index (number - 7), so logical axis
        /// 8 goes to index 1. Lower numbers and out-of-range joint indexes are skipped.
        /// </summary>
        public static double[] GetPresentEaxValues(RsTask task, bool ConvertToRapid, bool JointMove = false)
        {
            double[] extAxisValues = task.GetExternalAxisJointValues();
            RsMechanicalUnit[] DeviceUnits = task.GetMechanicalUnitsOfMode(MechanicalUnitActivationMode.Active);
            foreach (RsMechanicalUnit dev in DeviceUnits)
            {
                Mechanism devMechanism = dev.Mechanism;
                if (devMechanism == null)
                {
                    continue;
                }
                int[] dOffset = dev.GetLogicalAxis();
                int[] dIndex = dev.GetMechanismJointIndex();
                var jVal = devMechanism.GetJointValues();
                var tVal = devMechanism.GetJointTypes();
                if (devMechanism.MultiAxisRobot && !JointMove)
                {
                    DRAVEVIO.Robotics.Math.Matrix4 mTranslateToShoulder = new Matrix4();
                    DRAVEVIO.Robotics.Math.Matrix4 mShoulderToWrist = new Matrix4();
                    double BaseToWristDistance = 0;
                    double wristLength = 0;
                    int ArmAngleMode = 0;
                    if (ControllerHelper.GetArmPlaneInfo(devMechanism, ref mTranslateToShoulder, ref mShoulderToWrist, ref BaseToWristDistance, ref wristLength, ref ArmAngleMode))
                    {
                        if (ConvertToRapid)
                        {
                            extAxisValues[0] = Globals.RadToDeg(BaseToWristDistance);
                        }
                        else
                        {
                            extAxisValues[0] = BaseToWristDistance;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < dOffset.Length && j < dIndex.Length; j++)
                    {
                        if (dOffset[j] < 7 || dIndex[j] >= jVal.Length) continue;
                        if (ConvertToRapid)
                        {
                            extAxisValues[dOffset[j] - 7] = ConvertToRapidUnit(jVal[dIndex[j]], tVal[dIndex[j]]);
                        }
                        else
                        {
                            extAxisValues[dOffset[j] - 7] = jVal[dIndex[j]];
                        }
                    }
                }
            }
            return extAxisValues;
        }

        /// <summary>
        /// Pushes external-axis values onto the task's active devices, skipping conveyors and units
        /// without a mechanism. Logical axis numbers 7 and up map index (number - 7) of
        /// externalAxisValues onto the joint named by GetMechanismJointIndex; values of 9E+09 are
        /// skipped. Present joints are read first so unmapped joints keep their values.
        /// SetJointValuesAsync runs only if at least one axis was written.
        /// </summary>
        public static async Task JumpEaxValuesAsync(RsTask task, double[] externalAxisValues, bool updateController)
        {
            RsMechanicalUnit[] DeviceUnits = task.GetMechanicalUnitsOfMode(MechanicalUnitActivationMode.Active);
            foreach (RsMechanicalUnit dev in DeviceUnits)
            {
                Mechanism devMechanism = dev.Mechanism;
                if (devMechanism != null)
                {
                    if(dev.IsConveyor()) continue;
                    int[] logicalAxisMap = dev.GetLogicalAxis();
                    int[] jointIndex = dev.GetMechanismJointIndex();
                    double[] axesValues = devMechanism.GetJointValues();
                    bool AxSetFlag = false;
                    for (int j = 0; j < logicalAxisMap.Length && j < jointIndex.Length; j++)
                    {
                        if (logicalAxisMap[j] >= 7)
                        {
                            if (externalAxisValues[logicalAxisMap[j] - 7] != 9E+09 && jointIndex[j] < axesValues.Length)
                            {
                                AxSetFlag = true;
                                axesValues[jointIndex[j]] = externalAxisValues[logicalAxisMap[j] - 7];
                            }
                        }
                    }
                    if (AxSetFlag)
                    {
                        await devMechanism.SetJointValuesAsync(axesValues, updateController);
                    }
                }
            }
        }

        /// <summary>
        /// Same as JumpEaxValuesAsync, but it also returns a PathSegmentStep listing each device
        /// mechanism it set, with the task name, false as the second argument and the joint values
        /// sent. The robot branches of JumpToMoveAsync and MoveToCircLinAsync add the robot's step
        /// to it before storing it.
        /// </summary>
        public static async Task<PathSegmentStep> JumpEaxValuesAsyncRecorded(RsTask task, double[] externalAxisValues, bool updateController)
        {
            PathSegmentStep stepRecording = new PathSegmentStep();
            RsMechanicalUnit[] DeviceUnits = task.GetMechanicalUnitsOfMode(MechanicalUnitActivationMode.Active);
            foreach (RsMechanicalUnit dev in DeviceUnits)
            {
                Mechanism devMechanism = dev.Mechanism;
                if (devMechanism != null)
                {
                    if(dev.IsConveyor()) continue;
                    int[] logicalAxisMap = dev.GetLogicalAxis();
                    int[] jointIndex = dev.GetMechanismJointIndex();
                    double[] axesValues = devMechanism.GetJointValues();
                    bool AxSetFlag = false;
                    for (int j = 0; j < logicalAxisMap.Length && j < jointIndex.Length; j++)
                    {
                        if (logicalAxisMap[j] >= 7)
                        {
                            if (externalAxisValues[logicalAxisMap[j] - 7] != 9E+09 && jointIndex[j] < axesValues.Length)
                            {
                                AxSetFlag = true;
                                axesValues[jointIndex[j]] = externalAxisValues[logicalAxisMap[j] - 7];
                            }
                        }
                    }
                    if (AxSetFlag)
                    {
                        stepRecording.AddMechanismStep(new PathSegmentMechanismStep(task.Name, false, devMechanism.Name, axesValues));
                        await devMechanism.SetJointValuesAsync(axesValues, updateController);                        
                    }
                }
            }
            return stepRecording;
        }
        /// <summary>
        /// Converts an SI joint value to RAPID units: revolute radians to degrees, anything else
        /// times 1000 (0.25 becomes 250). Values of 9E+09 or more are returned unchanged.
        /// </summary>
        private static double ConvertToRapidUnit(double ExtAxValue, JointType JointType)
        {
            double res = ExtAxValue;
            if (ExtAxValue < 9E+09)
            {
                if (JointType == JointType.Revolute)
                {
                    res = ExtAxValue * (180.0 / System.Math.PI);
                }
                else
                {
                    res = ExtAxValue * (1000);
                }
            }
            return res;
        }

        /// <summary>
        /// Builds the arc interpolator from the Start pose through Circ to End. It outputs the arc
        /// length as the radius times the sum of the angles start-to-circ and circ-to-end, seen
        /// from the circle centre. Example: radius 0.1 with two 90-degree angles gives 0.1 * pi,
        /// about 0.314. When ThreePointCircle finds no circle, SegmentLength stays 0 but the
        /// interpolator is still returned.
        /// </summary>
        public static CKT_IPOMatrix GetCircInterpolatedPathSegment(Matrix4 Start, RsTarget Circ, RsTarget End, double LinIncrement, double AngIncrement, out double SegmentLength)
        {
            SegmentLength = 0;
            CKT_IPOMatrix ipo = new CKT_IPOMatrix(Start, Circ.Transform.GlobalMatrix, End.Transform.GlobalMatrix, LinIncrement, AngIncrement);
            double radius = 0;
            Vector3 vMidPoint = new Vector3();
            Vector3 vPerp = new Vector3();
            if (MathFunctions.ThreePointCircle(Start.Translation, Circ.Transform.GlobalMatrix.Translation, End.Transform.GlobalMatrix.Translation, ref radius, ref vMidPoint, ref vPerp))
            {
                Vector3 VectorStart = Start.Translation.Subtract(vMidPoint);
                Vector3 VectorCirc = Circ.Transform.GlobalMatrix.Translation.Subtract(vMidPoint);
                Vector3 VectorEnd = End.Transform.GlobalMatrix.Translation.Subtract(vMidPoint);
                double dAngleStart = VectorStart.Angle(VectorCirc);
                double dAngleEnd = VectorCirc.Angle(VectorEnd);
                SegmentLength = radius * (dAngleStart + dAngleEnd);
            }
            return ipo;
        }

        /// <summary>
        /// Builds a straight-line interpolator from Start to End and outputs the straight distance
        /// between their positions.
        /// </summary>
        public static CKT_IPOMatrix GetLinInterpolatedPathSegment(Matrix4 Start, RsTarget End, double LinIncrement, double AngIncrement, out double SegmentLength)
        {
            CKT_IPOMatrix ipo = new CKT_IPOMatrix(Start, End.Transform.GlobalMatrix, LinIncrement, AngIncrement);
            Vector3 vStart = Start.Translation;
            SegmentLength = vStart.Distance(End.Transform.GlobalMatrix.Translation);
            return ipo;
        }

        /// <summary>
        /// Divides a joint move into equal steps. intervalCount is round(maxRange /
        /// MaxAngIncrement) + 1, which keeps each step below MaxAngIncrement, and intervalCount + 1
        /// arrays are returned from Start to To. Example: Start [0, 0], To [0.5, -0.2] and
        /// increment 0.1 give 6 intervals, steps of about [0.0833, -0.0333] and 7 arrays. With no
        /// change at all there is 1 interval and two copies of Start.
        /// </summary>
        public static IncJointMove[] GetInterpolatedJointMove(double[] Start, double[] To, double MaxAngIncrement)
        {
            List<IncJointMove> ret = new List<IncJointMove>();
            double maxRange = 0;
            for (int i = 0; i < Start.Length; i++)
            {
                double val = System.Math.Abs(To[i] - Start[i]);
                if (val > maxRange)
                {
                    maxRange = val;
                }
            }
            double maxJointRange = Start.Zip(To, (j, i) => (System.Math.Abs(i - j))).Max();
            int intervalCount = Convert.ToInt32(System.Math.Round(maxRange / MaxAngIncrement, 0)) + 1;
            double[] AxValIncrement = new double[Start.Length];
            for (int i = 0; i < Start.Length; i++)
            {
                AxValIncrement[i] = (To[i] - Start[i]) / intervalCount;
            }
            for (int i = 0; i <= intervalCount; i++)
            {
                double[] jvNext = new double[Start.Length];
                for (int j = 0; j < Start.Length; j++)
                {
                    jvNext[j] = Start[j] + (AxValIncrement[j] * i);
                }
                IncJointMove iMove = new IncJointMove(jvNext);
                ret.Add(iMove);
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Like the other overload, but revolute and prismatic joints are measured separately. Each
        /// group's largest change is divided by MaxAngRotationIncrement, rounded, plus one, and the
        /// larger count is used for every joint. Joints of other types do not affect the count.
        /// Example: maxRot 0.3 and maxTrans 0.12 with increment 0.1 give counts 4 and 2, so 4
        /// intervals and 5 arrays.
        /// </summary>
        public static IncJointMove[] GetInterpolatedJointMove(double[] Start, double[] To, JointType[] JointTypes, double MaxTranslateIncrement, double MaxAngRotationIncrement)
        {
            List<IncJointMove> ret = new List<IncJointMove>();
            double maxTrans = 0;
            double maxRot = 0;
            for (int i = 0; i < Start.Length; i++)
            {
                double val = System.Math.Abs(To[i] - Start[i]);
                if (JointTypes[i] == JointType.Revolute)
                {
                    if (val > maxRot)
                    {
                        maxRot = val;
                    }
                }
                else if (JointTypes[i] == JointType.Prismatic)
                {
                    if (val > maxTrans)
                    {
                        maxTrans = val;
                    }
                }
            }
            int intervalCountTR = Convert.ToInt32(System.Math.Round(maxTrans / MaxAngRotationIncrement, 0)) + 1;
            int intervalCountRO = Convert.ToInt32(System.Math.Round(maxRot / MaxAngRotationIncrement, 0)) + 1;
            int intervalCount = intervalCountTR;
            if (intervalCountRO > intervalCountTR)
            {
                intervalCount = intervalCountRO;
            }
            double[] AxValIncrement = new double[Start.Length];
            for (int i = 0; i < Start.Length; i++)
            {
                AxValIncrement[i] = (To[i] - Start[i]) / intervalCount;
            }
            for (int i = 0; i <= intervalCount; i++)
            {
                double[] jvNext = new double[Start.Length];
                for (int j = 0; j < Start.Length; j++)
                {
                    jvNext[j] = Start[j] + (AxValIncrement[j] * i);
                }
                IncJointMove iMove = new IncJointMove(jvNext);
                ret.Add(iMove);
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Moves the task's mechanism along ProcessPath from a start parameter to ToParameter,
        /// point by point. Each loop asks ProcessPath.GetNextPoint for the next parameter,
        /// increment and joint values, sets the joints, and waits before the next point. The loop
        /// ends when the parameter equals ToParameter, a point fails, cancellation is requested
        /// (Canceled set) or an exception occurs (Success false).
        /// </summary>
        public static async Task<PpProcessPathSectionMoveResult> MoveTaskMechanismToParameter(RsTask task, PpProcessPathSection ProcessPath, Vector3 ToolOffset, Vector3 ToolAngleXYS, Vector3 toolXInWorld, double ToParameter, double ParameterLast, bool Tool_X_FixedInWorld, CancellationToken Token, int AnimationSpeed, bool VrMode)
        {
            PpProcessPathSectionMoveResult result = new PpProcessPathSectionMoveResult();
            Mechanism mech = task.Mechanism;
            bool complete = false;
            // A ParameterLast of -1 starts directly at ToParameter; any other value continues from
            // ParameterLast.
            double parameter = (ParameterLast == -1) ? ToParameter : ParameterLast;
            double lastSuccessfulParam = -1;
            double NominalAngleChange = 0;
            double minParameterIncrement = GetMinParameterIncrement(AnimationSpeed, ProcessPath, out NominalAngleChange);
            // The first request uses three times the minimum increment; afterwards the increment
            // returned by GetNextPoint is used.
            double paramIncrement = minParameterIncrement * 3;
            bool initGetNextPoint = true;
            int loopCount = 0;
            bool bFastMode = true;
            // tool0 is passed to GetNextPoint only for a stationary tool; it stays null for a
            // robot-held tool.
            RsToolData tool_0 = null;
            if (!task.ActiveTool.RobotHold)
            {
                RsDataDeclaration objFromData = task.FindDataDeclarationFromModuleScope("tool0");
                tool_0 = objFromData as RsToolData;
            }
            try
            {
                while (!complete)
                {
                    loopCount++;
                    // bFastMode is true only on the first call. The init argument, loopCount > 1
                    // && initGetNextPoint, is true only on the second call, because
                    // initGetNextPoint is cleared right after that call.
                    result = await ProcessPath.GetNextPoint(task, parameter, ToParameter, paramIncrement, ToolOffset, ToolAngleXYS, Tool_X_FixedInWorld, toolXInWorld, NominalAngleChange, minParameterIncrement, loopCount > 1 && initGetNextPoint, bFastMode, tool_0);
                    if (loopCount > 1)
                    {
                        initGetNextPoint = false;
                    }
                    bFastMode = false;
                    parameter = result.Parameter;
                    paramIncrement = result.ParameterIncrement;
                    if (result.Success)
                    {
                        // A point counts as successful only if GetNextPoint succeeded and the
                        // joints were set.
                        result.Success = await mech.SetJointValuesAsync(result.JointValues);
                    }
                    if (Token.IsCancellationRequested)
                    {
                        result.Canceled = true;
                        break;
                    }
                    if (result.Success)
                    {
                        lastSuccessfulParam = parameter;
                        NominalAngleChange = result.NominalAngleChange;
                    }
                    // Non-short-circuit OR of the two end conditions; the loop finishes on the
                    // target only when the parameter equals ToParameter exactly.
                    complete = ((parameter == ToParameter) | !result.Success);
                    if (complete == false)
                    {
                        // Delays are in 100 ns ticks and shrink as result.LoopCount grows. In VR
                        // mode the wait is 5000 * (6 - LoopCount) ticks, 2.5 ms for LoopCount 1.
                        // Otherwise the view is redrawn and the wait is 10000 * (6 - LoopCount) +
                        // 50000 ticks, 10 ms for LoopCount 1 and 6 ms for 5.
                        if (VrMode)
                        {
                            await Task.Delay(new TimeSpan(5000 * (6 - result.LoopCount)));
                        }
                        else
                        {
                            GraphicControl.ActiveGraphicControl.Update();
                            await Task.Delay(new TimeSpan(10000 * (6 - result.LoopCount) + 50000));
                        }
                    }
                }
            }
            catch (Exception)
            {
                result.Success = false;
            }
            // The returned Parameter is the last one whose joints were set, or -1 if none were,
            // not the one GetNextPoint last returned.
            result.Parameter = lastSuccessfulParam;
            return result;
        }

        /// <summary>
        /// Builds a frame at translation from z1 and xv with Matrix4.FromTwoPointXZ, then builds a
        /// second frame at the same point from the first frame's z and x axes and returns it.
        /// </summary>
        public static Matrix4 SpinAroundZVtoXV(Vector3 translation, Vector3 z1, Vector3 xv)
        {
            Matrix4 v = Matrix4.FromTwoPointXZ(translation, translation.Add(z1), translation.Add(xv));
            return Matrix4.FromTwoPointXZ(translation, translation.Add(new Vector3(v.z)), translation.Add(new Vector3(v.x)));
        }

        /// <summary>
        /// Maps AnimationSpeed linearly onto t = (speed - 1) / 9, so 1 gives 0 and 10 gives 1. The
        /// nominal angle change runs from 0.0115 to 0.1508 degrees and is output in radians. The
        /// move increment runs from 0.075 to 1 and is divided by path length times 1000. Example:
        /// speed 10 on a path of length 0.5 returns 1 / 500 = 0.002.
        /// </summary>
        public static double GetMinParameterIncrement(int AnimationSpeed, PpProcessPathSection ProcessPath, out double NominalAngleChange)
        {
            double t = (double)((AnimationSpeed - 1) / 9d);
            double NomAngChangeAtHighSpeed = 0.1508;
            double NomAngChangeAtSlowSpeed = 0.0115;
            double curNomAngInDeg = (NomAngChangeAtHighSpeed - NomAngChangeAtSlowSpeed) * t + NomAngChangeAtSlowSpeed;
            NominalAngleChange = System.Math.PI * (curNomAngInDeg / 180);

            double MoveIncAtHighSpeed = 1;
            double MoveIncAtSlowSpeed = 0.075;
            double curMoveIncPerSecInMm = (MoveIncAtHighSpeed - MoveIncAtSlowSpeed) * t + MoveIncAtSlowSpeed;
            return (curMoveIncPerSecInMm / (ProcessPath.GetPathLength() * 1000));
        }

        /// <summary>
        /// Turns path frames into display-tube points, all expressed in the frame of the first path
        /// frame, starting with the first point. A Circular point after a Target or Circular point
        /// adds an arc through points i - 2, i - 1 and i, unless an arc is still open. The next
        /// Target or Circular point then only closes it. A Via point after a Via or Circular point
        /// adds its position. Other type sequences add nothing.
        /// </summary>
        public static List<Vector3> GetDisplayTubeArray(List<Matrix4> pathFrames, List<RsPointType> pathFramesTypes, double tubeRadius)
        {
            List<Vector3> displayPoints = new List<Vector3>();
            Matrix4 ToCableFrame = pathFrames[0].Inverse();
            displayPoints.Add(ToCableFrame.MultiplyPoint(pathFrames[0].Translation));
            bool UsingCircleSegment = false;
            for (int i = 1; i < pathFrames.Count; i++)
            {
                if ((((pathFramesTypes[i] == RsPointType.Target) |
                    (pathFramesTypes[i] == RsPointType.Circular)) &&
                    UsingCircleSegment))
                {
                    UsingCircleSegment = false;
                }
                else if ((((pathFramesTypes[i - 1] == RsPointType.Target) |
                    (pathFramesTypes[i - 1] == RsPointType.Circular)) &&
                    (pathFramesTypes[i] == RsPointType.Circular)))
                {
                    displayPoints.AddRange(GetCircleSegmentsPoints(ToCableFrame, pathFrames[i - 2].Translation,
                    pathFrames[i - 1].Translation, pathFrames[i].Translation, tubeRadius));
                    UsingCircleSegment = true;

                }
                else if ((((pathFramesTypes[i - 1] == RsPointType.Circular) |
                    (pathFramesTypes[i - 1] == RsPointType.Via)) &&
                    (pathFramesTypes[i] == RsPointType.Via)))
                {
                    displayPoints.Add(ToCableFrame.MultiplyPoint(pathFrames[i].Translation));
                    UsingCircleSegment = false;
                }
            }
            return displayPoints;
        }

        /// <summary>
        /// Returns points along the arc through p1, p2 and p3, without p1 and ending with p3,
        /// mapped into ToCableFrame. The sweep is twice the angle of p2 in a frame at the circle
        /// centre. Segments are round(sweep / acos((radius - 0.6 * TubeRadius) / radius)), at least
        /// 2, or 2 when the tube is not thinner than the circle. Example: radius 0.1, tube 0.01 and
        /// sweep pi give acos(0.94) ≈ 0.348 and 9 segments. No circle returns an empty list.
        /// </summary>
        private static List<Vector3> GetCircleSegmentsPoints(Matrix4 ToCableFrame, Vector3 p1, Vector3 p2, Vector3 p3, double TubeRadius)
        {
            List<Vector3> retPoints = new List<Vector3>();
            double radius = 0;
            Vector3 vMidPoint = new Vector3();
            Vector3 vPerp = new Vector3();
            if (MathFunctions.ThreePointCircle(p1, p2, p3, ref radius, ref vMidPoint, ref vPerp))
            {
                Matrix4 tCircMat = Matrix4.FromTwoPointXZ(vMidPoint, p1, vMidPoint.Add(vPerp));
                Vector3 pointP2 = tCircMat.Inverse().MultiplyPoint(p2);
                double InputAngle = System.Math.Atan2(pointP2.y, pointP2.x) * 2;
                double segments = 2;
                if (TubeRadius < radius)
                {
                    segments = System.Math.Round(InputAngle / System.Math.Acos((radius - TubeRadius * 0.6) / radius));
                    if (segments < 2)
                    {
                        segments = 2;
                    }
                }
                double segmentRot = InputAngle / segments;
                for (int i = 0; i < segments - 1; i++)
                {
                    tCircMat.Rotate(tCircMat.Translation, new Vector3(tCircMat.z), segmentRot);
                    Vector3 pointi = tCircMat.MultiplyPoint(new Vector3(radius, 0, 0));
                    retPoints.Add(ToCableFrame.MultiplyPoint(pointi));
                }
                retPoints.Add(ToCableFrame.MultiplyPoint(p3));
            }
            return retPoints;
        }

        /// <summary>
        /// Returns a PathGenerator with the given limits (defaults 0.2, 1E-05 and 0.0002), circular
        /// output on, constant length off and no reference surface.
        /// </summary>
        public static PathGenerator GetDefaultPathGenerator(double MaxRadius = 0.2, double CordaFault = 1E-05, double MinDistance = 0.0002)
        {
            return new PathGenerator()
            {
                MaxRadius = MaxRadius,
                CordaFault = CordaFault,
                MinDistance = MinDistance,
                Circular = true,
                ConstantLength = false,
                UseReferenceSurface = false
            };
        }

        /// <summary>
        /// Checks every configuration candidate over the following linear and circular moves, then
        /// sorts the candidates. It returns true in every case; the outcome is stored in the
        /// candidates themselves.
        /// </summary>
        public static async Task<bool> CheckReachabilityForLinearCircSegments(RsMoveInstruction StartMoveInstruction, PpConfigurationSelectionTools ConfigurationDatas)
        {
            foreach (PpConfigurationSolution solution in ConfigurationDatas.ConfigurationDatas)
            {
                await ValidateConfigurationSolutionOnPathSection(StartMoveInstruction, solution);
            }
            ConfigurationDatas.SortConfigurationDatasList();
            return true;
        }

        /// <summary>
        /// Walks the moves after StartMoveInstruction in its path procedure, starting from the
        /// candidate's configuration. Each linear or circular segment is chained from the
        /// configuration the previous one ended with. A successful segment adds its mid-point and
        /// to-point data to the candidate. A failed one marks the candidate invalid with the count
        /// of instructions walked and stops. The first joint move ends the walk; non-move
        /// instructions are skipped. Returns true in every case.
        /// </summary>
        public static async Task<bool> ValidateConfigurationSolutionOnPathSection(RsMoveInstruction StartMoveInstruction, PpConfigurationSolution ConfigurationSolution)
        {
            RsPathProcedure path = StartMoveInstruction.GetInternalParentOfType<RsPathProcedure>();
            RsTask task = path.GetInternalParentOfType<RsTask>();
            RsMoveInstruction mvNext = StartMoveInstruction.GetNextMoveInstruction();
            // startIndex is the path position of the next move instruction, where the walk begins.
            int startIndex = mvNext.GetPathMoveInstructionIndex();

            RsMoveInstruction mvNextPrevious = StartMoveInstruction;
            if (startIndex < path.Instructions.Count)
            {
                ConfigurationData ConfigDataPrevious = ConfigurationSolution.ConfigurationData;
                ConfigurationSolution.AddSegmentTargetData(new AnimationSegmentTargetData(StartMoveInstruction, ConfigDataPrevious));
                for (int i = startIndex; i < path.Instructions.Count; i++)
                {
                    if (path.Instructions[i].TypeDisplayName == "RsMoveInstruction")
                    {
                        RsMoveInstruction mv = (RsMoveInstruction)path.Instructions[i];
                        if (mv.HasToRobTarget() && mv.Reachable != ReachabilityState.Unreachable)
                        {
                            // Each reachable robtarget move has its status reset to NotState
                            // before its segment is computed, appended to the current undo step.
                            // This also runs for the joint move that ends the walk.
                            ProcessPacHelper.WithUndoAppend("Updated configuration status: " + mv.Name,
                                                 (() =>
                                                 {
                                                     SetAllTargetsConfigurationStatus(mv, ConfigurationStatus.NotState);
                                                 }));
                        }
                        PpInstructionType mt = mv.GetInstructionType();
                        if (mv.GetMotionType() == MotionType.Circular || mv.GetMotionType() == MotionType.Linear)
                        {
                            AnimationPathSegment animationSegment = new AnimationPathSegment();
                            if (task.Mechanism.MultiAxisRobot)
                            {
                                // The chained configuration is passed as the start, with builder
                                // arguments 2 and 0.3.
                                animationSegment = await MathHelper.GetAnimationLinCircPathSegmentMultiAxesRobot(mv, mvNextPrevious, ConfigDataPrevious, true, 2, 0.3);
                            }
                            else
                            {
                                animationSegment = await MathHelper.GetAnimationLinCircPathSegment(mv, mvNextPrevious, ConfigDataPrevious, true, 2, 0.3);
                            }
                            if (animationSegment.SegmentComplete)
                            {
                                ConfigDataPrevious = animationSegment.TargetDataToPoint.ConfigData;
                                mvNextPrevious = mv;
                                // An empty TargetUniqueId means the segment has no mid-point
                                // target to record.
                                if (animationSegment.TargetDataMidPoint.TargetUniqueId != string.Empty)
                                {
                                    ConfigurationSolution.AddSegmentTargetData(animationSegment.TargetDataMidPoint);
                                }
                                ConfigurationSolution.AddSegmentTargetData(animationSegment.TargetDataToPoint);
                            }
                            else
                            {
                                ConfigurationSolution.SetNotValidForProcessSegment(i - startIndex + 1);
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Sets Status on every robtarget returned by GetAllRobTargets for the instruction.
        /// </summary>
        public static void SetAllTargetsConfigurationStatus(RsMoveInstruction MoveInstr, ConfigurationStatus Status)
        {
            foreach (RsRobTarget item in MoveInstr.GetAllRobTargets())
            {
                item.ConfigurationStatus = Status;
            }
        }

        /// <summary>
        /// Writes the configurations collected by ValidateConfigurationSolutionOnPathSection back
        /// into the station. Each recorded target is looked up by unique id, and its robtarget is
        /// set Valid with the recorded configuration where status or configuration differ. Ids that
        /// no longer resolve to an RsTarget are skipped; an empty list returns at once.
        /// </summary>
        public static void UpdateTargetConfigurations(PpConfigurationSolution ConfigurationSolution)
        {
            if (ConfigurationSolution.SegmentTargetDatas.Count == 0)
            {
                return;
            }
            foreach (AnimationSegmentTargetData segTarget in ConfigurationSolution.SegmentTargetDatas)
            {
                // FirstOrDefault takes the first object with that id, and the cast yields null for
                // objects that are not targets.
                RsTarget tEnd = GetObjectFromUniqueId(segTarget.TargetUniqueId).FirstOrDefault() as RsTarget;
                if (tEnd != null)
                {
                    if (tEnd.RobTarget != null)
                    {
                        if ((tEnd.RobTarget.ConfigurationStatus != ConfigurationStatus.Valid) | (tEnd.RobTarget.ConfigurationData != segTarget.ConfigData))
                        {
                            tEnd.RobTarget.ConfigurationStatus = ConfigurationStatus.Valid;
                            tEnd.RobTarget.ConfigurationData = segTarget.ConfigData;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the segment's end configuration to the to-robtarget and its mid configuration to
        /// the circle or via robtarget, marking both Valid. It also stores InternalAxesValue in
        /// external axis a of each. Unlike the two-argument overload, it writes even when nothing
        /// changed. The mid target is written only when the segment reports one.
        /// </summary>
        public static void UpdateTargetConfigurations(RsMoveInstruction MoveInst, AnimationPathSegment AnimationPathSegment, double InternalAxesValue)
        {
            RsRobTarget toRobTarget = MoveInst.GetToRobTarget();
            if (toRobTarget != null)
            {
                ExternalAxisValues externalAxisValues = toRobTarget.GetExternalAxes(false);
                // Only Eax_a is replaced; the other external axes read with GetExternalAxes(false)
                // are written back unchanged.
                externalAxisValues.Eax_a = InternalAxesValue;
                toRobTarget.SetExternalAxes(externalAxisValues, false);
                toRobTarget.ConfigurationStatus = ConfigurationStatus.Valid;
                toRobTarget.ConfigurationData = AnimationPathSegment.TargetDataToPoint.ConfigData;
            }
            // The circle robtarget is preferred; the via robtarget is used when there is none.
            toRobTarget = MoveInst.GetCirRobTarget();
            if (toRobTarget == null)
            {
                toRobTarget = MoveInst.GetViaRobTarget();
            }
            if (toRobTarget != null)
            {
                if (AnimationPathSegment.TargetDataMidPoint.TargetUniqueId != string.Empty)
                {
                    ExternalAxisValues externalAxisValues = toRobTarget.GetExternalAxes(false);
                    externalAxisValues.Eax_a = InternalAxesValue;
                    toRobTarget.SetExternalAxes(externalAxisValues, false);
                    toRobTarget.ConfigurationStatus = ConfigurationStatus.Valid;
                    toRobTarget.ConfigurationData = AnimationPathSegment.TargetDataMidPoint.ConfigData;
                }
            }
        }

        /// <summary>
        /// Writes the segment's end and mid configurations to the to-robtarget and the
        /// circle-or-via robtarget as Valid. It writes only where status or configuration differ,
        /// so unchanged targets are not modified.
        /// </summary>
        public static void UpdateTargetConfigurations(RsMoveInstruction MoveInst, AnimationPathSegment AnimationPathSegment)
        {
            RsRobTarget toRobTarget = MoveInst.GetToRobTarget();
            if (toRobTarget != null)
            {
                if ((toRobTarget.ConfigurationStatus != ConfigurationStatus.Valid) | (toRobTarget.ConfigurationData != AnimationPathSegment.TargetDataToPoint.ConfigData))
                {
                    toRobTarget.ConfigurationStatus = ConfigurationStatus.Valid;
                    toRobTarget.ConfigurationData = AnimationPathSegment.TargetDataToPoint.ConfigData;
                }
            }
            toRobTarget = MoveInst.GetCirRobTarget();
            if (toRobTarget == null)
            {
                toRobTarget = MoveInst.GetViaRobTarget();
            }
            if (toRobTarget != null)
            {
                if (AnimationPathSegment.TargetDataMidPoint.TargetUniqueId != string.Empty)
                {
                    if ((toRobTarget.ConfigurationStatus != ConfigurationStatus.Valid) | (toRobTarget.ConfigurationData != AnimationPathSegment.TargetDataMidPoint.ConfigData))
                    {
                        toRobTarget.ConfigurationStatus = ConfigurationStatus.Valid;
                        toRobTarget.ConfigurationData = AnimationPathSegment.TargetDataMidPoint.ConfigData;
                    }
                }
            }
        }

        /// <summary>
        /// Breadth-first search of the active station's object tree for objects with the given
        /// unique id. It is lazy: each match is yielded when found, so FirstOrDefault stops the
        /// walk at the first match. Children of each visited object are queued whether it matched
        /// or not.
        /// </summary>
        public static IEnumerable<ProjectObject> GetObjectFromUniqueId(string uniqueId)
        {
            var q = new Queue<ProjectObject>();
            q.Enqueue(Station.ActiveStation);
            while (q.Count > 0)
            {
                var obj = q.Dequeue();
                if (obj.UniqueId == uniqueId)
                {
                    yield return obj;
                }
                foreach (ProjectObject child in obj?.Children)
                {
                    q.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Returns a reference configuration without external axes. It is the present mechanism
        /// configuration, or, unless UsePresentMechanismConfig is set, that of a prior move
        /// instruction chosen as in GetReferenceConfiguration, with GetConfigFromPriorInst in the
        /// role of InsertBefore. A null Inst returns a new ConfigurationData.
        /// </summary>
        public static ConfigurationData GetReferenceConfigurationOrg(RsMoveInstruction Inst, bool UsePresentMechanismConfig, bool GetConfigFromPriorInst)
        {
            ConfigurationData configSI = new ConfigurationData();
            if (Inst == null)
            {
                return configSI;
            }
            RsTask task = Inst.GetInternalParentOfType<RsTask>();
            configSI = task.Mechanism.GetConfiguration();

            if (!UsePresentMechanismConfig)
            {
                if (Inst != null)
                {
                    RsMoveInstruction priorMoveInst = null;
                    if (GetConfigFromPriorInst)
                    {
                        priorMoveInst = Inst.GetPriorMoveInstruction();
                    }
                    else
                    {
                        if (Inst.TypeDisplayName == "RsMoveInstruction")
                        {
                            priorMoveInst = Inst;
                        }
                        else
                        {
                            priorMoveInst = Inst.GetPriorMoveInstruction();
                        }
                    }
                    if (priorMoveInst != null)
                    {
                        if (priorMoveInst.HasToRobTarget())
                        {
                            configSI = priorMoveInst.GetToRobTarget().ConfigurationData;
                        }
                        else
                        {
                            double[] jvs = priorMoveInst.GetToJointTarget().GetJointValues(task.Mechanism, true);
                            configSI = task.Mechanism.GetConfiguration(jvs);
                        }
                    }
                }
            }
            return configSI;
        }

        /// <summary>
        /// Convenience overload that discards the external axes.
        /// </summary>
        public static ConfigurationData GetReferenceConfiguration(RsInstruction SelectedInstruction, bool UsePresentMechanismConfig, bool InsertBefore)
        {
            ExternalAxisValues ExtAxSI = new ExternalAxisValues();
            return GetReferenceConfiguration(SelectedInstruction, UsePresentMechanismConfig, InsertBefore, out ExtAxSI);
        }

        /// <summary>
        /// Same selection as the overload taking a task, but the task comes from
        /// SelectedInstruction. A null instruction returns a new ConfigurationData and a new
        /// ExternalAxisValues.
        /// </summary>
        public static ConfigurationData GetReferenceConfiguration(RsInstruction SelectedInstruction, bool UsePresentMechanismConfig, bool InsertBefore, out ExternalAxisValues ExtAxSI)
        {
            ConfigurationData configSI = new ConfigurationData();
            ExtAxSI = new ExternalAxisValues();
            if (SelectedInstruction == null)
            {
                return configSI;
            }
            RsTask task = SelectedInstruction.GetInternalParentOfType<RsTask>();
            configSI = task.Mechanism.GetConfiguration();
            double[] extAxSI = task.GetExternalAxisJointValues();
            ExternalAxisValues.SetAxisValues(ref ExtAxSI, extAxSI);

            if (!UsePresentMechanismConfig)
            {
                if (SelectedInstruction != null)
                {
                    RsMoveInstruction priorMoveInst = null;
                    if (InsertBefore)
                    {
                        priorMoveInst = SelectedInstruction.GetPriorMoveInstruction();
                    }
                    else
                    {
                        if (SelectedInstruction.TypeDisplayName == "RsMoveInstruction")
                        {
                            priorMoveInst = (RsMoveInstruction)SelectedInstruction;
                        }
                        else
                        {
                            priorMoveInst = SelectedInstruction.GetPriorMoveInstruction();
                        }
                    }
                    if (priorMoveInst != null)
                    {
                        if (priorMoveInst.HasToRobTarget())
                        {
                            ExtAxSI = priorMoveInst.GetToRobTarget().GetExternalAxes(true);
                            configSI = priorMoveInst.GetToRobTarget().ConfigurationData;
                        }
                        else
                        {
                            ExtAxSI = priorMoveInst.GetToJointTarget().GetExternalAxes(true);
                            double[] jvs = priorMoveInst.GetToJointTarget().GetJointValues(task.Mechanism, true);
                            configSI = task.Mechanism.GetConfiguration(jvs);
                        }
                    }
                }
            }
            return configSI;
        }
    }
}
