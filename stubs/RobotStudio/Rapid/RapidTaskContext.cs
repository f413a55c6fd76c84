// Stand-in for the RobotStudio host: the RAPID context of a task (its symbol table and its controller connection).
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RapidLanguage;
using RobotStudio.Services.RobApi;

namespace RobotStudio.Services.Rapid
{
    public partial class RapidTaskContext
    {
        public RapidTaskContext(RsTask task)
        {
            SymbolTable = new RapidSymbolTable(task);
            TaskUrl = (RapidUrl)("/RAPID/" + task.Name);
        }

        public RapidSymbolTable SymbolTable { get; }
        public RapidUrl TaskUrl { get; }

        /// <summary>The connection to the task's controller; null while none is set.</summary>
        public RobControllerConnection RobControllerConnection { get; set; }
    }
}
