// Stand-in for the RobotStudio host: the RobotWare of a controller with its installed options.
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Controllers
{
    public partial class RobotWare
    {
        public List<RobotWareOption> Options { get; } = new List<RobotWareOption>();
    }
}
