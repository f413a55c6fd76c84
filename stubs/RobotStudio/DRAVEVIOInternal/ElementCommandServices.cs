// Stand-in for the RobotStudio host: the commands that create station elements.
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIOInternal.ElementCommands
{
    public static partial class ElementCommandServices
    {
        /// <summary>
        /// Names the robtarget, declares it in the work object's task (else the active task) and adds a target
        /// of that work object and robtarget to the task.
        /// </summary>
        public static RsTarget CreateTarget(RsWorkObject workObject, RsRobTarget robTarget, string name)
        {
            RsTask task = workObject?.GetInternalParentOfType<RsTask>() ?? Station.ActiveStation?.ActiveTask;
            robTarget.Name = name;
            RsTarget target = new RsTarget(workObject, robTarget);
            if (task != null)
            {
                if (!task.DataDeclarations.Contains(robTarget)) task.DataDeclarations.Add(robTarget);
                task.Targets.Add(target);
            }
            return target;
        }
    }
}
