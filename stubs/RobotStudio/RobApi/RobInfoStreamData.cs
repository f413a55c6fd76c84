// Stand-in for the RobotStudio host: one sample of the info stream, as the stand-in controller sends it.
namespace RobotStudio.Services.RobApi
{
    public partial class RobInfoStreamData : IRobInfoStreamData
    {
        public RobInfoStreamData(uint channel, uint timeStamp, object value)
        {
            Channel = channel;
            TimeStamp = timeStamp;
            ObjValue = value;
        }

        public uint Channel { get; }

        public uint TimeStamp { get; }

        public object ObjValue { get; }
    }
}
