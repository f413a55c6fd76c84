// Stand-in for the RobotStudio host: a station (simulation) IO signal with its value.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class IOSignal
    {
        public string Name { get; set; }

        public double Value { get; set; }
    }
}
