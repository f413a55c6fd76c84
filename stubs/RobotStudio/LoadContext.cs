// Stand-in for the RobotStudio host: what a saved custom project object is restored from.
namespace DRAVEVIO.Robotics.RobotStudio
{
    public partial class LoadContext
    {
        public string Name { get; }
    }
}
