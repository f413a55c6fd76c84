/*
 * Declares an internal helper class that has only an empty parameterless constructor.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes.Tools
{
    class SimulationHelper
    {
        public SimulationHelper()
        {
        }
    }
}
