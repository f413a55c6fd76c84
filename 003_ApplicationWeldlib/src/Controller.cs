using System;

using DRAVEVIO.Robotics.RobotStudio;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    /// <summary>
    /// Event Arguments for when a Controller is added to a project
    /// </summary>
    public class ControllerAddedEventArgs : EventArgs
    {
        public ControllerAddedEventArgs(Guid systemID)
        {
            this.SystemID = systemID;
        }

        /// <summary>
        /// This is the system ID of the added controller. Only the constructor sets it.
        /// </summary>
        public Guid SystemID { get; private set; }
    }
}
