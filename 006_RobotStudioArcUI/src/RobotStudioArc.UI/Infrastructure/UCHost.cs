using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Tool-window host of a WPF control of a given size (twin of UCMultiMoveHost).
    /// </summary>
    public class UCHost : UCBase
    {
        private readonly System.Windows.Forms.Integration.ElementHost elementHost1;

        public UCHost(System.Windows.Controls.UserControl childControl, string caption, System.Windows.Size preferredSize, bool blockResize = false)
        {
            elementHost1 = new System.Windows.Forms.Integration.ElementHost
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Name = "elementHost1"
            };
            Controls.Add(elementHost1);
            Name = "UCHost";
            AutoScroll = true;
            elementHost1.Child = childControl;

            System.Drawing.Size size = new System.Drawing.Size(ToPixels(preferredSize.Width, 320), ToPixels(preferredSize.Height, 657));
            Size = size;
            if (blockResize)
            {
                MinimumSize = size;
                MaximumSize = size;
            }

            BackColor = UIHelper.GetBackGroundColor();
            ControlHeaderText = caption;
        }

        // a WPF control without a set size reports NaN: the host's default size stands then
        private static int ToPixels(double value, int fallback)
            => double.IsNaN(value) || double.IsInfinity(value) ? fallback : (int)value;
    }
}
