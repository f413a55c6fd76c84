// Stand-in for the RobotStudio host: a RAPID module loaded in a controller task.
namespace RobotStudio.Services.RobApi
{
    public partial class RobModuleInfo
    {
        public RobModuleInfo(string name, RobModuleAttributes attributes) { Name = name; Attributes = attributes; }

        public string Name { get; }
        public RobModuleAttributes Attributes { get; set; }
    }
}
