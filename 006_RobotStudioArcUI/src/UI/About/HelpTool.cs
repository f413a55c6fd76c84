using System.IO;
using System.Windows.Forms;

using DRAVEVIO.Robotics.RobotStudio;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    /// <summary>
    /// Opens the add-in's help file (HELP_FILE_NAME, next to the add-in's assembly).
    /// </summary>
    public static class HelpTool
    {
        public static void ShowHelp()
        {
            string helpFile = Path.Combine(Path.GetDirectoryName(typeof(HelpTool).Assembly.Location) ?? string.Empty,
                DRAVEVIO.Robotics.RobotStudioArc.UI.ResManager.GetString("HELP_FILE_NAME"));
            if (!File.Exists(helpFile))
            {
                Helper.OutputLog(LogMessageSeverity.Warning, "Help file not found: " + helpFile);
                return;
            }
            Help.ShowHelp(null, helpFile);
        }
    }
}
