// Stand-in for the RobotStudio host: a VR menu button that makes its input mode the session's active one.
namespace RobotStudio.API.Internal
{
    public partial class VrMenuInputModeButton : VrMenuItem
    {
        public VrMenuInputModeButton(VrUpdateHandler mode, string text)
        {
            Mode = mode;
            Text = text;
        }

        public VrUpdateHandler Mode { get; }

        public override void Click() => VrEnvironment.Session?.ActivateMode(Mode);
    }
}
