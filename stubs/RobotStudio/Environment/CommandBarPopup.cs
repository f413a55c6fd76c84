// Stand-in for the RobotStudio host: a popup (menu) of command bar controls.
namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public enum CommandBarPopupEnableMode
    {
        Always,
        Never,
        NeverEnabled,
        Disabled,
        WhenSelectedObjects
    }

    public partial class CommandBarPopup : CommandBarControl
    {
        public CommandBarPopup() { }

        public CommandBarPopup(string id) : base(id) { }

        public CommandBarPopup(string id, string caption) : base(id)
        {
            Caption = caption;
        }

        public CommandBarPopupEnableMode Enabled { get; set; } = CommandBarPopupEnableMode.Always;

        public CommandBarControlCollection Controls { get; } = new CommandBarControlCollection();

        public static new CommandBarPopup FromID(string id) => CommandBarControl.FromID(id) as CommandBarPopup;
    }
}
