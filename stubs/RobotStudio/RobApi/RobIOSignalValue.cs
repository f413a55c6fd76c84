// Stand-in for the RobotStudio host: the value of an IO signal.
namespace RobotStudio.Services.RobApi
{
    public partial class RobIOSignalValue
    {
        public bool IsDigital { get; set; }

        public uint DigitalValue { get; set; }

        internal RobIOSignalValue Copy()
        {
            return new RobIOSignalValue { IsDigital = IsDigital, DigitalValue = DigitalValue };
        }
    }

    public enum RobIOSignalLogicalState
    {
        Valid
    }
}
