// Stand-in for the RobotStudio host: a command link of the Windows task dialog (Microsoft.WindowsAPICodePack).
using System;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public partial class TaskDialogCommandLink
    {
        public TaskDialogCommandLink(string name, string text) { Name = name; Text = text; }

        public string Name { get; }
        public string Text { get; set; }
        public string Instruction { get; set; }

        public event EventHandler Click;
    }
}
