/*
 * Moves a target's owning mechanism onto the target by solving inverse kinematics for the given
 * tool and writing the joint values, passing updateController on to the write. It first solves
 * with the third IK argument true and, only in KeepToolDataCfgAndSwitchConfiguration mode, retries
 * with false when that gives no solution.
 */
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    public static class RsTargetPPExtensions2
    {
        public static async Task<JumpResult> JumpToRobotOnlyAsync(this RsTarget Target, RsToolData tool, bool updateController, ConfigurationMode cfgMode)
        {
            // Only a target whose parent is an RsTask yields a mechanism; any other parent falls
            // through to CantMoveRobot.
            Mechanism pOwningMechanism = (Target.Parent as RsTask)?.Mechanism;

            if (pOwningMechanism != null)
            {
                double[] jointValues = await pOwningMechanism.CalculateInverseKinematicsAsync(Target, tool, true);

                if (jointValues != null)
                {
                    bool set = await pOwningMechanism.SetJointValuesAsync(jointValues, updateController);

                    // A solution that could not be written returns Error, not CantMoveRobot.
                    return set ? JumpResult.SetJointValues : JumpResult.Error;
                }
                else if (cfgMode == ConfigurationMode.KeepToolDataCfgAndSwitchConfiguration)
                {
                    jointValues = await pOwningMechanism.CalculateInverseKinematicsAsync(Target, tool, false);

                    if (jointValues != null)
                    {
                        bool set = await pOwningMechanism.SetJointValuesAsync(jointValues, updateController);

                        return set ? JumpResult.SetJointValues : JumpResult.Error;
                    }
                }
            }

            // Reached with no mechanism, or with no IK solution after the allowed attempts.
            return JumpResult.CantMoveRobot;
        }
    }
}
