// Stand-in for the RobotStudio host: a RAPID data declaration of a module and its value.
namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    public partial class RapidData
    {
        public string Name { get; }

        public string RapidType { get; }

        public object Value { get; set; }
    }
}
