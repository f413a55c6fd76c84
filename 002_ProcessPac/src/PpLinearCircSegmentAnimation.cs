/*
 * Drives a timed animation of one or more mechanisms along precomputed path segments, each holding
 * a list of joint arrays per mechanism. The constructors clamp the speed setting, AddSegments and
 * SetAnimationStartPoint prepare the lists, and a Run method then checks the data, derives a
 * duration from the first segment and plays the interpolated poses. When the first segment is
 * marked complete, Run also writes the end pose inside an undo step. The first segment alone
 * decides duration, highlighting, completion and which mechanism's result is reported; later
 * segments are only replayed alongside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.ProcessPac
 {
    using Math = System.Math;
    using static DRAVEVIO.Robotics.RobotStudio.Project;
    public class PpLinearCircSegmentAnimation
    {
        /// <summary>
        /// The range 1 to 10 is enforced only by the constructors; the setter accepts any value,
        /// and ComputeDuration uses it directly.
        /// </summary>
        public int SpeedSetting { get; set; } = 5;
        private double _duration = 0.0;
        /// <summary>
        /// Order matters: index 0 is treated as the primary segment by every Run method and by
        /// ComputeDuration, so it must be present before Run is called.
        /// </summary>
        private List<AnimationPathSegment> _Segments = new List<AnimationPathSegment>();
        private bool _ShowHighlight = true;
        /// <summary>
        /// Path fraction, from 0.0 to 1.0, at which the trimmed path now begins; the cancellable
        /// Run maps animation progress back onto the full path with it.
        /// </summary>
        private double _StoredNewStartPoint;

        public PpLinearCircSegmentAnimation(AnimationPathSegment PathSegment, int SpeedSetting, bool VrMode = false)
        {
            _ShowHighlight = !VrMode;
            _StoredNewStartPoint = 0.0;

            _Segments.Clear();
            _Segments.Add(PathSegment);
            // Clamps out-of-range speeds, so 0 becomes 1 and 15 becomes 10.
            this.SpeedSetting = (SpeedSetting < 1) ? 1 : SpeedSetting;
            if (this.SpeedSetting > 10) this.SpeedSetting = 10;
        }

        /// <summary>
        /// Starts with no segments; AddSegments must supply at least one before ValidSegment or any
        /// Run method, since they all read index 0.
        /// </summary>
        public PpLinearCircSegmentAnimation(int SpeedSetting, bool VrMode = false)
        {
            _ShowHighlight = !VrMode;
            _StoredNewStartPoint = 0.0;

            _Segments.Clear();
            this.SpeedSetting = (SpeedSetting < 1) ? 1 : SpeedSetting;
            if (this.SpeedSetting > 10) this.SpeedSetting = 10;
        }

        /// <summary>
        /// Appends in order, so after the segment-less constructor the first segment added becomes
        /// the primary one.
        /// </summary>
        public void AddSegments(List<AnimationPathSegment> SegmentList)
        {
            _Segments.AddRange(SegmentList);
        }

        /// <summary>
        /// A complete first segment is accepted without looking further; otherwise every mechanism
        /// in every segment needs at least two joint arrays to interpolate between.
        /// </summary>
        public bool ValidSegment()
        {
            if (_Segments[0].SegmentComplete) return true;

            foreach (AnimationPathSegment PathSegment in _Segments)
            {
                foreach (KeyValuePair<Mechanism, List<double[]>> smechs in PathSegment.MechanismList)
                    if (smechs.Value.Count <= 1) return false;
            }

            return true;
        }

        /// <summary>
        /// Trims the stored paths in place so the next Run starts partway along them; call it
        /// before Run, and note that calling it again with 0 does not restore the removed data.
        /// </summary>
        public void SetAnimationStartPoint(double StartPoint)
        {
            _StoredNewStartPoint = StartPoint;
            foreach (AnimationPathSegment PathSegment in _Segments)
            {
                if (PathSegment.MotionType == MotionType.Joint)
                {
                    foreach(KeyValuePair<Mechanism, List<double[]>> smechs in PathSegment.MechanismList)
                    {
                        // Joint segments keep their list length: entry 0 is overwritten with the
                        // pose MathHelper returns for StartPoint.
                        smechs.Value[0] = MathHelper.InterpolateJointValuePair(smechs, StartPoint);
                    }
                }
                else
                {
                    foreach (KeyValuePair<Mechanism, List<double[]>> smechs in PathSegment.MechanismList)
                    {
                        // Lists of three or fewer entries, or a StartPoint of 1.0 or more, are
                        // left whole.
                        if ((smechs.Value.Count > 3) && (StartPoint < 1.0))
                        {
                            // Example: 11 entries and StartPoint 0.5 give floor(10 × 0.5) = 5,
                            // under the cap of 8, so 4 leading entries are dropped and the old
                            // entry 4 becomes the start. The cap of Count − 3 means at least four
                            // entries remain, and an index of 0 or 1 removes nothing.
                            int NewStartPoint = (int)Math.Floor((smechs.Value.Count - 1) * StartPoint);
                            if (NewStartPoint > (smechs.Value.Count - 3))
                                NewStartPoint = smechs.Value.Count - 3;
                            if (NewStartPoint > 1)
                                smechs.Value.RemoveRange(0, NewStartPoint - 1);
                        }
                    }
                }
            }
        }

        public async Task<MoveToResult> Run(bool UpdateController = false)
        {
            // The result starts with the primary segment's motion type and is returned unchanged
            // when the segment data cannot be animated.
            var result = new MoveToResult(_Segments[0].MotionType);

            if (!ValidSegment()) return result;

            _duration = ComputeDuration();
            bool HighlightOn = false;
            // Durations of 0.01 or less skip the visible animation entirely, but the final pose
            // can still be written below.
            if (_duration > 0.01)
            {
                if (_ShowHighlight)
                {
                    // Highlights whichever mechanism enumerates last in the primary segment's
                    // dictionary; the same one is cleared at the end.
                    var LastItem = _Segments[0].MechanismList.Last();
                    LastItem.Key.Highlight(true, LastItem.Key.Color);
                    HighlightOn = true;
                }

                // The animation length passed is a quarter of the computed duration, and each
                // callback uses t directly as the fraction along every segment, so all mechanisms
                // move in step.
                await ApiServices.Graphics.Animation.Animate(delegate (double t)
                {
                    foreach (var PathSegment in _Segments)
                    {
                        foreach (KeyValuePair<Mechanism, List<double[]>> smechs in PathSegment.MechanismList)
                        {
                            double[] Value;

                            if (PathSegment.MotionType == MotionType.Joint)
                                Value = MathHelper.InterpolateJointValuePair(smechs, t);
                            else
                                Value = MathHelper.GetInterpolatedJointArray(smechs.Value, t);

                            // Blocks inside the callback until the pose is applied, so mechanisms
                            // are set one after another within a frame; false keeps these
                            // intermediate poses off the controller.
                            smechs.Key.SetJointValuesAsync(Value, false).Wait();
                        }
                    }
                }, _duration / 4, "Robot Animation");
            }

            // Only a complete primary segment commits its end pose; otherwise the mechanisms stay
            // wherever the last frame left them.
            if (_Segments[0].SegmentComplete)
            {
                foreach (var PathSegment in _Segments)
                {
                    foreach (KeyValuePair<Mechanism, List<double[]>> smechs in PathSegment.MechanismList)
                    {
                        double[] Value;
                        if (PathSegment.MotionType == MotionType.Joint)
                            Value = MathHelper.InterpolateJointValuePair(smechs, 1);
                        else
                            Value = MathHelper.GetInterpolatedJointArray(smechs.Value, 1);

                        // Each mechanism's end pose is its own appended undo step, and only this
                        // write is passed UpdateController.
                        UndoContext.AppendToUndoStep("Robot Animation");
                        bool MoveComplete = await smechs.Key.SetJointValuesAsync(Value, UpdateController);
                        UndoContext.EndUndoStep();
                        // A successful move of the mechanism named by MainMechanismName reports
                        // its configuration if it is a robot and otherwise sets
                        // ExternalAxesMoveComplete; other mechanisms leave the result untouched.
                        if (MoveComplete && (smechs.Key.MechanismType == MechanismType.Robot) &&
                            (smechs.Key.Name == _Segments[0].MainMechanismName))
                            result.ConfigData = smechs.Key.GetConfiguration();
                        else if (MoveComplete && (smechs.Key.Name == _Segments[0].MainMechanismName))
                            result.ExternalAxesMoveComplete = true;
                    }
                }
            }

            if (HighlightOn)
            {
                var LastItem = _Segments[0].MechanismList.Last();
                LastItem.Key.Highlight(false, LastItem.Key.Color);
            }

            return result;
        }

        /// <summary>
        /// Follows the same sequence as Run, but cancellation stops frame updates, skips the final
        /// commit and records how far along the full path the motion reached.
        /// </summary>
        public async Task<MoveToResult> Run(CancellationToken Token, bool UpdateController = false)
        {
            var result = new MoveToResult(_Segments[0].MotionType);

            if (!ValidSegment()) return result;

            _duration = ComputeDuration();
            bool HighlightOn = false;
            if (_duration > 0.01)
            {
                if (_ShowHighlight)
                {
                    var LastItem = _Segments[0].MechanismList.Last();
                    LastItem.Key.Highlight(true, LastItem.Key.Color);
                    HighlightOn = true;
                }

                await ApiServices.Graphics.Animation.Animate(delegate (double t)
                {
                    if (Token.IsCancellationRequested)
                    {
                        // Asks the animation service to abort, and this frame moves nothing.
                        ApiServices.Graphics.Animation.Abort();
                        return;
                    }
                    
                    // Maps progress on the trimmed path back to the full one: a stored start of
                    // 0.4 and t of 0.5 give 0.4 + 0.6 × 0.5 = 0.7.
                    result.AnimationPointEnd = _StoredNewStartPoint + (1.0 - _StoredNewStartPoint) * t;
                    foreach (var PathSegment in _Segments)
                    {
                        foreach (KeyValuePair<Mechanism, List<double[]>> smechs in PathSegment.MechanismList)
                        {
                            double[] Value;

                            if (PathSegment.MotionType == MotionType.Joint)
                                Value = MathHelper.InterpolateJointValuePair(smechs, t);
                            else
                                Value = MathHelper.GetInterpolatedJointArray(smechs.Value, t);

                            smechs.Key.SetJointValuesAsync(Value, false).Wait();
                        }
                    }
                }, _duration / 4, "Robot Animation");
            }

            // A cancelled run keeps its last AnimationPointEnd and writes no end pose, even for a
            // complete segment.
            if (Token.IsCancellationRequested)
            {
                result.Canceled = true;
            }
            else if (_Segments[0].SegmentComplete)
            {
                result.AnimationPointEnd = 1;
                foreach (var PathSegment in _Segments)
                {
                    foreach (KeyValuePair<Mechanism, List<double[]>> smechs in PathSegment.MechanismList)
                    {
                        double[] Value;
                        if (PathSegment.MotionType == MotionType.Joint)
                            Value = MathHelper.InterpolateJointValuePair(smechs, 1);
                        else
                            Value = MathHelper.GetInterpolatedJointArray(smechs.Value, 1);

                        UndoContext.AppendToUndoStep("Robot Animation");
                        bool MoveComplete = await smechs.Key.SetJointValuesAsync(Value, UpdateController);
                        UndoContext.EndUndoStep();
                        if (MoveComplete && (smechs.Key.MechanismType == MechanismType.Robot) &&
                            (smechs.Key.Name == _Segments[0].MainMechanismName))
                            result.ConfigData = smechs.Key.GetConfiguration();
                        else if (MoveComplete && (smechs.Key.Name == _Segments[0].MainMechanismName))
                            result.ExternalAxesMoveComplete = true;
                    }
                }
            }

            if (HighlightOn)
            {
                var LastItem = _Segments[0].MechanismList.Last();
                LastItem.Key.Highlight(false, LastItem.Key.Color);
            }

            return result;
        }

        /// <summary>
        /// Steps the poses in a manual loop and forces a full redraw after each segment instead of
        /// using the animation service. It skips ValidSegment, never updates the controller and
        /// returns a default MoveToResult.
        /// </summary>
        public async Task<MoveToResult> RunWithGraphicUpdate()
        {
            var result = new MoveToResult();

            _duration = ComputeDuration();
            if (_duration > 0.05)
            {
                double StartPoint = 0.0;
                // Step of 0.02 / duration: a duration of 2.0 gives 0.01, so about 100 passes, each
                // pausing 10 ms per segment. The loop stops short of 1.0, so the exact end pose
                // only appears through the commit below.
                double StepValue = 1 / (_duration / 0.02);
                // All loop frames share a single undo step, opened before the loop and closed
                // after it.
                UndoContext.AppendToUndoStep("Robot Animation");
                while (StartPoint < 1.0)
                {
                    foreach (var PathSegment in _Segments)
                    {
                        foreach (KeyValuePair<Mechanism, List<double[]>> smechs in PathSegment.MechanismList)
                        {
                            double[] Value;

                            if (PathSegment.MotionType == MotionType.Joint)
                                Value = MathHelper.InterpolateJointValuePair(smechs, StartPoint);
                            else
                                Value = MathHelper.GetInterpolatedJointArray(smechs.Value, StartPoint);

                            smechs.Key.SetJointValuesAsync(Value, false).Wait();
                        }

                        GraphicControl.UpdateAll();
                        await Task.Delay(10);
                    }

                    StartPoint += StepValue;
                }

                UndoContext.EndUndoStep();
            }

            if (_Segments[0].SegmentComplete)
            {
                foreach (var PathSegment in _Segments)
                {
                    foreach (KeyValuePair<Mechanism, List<double[]>> smechs in PathSegment.MechanismList)
                    {
                        double[] Value;
                        if (PathSegment.MotionType == MotionType.Joint)
                            Value = MathHelper.InterpolateJointValuePair(smechs, 1);
                        else
                            Value = MathHelper.GetInterpolatedJointArray(smechs.Value, 1);

                        UndoContext.AppendToUndoStep("Robot Animation");
                        // Unlike Run, the end pose here is never sent to the controller.
                        await smechs.Key.SetJointValuesAsync(Value, false);
                        UndoContext.EndUndoStep();
                    }
                }

                GraphicControl.UpdateAll();
                await Task.Delay(10);
            }


            return result;
        }

        /// <summary>
        /// Returns the larger of a joint-based time and a length-based time, both taken only from
        /// the primary segment; with no robot mechanism the joint-based time stays at 0.5.
        /// </summary>
        private double ComputeDuration()
        {
            double MaxValue = 0.0;
            double TimeValue = 0.5;
            double LinearValue = 0.0;

            foreach(KeyValuePair<Mechanism, List<double[]>> smechs in _Segments[0].MechanismList)
            {
                if ((smechs.Key.MechanismType == MechanismType.Robot) && (smechs.Value.Count > 0))
                {
                    double[] StartValues = smechs.Value[0];
                    double[] TargetValues = smechs.Value[smechs.Value.Count - 1];

                    // Largest single-axis change between the first and last joint arrays,
                    // converted from radians to degrees; a 90-degree move at speed 4 gives 90 /
                    // (22.5 × 4) = 1.0.
                    double computedMax = StartValues.Zip(TargetValues, (i,t)=> Math.Abs(t - i)).Max() * 180 / Math.PI;
                    // Across several robots, the biggest move sets the time.
                    if (MaxValue < computedMax) MaxValue = computedMax;
                    TimeValue = MaxValue / (22.5 * SpeedSetting);
                }
            }

            if (_Segments[0].SegmentLength > 0.0)
            {
                // Maps speed 1..10 linearly onto a divisor of 10..1000: speed 1 gives 10 and speed
                // 10 gives 1000, so a SegmentLength of 0.5 yields 50 at speed 1 and 0.5 at speed
                // 10.
                double TempValue = (SpeedSetting - 1.0) / 9.0;
                double MaxVal = 1000;
                double LowVal = 10.0;
                double RangedVal = (MaxVal - LowVal) * TempValue + LowVal;

                LinearValue = (_Segments[0].SegmentLength * 1000) / RangedVal;
            }

            return (TimeValue > LinearValue) ? TimeValue : LinearValue;
        }

    }
}
