// Stand-in for the RobotStudio host: the input of one VR update.
namespace RobotStudio.API.Internal
{
    /// <summary>Primary trigger = the right trigger; the delete button = the left controller's B button going down.</summary>
    public partial class VrUpdateArgs
    {
        public VrUpdateArgs(VrHandControllerState right, VrHandControllerState left)
        {
            Right = right;
            Left = left;
        }

        public VrHandControllerState Right { get; }
        public VrHandControllerState Left { get; }
        public bool Handled { get; set; }
        public bool IsPrimaryTriggerPressed => Right.IsPressed(VrHandControllerButton.Trigger);
        public bool PrimaryTriggerDownEvent => Right.PressEvent(VrHandControllerButton.Trigger) == VrPressEvent.Touch;
        public bool DeleteButtonEvent => Left.PressEvent(VrHandControllerButton.B) == VrPressEvent.Touch;
    }
}
