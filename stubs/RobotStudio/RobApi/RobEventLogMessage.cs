// Stand-in for the RobotStudio host: a controller event log message.
namespace RobotStudio.Services.RobApi
{
    public enum RobEventLogMessageType { Information, Warning, Error }

    public partial class RobEventLogMessage
    {
        public RobEventLogMessageType Type { get; set; }
        public string Text { get; set; }
        /// <summary>The arguments filled into the message text, null when it has none.</summary>
        public string[] Arguments { get; set; }

        public override string ToString() => Text;
    }
}
