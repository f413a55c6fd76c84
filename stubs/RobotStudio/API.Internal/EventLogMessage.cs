// Stand-in for the RobotStudio host: a controller event log message as an output log message.
using System;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Retained;

namespace RobotStudio.API.Internal
{
    /// <summary>The text is the message title, then its text; the category is the controller's name.</summary>
    public partial class EventLogMessage : LogMessage
    {
        public EventLogMessage(string controllerName, Guid systemId, RobRetainedEventLogMessage message)
            : base(string.Join(": ", new[] { message?.Title, message?.Message?.Text }.Where(s => !string.IsNullOrEmpty(s))), controllerName, SeverityOf(message?.Message?.Type))
        {
        }

        private static LogMessageSeverity SeverityOf(RobEventLogMessageType? type) =>
            type == RobEventLogMessageType.Error ? LogMessageSeverity.Error : type == RobEventLogMessageType.Warning ? LogMessageSeverity.Warning : LogMessageSeverity.Information;
    }
}
