// Stand-in for the RobotStudio host: the application's diagnostic log (nothing is kept here).
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio.Diagnostics
{
    public static partial class ApplicationLogger
    {
        public static void LogInfo(string text) { }
        public static void LogError(string text) { }
        public static void LogException(Exception ex) => LogException(ex, true);
        public static void LogException(Exception ex, bool showMessage) { }
        /// <summary>Logs the exception unless one with the same type and message was logged before.</summary>
        public static void LogExceptionOnce(Exception ex, bool showMessage)
        {
            if (!_once.Add(ex?.GetType().FullName + ": " + ex?.Message)) return;
            LogException(ex, showMessage);
        }

        private static readonly HashSet<string> _once = new HashSet<string>();

        public static void LogException(string source, Exception ex) { }
    }
}
