// Stand-in for the RobotStudio host: what an IO signal search looks for.
namespace RobotStudio.Services.RobApi
{
    public partial class RobIOSignalSearchProperties
    {
        public RobIOSignalSearchMethod Method { get; set; }

        public string Name { get; set; } = string.Empty;
    }

    public enum RobIOSignalSearchMethod
    {
        Any,
        Name,
        Contains
    }
}
