using System.Windows.Controls;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Property-pane view of a workpiece: weld parameters, markup sequence, lengths and cycle time,
    /// through UCPropertiesWorkpieceViewModel.
    /// </summary>
    public partial class UCPropertiesWorkpiece : UserControl
    {
        public UCPropertiesWorkpiece(UCPropertiesWorkpieceViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
