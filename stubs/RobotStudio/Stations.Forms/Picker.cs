// Stand-in for the RobotStudio host: the picker of one 3D view (what a pick selects, where it snaps, the last picked point).
namespace DRAVEVIO.Robotics.RobotStudio.Stations.Forms
{
    public partial class Picker
    {
        public SelectionModes SelectionMode { get; set; } = SelectionModes.Face;

        public SnapMode SnapMode { get; set; } = SnapMode.None;

        /// <summary>The point of the last pick in this view (the marker shown there).</summary>
        public Math.Vector3 MarkerPosition { get; set; }
    }
}
