// Stand-in for the RobotStudio host: the identity of a connected controller.
namespace RobotStudio.Services.RobApi
{
    public partial class RobControllerInfo
    {
        public string Name { get; set; } = string.Empty;

        public string ControllerName { get; set; } = string.Empty;

        public string SystemId { get; set; } = string.Empty;

        public string IPAddress { get; set; } = string.Empty;

        public RobCtrlType Type { get; set; } = RobCtrlType.Real;

        public string SerialNo { get; set; } = string.Empty;
    }

    public enum RobCtrlType
    {
        Real,
        Virtual
    }
}
