// Stand-in for the RobotStudio host: a list of IO signals.
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Controllers.IOSystemDomain
{
    public partial class SignalCollection : List<Signal>
    {
    }
}
