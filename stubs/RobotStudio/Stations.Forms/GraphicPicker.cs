// Stand-in for the RobotStudio host: the graphics picker, which raises an event when the user picks in the 3D view.
using System;

namespace DRAVEVIO.Robotics.RobotStudio.Stations.Forms
{
    public delegate void GraphicPickEventHandler(object sender, GraphicPickEventArgs e);

    public partial class GraphicPickEventArgs : EventArgs
    {
    }

    public static partial class GraphicPicker
    {
        public static event GraphicPickEventHandler GraphicPick;
        public static event GraphicPickEventHandler GraphicPickPreview;

        /// <summary>Raises GraphicPick as the host does when the user picks.</summary>
        public static void Pick(GraphicPickEventArgs e) { GraphicPick?.Invoke(null, e); }
    }
}
