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
		#region Member Variables
		PpConfigurationSelectionTools _ConfigurationDatas = new PpConfigurationSelectionTools();
		RsMoveInstruction _SelectedInstruction = null;
		int _UpdateVersion = 0;
		#endregion

		#region Controls
		private System.Windows.Forms.Label m_SelectedInstruction;
		private System.Windows.Forms.ComboBox m_Configuration;
		private System.Windows.Forms.Button m_Apply;
		private System.Windows.Forms.Button m_Close;
		#endregion

		public ucSetConfiguration()
		{
			InitializeComponent();
			ControlHeaderText = ResManager.GetString("MENU_PATH_CONFIG_TOOL") + " (" + Station.ActiveStation?.ActiveTask?.DisplayName + ")";
			Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
			_ = UpdateConfigurations();
		}

		#region RobotStudio Events
		private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
		{
			_ = UpdateConfigurations();
		}
		#endregion

		#region Update Infos
		private async System.Threading.Tasks.Task UpdateConfigurations()
		{
			int version = ++_UpdateVersion;
			_SelectedInstruction = Selection.SelectedObjects.OfType<RsMoveInstruction>().LastOrDefault();
			m_SelectedInstruction.Text = _SelectedInstruction?.DisplayName ?? ResManager.GetString("MENU_PATH_CONFIG_TOOL_HELP");
			m_Configuration.Items.Clear();
			m_Apply.Enabled = false;

			RsTask task = _SelectedInstruction?.Parent?.Parent as RsTask;
			RsRobTarget target = _SelectedInstruction?.GetToRobTarget();
			if (task == null || target == null)
				return;

			ConfigurationData[] configs = await task.Mechanism.GetAllConfigurationsAsync(_SelectedInstruction, true);
			if (version != _UpdateVersion || configs == null || configs.Length == 0)
				return;

			_ConfigurationDatas = new PpConfigurationSelectionTools(configs, target.ConfigurationData, target.ConfigurationData, _SelectedInstruction.DisplayName, false);
			m_Configuration.Items.AddRange(_ConfigurationDatas.GetSolutionList().ToArray());
			m_Configuration.SelectedIndex = System.Math.Max(0, _ConfigurationDatas.IndexInitialConfig);
			m_Apply.Enabled = true;
		}
		#endregion

		#region  User Interface
		private void m_Apply_Click(object sender, EventArgs e)
		{
			if (_SelectedInstruction == null || m_Configuration.SelectedIndex < 0)
				return;
			ConfigurationData config = _ConfigurationDatas.ConfigurationDatas[m_Configuration.SelectedIndex].ConfigurationData;
			ArcHelperFunctions.WithUndo(ResManager.GetString("MENU_PATH_CONFIG_TOOL"), () => MoveToHelper.SetToPointConfiguration(_SelectedInstruction, config, ConfigurationStatus.Valid));
			Helper.OutputLog(LogMessageSeverity.Information, _SelectedInstruction.DisplayName + ": " + m_Configuration.Text);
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
		#endregion

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.m_SelectedInstruction = new System.Windows.Forms.Label();
			this.m_Configuration = new System.Windows.Forms.ComboBox();
			this.m_Apply = new System.Windows.Forms.Button();
			this.m_Close = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_SelectedInstruction
			// 
			this.m_SelectedInstruction.Location = new System.Drawing.Point(4, 4);
			this.m_SelectedInstruction.Name = "m_SelectedInstruction";
			this.m_SelectedInstruction.Size = new System.Drawing.Size(292, 40);
			// 
			// m_Configuration
			// 
			this.m_Configuration.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_Configuration.Location = new System.Drawing.Point(4, 50);
			this.m_Configuration.Name = "m_Configuration";
			this.m_Configuration.Size = new System.Drawing.Size(292, 24);
			// 
			// m_Apply
			// 
			this.m_Apply.Location = new System.Drawing.Point(140, 84);
			this.m_Apply.Name = "m_Apply";
			this.m_Apply.Size = new System.Drawing.Size(75, 23);
			this.m_Apply.Text = ResManager.GetString("APPLY");
			this.m_Apply.Click += new System.EventHandler(this.m_Apply_Click);
			// 
			// m_Close
			// 
			this.m_Close.Location = new System.Drawing.Point(221, 84);
			this.m_Close.Name = "m_Close";
			this.m_Close.Size = new System.Drawing.Size(75, 23);
			this.m_Close.Text = ResManager.GetString("BTN_CLOSE");
			this.m_Close.Click += new System.EventHandler(this.m_Close_Click);
			// 
			// ucSetConfiguration
			// 
			this.Controls.Add(this.m_SelectedInstruction);
			this.Controls.Add(this.m_Configuration);
			this.Controls.Add(this.m_Apply);
			this.Controls.Add(this.m_Close);
			this.Name = "ucSetConfiguration";
			this.Size = new System.Drawing.Size(300, 114);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
