// Stand-in for the RobotStudio host: an event log message with its domain and title.
namespace RobotStudio.Services.RobApi.Retained
{
    public partial class RobRetainedEventLogMessage
    {
        public string DomainName { get; set; }
        public string Title { get; set; }
        public RobEventLogMessage Message { get; set; } = new RobEventLogMessage();

        public override string ToString() => Title;
    }
}
