// Stand-in for the RobotStudio host: one message of a synchronisation between station and controller.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum SyncDirection
    {
        ToVirtualController,
        ToController,
        PcToRob = ToVirtualController
    }

    public partial class SyncLogMessage
    {
        public string Text { get; set; }

        public SyncLogMessage(string text) { Text = text; }

        public override string ToString() { return Text; }
    }
}
