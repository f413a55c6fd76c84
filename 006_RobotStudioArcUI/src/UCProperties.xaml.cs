using System.Linq;
using System.Windows.Controls;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Property-pane view of the selected instruction: its arguments, their values and whether they are used.
    /// </summary>
    public partial class UCProperties : UserControl
    {
        public UCProperties()
        {
            InitializeComponent();
            ShowSelectedInstruction();
            Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
        }

        private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {
            ShowSelectedInstruction();
        }

        private void ShowSelectedInstruction()
        {
            RsInstruction instruction = Selection.SelectedObjects.OfType<RsInstruction>().LastOrDefault();
            m_Instruction.Text = instruction?.DisplayName ?? string.Empty;
            m_Arguments.ItemsSource = instruction?.InstructionArguments.Cast<RsInstructionArgument>().ToList();
        }

        public void ClearUI()
        {
            Selection.SelectedObjects.ObjectAdded -= SelectedObjects_ObjectAdded;
            m_Arguments.ItemsSource = null;
            m_Instruction.Text = string.Empty;
        }

        public void DeactivateControl()
        {
            ClearUI();
        }
    }
}
