// Stand-in for the RobotStudio host: the IO signal filter flags (kind and direction).
using System;

namespace DRAVEVIO.Robotics.Controllers.IOSystemDomain
{
    [Flags]
    public enum IOFilterTypes
    {
        Digital = 1,
        Analog = 2,
        Group = 4,
        Input = 8,
        Output = 16,
        All = Digital | Analog | Group | Input | Output
    }
}
