// Stand-in for the RobotStudio host: the IO (EIO) values an info stream channel can carry.
namespace RobotStudio.Services.RobApi
{
    public enum RobInfoStreamEioSigType
    {
        DigitalInput,
        Digital,
        Analog
    }
}
