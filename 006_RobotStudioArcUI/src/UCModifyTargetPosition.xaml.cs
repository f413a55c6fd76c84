using System.Windows.Controls;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Target pane's position view: moves the selected targets by position or offset through
    /// UCModifyTargetPositionViewModel, its DataContext.
    /// </summary>
    public partial class UCModifyTargetPosition : UserControl
    {
        public UCModifyTargetPosition()
        {
            InitializeComponent();
        }
    }
}
