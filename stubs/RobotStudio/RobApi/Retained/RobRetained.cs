// Stand-in for the RobotStudio host: the retained (cached) data of a controller connection.
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi.Retained
{
    public partial class RobRetained
    {
        private readonly RobRetainedEventLog _eventLog = new RobRetainedEventLog();

        public Task<RobRetainedEventLog> EventLog => Task.FromResult(_eventLog);
    }
}
