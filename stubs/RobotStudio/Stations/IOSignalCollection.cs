// Stand-in for the RobotStudio host: the station's IO signals.
using System.Collections.ObjectModel;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class IOSignalCollection : Collection<IOSignal>
    {
    }
}
