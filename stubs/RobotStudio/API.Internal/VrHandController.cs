// Stand-in for the RobotStudio host: a VR hand controller whose pose and buttons the caller sets.
using System.Collections.Generic;
using DRAVEVIO.Robotics.Math;

namespace RobotStudio.API.Internal
{
    public enum VrHandControllerType { Vive, Vive_Pro, Oculus_CV1, WMR, Index, Knuckles, WindowsMotionController = WMR, Oculus = Oculus_CV1 }

    public enum VrHandControllerButton { Trigger, Grip, Thumbstick, Touchpad, A, B, Menu, PrimaryTrigger = Trigger, PrimaryHandTrigger = Grip, PrimaryThumbstick = Thumbstick }

    public enum VrPressEvent { None, Touch }

    [System.Flags]
    public enum VrAnalogSector { Empty = 0, CenterNorth = 1, NorthEast = 2, SouthEast = 4, CenterSouth = 8, SouthWest = 16, NorthWest = 32 }

    public partial class VrHandController : VrTrackedDevice
    {
        internal readonly HashSet<VrHandControllerButton> Pressed = new HashSet<VrHandControllerButton>();
        internal readonly HashSet<VrHandControllerButton> Touched = new HashSet<VrHandControllerButton>();
        internal readonly Dictionary<VrHandControllerButton, Vector2> Positions = new Dictionary<VrHandControllerButton, Vector2>();
        internal HashSet<VrHandControllerButton> PressedBefore = new HashSet<VrHandControllerButton>();

        public VrHandController(VrSession session) : base(session) { }

        public VrHandControllerType ControllerType { get; set; } = VrHandControllerType.Vive;
        /// <summary>The tip of the pointer ray; picking takes place there.</summary>
        public Matrix4 PointerTransform { get; set; } = Matrix4.Identity;

        public void HapticFeedback(double strength, double duration = 1) { }

        /// <summary>Presses (and touches) or releases a button.</summary>
        public void SetPressed(VrHandControllerButton button, bool pressed)
        {
            if (pressed) { Pressed.Add(button); Touched.Add(button); }
            else Pressed.Remove(button);
        }

        internal void EndFrame() { PressedBefore = new HashSet<VrHandControllerButton>(Pressed); }
    }
}
