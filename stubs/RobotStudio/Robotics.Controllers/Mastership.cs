// Stand-in for the RobotStudio host: write access (mastership) to a controller, granted while held.
using System;

namespace DRAVEVIO.Robotics.Controllers
{
    public partial class Mastership : IDisposable
    {
        private Mastership(Controller controller)
        {
            Controller = controller;
        }

        public Controller Controller { get; }

        /// <summary>Granted in auto mode only, as the callers check before asking.</summary>
        public static Mastership Request(Controller controller)
        {
            if (controller.OperatingMode != ControllerOperatingMode.Auto)
                throw new GeneralException("Mastership is granted in auto mode only.");
            return new Mastership(controller);
        }

        public void Dispose()
        {
        }
    }
}
