// Stand-in for the RobotStudio host: Windows API Code Pack file type filter.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public partial class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensions) { DisplayName = displayName; Extensions = extensions; }

        public string DisplayName { get; }
        public string Extensions { get; }
        public bool ShowExtensions { get; set; } = true;
    }
}
