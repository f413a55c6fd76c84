// Stand-in for the RobotStudio host: graphics helper methods.
using System.Threading.Tasks;

namespace RobotStudio.Services.Graphics.Internal
{
    public static partial class ExtensionMethods
    {
        /// <summary>Waits for the task to end (the host keeps its message loop pumping meanwhile).</summary>
        public static void PumpingWait(Task task) { task.Wait(); }
    }
}
