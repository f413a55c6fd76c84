// Stand-in for the RobotStudio host: the state of one hand controller in an update.
using System.Collections.Generic;
using DRAVEVIO.Robotics.Math;

namespace RobotStudio.API.Internal
{
    /// <summary>
    /// A press event is a button going down since the last update. The analog sector is read from the thumbstick
    /// (or touchpad) position; an analog event (1 north, 2 east, 3 south, 4 west) is the thumbstick or touchpad going
    /// down while pushed that way.
    /// </summary>
    public partial class VrHandControllerState
    {
        readonly HashSet<VrHandControllerButton> _pressed, _before;

        public VrHandControllerState(VrHandController controller)
        {
            Controller = controller;
            ControllerType = controller.ControllerType;
            _pressed = new HashSet<VrHandControllerButton>(controller.Pressed);
            _before = controller.PressedBefore;
            RawState = new VrRawControllerState(controller.Touched, controller.Positions);
            Vector2 p = RawState.GetPositionValue(VrHandControllerButton.Thumbstick) ?? RawState.GetPositionValue(VrHandControllerButton.Touchpad) ?? new Vector2();
            if (p.SquareLength() >= 0.25)
            {
                if (p.u > 0.3) AnalogSector |= p.v >= 0 ? VrAnalogSector.NorthEast : VrAnalogSector.SouthEast;
                else if (p.u < -0.3) AnalogSector |= p.v >= 0 ? VrAnalogSector.NorthWest : VrAnalogSector.SouthWest;
                else AnalogSector |= p.v >= 0 ? VrAnalogSector.CenterNorth : VrAnalogSector.CenterSouth;
            }
            if (PressEvent(VrHandControllerButton.Thumbstick) == VrPressEvent.Touch || PressEvent(VrHandControllerButton.Touchpad) == VrPressEvent.Touch)
            {
                if (p.v >= 0.5) AnalogEvent = 1;
                else if (p.u >= 0.5) AnalogEvent = 2;
                else if (p.v <= -0.5) AnalogEvent = 3;
                else if (p.u <= -0.5) AnalogEvent = 4;
            }
        }

        public VrHandController Controller { get; }
        public VrHandControllerType ControllerType { get; }
        public VrRawControllerState RawState { get; }
        public VrAnalogSector AnalogSector { get; }
        public int AnalogEvent { get; }

        public bool IsPressed(VrHandControllerButton button) => _pressed.Contains(button);

        public VrPressEvent PressEvent(VrHandControllerButton button) =>
            _pressed.Contains(button) && !_before.Contains(button) ? VrPressEvent.Touch : VrPressEvent.None;
    }
}
