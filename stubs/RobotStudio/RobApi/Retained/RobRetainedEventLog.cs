// Stand-in for the RobotStudio host: the controller event log kept by the connection; Add raises MessageAdded.
using System;
using System.Collections.Generic;

namespace RobotStudio.Services.RobApi.Retained
{
    public partial class RobRetainedEventLog
    {
        public List<RobRetainedEventLogMessage> Messages { get; } = new List<RobRetainedEventLogMessage>();

        public event Action<RobRetainedEventLogMessage> MessageAdded;

        /// <summary>The controller logs a message: it is kept and raised to MessageAdded.</summary>
        public void Add(RobRetainedEventLogMessage message)
        {
            Messages.Add(message);
            MessageAdded?.Invoke(message);
        }
    }
}
