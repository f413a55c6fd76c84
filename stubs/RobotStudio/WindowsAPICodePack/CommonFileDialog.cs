// Stand-in for the RobotStudio host: Windows API Code Pack file dialog base; it hands on to the WinForms file dialogs.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs.Controls;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None = 0, Ok = 1, Cancel = 2 }
    public enum FileDialogAddPlaceLocation { Bottom, Top }

    public abstract partial class CommonFileDialog
    {
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultExtension { get; set; }
        public string DefaultFileName { get; set; }
        public string FileName { get; protected set; } = string.Empty;
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public int SelectedFileTypeIndex { get; protected set; }
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();
        public Collection<CommonFileDialogControl> Controls { get; } = new Collection<CommonFileDialogControl>();
        public Collection<string> Places { get; } = new Collection<string>();

        public event EventHandler FileTypeChanged;
        public event EventHandler SelectionChanged;

        public void AddPlace(string path, FileDialogAddPlaceLocation location) => Places.Add(path);

        /// <summary>The WinForms dialog that shows this one.</summary>
        protected abstract CommonDialog CreateDialog();

        /// <summary>Shows the WinForms dialog and takes its file name(s) and filter index.</summary>
        protected virtual void ReadBack(CommonDialog dialog)
        {
            if (dialog is FileDialog fd) { FileName = fd.FileName; SelectedFileTypeIndex = fd.FilterIndex; }
        }

        protected void Fill(FileDialog fd)
        {
            fd.Title = Title; fd.InitialDirectory = InitialDirectory; fd.DefaultExt = DefaultExtension; fd.FileName = DefaultFileName;
            fd.Filter = string.Join("|", Filters.Select(f => f.DisplayName + "|" + f.Extensions));
            fd.FileOk += (s, e) => { SelectionChanged?.Invoke(this, EventArgs.Empty); FileTypeChanged?.Invoke(this, EventArgs.Empty); };
        }

        public CommonFileDialogResult ShowDialog(IntPtr ownerHandle)
        {
            using (CommonDialog d = CreateDialog())
            {
                IWin32Window owner = ownerHandle == IntPtr.Zero ? null : Control.FromHandle(ownerHandle);
                DialogResult r = owner != null ? d.ShowDialog(owner) : d.ShowDialog();
                if (r != DialogResult.OK) return CommonFileDialogResult.Cancel;
                ReadBack(d);
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
