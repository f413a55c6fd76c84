// Stand-in for the RobotStudio host: an installed RobotWare option (e.g. "633-4 Arc") and its sub-options.
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Controllers
{
    public partial class RobotWareOption
    {
        public RobotWareOption(string description)
        {
            Description = description;
        }

        public string Description { get; }

        public List<RobotWareOption> SubOptions { get; } = new List<RobotWareOption>();
    }
}
