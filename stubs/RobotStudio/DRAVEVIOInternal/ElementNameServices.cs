// Stand-in for the RobotStudio host: the name service that proposes new element names.
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIOInternal.ElementCommands
{
    public partial class ElementNameServices
    {
        /// <summary>
        /// The given name when there is one, else the first of Target_10, Target_20, ... that no data of the
        /// active task uses.
        /// </summary>
        public string UpdateTargetName(string name)
        {
            if (!string.IsNullOrEmpty(name)) return name;
            RsTask task = Station.ActiveStation?.ActiveTask;
            for (int n = 10; ; n += 10)
            {
                string candidate = "Target_" + n;
                if (task == null || task.FindDataDeclarationFromModuleScope(candidate) == null) return candidate;
            }
        }
    }
}
