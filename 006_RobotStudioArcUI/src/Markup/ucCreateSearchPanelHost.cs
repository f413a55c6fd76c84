using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;

using DRAVEVIOInternal.ElementCommands;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Markup
{
	/// <summary>
	/// Tool pane "Add Search Instruction": inserts a search instruction of the selected search template after the
	/// selected instruction, at the robot's present tool position, searching along the tool's Z axis
	/// (with PDispOff before the first search of the path and PDispSet after it).
	/// </summary>
	public class ucCreateSearchPanelHost : UCBase
	{
		#region Member Variables
		static ElementNameServices _elementNameServices = new ElementNameServices();
		RsTask _ActiveTask = null;
		List<PpSearchInstructionTemplate> _SearchTemplates = new List<PpSearchInstructionTemplate>();
		#endregion

		#region Controls
		private System.Windows.Forms.Label m_SelectedInstruction;
		private System.Windows.Forms.Label m_lbSearchTemplate;
		private System.Windows.Forms.ComboBox m_SearchTemplate;
		private System.Windows.Forms.Label m_lbSearchDistance;
		private System.Windows.Forms.TextBox m_SearchDistance;
		private System.Windows.Forms.Label m_lbPoseData;
		private System.Windows.Forms.ComboBox m_PoseData;
		private System.Windows.Forms.Button m_Create;
		private System.Windows.Forms.Button m_Close;
		#endregion

		public ucCreateSearchPanelHost()
		{
			InitializeComponent();

			Station station = Station.ActiveStation;
			if (station == null)
				throw new NullReferenceException("Station.ActiveStation is null");

			_ActiveTask = station.ActiveTask;
			ControlHeaderText = ResManager.GetString("TITLE_ADD_SEARCH_INSTRUCTION") + " (" + _ActiveTask.DisplayName + ")";

			bool tcpIsGasCupTool = _ActiveTask.ActiveTool.GetGeometryProperties().GasCupSearchActive;
			int defaultTypeIndex = -1;
			foreach (RsProcessDefinition processDefinition in _ActiveTask.ProcessDefinitions)
			{
				if (processDefinition.Name.Contains("Ext"))
					continue;
				foreach (RsProcessTemplate processTemplate in processDefinition.ProcessTemplates)
				{
					RsInstructionTemplate moveLInstruction = processTemplate.GetTemplate(MotionType.Linear);
					if (moveLInstruction == null || processTemplate.GetTemplate(MotionType.Joint) != null || processTemplate.GetTemplate(MotionType.Circular) != null)
						continue;
					foreach (bool addWireArgument in new[] { true, false })
					{
						PpSearchInstructionTemplate template = SearchHelper.GetSearchMoveInstruction(_ActiveTask, moveLInstruction, addWireArgument);
						if (template != null && template.ViaPointArgName.Length > 0 && !_SearchTemplates.Any(t => t.ToString() == template.ToString()))
						{
							if (addWireArgument != tcpIsGasCupTool && defaultTypeIndex == -1)
								defaultTypeIndex = _SearchTemplates.Count;
							_SearchTemplates.Add(template);
							m_SearchTemplate.Items.Add(template.ToString());
						}
					}
				}
			}
			if (m_SearchTemplate.Items.Count > 0)
			{
				m_SearchTemplate.SelectedIndex = defaultTypeIndex == -1 ? 0 : defaultTypeIndex;
				PpSearchInstructionTemplate selectedTemplate = _SearchTemplates[m_SearchTemplate.SelectedIndex];
				RsProcessTemplate procTemplate = _ActiveTask.GetRsProcessTemplate(selectedTemplate.DefinitionName, selectedTemplate.TemplateName);
				if (procTemplate != null)
					m_SearchDistance.Text = procTemplate.GetDefaultSearchLength(30).ToString(System.Globalization.CultureInfo.InvariantCulture);
			}

			m_PoseData.Items.AddRange(_ActiveTask.GetAllDataNamesByDataType("pose", true, true).Where(n => n != "peSearchResult").ToArray());
			if (m_PoseData.Items.Count > 0)
				m_PoseData.SelectedIndex = 0;

			UpdateSelectedInstruction();
			Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
		}

		#region RobotStudio Events
		private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
		{
			UpdateSelectedInstruction();
		}
		#endregion

		#region Update Infos
		private RsInstruction SelectedInstruction => Selection.SelectedObjects.OfType<RsInstruction>().LastOrDefault();

		private void UpdateSelectedInstruction()
		{
			m_SelectedInstruction.Text = SelectedInstruction?.DisplayName ?? string.Empty;
			m_Create.Enabled = SelectedInstruction != null && m_SearchTemplate.SelectedIndex >= 0;
		}
		#endregion

		#region  User Interface
		private void m_SearchTemplate_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateSelectedInstruction();
		}

		private void m_Create_Click(object sender, EventArgs e)
		{
			RsInstruction instructionBefore = SelectedInstruction;
			RsPathProcedure path = instructionBefore?.Parent as RsPathProcedure;
			if (path == null || m_SearchTemplate.SelectedIndex < 0)
				return;
			if (!double.TryParse(m_SearchDistance.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double searchDistance))
			{
				Helper.OutputLog(LogMessageSeverity.Error, ResManager.GetString("MSG_InvalidInput"));
				return;
			}

			PpSearchInstructionTemplate searchTemplate = _SearchTemplates[m_SearchTemplate.SelectedIndex];
			string poseData = m_PoseData.Text;
			string undoStepName = SearchHelper.GetDefaultSearchName(instructionBefore);
			ProcessPacToolGeometryProperties toolGeometryProperties = _ActiveTask.ActiveTool.GetGeometryProperties();
			toolGeometryProperties.GasCupSearchActive = searchTemplate.IsGasCupSearch;

			Matrix4 toolPosition = _ActiveTask.ActiveTool.Frame.GlobalMatrix;
			Vector3 searchStart = toolPosition.Translation.Add(toolPosition.MultiplyVector(new Vector3(0, 0, -searchDistance / 1000)));

			string prePdispValue = string.Empty;
			bool pDispOffInstructionAdded = false;
			RsMoveInstruction lastSearchInst = SearchHelper.GetLastSearchInstruction(instructionBefore);
			ArcHelperFunctions.WithUndo(undoStepName, () => _ActiveTask.ActiveTool.SetGeometryProperties(toolGeometryProperties));
			if (lastSearchInst == null)
			{
				pDispOffInstructionAdded = true;
				RsActionInstruction pDispOffInstruction = SearchHelper.CreatePDispOffInstruction(_ActiveTask);
				if (pDispOffInstruction != null)
				{
					RsInstruction before = instructionBefore;
					ArcHelperFunctions.WithUndoAppend(undoStepName, () => path.Instructions.Add(pDispOffInstruction, before));
					instructionBefore = pDispOffInstruction;
				}
			}
			else
			{
				ArcHelperFunctions.WithUndoAppend(undoStepName, () => lastSearchInst.SetInstructionArgument("Switch", "NotOff", true, ""));
				prePdispValue = lastSearchInst.InstructionArguments.TryGetInstructionArgument("Result", out RsInstructionArgument result) ? result.Value : poseData;
			}

			RsProcessTemplate procTemplate = _ActiveTask.GetRsProcessTemplate(searchTemplate.DefinitionName, searchTemplate.TemplateName);
			if (procTemplate != null)
				ArcHelperFunctions.WithUndoAppend(undoStepName, () => procTemplate.SetDefaultSearchLength(searchDistance));

			RsMoveInstruction searchInstr = null;
			ExternalAxisValues extAx = MoveToHelper.GetPresentExternalAxes(_ActiveTask);
			ArcHelperFunctions.WithUndoAppend(undoStepName, () => searchInstr = ArcHelperFunctions.AddSearchInstruction(path, toolPosition,
				toolPosition, searchStart, extAx, _ActiveTask.ActiveWorkObject, _ActiveTask.ActiveTool.Name,
				searchTemplate, instructionBefore, false, undoStepName, prePdispValue, toolGeometryProperties, _elementNameServices));
			if (searchInstr == null)
				return;

			RsActionInstruction pDispSetInstruction = SearchHelper.CreatePDispSetInstruction(_ActiveTask, poseData);
			if (pDispSetInstruction != null && (pDispOffInstructionAdded || SearchHelper.DeleteNextPDispSetInstruction(searchInstr, undoStepName)))
				ArcHelperFunctions.WithUndoAppend(undoStepName, () => path.Instructions.Add(pDispSetInstruction, searchInstr));

			ArcHelperFunctions.WithUndoAppend(undoStepName, () => ArcHelperFunctions.SetAsSelectedObject(searchInstr));
			ArcHelperFunctions.WithUndoAppend(undoStepName, () => ArcHelperFunctions.SetPathActive(path, out List<string> usedToolNames));
			Helper.OutputLog(LogMessageSeverity.Information, undoStepName + ": " + searchInstr.DisplayName);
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
			this.m_lbSearchTemplate = new System.Windows.Forms.Label();
			this.m_SearchTemplate = new System.Windows.Forms.ComboBox();
			this.m_lbSearchDistance = new System.Windows.Forms.Label();
			this.m_SearchDistance = new System.Windows.Forms.TextBox();
			this.m_lbPoseData = new System.Windows.Forms.Label();
			this.m_PoseData = new System.Windows.Forms.ComboBox();
			this.m_Create = new System.Windows.Forms.Button();
			this.m_Close = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_SelectedInstruction
			// 
			this.m_SelectedInstruction.Location = new System.Drawing.Point(4, 4);
			this.m_SelectedInstruction.Name = "m_SelectedInstruction";
			this.m_SelectedInstruction.Size = new System.Drawing.Size(292, 20);
			// 
			// m_lbSearchTemplate
			// 
			this.m_lbSearchTemplate.Location = new System.Drawing.Point(4, 30);
			this.m_lbSearchTemplate.Name = "m_lbSearchTemplate";
			this.m_lbSearchTemplate.Size = new System.Drawing.Size(292, 18);
			this.m_lbSearchTemplate.Text = ResManager.GetString("Templates");
			// 
			// m_SearchTemplate
			// 
			this.m_SearchTemplate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_SearchTemplate.Location = new System.Drawing.Point(4, 50);
			this.m_SearchTemplate.Name = "m_SearchTemplate";
			this.m_SearchTemplate.Size = new System.Drawing.Size(292, 24);
			this.m_SearchTemplate.SelectedIndexChanged += new System.EventHandler(this.m_SearchTemplate_SelectedIndexChanged);
			// 
			// m_lbSearchDistance
			// 
			this.m_lbSearchDistance.Location = new System.Drawing.Point(4, 80);
			this.m_lbSearchDistance.Name = "m_lbSearchDistance";
			this.m_lbSearchDistance.Size = new System.Drawing.Size(292, 18);
			this.m_lbSearchDistance.Text = ResManager.GetString("LENGTH") + " (mm)";
			// 
			// m_SearchDistance
			// 
			this.m_SearchDistance.Location = new System.Drawing.Point(4, 100);
			this.m_SearchDistance.Name = "m_SearchDistance";
			this.m_SearchDistance.Size = new System.Drawing.Size(292, 24);
			this.m_SearchDistance.Text = "30";
			// 
			// m_lbPoseData
			// 
			this.m_lbPoseData.Location = new System.Drawing.Point(4, 130);
			this.m_lbPoseData.Name = "m_lbPoseData";
			this.m_lbPoseData.Size = new System.Drawing.Size(292, 18);
			this.m_lbPoseData.Text = "pose";
			// 
			// m_PoseData
			// 
			this.m_PoseData.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_PoseData.Location = new System.Drawing.Point(4, 150);
			this.m_PoseData.Name = "m_PoseData";
			this.m_PoseData.Size = new System.Drawing.Size(292, 24);
			// 
			// m_Create
			// 
			this.m_Create.Location = new System.Drawing.Point(140, 184);
			this.m_Create.Name = "m_Create";
			this.m_Create.Size = new System.Drawing.Size(75, 23);
			this.m_Create.Text = ResManager.GetString("CREATE");
			this.m_Create.Click += new System.EventHandler(this.m_Create_Click);
			// 
			// m_Close
			// 
			this.m_Close.Location = new System.Drawing.Point(221, 184);
			this.m_Close.Name = "m_Close";
			this.m_Close.Size = new System.Drawing.Size(75, 23);
			this.m_Close.Text = ResManager.GetString("BTN_CLOSE");
			this.m_Close.Click += new System.EventHandler(this.m_Close_Click);
			// 
			// ucCreateSearchPanelHost
			// 
			this.Controls.Add(this.m_SelectedInstruction);
			this.Controls.Add(this.m_lbSearchTemplate);
			this.Controls.Add(this.m_SearchTemplate);
			this.Controls.Add(this.m_lbSearchDistance);
			this.Controls.Add(this.m_SearchDistance);
			this.Controls.Add(this.m_lbPoseData);
			this.Controls.Add(this.m_PoseData);
			this.Controls.Add(this.m_Create);
			this.Controls.Add(this.m_Close);
			this.Name = "ucCreateSearchPanelHost";
			this.Size = new System.Drawing.Size(300, 214);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
