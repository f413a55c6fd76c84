// Stand-in for the RobotStudio host: the controller SDK's general error.
using System;

namespace DRAVEVIO.Robotics.Controllers
{
    public partial class GeneralException : Exception
    {
        public GeneralException(string message) : base(message)
        {
        }
    }
}
