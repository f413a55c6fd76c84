/*
 * Declares an internal ResManager class with only an empty constructor.
 */
using Microsoft.Win32;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    class ResManager
    {
        public ResManager()
        {
        }
    }
}
