// Stand-in for the RobotStudio host: the application's diagnostic log (nothing is kept here).
using System;

namespace DRAVEVIO.Robotics.RobotStudio.Diagnostics
{
    public static partial class ApplicationLogger
    {
        public static void LogInfo(string text) { }
        public static void LogError(string text) { }
        public static void LogException(Exception ex) { }
        public static void LogException(Exception ex, bool showMessage) { }
        public static void LogExceptionOnce(Exception ex, bool showMessage) { }
        public static void LogException(string source, Exception ex) { }
    }
}
