// Stand-in for the RobotStudio host: an error reported by the controller.
using System;

namespace RobotStudio.Services.RobApi
{
    public partial class RobApiException : Exception
    {
        public RobApiHResult RobHResult { get; }
    }

    public enum RobApiHResult
    {
        NoTaskSelectedInEditor
    }
}
