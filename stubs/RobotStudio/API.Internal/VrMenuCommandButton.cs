// Stand-in for the RobotStudio host: a VR menu button showing a registered command; a click executes it when enabled.
using System.Drawing;
using DRAVEVIO.Robotics.RobotStudio.Environment;

namespace RobotStudio.API.Internal
{
    public partial class VrMenuCommandButton : VrMenuItem
    {
        public VrMenuCommandButton(string commandId, Image image = null, bool compact = false)
        {
            CommandId = commandId;
            Text = CommandBarButton.FromID(commandId)?.Caption ?? commandId;
        }

        public string CommandId { get; }

        public override void Click()
        {
            CommandBarButton button = CommandBarButton.FromID(CommandId);
            if (button != null && button.Update().Enabled) button.Execute();
        }
    }
}
