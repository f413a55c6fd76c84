// Stand-in for the RobotStudio host: a VR session (headset, two hand controllers, menus, the active input mode).
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace RobotStudio.API.Internal
{
    /// <summary>
    /// The caller sets the controllers' pose and buttons, then calls Update: the active mode gets one
    /// VrUpdateArgs built from the controllers' state, after which the button states become the "previous" ones.
    /// </summary>
    public partial class VrSession
    {
        public VrSession(Station station)
        {
            Station = station;
            UserInterface = new VrUserInterface();
            RightController = new VrHandController(this);
            LeftController = new VrHandController(this);
            Headset = new VrTrackedDevice(this);
        }

        public Station Station { get; }
        public VrUserInterface UserInterface { get; }
        public VrHandController RightController { get; }
        public VrHandController LeftController { get; }
        public VrTrackedDevice Headset { get; }
        public VrUpdateHandler ActiveMode { get; private set; }

        /// <summary>Deactivates the active mode and activates the given one (null leaves none active).</summary>
        public void ActivateMode(VrUpdateHandler mode)
        {
            if (ActiveMode != null) ActiveMode.Deactivate();
            ActiveMode = mode;
            if (mode == null) return;
            mode.Session = this;
            mode.Activate();
        }

        public VrUpdateArgs Update()
        {
            var args = new VrUpdateArgs(new VrHandControllerState(RightController), new VrHandControllerState(LeftController));
            ActiveMode?.Update(args);
            RightController.EndFrame();
            LeftController.EndFrame();
            return args;
        }
    }
}
