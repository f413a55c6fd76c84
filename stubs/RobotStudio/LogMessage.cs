// Stand-in for the RobotStudio host: a message of the output log.
using System;

namespace DRAVEVIO.Robotics.RobotStudio
{
    public partial class LogMessage : EventArgs
    {
        public LogMessage(string text) : this(text, string.Empty, LogMessageSeverity.Information) { }
        public LogMessage(string text, LogMessageSeverity severity) : this(text, string.Empty, severity) { }

        public LogMessage(string text, string category, LogMessageSeverity severity)
        {
            Text = text; Category = category; Severity = severity;
        }

        public string Text { get; set; }
        public string Category { get; set; }
        public LogMessageSeverity Severity { get; set; }

        public override string ToString() => Text;
    }
}
