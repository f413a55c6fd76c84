// Stand-in for the RobotStudio host: Windows API Code Pack save-file dialog; it hands on to SaveFileDialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public partial class CommonSaveFileDialog : CommonFileDialog
    {
        public bool OverwritePrompt { get; set; } = true;

        protected override CommonDialog CreateDialog()
        {
            SaveFileDialog d = new SaveFileDialog { OverwritePrompt = OverwritePrompt };
            Fill(d);
            return d;
        }
    }
}
