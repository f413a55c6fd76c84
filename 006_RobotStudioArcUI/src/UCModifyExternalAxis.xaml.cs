using System.Windows.Controls;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Target pane's external axes view: sets the external axes of the selected targets through
    /// UCModifyExternalAxisViewModel, its DataContext.
    /// </summary>
    public partial class UCModifyExternalAxis : UserControl
    {
        public UCModifyExternalAxis()
        {
            InitializeComponent();
        }
    }
}
