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
        private static readonly ElementNameServices _elementNameServices = new ElementNameServices();
        private readonly RsTask _activeTask;
        private readonly List<PpSearchInstructionTemplate> _searchTemplates = new List<PpSearchInstructionTemplate>();

        private Label m_SelectedInstruction;
        private Label m_lbSearchTemplate;
        private ComboBox m_SearchTemplate;
        private Label m_lbSearchDistance;
        private TextBox m_SearchDistance;
        private Label m_lbPoseData;
        private ComboBox m_PoseData;
        private Button m_Create;
        private Button m_Close;

        public ucCreateSearchPanelHost()
        {
            InitializeComponent();

            Station station = Station.ActiveStation;
            if (station == null)
                throw new NullReferenceException("Station.ActiveStation is null");

            _activeTask = station.ActiveTask;
            ControlHeaderText = ResManager.GetString("TITLE_ADD_SEARCH_INSTRUCTION") + " (" + _activeTask.DisplayName + ")";

            foreach (RsProcessDefinition processDefinition in _activeTask.ProcessDefinitions)
            {
                foreach (RsProcessTemplate processTemplate in processDefinition.ProcessTemplates)
                {
                    RsInstructionTemplate moveLInstruction = processTemplate.GetTemplate(MotionType.Linear);
                    if (moveLInstruction == null)
                        continue;
                    foreach (bool addWireArgument in new[] { true, false })
                    {
                        PpSearchInstructionTemplate template = SearchHelper.GetSearchMoveInstruction(_activeTask, moveLInstruction, addWireArgument);
                        if (template != null && template.ViaPointArgName.Length > 0 && !_searchTemplates.Any(t => t.ToString() == template.ToString()))
                        {
                            _searchTemplates.Add(template);
                            m_SearchTemplate.Items.Add(template.ToString());
                        }
                    }
                }
            }
            if (m_SearchTemplate.Items.Count > 0)
                m_SearchTemplate.SelectedIndex = 0;

            m_PoseData.Items.AddRange(_activeTask.GetAllDataNamesByDataType("pose", true, true).Where(n => n != "peSearchResult").ToArray());
            if (m_PoseData.Items.Count > 0)
                m_PoseData.SelectedIndex = 0;

            UpdateSelectedInstruction();
            Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
        }

        private RsInstruction SelectedInstruction => Selection.SelectedObjects.OfType<RsInstruction>().LastOrDefault();

        private void UpdateSelectedInstruction()
        {
            m_SelectedInstruction.Text = SelectedInstruction?.DisplayName ?? string.Empty;
            m_Create.Enabled = SelectedInstruction != null && m_SearchTemplate.SelectedIndex >= 0;
        }

        private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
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

            PpSearchInstructionTemplate searchTemplate = _searchTemplates[m_SearchTemplate.SelectedIndex];
            string poseData = m_PoseData.Text;
            string undoStepName = SearchHelper.GetDefaultSearchName(instructionBefore);
            ProcessPacToolGeometryProperties toolGeometryProperties = _activeTask.ActiveTool.GetGeometryProperties();
            toolGeometryProperties.GasCupSearchActive = searchTemplate.IsGasCupSearch;

            Matrix4 toolPosition = _activeTask.ActiveTool.Frame.GlobalMatrix;
            Vector3 searchStart = toolPosition.Translation.Add(toolPosition.MultiplyVector(new Vector3(0, 0, -searchDistance / 1000)));

            string prePdispValue = string.Empty;
            bool pDispOffInstructionAdded = false;
            RsMoveInstruction lastSearchInst = SearchHelper.GetLastSearchInstruction(instructionBefore);
            ArcHelperFunctions.WithUndo(undoStepName, () => _activeTask.ActiveTool.SetGeometryProperties(toolGeometryProperties));
            if (lastSearchInst == null)
            {
                pDispOffInstructionAdded = true;
                RsActionInstruction pDispOffInstruction = SearchHelper.CreatePDispOffInstruction(_activeTask);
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

            RsProcessTemplate procTemplate = _activeTask.GetRsProcessTemplate(searchTemplate.DefinitionName, searchTemplate.TemplateName);
            if (procTemplate != null)
                ArcHelperFunctions.WithUndoAppend(undoStepName, () => procTemplate.SetDefaultSearchLength(searchDistance));

            RsMoveInstruction searchInstr = null;
            ExternalAxisValues extAx = MoveToHelper.GetPresentExternalAxes(_activeTask);
            ArcHelperFunctions.WithUndoAppend(undoStepName, () => searchInstr = ArcHelperFunctions.AddSearchInstruction(path, toolPosition,
                toolPosition, searchStart, extAx, _activeTask.ActiveWorkObject, _activeTask.ActiveTool.Name,
                searchTemplate, instructionBefore, false, undoStepName, prePdispValue, toolGeometryProperties, _elementNameServices));
            if (searchInstr == null)
                return;

            RsActionInstruction pDispSetInstruction = SearchHelper.CreatePDispSetInstruction(_activeTask, poseData);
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

        private void InitializeComponent()
        {
            this.m_SelectedInstruction = new Label { Name = "m_SelectedInstruction", Location = new System.Drawing.Point(4, 4), Size = new System.Drawing.Size(292, 20) };
            this.m_lbSearchTemplate = new Label { Name = "m_lbSearchTemplate", Text = ResManager.GetString("Templates"), Location = new System.Drawing.Point(4, 30), Size = new System.Drawing.Size(292, 18) };
            this.m_SearchTemplate = new ComboBox { Name = "m_SearchTemplate", DropDownStyle = ComboBoxStyle.DropDownList, Location = new System.Drawing.Point(4, 50), Size = new System.Drawing.Size(292, 24) };
            this.m_lbSearchDistance = new Label { Name = "m_lbSearchDistance", Text = ResManager.GetString("LENGTH") + " (mm)", Location = new System.Drawing.Point(4, 80), Size = new System.Drawing.Size(292, 18) };
            this.m_SearchDistance = new TextBox { Name = "m_SearchDistance", Text = "30", Location = new System.Drawing.Point(4, 100), Size = new System.Drawing.Size(292, 24) };
            this.m_lbPoseData = new Label { Name = "m_lbPoseData", Text = "pose", Location = new System.Drawing.Point(4, 130), Size = new System.Drawing.Size(292, 18) };
            this.m_PoseData = new ComboBox { Name = "m_PoseData", DropDownStyle = ComboBoxStyle.DropDownList, Location = new System.Drawing.Point(4, 150), Size = new System.Drawing.Size(292, 24) };
            this.m_Create = new Button { Name = "m_Create", Text = ResManager.GetString("CREATE"), Location = new System.Drawing.Point(140, 184), Size = new System.Drawing.Size(75, 23) };
            this.m_Close = new Button { Name = "m_Close", Text = ResManager.GetString("BTN_CLOSE"), Location = new System.Drawing.Point(221, 184), Size = new System.Drawing.Size(75, 23) };
            this.m_SearchTemplate.SelectedIndexChanged += (s, e) => UpdateSelectedInstruction();
            this.m_Create.Click += new EventHandler(this.m_Create_Click);
            this.m_Close.Click += new EventHandler(this.m_Close_Click);
            this.Controls.AddRange(new Control[] { m_SelectedInstruction, m_lbSearchTemplate, m_SearchTemplate, m_lbSearchDistance, m_SearchDistance, m_lbPoseData, m_PoseData, m_Create, m_Close });
            this.Name = "ucCreateSearchPanelHost";
            this.Size = new System.Drawing.Size(300, 214);
        }
    }
}
