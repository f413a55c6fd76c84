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

        /// <summary>Runs each handler of a host event on its own, as the host does with add-ins' handlers: one that throws is logged and the others still run.</summary>
        internal static void RunEach(Delegate handlers, params object[] args)
        {
            foreach (Delegate handler in handlers?.GetInvocationList() ?? new Delegate[0])
            {
                try { handler.DynamicInvoke(args); }
                catch (Exception ex)
                {
                    Exception error = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    AddMessage(new ExceptionLogMessage(error.Message, handler.Method.Name, error));
                }
            }
        }
    }
}
