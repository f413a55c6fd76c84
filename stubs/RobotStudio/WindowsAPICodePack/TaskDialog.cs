// Stand-in for the RobotStudio host: the Windows task dialog (Microsoft.WindowsAPICodePack), handed on to the WinForms message box.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    [Flags]
    public enum TaskDialogStandardButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8
    }

    public enum TaskDialogStandardIcon
    {
        None,
        Information,
        Warning,
        Error
    }

    public enum TaskDialogResult
    {
        None,
        Ok,
        Yes,
        No,
        Cancel
    }

    public enum TaskDialogStartupLocation
    {
        CenterScreen,
        CenterOwner
    }

    public partial class TaskDialog : IDisposable
    {
        public TaskDialogStartupLocation StartupLocation { get; set; }
        public string InstructionText { get; set; }
        public string Caption { get; set; }
        public string Text { get; set; }
        public List<TaskDialogCommandLink> Controls { get; } = new List<TaskDialogCommandLink>();
        public TaskDialogStandardButtons StandardButtons { get; set; }
        public bool Cancelable { get; set; }
        public IntPtr OwnerWindowHandle { get; set; }
        public string FooterCheckBoxText { get; set; }
        public bool? FooterCheckBoxChecked { get; set; }
        public TaskDialogStandardIcon Icon { get; set; }

        public TaskDialogResult Show()
        {
            var b = StandardButtons;
            MessageBoxButtons buttons = b.HasFlag(TaskDialogStandardButtons.Yes)
                ? (b.HasFlag(TaskDialogStandardButtons.Cancel) ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo)
                : (b.HasFlag(TaskDialogStandardButtons.Ok) && b.HasFlag(TaskDialogStandardButtons.Cancel) ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK);
            MessageBoxIcon icon = Icon == TaskDialogStandardIcon.Error ? MessageBoxIcon.Error
                : Icon == TaskDialogStandardIcon.Warning ? MessageBoxIcon.Warning
                : Icon == TaskDialogStandardIcon.Information ? MessageBoxIcon.Information : MessageBoxIcon.None;
            string text = string.IsNullOrEmpty(InstructionText) ? Text : InstructionText + "\n\n" + Text;
            switch (MessageBox.Show(text, Caption, buttons, icon))
            {
                case DialogResult.Yes: return TaskDialogResult.Yes;
                case DialogResult.No: return TaskDialogResult.No;
                case DialogResult.Cancel: return TaskDialogResult.Cancel;
                default: return TaskDialogResult.Ok;
            }
        }

        public void Close() { }

        public void Dispose() { }
    }
}
