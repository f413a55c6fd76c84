// Stand-in for the RobotStudio host: the timing of an IO signal write (times in ms).
namespace RobotStudio.Services.RobApi
{
    public partial class RobIOSignalWriteArguments
    {
        public int Delay { get; set; }

        public int ActivePulseLength { get; set; }

        public int PulseNo { get; set; }
    }

    public enum RobIOSignalWriteMode
    {
        Body,
        Pulse
    }
}
