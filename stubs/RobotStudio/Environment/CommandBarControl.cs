// Stand-in for the RobotStudio host: a command bar control (button, popup, combo box, gallery), registered by id.
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public partial class CommandBarControl
    {
        private static readonly Dictionary<string, CommandBarControl> Registered = new Dictionary<string, CommandBarControl>();

        public CommandBarControl() { }

        public CommandBarControl(string id)
        {
            Id = id;
            Register(this);
        }

        public string Id { get; }
        public string Caption { get; set; }
        public string HelpText { get; set; }
        public string HelpId { get; set; }
        public System.Drawing.Image Image { get; set; }
        public object Tag { get; set; }
        public bool Visible { get; set; } = true;

        /// <summary>The control registered under this id, or null.</summary>
        public static CommandBarControl FromID(string id)
            => UIEnvironment.Started && id != null && Registered.TryGetValue(id, out var control) ? control : null;

        internal static void Register(CommandBarControl control)
        {
            if (control?.Id != null)
                Registered[control.Id] = control;
        }
    }
}
