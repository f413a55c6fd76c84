// Stand-in for the RobotStudio host: the attributes of a RAPID module.
using System;

namespace RobotStudio.Services.RobApi
{
    [Flags]
    public enum RobModuleAttributes
    {
        None = 0, SystemModule = 1, NoView = 2, NoStepIn = 4, ViewOnly = 8, ReadOnly = 16, Hidden = 32,
        ShowSource = 64, NoMods = 128, SafeMove = 256, ServerModule = 512, System = SystemModule
    }
}
