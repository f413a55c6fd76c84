using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Tool-window host of a WPF control of a given size (twin of UCMultiMoveHost).
    /// </summary>
    public partial class UCHost : UCBase
    {
        public UCHost(System.Windows.Controls.UserControl childControl, string caption, System.Windows.Size preferredSize, bool blockResize = false)
        {
            this.InitializeComponent();
            this.elementHost1.Child = childControl;

            // set the preferred size
            System.Drawing.Size size = new System.Drawing.Size(ToPixels(preferredSize.Width, 320), ToPixels(preferredSize.Height, 657));
            this.Size = size;

            // if not adjustable, set the maximum and minimum size to the preferred size
            if (blockResize)
            {
                this.MinimumSize = size;
                this.MaximumSize = size;
            }

            // use the common background colour
            this.BackColor = UIHelper.GetBackGroundColor();
            this.ControlHeaderText = caption;
        }

        // a WPF control without a set size reports NaN: the host's default size stands then
        private static int ToPixels(double value, int fallback)
            => double.IsNaN(value) || double.IsInfinity(value) ? fallback : (int)value;
    }
}
