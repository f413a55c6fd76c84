using System;
using System.Linq;
using System.Windows.Forms;

using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Markup
{
    /// <summary>
    /// Tool pane "Toggle Path Configuration": lists the robot configurations that reach the target of the selected
    /// move instruction and sets the chosen one on its target.
    /// </summary>
    public class ucSetConfiguration : UCBase
    {
        private PpConfigurationSelectionTools _configurations = new PpConfigurationSelectionTools();
        private RsMoveInstruction _instruction;

        private Label m_SelectedInstruction;
        private ComboBox m_Configuration;
        private Button m_Apply;
        private Button m_Close;

        public ucSetConfiguration()
        {
            InitializeComponent();
            ControlHeaderText = ResManager.GetString("MENU_PATH_CONFIG_TOOL") + " (" + Station.ActiveStation?.ActiveTask?.DisplayName + ")";
            Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
            _ = UpdateConfigurations();
        }

        private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {
            _ = UpdateConfigurations();
        }

        private async System.Threading.Tasks.Task UpdateConfigurations()
        {
            _instruction = Selection.SelectedObjects.OfType<RsMoveInstruction>().LastOrDefault();
            m_SelectedInstruction.Text = _instruction?.DisplayName ?? ResManager.GetString("MENU_PATH_CONFIG_TOOL_HELP");
            m_Configuration.Items.Clear();
            m_Apply.Enabled = false;

            RsTask task = _instruction?.Parent?.Parent as RsTask;
            RsRobTarget target = _instruction?.GetToRobTarget();
            if (task == null || target == null)
                return;

            ConfigurationData[] configs = await task.Mechanism.GetAllConfigurationsAsync(_instruction, true);
            if (configs == null || configs.Length == 0)
                return;

            _configurations = new PpConfigurationSelectionTools(configs, target.ConfigurationData, target.ConfigurationData, _instruction.DisplayName, false);
            m_Configuration.Items.AddRange(_configurations.GetSolutionList().ToArray());
            m_Configuration.SelectedIndex = System.Math.Max(0, _configurations.IndexInitialConfig);
            m_Apply.Enabled = true;
        }

        private void m_Apply_Click(object sender, EventArgs e)
        {
            if (_instruction == null || m_Configuration.SelectedIndex < 0)
                return;
            ConfigurationData config = _configurations.ConfigurationDatas[m_Configuration.SelectedIndex].ConfigurationData;
            ArcHelperFunctions.WithUndo(ResManager.GetString("MENU_PATH_CONFIG_TOOL"), () => MoveToHelper.SetToPointConfiguration(_instruction, config, ConfigurationStatus.Valid));
            Helper.OutputLog(LogMessageSeverity.Information, _instruction.DisplayName + ": " + m_Configuration.Text);
        }

        private void m_Close_Click(object sender, EventArgs e)
        {
            UIManager.Instance.CloseRightTWControl();
        }

        public override void DeactivateControl()
        {
            Selection.SelectedObjects.ObjectAdded -= SelectedObjects_ObjectAdded;
            base.DeactivateControl();
        }

        private void InitializeComponent()
        {
            this.m_SelectedInstruction = new Label { Name = "m_SelectedInstruction", Location = new System.Drawing.Point(4, 4), Size = new System.Drawing.Size(292, 40) };
            this.m_Configuration = new ComboBox { Name = "m_Configuration", DropDownStyle = ComboBoxStyle.DropDownList, Location = new System.Drawing.Point(4, 50), Size = new System.Drawing.Size(292, 24) };
            this.m_Apply = new Button { Name = "m_Apply", Text = ResManager.GetString("APPLY"), Location = new System.Drawing.Point(140, 84), Size = new System.Drawing.Size(75, 23) };
            this.m_Close = new Button { Name = "m_Close", Text = ResManager.GetString("BTN_CLOSE"), Location = new System.Drawing.Point(221, 84), Size = new System.Drawing.Size(75, 23) };
            this.m_Apply.Click += new EventHandler(this.m_Apply_Click);
            this.m_Close.Click += new EventHandler(this.m_Close_Click);
            this.Controls.AddRange(new Control[] { m_SelectedInstruction, m_Configuration, m_Apply, m_Close });
            this.Name = "ucSetConfiguration";
            this.Size = new System.Drawing.Size(300, 114);
        }
    }
}
