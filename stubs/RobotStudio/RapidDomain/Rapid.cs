// Stand-in for the RobotStudio host: the RAPID domain of a controller (its tasks).
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    public partial class Rapid
    {
        public List<Task> Tasks { get; } = new List<Task>();

        /// <summary>The task of that name, or null.</summary>
        public Task GetTask(string name)
        {
            return Tasks.FirstOrDefault(t => t.Name == name);
        }

        public Task[] GetTasks()
        {
            return Tasks.ToArray();
        }
    }
}
