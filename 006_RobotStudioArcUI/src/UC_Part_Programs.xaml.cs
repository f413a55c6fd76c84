/*
 * Code-behind for a WPF control that shows part programs, plus a small item type that pairs an
 * index with display text for combo boxes. The constructor makes the given view model the
 * DataContext. The two selection handlers pass no argument to the view model's commands. Those
 * handlers cast DataContext back to UCPartProgramsViewModel, so it must stay that type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Manage_Programs;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudio.UI;



namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Holds an Index next to the text shown, so code can read a numeric value from a selected
    /// item.
    /// </summary>
    class PbComboBoxItem
    {
        public int Index { get; set; }
        private String Text = "";
        public PbComboBoxItem(int Index, String Text)
        {
            this.Index = Index;
            this.Text = Text;
        }

        /// <summary>
        /// WPF item controls show ToString() when no template or DisplayMemberPath is set, so this
        /// makes the control show Text.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }

    }

    /// <summary>
    /// Interaction logic for UCPartPrograms.xaml
    /// </summary>
    public partial class UCPartPrograms : UserControl
    {
        public UCPartPrograms(UCPartProgramsViewModel vm)
        {
            InitializeComponent();
            this.DataContext = vm;
        }

        private void UCPartPrograms_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Background = (Brush)UIHelper.GetRSBackGroundColor();
        }

        /// <summary>
        /// Executes the command with a null parameter, so the selected item is not passed along.
        /// The cast throws if DataContext has been replaced by another type.
        /// </summary>
        private void cbTypeSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((UCPartProgramsViewModel)this.DataContext).RegionChangedCmd.Execute(null);
        }

        private void cbPartComponent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((UCPartProgramsViewModel)this.DataContext).WorkPieceChanged.Execute(null);
        }
    }
}
