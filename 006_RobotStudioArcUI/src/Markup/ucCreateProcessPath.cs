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
	/// Tool pane "Add Process Path": creates the process instructions along the seams (wires) of a markup part
	/// with the selected process template, after the selected instruction or at the end of the active path.
	/// </summary>
	public class ucCreateProcessPath : UCBase
	{
		#region Member Variables
		static ElementNameServices _elementNameServices = new ElementNameServices();
		SelectionType _selectionType;
		RsTask _ActiveTask = null;
		List<Part> _SeamParts = new List<Part>();
		#endregion

		#region Controls
		private System.Windows.Forms.Label m_SelectedInstruction;
		private System.Windows.Forms.Label m_lbProcess;
		private System.Windows.Forms.ComboBox m_ProcessList;
		private System.Windows.Forms.Label m_lbSeam;
		private System.Windows.Forms.ComboBox m_SeamPart;
		private System.Windows.Forms.CheckBox m_ReversePath;
		private System.Windows.Forms.Button m_Create;
		private System.Windows.Forms.Button m_Close;
		#endregion

		public ucCreateProcessPath(SelectionType type)
		{
			InitializeComponent();

			Station station = Station.ActiveStation;
			if (station == null)
				throw new NullReferenceException("Station.ActiveStation is null");

			_selectionType = type;
			_ActiveTask = station.ActiveTask;
			ControlHeaderText = ResManager.GetString("MENU_ADD_PROCESS_PATH") + " (" + _ActiveTask.DisplayName + ")";

			PpPathProcessCollection processes = ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(station, AppSettings.GetPathProcessListDocName(_ActiveTask));
			if (processes != null)
				m_ProcessList.Items.AddRange(processes.GetAllNamesAsList(true).ToArray());
			if (m_ProcessList.Items.Count > 0)
				m_ProcessList.SelectedIndex = 0;

			foreach (Part part in station.FindGraphicComponentsByType(typeof(Part)).OfType<Part>())
			{
				if (part.GetWireList().Count > 0)
				{
					_SeamParts.Add(part);
					m_SeamPart.Items.Add(part.Name);
				}
			}

			SelectPart(Selection.SelectedObjects.OfType<Part>().LastOrDefault());
			UpdateSelectedInstruction();
			Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
		}

		#region RobotStudio Events
		private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
		{
			if (e.SelectionObject is Part part)
				SelectPart(part);
			UpdateSelectedInstruction();
		}
		#endregion

		#region Update Infos
		/// <summary>
		/// The instruction the process path is inserted after: the selected one, or the last one of the selected path.
		/// </summary>
		private RsInstruction GetInstructionBefore()
		{
			if (_selectionType == SelectionType.PathProcedure)
			{
				RsPathProcedure path = Selection.SelectedObjects.OfType<RsPathProcedure>().LastOrDefault() ?? _ActiveTask.ActivePathProcedure;
				return path != null && path.Instructions.Count > 0 ? path.Instructions[path.Instructions.Count - 1] : null;
			}
			return Selection.SelectedObjects.OfType<RsInstruction>().LastOrDefault();
		}

		private void UpdateSelectedInstruction()
		{
			RsInstruction before = GetInstructionBefore();
			m_SelectedInstruction.Text = before != null ? before.DisplayName : _ActiveTask.ActivePathProcedure?.Name ?? string.Empty;
		}

		private void SelectPart(Part part)
		{
			int index = _SeamParts.IndexOf(part);
			if (index >= 0)
				m_SeamPart.SelectedIndex = index;
			else if (m_SeamPart.SelectedIndex < 0 && m_SeamPart.Items.Count > 0)
				m_SeamPart.SelectedIndex = 0;
		}
		#endregion

		#region  User Interface
		private void m_Create_Click(object sender, EventArgs e)
		{
			PpPathProcessTemplate template = ArcHelperFunctions.GetPathProcessTemplate(_ActiveTask, m_ProcessList.Text);
			Part part = m_SeamPart.SelectedIndex >= 0 ? _SeamParts[m_SeamPart.SelectedIndex] : null;
			if (template == null || part == null)
			{
				Helper.OutputLog(LogMessageSeverity.Warning, ControlHeaderText + ": select a process template and a markup");
				return;
			}

			string undoName = ResManager.GetString("CREATE_PROCESS_PATH") + " " + part.Name;
			RsInstruction before = GetInstructionBefore();
			RsMoveInstruction last = null;
			int firstIndex = before != null ? before.GetPathInstructionIndex() + 1 : (_ActiveTask.ActivePathProcedure?.Instructions.Count ?? 0);
			ArcHelperFunctions.WithUndo(undoName, () =>
			{
				if (before == null && _ActiveTask.ActivePathProcedure == null)
				{
					RsPathProcedure path = ArcHelperFunctions.CreateProcessPath(_ActiveTask, _ActiveTask.GetValidRapidName("Path_", string.Empty, 1), false, _ActiveTask.ActiveWorkObject.UserFrameMechanicalUnit ?? string.Empty);
					ArcHelperFunctions.SetPathActive(path, out List<string> usedToolNames);
				}

				Wire wire = part.GetWireList()[0];
				double processSide = part.GetBasePlateSearchSide() == 0 ? 1.0 : part.GetBasePlateSearchSide();
				if (m_ReversePath.Checked)
					processSide *= -1;
				Vector3 start = part.Transform.GlobalMatrix.MultiplyPoint(wire.StartVertex.Position);
				PpProcessPathSectionList sections = new PpProcessPathSectionList();
				sections.InitProcessPathSections(wire, start, processSide, m_ReversePath.Checked, template.Parameters.CordaFault, template.Parameters.MinDistance);
				sections.GenerateProcessPoints(_ActiveTask.Mechanism, template.Parameters.MaxAngleBetweenLinearSegments, template.Parameters.DistanceToCornerForInsertedPoints,
					template.Parameters.SetAll_RCS_Z_Normal | template.Parameters.SetAll_RCS_Z_To_Center, template.Parameters.SetAll_RCS_Z_To_Center, Helper.GetExcludedPartList(Station.ActiveStation));

				ToolPosition viaPosition = template.GetDefinition(PpInstructionType.ProcVia, false).ToolPosition;
				Vector3 orientXYS = new Vector3(viaPosition.Orientation.x * -processSide, viaPosition.Orientation.y, viaPosition.Orientation.z);
				Vector3 toolX = new Vector3(_ActiveTask.ActiveTool.Frame.GlobalMatrix.x);

				last = ArcHelperFunctions.CreateProcessPathsAfter(before, sections, template, viaPosition.Offset, orientXYS, toolX,
					template.Parameters.Tool_X_FixedInWorld, _elementNameServices);
				sections.ClearTemporaryGraphics();
			});

			if (last != null)
			{
				RsMoveInstruction firstAdded = (RsMoveInstruction)last.GetInternalParentOfType<RsPathProcedure>().Instructions[firstIndex];
				ConfigurationData referenceConfig = _ActiveTask.Mechanism.GetConfiguration();
				ArcHelperFunctions.WithUndoAppend(undoName, () => MoveToHelper.SetToPointConfiguration(firstAdded, referenceConfig, ConfigurationStatus.Executed));
				ArcHelperFunctions.SetAsSelectedObject(last);
				Helper.OutputLog(LogMessageSeverity.Information, undoName);
			}
			else
			{
				Helper.OutputLog(LogMessageSeverity.Warning, undoName + ": no instruction created");
			}
			UpdateSelectedInstruction();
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
			this.m_lbProcess = new System.Windows.Forms.Label();
			this.m_ProcessList = new System.Windows.Forms.ComboBox();
			this.m_lbSeam = new System.Windows.Forms.Label();
			this.m_SeamPart = new System.Windows.Forms.ComboBox();
			this.m_ReversePath = new System.Windows.Forms.CheckBox();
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
			// m_lbProcess
			// 
			this.m_lbProcess.Location = new System.Drawing.Point(4, 30);
			this.m_lbProcess.Name = "m_lbProcess";
			this.m_lbProcess.Size = new System.Drawing.Size(292, 18);
			this.m_lbProcess.Text = ResManager.GetString("Templates");
			// 
			// m_ProcessList
			// 
			this.m_ProcessList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_ProcessList.Location = new System.Drawing.Point(4, 50);
			this.m_ProcessList.Name = "m_ProcessList";
			this.m_ProcessList.Size = new System.Drawing.Size(292, 24);
			// 
			// m_lbSeam
			// 
			this.m_lbSeam.Location = new System.Drawing.Point(4, 80);
			this.m_lbSeam.Name = "m_lbSeam";
			this.m_lbSeam.Size = new System.Drawing.Size(292, 18);
			this.m_lbSeam.Text = ResManager.GetString("WELD_MARKUP");
			// 
			// m_SeamPart
			// 
			this.m_SeamPart.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_SeamPart.Location = new System.Drawing.Point(4, 100);
			this.m_SeamPart.Name = "m_SeamPart";
			this.m_SeamPart.Size = new System.Drawing.Size(292, 24);
			// 
			// m_ReversePath
			// 
			this.m_ReversePath.Location = new System.Drawing.Point(4, 130);
			this.m_ReversePath.Name = "m_ReversePath";
			this.m_ReversePath.Size = new System.Drawing.Size(292, 22);
			this.m_ReversePath.Text = ResManager.GetString("REVERSE");
			// 
			// m_Create
			// 
			this.m_Create.Location = new System.Drawing.Point(140, 162);
			this.m_Create.Name = "m_Create";
			this.m_Create.Size = new System.Drawing.Size(75, 23);
			this.m_Create.Text = ResManager.GetString("CREATE");
			this.m_Create.Click += new System.EventHandler(this.m_Create_Click);
			// 
			// m_Close
			// 
			this.m_Close.Location = new System.Drawing.Point(221, 162);
			this.m_Close.Name = "m_Close";
			this.m_Close.Size = new System.Drawing.Size(75, 23);
			this.m_Close.Text = ResManager.GetString("BTN_CLOSE");
			this.m_Close.Click += new System.EventHandler(this.m_Close_Click);
			// 
			// ucCreateProcessPath
			// 
			this.Controls.Add(this.m_SelectedInstruction);
			this.Controls.Add(this.m_lbProcess);
			this.Controls.Add(this.m_ProcessList);
			this.Controls.Add(this.m_lbSeam);
			this.Controls.Add(this.m_SeamPart);
			this.Controls.Add(this.m_ReversePath);
			this.Controls.Add(this.m_Create);
			this.Controls.Add(this.m_Close);
			this.Name = "ucCreateProcessPath";
			this.Size = new System.Drawing.Size(300, 192);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
