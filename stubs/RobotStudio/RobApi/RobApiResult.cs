// Stand-in for the RobotStudio host: a RobApi call result.
using System;
using System.Collections.Generic;

namespace RobotStudio.Services.RobApi
{
    public partial class RobApiResult
    {
    }
}
