using System.Windows;
using System.Windows.Controls;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Template_Manager
{
    /// <summary>
    /// The template editor: edits the selected process template's instructions (motion type, offset, orientation,
    /// approach/depart and arguments) through UCTemplateEditorVM and TemplateEditorModel, and saves it with Apply.
    /// </summary>
    public partial class MainTemplateEditor : UserControl
    {
        private readonly UCTemplateEditorVM _viewModel;

        public MainTemplateEditor()
        {
            InitializeComponent();
            _viewModel = new UCTemplateEditorVM();
            DataContext = _viewModel;
            m_Template.DataContext = TemplateEditorModel.Instance;
        }

        public double InitialFormWidth => Width;

        public double InitialFormHeight => Height;

        private void m_Instructions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_Instructions.SelectedItem is PpInstructionTemplate instruction)
                _viewModel.ChangeInstructionType.Execute(instruction.InstructionType);
        }

        private void MotionType_Checked(object sender, RoutedEventArgs e)
        {
            _viewModel.UpdateMotionTypeCommand.Execute(null);
        }

        private void m_ApproachDepart_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ApproachDepartCommand.Execute(null);
        }
    }
}
