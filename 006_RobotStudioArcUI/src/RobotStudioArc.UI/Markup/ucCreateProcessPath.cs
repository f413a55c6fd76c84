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
        private static readonly ElementNameServices _elementNameServices = new ElementNameServices();
        private readonly SelectionType _selectionType;
        private readonly RsTask _activeTask;
        private readonly List<Part> _seamParts = new List<Part>();

        private Label m_SelectedInstruction;
        private Label m_lbProcess;
        private ComboBox m_ProcessList;
        private Label m_lbSeam;
        private ComboBox m_SeamPart;
        private CheckBox m_ReversePath;
        private Button m_Create;
        private Button m_Close;

        public ucCreateProcessPath(SelectionType type)
        {
            InitializeComponent();

            Station station = Station.ActiveStation;
            if (station == null)
                throw new NullReferenceException("Station.ActiveStation is null");

            _selectionType = type;
            _activeTask = station.ActiveTask;
            ControlHeaderText = ResManager.GetString("MENU_ADD_PROCESS_PATH") + " (" + _activeTask.DisplayName + ")";

            PpPathProcessCollection processes = ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(station, AppSettings.GetPathProcessListDocName(_activeTask));
            if (processes != null)
                m_ProcessList.Items.AddRange(processes.GetAllNamesAsList(true).ToArray());
            if (m_ProcessList.Items.Count > 0)
                m_ProcessList.SelectedIndex = 0;

            foreach (Part part in station.FindGraphicComponentsByType(typeof(Part)).OfType<Part>())
            {
                if (part.GetWireList().Count > 0)
                {
                    _seamParts.Add(part);
                    m_SeamPart.Items.Add(part.Name);
                }
            }

            SelectPart(Selection.SelectedObjects.OfType<Part>().LastOrDefault());
            UpdateSelectedInstruction();
            Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
        }

        /// <summary>
        /// The instruction the process path is inserted after: the selected one, or the last one of the selected path.
        /// </summary>
        private RsInstruction GetInstructionBefore()
        {
            if (_selectionType == SelectionType.PathProcedure)
            {
                RsPathProcedure path = Selection.SelectedObjects.OfType<RsPathProcedure>().LastOrDefault() ?? _activeTask.ActivePathProcedure;
                return path != null && path.Instructions.Count > 0 ? path.Instructions[path.Instructions.Count - 1] : null;
            }
            return Selection.SelectedObjects.OfType<RsInstruction>().LastOrDefault();
        }

        private void UpdateSelectedInstruction()
        {
            RsInstruction before = GetInstructionBefore();
            m_SelectedInstruction.Text = before != null ? before.DisplayName : _activeTask.ActivePathProcedure?.Name ?? string.Empty;
        }

        private void SelectPart(Part part)
        {
            int index = _seamParts.IndexOf(part);
            if (index >= 0)
                m_SeamPart.SelectedIndex = index;
            else if (m_SeamPart.SelectedIndex < 0 && m_SeamPart.Items.Count > 0)
                m_SeamPart.SelectedIndex = 0;
        }

        private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {
            if (e.SelectionObject is Part part)
                SelectPart(part);
            UpdateSelectedInstruction();
        }

        private void m_Create_Click(object sender, EventArgs e)
        {
            PpPathProcessTemplate template = ArcHelperFunctions.GetPathProcessTemplate(_activeTask, m_ProcessList.Text);
            Part part = m_SeamPart.SelectedIndex >= 0 ? _seamParts[m_SeamPart.SelectedIndex] : null;
            if (template == null || part == null)
            {
                Helper.OutputLog(LogMessageSeverity.Warning, ControlHeaderText + ": select a process template and a markup");
                return;
            }

            string undoName = ResManager.GetString("CREATE_PROCESS_PATH") + " " + part.Name;
            RsInstruction before = GetInstructionBefore();
            RsMoveInstruction last = null;
            ArcHelperFunctions.WithUndo(undoName, () =>
            {
                if (before == null && _activeTask.ActivePathProcedure == null)
                {
                    RsPathProcedure path = ArcHelperFunctions.CreateProcessPath(_activeTask, _activeTask.GetValidRapidName("Path_", string.Empty, 1), false, _activeTask.ActiveWorkObject.UserFrameMechanicalUnit ?? string.Empty);
                    ArcHelperFunctions.SetPathActive(path, out List<string> usedToolNames);
                }

                Wire wire = part.GetWireList()[0];
                double processSide = part.GetBasePlateSearchSide() == 0 ? 1.0 : part.GetBasePlateSearchSide();
                Vector3 start = part.Transform.GlobalMatrix.MultiplyPoint(wire.StartVertex.Position);
                PpProcessPathSectionList sections = new PpProcessPathSectionList();
                sections.InitProcessPathSections(wire, start, processSide, m_ReversePath.Checked, template.Parameters.CordaFault, template.Parameters.MinDistance);
                sections.GenerateProcessPoints(_activeTask.Mechanism, template.Parameters.MaxAngleBetweenLinearSegments, template.Parameters.DistanceToCornerForInsertedPoints,
                    false, false, Helper.GetExcludedPartList(Station.ActiveStation));

                ToolPosition startPosition = template.GetDefinition(PpInstructionType.ProcStart, false).ToolPosition;
                ToolPosition viaPosition = template.GetDefinition(PpInstructionType.ProcVia, false).ToolPosition;
                Vector3 orientXYS = new Vector3(viaPosition.Orientation.x * -processSide, viaPosition.Orientation.y, viaPosition.Orientation.z);
                Vector3 toolX = new Vector3(_activeTask.ActiveTool.Frame.GlobalMatrix.x);

                last = ArcHelperFunctions.CreateProcessPathsAfter(before, sections, template, startPosition.Offset, orientXYS, toolX,
                    template.Parameters.Tool_X_FixedInWorld, _elementNameServices);
                sections.ClearTemporaryGraphics();
            });

            if (last != null)
            {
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

        private void InitializeComponent()
        {
            this.m_SelectedInstruction = new Label { Name = "m_SelectedInstruction", Location = new System.Drawing.Point(4, 4), Size = new System.Drawing.Size(292, 20) };
            this.m_lbProcess = new Label { Name = "m_lbProcess", Text = ResManager.GetString("Templates"), Location = new System.Drawing.Point(4, 30), Size = new System.Drawing.Size(292, 18) };
            this.m_ProcessList = new ComboBox { Name = "m_ProcessList", DropDownStyle = ComboBoxStyle.DropDownList, Location = new System.Drawing.Point(4, 50), Size = new System.Drawing.Size(292, 24) };
            this.m_lbSeam = new Label { Name = "m_lbSeam", Text = ResManager.GetString("WELD_MARKUP"), Location = new System.Drawing.Point(4, 80), Size = new System.Drawing.Size(292, 18) };
            this.m_SeamPart = new ComboBox { Name = "m_SeamPart", DropDownStyle = ComboBoxStyle.DropDownList, Location = new System.Drawing.Point(4, 100), Size = new System.Drawing.Size(292, 24) };
            this.m_ReversePath = new CheckBox { Name = "m_ReversePath", Text = ResManager.GetString("REVERSE"), Location = new System.Drawing.Point(4, 130), Size = new System.Drawing.Size(292, 22) };
            this.m_Create = new Button { Name = "m_Create", Text = ResManager.GetString("CREATE"), Location = new System.Drawing.Point(140, 162), Size = new System.Drawing.Size(75, 23) };
            this.m_Close = new Button { Name = "m_Close", Text = ResManager.GetString("BTN_CLOSE"), Location = new System.Drawing.Point(221, 162), Size = new System.Drawing.Size(75, 23) };
            this.m_Create.Click += new EventHandler(this.m_Create_Click);
            this.m_Close.Click += new EventHandler(this.m_Close_Click);
            this.Controls.AddRange(new Control[] { m_SelectedInstruction, m_lbProcess, m_ProcessList, m_lbSeam, m_SeamPart, m_ReversePath, m_Create, m_Close });
            this.Name = "ucCreateProcessPath";
            this.Size = new System.Drawing.Size(300, 192);
        }
    }
}
