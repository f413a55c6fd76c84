// Stand-in for the RobotStudio host: one sample of the info stream.
namespace RobotStudio.Services.RobApi
{
    public interface IRobInfoStreamData
    {
        uint Channel { get; }

        uint TimeStamp { get; }

        object ObjValue { get; }
    }
}
