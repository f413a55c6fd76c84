// Stand-in for the RobotStudio host: VR helper commands.
using System.Threading.Tasks;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIOInternal.ElementCommands.VR
{
    public static partial class VrHelper
    {
        /// <summary>Puts the robot of the target's task at the target with the task's active tool; false when out of reach.</summary>
        public static async Task<bool> AnimateJumpAsync(RsTarget target)
        {
            RsTask task = target.Parent as RsTask;
            if (task?.Mechanism == null) return false;
            double[] joints = await task.Mechanism.CalculateInverseKinematicsAsync(target, task.ActiveTool, true);
            return joints != null && await task.Mechanism.SetJointValuesAsync(joints, false);
        }
    }
}
