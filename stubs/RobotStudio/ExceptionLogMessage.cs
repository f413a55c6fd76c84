// Stand-in for the RobotStudio host: a message of the output log that carries an exception.
using System;

namespace DRAVEVIO.Robotics.RobotStudio
{
    public partial class ExceptionLogMessage : LogMessage
    {
        public ExceptionLogMessage(string text, string category, Exception exception)
            : base(text, category, LogMessageSeverity.Error)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
