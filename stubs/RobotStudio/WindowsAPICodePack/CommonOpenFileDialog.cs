// Stand-in for the RobotStudio host: Windows API Code Pack open-file/folder dialog; it hands on to OpenFileDialog or FolderBrowserDialog.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public partial class CommonOpenFileDialog : CommonFileDialog
    {
        public bool Multiselect { get; set; }
        public bool IsFolderPicker { get; set; }
        public bool ShowPreviewPane { get; set; }
        public IEnumerable<string> FileNames { get; private set; } = new string[0];

        public IEnumerable<string> GetCurrentSelection() => FileNames;

        protected override CommonDialog CreateDialog()
        {
            if (IsFolderPicker) return new FolderBrowserDialog { Description = Title, SelectedPath = InitialDirectory ?? string.Empty };
            OpenFileDialog d = new OpenFileDialog { Multiselect = Multiselect, CheckFileExists = EnsureFileExists, CheckPathExists = EnsurePathExists };
            Fill(d);
            return d;
        }

        protected override void ReadBack(CommonDialog dialog)
        {
            if (dialog is FolderBrowserDialog f) { FileName = f.SelectedPath; FileNames = new[] { f.SelectedPath }; return; }
            base.ReadBack(dialog);
            FileNames = ((OpenFileDialog)dialog).FileNames;
        }
    }
}
