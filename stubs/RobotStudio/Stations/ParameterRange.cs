// Stand-in for the RobotStudio host: the parameter range of a curve.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial struct ParameterRange
    {
        public ParameterRange(double start, double end) { Start = start; End = end; }

        public double Start;
        public double End;
    }
}
