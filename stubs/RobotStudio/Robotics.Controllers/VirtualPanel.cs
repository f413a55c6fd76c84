// Stand-in for the RobotStudio host: the virtual FlexPendant panel of a controller (changes its operating mode).
using System;

namespace DRAVEVIO.Robotics.Controllers
{
    public partial class VirtualPanel : IDisposable
    {
        private readonly Controller _controller;

        private VirtualPanel(Controller controller)
        {
            _controller = controller;
        }

        public static VirtualPanel Attach(Controller controller)
        {
            return new VirtualPanel(controller);
        }

        /// <summary>Turns the key switch of a virtual controller; a real controller's switch cannot be turned from here.</summary>
        public void ChangeMode(ControllerOperatingMode mode, TimeSpan timeout)
        {
            if (!_controller.ControllerInfo.IsVirtual)
                throw new TimeoutException("The operating mode of a real controller is changed at its key switch.");
            _controller.OperatingMode = mode;
        }

        public void Dispose()
        {
        }
    }
}
