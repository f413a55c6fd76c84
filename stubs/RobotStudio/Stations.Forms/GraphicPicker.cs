// Stand-in for the RobotStudio host: the graphics picker, which raises an event when the user picks in the 3D view.
using System;

namespace DRAVEVIO.Robotics.RobotStudio.Stations.Forms
{
    public delegate void GraphicPickEventHandler(object sender, GraphicPickEventArgs e);

    public partial class GraphicPickEventArgs : EventArgs
    {
        /// <summary>The station object under the pick, null when none.</summary>
        public ProjectObject PickedObject { get; }

        /// <summary>The picked point in world coordinates.</summary>
        public Math.Vector3 PickedPosition { get; }
    }

    public static partial class GraphicPicker
    {
        public static event GraphicPickEventHandler GraphicPick;
        public static event GraphicPickEventHandler GraphicPickPreview;
    }
}
