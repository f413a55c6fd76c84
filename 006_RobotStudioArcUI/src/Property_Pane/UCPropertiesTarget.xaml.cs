using System.Windows.Controls;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Property_Pane
{
    /// <summary>
    /// Property-pane view of the selected targets: edits their orientation through UCPropertiesTargetViewModel.
    /// </summary>
    public partial class UCPropertiesTarget : UserControl
    {
        public UCPropertiesTarget(UCPropertiesTargetViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
