// Stand-in for the RobotStudio host: the application's diagnostic log (kept in memory).
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio.Diagnostics
{
    public static partial class ApplicationLogger
    {
        public static List<string> Entries { get; } = new List<string>();

        public static void LogInfo(string text) => Entries.Add("Info: " + text);
        public static void LogError(string text) => Entries.Add("Error: " + text);
        public static void LogException(Exception ex) => LogException(ex, true);
        public static void LogException(Exception ex, bool showMessage) => Entries.Add("Exception: " + ex?.Message);
        public static void LogException(string source, Exception ex) => Entries.Add("Exception in " + source + ": " + ex?.Message);
    }
}
