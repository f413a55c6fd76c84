// Stand-in for the RobotStudio host: the outcome of an IO signal write (Status below 0 is a failure).
namespace RobotStudio.Services.RobApi
{
    public partial class RobIOSignalWriteResult
    {
        public bool Timeout { get; set; }

        public int Status { get; set; }
    }
}
