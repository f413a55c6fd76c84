// Stand-in for the RobotStudio host: the Windows taskbar progress (Microsoft.WindowsAPICodePack); there is no Windows taskbar here.
namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public enum TaskbarProgressBarStatus
    {
        NoProgress = 0,
        Indeterminate = 1,
        Normal = 2,
        Error = 4,
        Paused = 8
    }

    public partial class TaskbarManager
    {
        public static bool IsPlatformSupported => false;

        public static TaskbarManager Instance { get; } = new TaskbarManager();

        public void SetProgressValue(int currentValue, int maximumValue) { }

        public void SetProgressState(TaskbarProgressBarStatus state) { }
    }
}
