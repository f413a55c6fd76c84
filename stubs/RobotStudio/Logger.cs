// Stand-in for the RobotStudio host: the output log (keeps its messages).
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio
{
    public static partial class Logger
    {
        public static List<LogMessage> Messages { get; } = new List<LogMessage>();

        public static event EventHandler<LogMessage> MessageAdded;

        public static void AddMessage(string text) { AddMessage(new LogMessage(text)); }
        public static void AddMessage(string text, LogMessageSeverity severity) { AddMessage(new LogMessage(text, severity)); }


        public static void AddMessage(LogMessage message)
        {
            Messages.Add(message);
            MessageAdded?.Invoke(null, message);
        }
    }
}
