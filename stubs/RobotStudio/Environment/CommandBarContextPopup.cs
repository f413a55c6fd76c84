// Stand-in for the RobotStudio host: the context menu the host shows for one type of station object.
namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public partial class CommandBarContextPopup : CommandBarPopup
    {
        public CommandBarContextPopup() { }

        /// <summary>Shows the popup at a screen position.</summary>
        public void Show(int x, int y) { }
    }
}
