// Stand-in for the RobotStudio host: the arguments of a command's execute, update, executing and executed events.
using System;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public partial class ExecuteCommandEventArgs : EventArgs
    {
        public ExecuteCommandEventArgs(string id) { Id = id; }
        public string Id { get; }
    }

    public partial class UpdateCommandUIEventArgs : EventArgs
    {
        public UpdateCommandUIEventArgs(string id) { Id = id; }
        public string Id { get; }
        public bool Enabled { get; set; }
        public bool Checked { get; set; }
        public bool Visible { get; set; } = true;
    }

    public partial class ExecutingCommandEventArgs : EventArgs
    {
        public ExecutingCommandEventArgs(CommandBarControl control) { Control = control; }
        public CommandBarControl Control { get; }
        public bool Cancel { get; set; }
    }

    public partial class ExecutedCommandEventArgs : EventArgs
    {
        public ExecutedCommandEventArgs(CommandBarControl control) { Control = control; }
        public CommandBarControl Control { get; }
    }

    public delegate void ExecutingCommandEventHandler(object sender, ExecutingCommandEventArgs e);
    public delegate void ExecutedCommandEventHandler(object sender, ExecutedCommandEventArgs e);
}
