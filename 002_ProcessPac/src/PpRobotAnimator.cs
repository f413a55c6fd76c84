/*
 * Moves a single mechanism from its current joint values to a target pose with an interpolated
 * animation. The target is either computed once from a robot target by inverse kinematics or
 * supplied directly as joint values. For the kinematics, it uses the tool data of the first move
 * instruction that references the target, or else the task's active tool. AnimateRobotAsync then
 * derives a duration from the largest joint change and the clamped speed, plays the interpolation,
 * commits the target inside an undo step unless cancelled, and sets Done.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.ProcessPac
{
    using Math = System.Math;
    using static DRAVEVIO.Robotics.RobotStudio.Project;
    /// <summary>
    /// Animates the robot movement to target
    /// </summary>
    public class PpRobotAnimator
    {
        private readonly Mechanism _mechanism;
        /// <summary>
        /// Holds the inverse kinematics task; a non-null value means a target was already requested
        /// from an RsTarget.
        /// </summary>
        private Task _updateTask = null;

        /// <summary>
        /// The target joint values that we are animating towards
        /// </summary>
        public double[] TargetJointValues { get; private set; }

        /// <summary>
        /// True when the animation is over
        /// </summary>
        public bool Done { get; private set; } = false;
        
        /// <summary>
        /// Executes the animation
        /// </summary>
        /// <param name="mechanism">The mech to animate</param>
        public PpRobotAnimator(Mechanism mechanism)
        {
            if (mechanism == null)
                throw new ArgumentNullException(nameof(mechanism));

            _mechanism = mechanism;
        }

        public async Task<Boolean> AnimateRobotAsync(int SpeedSetting, CancellationToken Token, bool UpdateController = false)
        {
            var result = false;
            double[] initialJointValues = _mechanism.GetJointValues();

            // Without a target, including when the kinematics task failed and was only logged, the
            // animator finishes at once and reports failure.
            if (TargetJointValues == null)
            {
                Done = true;
                return false;
            }
            // Uses the same timing rule as the path animation: the largest joint change in degrees
            // divided by 22.5 × speed, so 45 degrees at speed 2 gives 1.0.
            double computedMax = initialJointValues.Zip(TargetJointValues, (i, t) => Math.Abs(t - i)).Max() * 180 / Math.PI;
            int TempSpeedSetting = (SpeedSetting < 1) ? 1 : SpeedSetting;
            if (TempSpeedSetting > 10) TempSpeedSetting = 10;

            var timeValue = computedMax / (22.5 * TempSpeedSetting);
            _mechanism.Highlight(true, _mechanism.Color);

            // Tiny moves skip the animation, but the target is still committed below.
            if (timeValue > 0.01)
            {
                await ApiServices.Graphics.Animation.Animate(delegate (double t)
                {
                    // After cancellation, later frames return without moving the mechanism; unlike
                    // the path animation, no abort is requested.
                    if (Token.IsCancellationRequested)
                    {
                        result = false;
                        return;
                    }
                    _mechanism.SetJointValuesAsync(InterpolateArray(initialJointValues, TargetJointValues, t), false).Wait(Token);
                }, timeValue / 4, "Robot Animation");
            }

            if (Token.IsCancellationRequested)
            {
                result = false;
            }
            else
            {
                UndoContext.AppendToUndoStep("Robot Animation");
                // The success value of this final write, which is passed UpdateController, becomes
                // the method's result.
                result = await _mechanism.SetJointValuesAsync(TargetJointValues, UpdateController);
                UndoContext.EndUndoStep();
            }

            _mechanism.Highlight(false, _mechanism.Color);
            Done = true;
            return result;
        }

        /// <summary>
        /// Linear blend per joint: initial 10, target 30 and t 0.25 give 0.75 × 10 + 0.25 × 30 =
        /// 15.
        /// </summary>
        public static double[] InterpolateArray(double[] initialValues, double[] targetValues, double t)
        {
            if (initialValues.Length != targetValues.Length)
                throw new ArgumentException("Non-matching array lengths.");

            var result = new double[initialValues.Length];

            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (1 - t) * initialValues[i] + t * targetValues[i];
            }

            return result;
        }

        public async Task SetTargetJointValues(RsTarget target)
        {
            // Only one kinematics request is allowed per animator.
            if (_updateTask != null)
                throw new InvalidOperationException("May only set target once");

            _updateTask = SetTargetJointValuesInternal(target);

            // Awaiting through ObserveTask logs a failure instead of throwing it, leaving
            // TargetJointValues as it was.
            await ObserveTask(_updateTask);
        }

        public void SetTargetJointValues(double[] jointValues)
        {
            // Direct assignment skips inverse kinematics; a kinematics task that is still running
            // can replace this value when it finishes.
            if (_updateTask == null || _updateTask.IsCompleted || ! _updateTask.IsFaulted)
                TargetJointValues = jointValues;
        }

        public async Task SetTargetJointValuesInternal(RsTarget target)
        {
            TargetJointValues = await GetJointValues(target);
        }

        private static Task<double[]> GetJointValues(RsTarget target)
        {
            var tooldata = GetFirstAssociatedToolData(target);
            // The target's parent is taken as the RsTask whose mechanism solves the kinematics.
            return ((RsTask)target.Parent).Mechanism.CalculateInverseKinematicsAsync(target, tooldata, true);
        }

        private static RsToolData GetFirstAssociatedToolData(RsTarget target)
        {
            RsMoveInstruction instruction = GetFirstAssociatedInstruction(target);
            return instruction != null
                ? instruction.GetToolData()
                : ((RsTask)target.Parent).ActiveTool;
        }

        private static RsMoveInstruction GetFirstAssociatedInstruction(RsTarget target)
        {
            return target.RobTarget.GetReferencingInstructions()
                .OfType<RsMoveInstruction>()
                .FirstOrDefault();
        }

        private async Task ObserveTask(Task task)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e, false);
            }
        }
    }
}
