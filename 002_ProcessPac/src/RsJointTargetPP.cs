/*
 * Computes the world pose of a joint target. It finds the mechanism of the task that owns the
 * target and runs forward kinematics on the target's joint values. When that mechanism rides on a
 * track, the track's own kinematics, offset and global transform are chained in front; otherwise
 * only the mechanism's global transform is. An unreachable robot pose, or a target with no owning
 * task, yields the identity matrix.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using System.Linq;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public static class RsJointTargetPPExtension
    {
        /// <summary>
        /// Get the global Matrix for the jointTarget
        /// </summary>
        public static Matrix4 GetGlobalMatrix(this RsJointTarget JointTarget)
        {
            // If the target has no parent task, mechanism stays null and Identity is returned.
            RsTask rsTask = JointTarget.GetInternalParentOfType<RsTask>();
            Mechanism mechanism = rsTask?.Mechanism;

            Matrix4 transformation = Matrix4.Identity;
            if (mechanism != null)
            {
                double[] jointValues = JointTarget.GetJointValues(mechanism, true);
                Matrix4 rsJointMatrix = mechanism.CalculateForwardKinematics(jointValues, out var result);
                // Reachability is decided by this robot forward kinematics alone; a failed track
                // calculation later does not change it.
                bool isReachable = result == ForwardKinematicsResult.Ok;

                // The track branch needs both a tracking mechanism and a controller parent; if
                // either is missing, the else branch uses the robot mechanism's own global matrix.
                if (mechanism.GetTrackAndOffset(out Matrix4 rsTrackOffsetMatrix) is Mechanism rsMecTracker &&
                    rsTask.Parent is RsIrc5Controller rsIrc5Controller)
                {
                    foreach (RsMechanicalUnit rsMechanicalUnit in rsIrc5Controller.MechanicalUnits)
                    {
                        if (rsMechanicalUnit.Mechanism == rsMecTracker)
                        {
                            int[] logicalAxes = rsMechanicalUnit.GetLogicalAxis();
                            double[] trackValues = rsMecTracker.GetJointValues();
                            // On a count mismatch, -1 entries are dropped; for example logical
                            // axes [7, -1, -1] against one track value become [7], and the lengths
                            // then agree.
                            if (logicalAxes.Length != trackValues.Length)
                            {
                                logicalAxes = logicalAxes.Where(a => a != -1).ToArray();
                            }

                            if (logicalAxes.Length == trackValues.Length)
                            {
                                // jointValues is reused to hold the track values read from the
                                // target's external axes at those logical axes.
                                jointValues = JointTarget.GetExternalAxes(true).GetAxisValues(logicalAxes);
                                Matrix4 rsTrackMatrix = rsMecTracker.CalculateForwardKinematics(jointValues, out result);
                                // If the track kinematics fail, or the axis counts still differ,
                                // the track and offset matrices are skipped, but the tracker's
                                // global matrix is still applied below.
                                if (result == ForwardKinematicsResult.Ok)
                                    rsJointMatrix = rsTrackMatrix * rsTrackOffsetMatrix * rsJointMatrix;
                            }

                            // Final order is track global × track kinematics × track offset ×
                            // robot kinematics.
                            rsJointMatrix = rsMecTracker.Transform.GlobalMatrix * rsJointMatrix;
                            break;
                        }
                    }
                }
                else
                {
                    rsJointMatrix = mechanism.Transform.GlobalMatrix * rsJointMatrix;
                }

                // The computed matrix is discarded when the robot pose was unreachable.
                if (isReachable)
                    transformation = rsJointMatrix;
            }
            return transformation;
        }
    }
}
