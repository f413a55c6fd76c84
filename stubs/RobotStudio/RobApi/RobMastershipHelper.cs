// Stand-in for the RobotStudio host: runs work while holding a mastership resource of the controller.
using System;
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi
{
    public partial class RobMastershipHelper
    {
        private readonly RobControllerConnection _conn;

        public RobMastershipHelper(RobControllerConnection conn) { _conn = conn; }

        /// <summary>Runs the action (this in-memory controller grants the resource at once).</summary>
        public async Task ExecuteWithResourceAsync(RobMastershipResource resource, Func<Task> action, bool retry = false)
        {
            await action();
        }
    }
}
