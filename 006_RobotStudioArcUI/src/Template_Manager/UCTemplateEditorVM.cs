/*
 * Backs an editor for a process path template picked from the current selection, keeping all
 * editor state on the shared TemplateEditorModel.Instance so the view and every method read and
 * write one object. On construction it loads the task's process list document, finds the template
 * named by the first selected object, and fills the instruction list, motion type flags, offset,
 * orientation and header. GenerateInstArgumentData then rebuilds the editable argument rows each
 * time the view switches instruction type. On save, ModifyTemplate reloads the document and pushes
 * the edited rows, offsets and approach/depart settings into both the reloaded template and the
 * in-memory one. It then writes the document back.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Template_Manager
{
    #region Namespace References

    using DRAVEVIO.Robotics.ProcessPac;
    using DRAVEVIO.Robotics.RobotStudio.Stations;
    using DRAVEVIO.Robotics.RobotStudioArc.Common;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using DRAVEVIO.Robotics.PowerPacComponents.TreeView;

    #endregion

    /// <summary>
    /// View model for the template editor panel; it owns no data of its own beyond the captured
    /// task, the header text and the orientation flag.
    /// </summary>
    public class UCTemplateEditorVM : ViewBase
    {
        #region Fields
        /// <summary>
        /// Captured once at construction and used for Definition objects, data lookups and the save
        /// file name, while other paths read ActiveStation.ActiveTask again at call time.
        /// </summary>
        private RsTask _task;
        private string _approachDepartHeader = string.Empty;
        private bool _isOrientationVisible;
        private ICommand _changeInstructionType;
        private ICommand _approachDepartCommand;
        private ICommand _closeCommand;
        private ICommand _modifyTemplate;
        private ICommand _updateMotionTypeCommand;
        #endregion

        #region Constructor
        /// <summary>
        /// Needs an active station with an active task; the task is read before InitializeData
        /// runs.
        /// </summary>
        public UCTemplateEditorVM()
        {
            _task = RobotStudio.Stations.Station.ActiveStation.ActiveTask;
            InitializeData();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set only by UpdateHeader, to "Approach", "Depart" or empty for any other or no selected
        /// instruction.
        /// </summary>
        public string ApproachDepartHeader
        {
            get => _approachDepartHeader;
            set
            {
                _approachDepartHeader = value;
                NotifyPropertyChanged("ApproachDepartHeader");
            }
        }
        /// <summary>
        /// Set by OrientationVisible: false for Approach and Depart instructions, true for the
        /// other types.
        /// </summary>
        public bool IsOrientationVisible
        {
            get
            {
                return _isOrientationVisible;
            }
            set
            {
                _isOrientationVisible = value;
                NotifyPropertyChanged("IsOrientationVisible");
            }
        }
        /// <summary>
        /// Commands are built lazily on first get and cached. The parameter goes straight to
        /// GenerateInstArgumentData, which compares it with PpInstructionType values via Equals, so
        /// the view must pass the enum value itself; a string such as "Approach" would match none
        /// and the selection would stay as it is.
        /// </summary>
        public ICommand ChangeInstructionType => _changeInstructionType ??
                        (_changeInstructionType = new RelayCommand(param => GenerateInstArgumentData(param)));
        public ICommand UpdateMotionTypeCommand => _updateMotionTypeCommand ??
                        (_updateMotionTypeCommand = new RelayCommand(param => UpdateMotionType()));
        public ICommand ApproachDepartCommand => _approachDepartCommand ??
                        (_approachDepartCommand = new RelayCommand(param => UpdateApproachDepart()));
        public ICommand CloseCommand => _closeCommand ??
                        (_closeCommand = new RelayCommand(param => Close()));
        /// <summary>
        /// UpdateTemplateFile returns a Task that this lambda drops, so the command returns at the
        /// first await; errors are caught and logged inside the method.
        /// </summary>
        public ICommand ModifyTemplate => _modifyTemplate ??
                        (_modifyTemplate = new RelayCommand(param => UpdateTemplateFile()));
        #endregion

        #region Methods
        /// <summary>
        /// Null-conditional access makes an empty selection give an empty header instead of
        /// throwing.
        /// </summary>
        internal void UpdateHeader()
        {
            if (TemplateEditorModel.Instance.SelectedInstruction?.InstructionType == PpInstructionType.Approach)
                ApproachDepartHeader = "Approach";
            else if (TemplateEditorModel.Instance.SelectedInstruction?.InstructionType == PpInstructionType.Depart)
                ApproachDepartHeader = "Depart";
            else
                ApproachDepartHeader = string.Empty;
        }
        /// <summary>
        /// Maps the joint/linear flags onto Motiontype for Approach and Depart only; Joint wins
        /// when both flags are set. It needs a non-null SelectedInstruction, and the lookup only
        /// checks that an instruction of that type exists. The value is written to the instruction
        /// later, in UpdateInstructionArgsData.
        /// </summary>
        private void UpdateMotionType()
        {
            if (TemplateEditorModel.Instance.SelectedInstruction.InstructionType == PpInstructionType.Approach)
            {
                var selectedInstruction = TemplateEditorModel.Instance.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.Approach);
                if (selectedInstruction != null)
                {
                    if (TemplateEditorModel.Instance.IsJointType)
                    {
                        TemplateEditorModel.Instance.Motiontype = MotionType.Joint;
                    }
                    else if (TemplateEditorModel.Instance.IsLinearType)
                    {
                        TemplateEditorModel.Instance.Motiontype = MotionType.Linear;
                    }
                }
            }

            if (TemplateEditorModel.Instance.SelectedInstruction.InstructionType == PpInstructionType.Depart)
            {
                var selectedInstruction = TemplateEditorModel.Instance.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.Depart);
                if (selectedInstruction != null)
                {
                    if (TemplateEditorModel.Instance.IsJointType)
                    {
                        TemplateEditorModel.Instance.Motiontype = MotionType.Joint;
                        // Returning here gives the same joint-before-linear priority as the
                        // else-if in the Approach branch.
                        return;
                    }
                    if (TemplateEditorModel.Instance.IsLinearType)
                    {
                        TemplateEditorModel.Instance.Motiontype = MotionType.Linear;
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing unless the first selected object's text names a process path in the list;
        /// the model then keeps whatever it held before. The order matters: the template and
        /// instructions must be set before defaults, offsets and argument rows are derived from
        /// them.
        /// </summary>
        internal void InitializeData()
        {
            TemplateEditorModel.Instance.ProcessList = ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(RobotStudio.Stations.Station.ActiveStation,
                                            AppSettings.GetPathProcessListDocName(RobotStudio.Stations.Station.ActiveStation.ActiveTask));
            if (TemplateEditorModel.Instance.ProcessList.ContainsProcessPath(RobotStudio.Selection.SelectedObjects.FirstOrDefault()?.ToString()) && RobotStudio.Selection.SelectedObjects.Count > 0)
            {
                // The selected object's ToString is the template name used for every later lookup,
                // including the save in UpdateTemplateFile.
                TemplateEditorModel.Instance.TemplateName = RobotStudio.Selection.SelectedObjects.FirstOrDefault()?.ToString();
                TemplateEditorModel.Instance.SelectedTemplate = TemplateEditorModel.Instance.ProcessList.GetProcessPath(TemplateEditorModel.Instance.TemplateName);
                TemplateEditorModel.Instance.Description = TemplateEditorModel.Instance.SelectedTemplate.Description;
                // A new ObservableCollection, so adding or removing items in the editor list does
                // not change the template's own list.
                TemplateEditorModel.Instance.Instructions = new System.Collections.ObjectModel.ObservableCollection<PpInstructionTemplate>(TemplateEditorModel.Instance.SelectedTemplate.Instructions);
                if (TemplateEditorModel.Instance.SelectedTemplate.Instructions.Count > 0)
                {
                    TemplateEditorModel.Instance.SelectedInstruction = TemplateEditorModel.Instance.Instructions[0];
                }
                else
                {
                    TemplateEditorModel.Instance.SelectedInstruction = null;
                }

                // Only the flag matching the first instruction's motion type is set to true; the
                // other flag is not cleared here.
                if (TemplateEditorModel.Instance.SelectedTemplate.Instructions.Count > 0)
                {
                    if (TemplateEditorModel.Instance.SelectedInstruction.MotionType == MotionType.Joint)
                    {
                        TemplateEditorModel.Instance.IsJointType = true;
                    }
                    else
                    {
                        TemplateEditorModel.Instance.IsLinearType = true;
                    }
                }

                UpdateHeader();
                // Needs SelectedTemplate, so it runs after the template is resolved.
                UpdateDefaultValues();
                // Offset and orientation read SelectedInstruction without a null check, hence the
                // guard.
                if (TemplateEditorModel.Instance.SelectedInstruction != null)
                {
                    UpdateOffsetPosition();
                    UpdateOrientation();
                }
                UpdateApproachDepartDefault();
                // Re-selects the first Approach instruction, replacing instruction 0 chosen above;
                // if the template has none, SelectedInstruction becomes null and no argument rows
                // are built.
                GenerateInstArgumentData(PpInstructionType.Approach);
                OrientationVisible();

                RobotStudio.Stations.Station.ActiveStation.ActiveTask.GetProcessTemplateProcessDefinitions(true);
                RobotStudio.Stations.Station.ActiveStation.ActiveTask.GetProcessTemplateProcessDefinitions(false);
            }
        }

        /// <summary>
        /// Mirrors the selected instruction's Enabled flag into IsApproachDepartAdded; a null
        /// selection leaves the flag unchanged.
        /// </summary>
        private void UpdateApproachDepartDefault()
        {
            var selTemp = TemplateEditorModel.Instance.SelectedInstruction;
            if (selTemp != null)
            {
                TemplateEditorModel.Instance.IsApproachDepartAdded = selTemp.Enabled;
            }
        }

        /// <summary>
        /// Scales each offset by 1000 and rounds to two decimals for display, for example 0.012346
        /// becomes 12.346 and then 12.35. UpdateInstructionArgsData divides by 1000 on save, so the
        /// value comes back as 0.01235. PositionXYZ must hold at least three entries.
        /// </summary>
        private void UpdateOffsetPosition()
        {
            var selTemp = TemplateEditorModel.Instance.SelectedInstruction;
            TemplateEditorModel.Instance.ToolPosition = TemplateEditorModel.Instance.SelectedInstruction.ToolPosition;
            TemplateEditorModel.Instance.PositionXYZ[0] = Math.Round((TemplateEditorModel.Instance.ToolPosition.Offset.x * 1000), 2);
            TemplateEditorModel.Instance.PositionXYZ[1] = Math.Round((TemplateEditorModel.Instance.ToolPosition.Offset.y * 1000), 2);
            TemplateEditorModel.Instance.PositionXYZ[2] = Math.Round((TemplateEditorModel.Instance.ToolPosition.Offset.z * 1000), 2);
        }

        /// <summary>
        /// Converts each orientation component with ToDegrees and rounds to two decimals. The save
        /// path applies ToRadians to the same three entries, so the two conversions must stay
        /// inverses.
        /// </summary>
        private void UpdateOrientation()
        {
            TemplateEditorModel.Instance.ToolPosition = TemplateEditorModel.Instance.SelectedInstruction.ToolPosition;
            TemplateEditorModel.Instance.OrientationXYZ[0] = Math.Round(Common.MathHelper.ToDegrees(TemplateEditorModel.Instance.ToolPosition.Orientation.x), 2);
            TemplateEditorModel.Instance.OrientationXYZ[1] = Math.Round(Common.MathHelper.ToDegrees(TemplateEditorModel.Instance.ToolPosition.Orientation.y), 2);
            TemplateEditorModel.Instance.OrientationXYZ[2] = Math.Round(Common.MathHelper.ToDegrees(TemplateEditorModel.Instance.ToolPosition.Orientation.z), 2);
        }

        /// <summary>
        /// Replaces all six Definition slots of the selected template with new ones built from the
        /// captured task, the template name and the instruction type as an int; Start, Via and End
        /// use ProcStart, ProcVia and ProcEnd. It requires SelectedTemplate to be non-null.
        /// </summary>
        public void UpdateDefaultValues()
        {
            TemplateEditorModel.Instance.SelectedTemplate.Air = new Definition(_task, TemplateEditorModel.Instance.SelectedTemplate.Name, (int)PpInstructionType.Air);
            TemplateEditorModel.Instance.SelectedTemplate.Approach = new Definition(_task, TemplateEditorModel.Instance.SelectedTemplate.Name, (int)PpInstructionType.Approach);
            TemplateEditorModel.Instance.SelectedTemplate.Start = new Definition(_task, TemplateEditorModel.Instance.SelectedTemplate.Name, (int)PpInstructionType.ProcStart);
            TemplateEditorModel.Instance.SelectedTemplate.Via = new Definition(_task, TemplateEditorModel.Instance.SelectedTemplate.Name, (int)PpInstructionType.ProcVia);
            TemplateEditorModel.Instance.SelectedTemplate.End = new Definition(_task, TemplateEditorModel.Instance.SelectedTemplate.Name, (int)PpInstructionType.ProcEnd);
            TemplateEditorModel.Instance.SelectedTemplate.Depart = new Definition(_task, TemplateEditorModel.Instance.SelectedTemplate.Name, (int)PpInstructionType.Depart);

        }
        /// <summary>
        /// The argument must be one of the five PpInstructionType values below to change the
        /// selection; any other value keeps the current selection and still rebuilds its rows. A
        /// null argument throws on Equals and ends in the catch below.
        /// </summary>
        internal void GenerateInstArgumentData(object ob)
        {
            try
            {
                if (ob.Equals(PpInstructionType.Approach))
                {
                    // FirstOrDefault sets the selection to null when no instruction of the
                    // requested type exists.
                    TemplateEditorModel.Instance.SelectedInstruction = TemplateEditorModel.Instance.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.Approach);
                }
                if (ob.Equals(PpInstructionType.Depart))
                {
                    TemplateEditorModel.Instance.SelectedInstruction = TemplateEditorModel.Instance.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.Depart);
                }
                if (ob.Equals(PpInstructionType.ProcStart))
                {
                    TemplateEditorModel.Instance.SelectedInstruction = TemplateEditorModel.Instance.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.ProcStart);
                }
                if (ob.Equals(PpInstructionType.ProcVia))
                {
                    TemplateEditorModel.Instance.SelectedInstruction = TemplateEditorModel.Instance.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.ProcVia);
                }
                if (ob.Equals(PpInstructionType.ProcEnd))
                {
                    TemplateEditorModel.Instance.SelectedInstruction = TemplateEditorModel.Instance.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.ProcEnd);
                }
                // These run before the null check, so the header is cleared even when no
                // instruction was found; OrientationVisible leaves its flag unchanged for a null
                // selection.
                OrientationVisible();
                UpdateHeader();
                // On a null selection this returns before the rows are cleared, so the previous
                // rows stay in the list.
                if (TemplateEditorModel.Instance.SelectedInstruction == null)
                    return;
                // Every row is rebuilt from scratch for the newly selected instruction.
                TemplateEditorModel.Instance.InstArgumentDatas.Clear();

                // The Enabled flag comes from the editor's Instructions collection, which
                // UpdateTemplateFile refreshes after each save.
                if (TemplateEditorModel.Instance?.SelectedInstruction?.InstructionType == PpInstructionType.Approach)
                {
                    var selecTemp = TemplateEditorModel.Instance.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.Approach);
                    if (selecTemp != null)
                        TemplateEditorModel.Instance.IsApproachDepartAdded = selecTemp.Enabled;
                }

                if (TemplateEditorModel.Instance.SelectedInstruction.InstructionType == PpInstructionType.Depart)
                {
                    var selecTemp = TemplateEditorModel.Instance.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.Depart);
                    if (selecTemp != null)
                        TemplateEditorModel.Instance.IsApproachDepartAdded = selecTemp.Enabled;
                }

                // Motion type is read from the template's own instruction list; for types other
                // than Approach and Depart, Motiontype keeps its previous value.
                if (TemplateEditorModel.Instance.SelectedInstruction.InstructionType == PpInstructionType.Approach)
                {
                    var selectedtemp = TemplateEditorModel.Instance.SelectedTemplate.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.Approach);
                    if (selectedtemp != null)
                        TemplateEditorModel.Instance.Motiontype = selectedtemp.MotionType;
                }
                else if (TemplateEditorModel.Instance.SelectedInstruction.InstructionType == PpInstructionType.Depart)
                {
                    var selectedtemp = TemplateEditorModel.Instance.SelectedTemplate.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.Depart);
                    if (selectedtemp != null)
                        TemplateEditorModel.Instance.Motiontype = selectedtemp.MotionType;
                }

                // Any motion type other than Joint is shown as linear.
                if (TemplateEditorModel.Instance.Motiontype == MotionType.Joint)
                    TemplateEditorModel.Instance.IsJointType = true;
                else
                    TemplateEditorModel.Instance.IsLinearType = true;

                // Reads the IsApproachDepartAdded value set just above, so it must follow those
                // steps.
                UpdateApproachDepart();
                UpdateOffsetPosition();
                UpdateOrientation();
                // Only the first returned instruction template is used to build the rows.
                TemplateEditorModel.Instance.InstructionTemplates = TemplateEditorModel.Instance.SelectedTemplate.GetRsInstTemplates(RobotStudio.Stations.Station.ActiveStation.ActiveTask, TemplateEditorModel.Instance.SelectedInstruction);

                if (TemplateEditorModel.Instance.InstructionTemplates != null && TemplateEditorModel.Instance.InstructionTemplates.Any())
                {
                    TemplateEditorModel.Instance.SelectedInstTemplate = TemplateEditorModel.Instance.InstructionTemplates.FirstOrDefault();
                    var instArgData = TemplateEditorModel.Instance.SelectedTemplate.GetInstructionArgumentDatas(RobotStudio.Stations.Station.ActiveStation.ActiveTask, TemplateEditorModel.Instance.SelectedInstTemplate);

                    // A row is added only for modifiable arguments not filled in automatically. If
                    // the instruction has no value, the row takes the common value, marked common,
                    // or else the initial value. An instruction value equal to the common value is
                    // also marked common; any other instruction value is kept as
                    // instruction-specific. For example, with a common value and no instruction
                    // value for parameter P, the row shows the common value marked common. On save
                    // UpdateTemplate writes that value back into the common list.
                    foreach (var data in instArgData)
                    {
                        var val = TemplateEditorModel.Instance.SelectedInstruction.EnabledInstructionArguments.FirstOrDefault(x => x.Name == data.ParameterName);
                        var value = TemplateEditorModel.Instance.SelectedTemplate.CommonProcInstructionArguments.FirstOrDefault(x => x.Name == data.ParameterName);

                        if (data.ModifyEnabled && !ArgumentAssignedWhenCreated(data))
                        {
                            if (val == null)
                            {
                                if (value == null)
                                {
                                    TemplateEditorModel.Instance.InstArgumentDatas.Add(new InstArgumentData(data.ParameterName, data.InitValue)
                                    { InstData = data });
                                }
                                else
                                {
                                    TemplateEditorModel.Instance.InstArgumentDatas.Add(new InstArgumentData(data.ParameterName, value.Value)
                                    { InstData = data, IsCommonArgData = true });
                                }
                            }
                            else if (value != null && value.Value == val.Value)
                            {
                                TemplateEditorModel.Instance.InstArgumentDatas.Add(new InstArgumentData(data.ParameterName, val.Value) { InstData = data, IsCommonArgData = true });
                            }
                            else
                            {
                                TemplateEditorModel.Instance.InstArgumentDatas.Add(new InstArgumentData(data.ParameterName, val.Value) { InstData = data });
                            }
                        }
                    }
                    // Fills each row's choices: a "switch" argument gets the single option
                    // "Enabled", and the others get the task's data names of the argument's data
                    // type, skipping any already in the list.
                    foreach (var data in TemplateEditorModel.Instance.InstArgumentDatas)
                    {
                        if (data.InstData.DataType == "switch")
                        {
                            data.Values.Add("Enabled");
                            continue;
                        }

                        var dataItems = RobotStudio.Stations.Station.ActiveStation.ActiveTask.GetAllDataNamesByDataType(data.InstData.DataType, true, data.InstData.IsDataReferenced);
                        for (int i = 0; i < dataItems.Length; i++)
                        {
                            if (!data.Values.Contains(dataItems[i]))
                            {
                                data.Values.Add(dataItems[i]);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure is only logged, and the row list may be left partly built.
                Helper.OutputLog(RobotStudio.LogMessageSeverity.Error, ex.Message);
            }
        }
        /// <summary>
        /// ApproachDepartEnabled is false only when an Approach or Depart instruction is selected
        /// and IsApproachDepartAdded is false; every other type gives true. It needs a non-null
        /// SelectedInstruction.
        /// </summary>
        private void UpdateApproachDepart()
        {
            if ((TemplateEditorModel.Instance.SelectedInstruction.InstructionType == PpInstructionType.Approach && !TemplateEditorModel.Instance.IsApproachDepartAdded) || (TemplateEditorModel.Instance.SelectedInstruction.InstructionType == PpInstructionType.Depart && !TemplateEditorModel.Instance.IsApproachDepartAdded))
            {
                TemplateEditorModel.Instance.ApproachDepartEnabled = false;
            }
            else
            {
                TemplateEditorModel.Instance.ApproachDepartEnabled = true;
            }
        }
        /// <summary>
        /// Returns true for the listed target, tool, work object and identifier data types and for
        /// the string argument named "SeamName"; these arguments get no editable row. A null
        /// argument gives false.
        /// </summary>
        private bool ArgumentAssignedWhenCreated(PpInstructionArgumentData argData)
        {
            var isDefaultValAssigned = false;
            if (argData != null)
            {
                if (argData.DataType == "robtarget" || argData.DataType == "jointtarget" || argData.DataType == "tooldata" || argData.DataType == "wobjdata" || argData.DataType == "syncident" || argData.DataType == "identno")
                {
                    isDefaultValAssigned = true;
                }
                if (argData.DataType == "string" && argData.ParameterName == "SeamName")
                {
                    isDefaultValAssigned = true;
                }
            }
            return isDefaultValAssigned;
        }
        /// <summary>
        /// Reloads the document rather than editing the cached list, finds the template by name and
        /// assigns it the in-memory template's Instructions. Both templates are then updated and
        /// the document is saved. If the name is not found, only the in-memory template changes and
        /// the document is still saved.
        /// </summary>
        private async Task UpdateTemplateFile()
        {
            try
            {
                var processesList = ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(RobotStudio.Stations.Station.ActiveStation, AppSettings.GetPathProcessListDocName(RobotStudio.Stations.Station.ActiveStation?.ActiveTask));
                var selectedProcessTemplate = processesList.Templates.FirstOrDefault(x => x.Name == TemplateEditorModel.Instance.SelectedTemplate.Name);

                if (selectedProcessTemplate != null)
                    selectedProcessTemplate.Instructions = TemplateEditorModel.Instance.SelectedTemplate.Instructions;

                // UpdateTemplate returns at once for a null template, so an unmatched name is
                // tolerated here.
                await UpdateTemplate(selectedProcessTemplate);
                await UpdateTemplate(TemplateEditorModel.Instance.SelectedTemplate);

                // Refreshes the editor's instruction collection from the saved template.
                if (selectedProcessTemplate != null)
                    TemplateEditorModel.Instance.Instructions = new System.Collections.ObjectModel.ObservableCollection<PpInstructionTemplate>(selectedProcessTemplate.Instructions);

                // The file name here comes from the captured task, while the load above used the
                // station's active task.
                ArcHelperFunctions.SaveProcessPathsCollectionProjectDocument(RobotStudio.Stations.Station.ActiveStation, processesList, AppSettings.GetPathProcessListDocName(_task));
                Helper.OutputLog(RobotStudio.LogMessageSeverity.Information, AppSettings.GetPathProcessListDocName(_task) + " is updated.");
            }
            catch (Exception ex)
            {
                Helper.OutputLog(RobotStudio.LogMessageSeverity.Error, ex.Message);                
            }
        }
        /// <summary>
        /// For each argument row, common rows are updated by name in the template's common argument
        /// list or appended when absent. Each row is then passed to UpdateInstructionArgsData, one
        /// awaited call at a time, and the description is copied last. A null template is a no-op.
        /// </summary>
        public async Task UpdateTemplate(PpPathProcessTemplate selectedtemp)
        {
            if (selectedtemp != null)
            {
                foreach (var val in TemplateEditorModel.Instance.InstArgumentDatas)
                {
                    if (val.IsCommonArgData)
                    {
                        var selectvalue = selectedtemp.CommonProcInstructionArguments.FirstOrDefault(x => x.Name == val.Name);
                        if (selectvalue != null)
                        {
                            selectvalue.Value = val.Value;
                        }
                        else
                        {
                            selectedtemp.CommonProcInstructionArguments.Add(new PpInstructionArgument(val.Name, val.Value));
                        }
                    }

                    await UpdateInstructionArgsData(selectedtemp, val);
                }
                selectedtemp.Description = TemplateEditorModel.Instance.Description;
            }
        }
        /// <summary>
        /// Finds the template instruction that matches the selected instruction by both FullName
        /// and type; with no match nothing is written. It runs once per argument row, so the
        /// approach/depart settings and the offsets are written repeatedly. With no rows at all,
        /// UpdateTemplate never calls it and those edits are not stored.
        /// </summary>
        private async Task UpdateInstructionArgsData(PpPathProcessTemplate selectedProcessTemplate, InstArgumentData val)
        {
            var inst = selectedProcessTemplate.Instructions.FirstOrDefault(x => x.FullName == TemplateEditorModel.Instance.SelectedInstruction.FullName
                                                                && x.InstructionType == TemplateEditorModel.Instance.SelectedInstruction.InstructionType);

            if (inst != null)
            {
                if (inst.InstructionType == PpInstructionType.Approach)
                {
                    inst.Enabled = TemplateEditorModel.Instance.IsApproachDepartAdded;
                    inst.MotionType = TemplateEditorModel.Instance.Motiontype;
                    // The instruction name comes from the first instruction template for this
                    // instruction, so it tracks the motion type just assigned.
                    var info = ArcHelperFunctions.GetInstructionParameters(TemplateEditorModel.Instance.SelectedTemplate.GetRsInstTemplates(RobotStudio.Stations.Station.ActiveStation.ActiveTask, inst).FirstOrDefault(), true);
                    inst.InstructionName = info.InstructionName;
                }
                else if (inst.InstructionType == PpInstructionType.Depart)
                {
                    inst.Enabled = TemplateEditorModel.Instance.IsApproachDepartAdded;
                    inst.MotionType = TemplateEditorModel.Instance.Motiontype;
                    var info = ArcHelperFunctions.GetInstructionParameters(TemplateEditorModel.Instance.SelectedTemplate.GetRsInstTemplates(RobotStudio.Stations.Station.ActiveStation.ActiveTask, inst).FirstOrDefault(), true);
                    inst.InstructionName = info.InstructionName;
                }

                // Only values that differ from the row's default are stored on the instruction,
                // updated by name or appended.
                if (val.Value != val.DefaultValue)
                {
                    var generic = inst.EnabledInstructionArguments.FirstOrDefault(x => x.Name == val.Name);
                    if (generic != null)
                    {
                        generic.Value = val.Value;
                    }
                    else
                    {
                        inst.EnabledInstructionArguments.Add(new PpInstructionArgument(val.Name, val.Value));
                    }

                    // Referenced data must exist in the station. It is looked up in the task
                    // first; otherwise it is fetched from the controller, set to sync to its
                    // defined module and added to the task with an undo entry.
                    if (val.InstData.IsDataReferenced)
                    {
                        RsGenericDataDeclaration gendata = _task.FindGenericDataDeclarationsByTypeAndName(val.InstData.DataType, val.Value);
                        if (gendata == null)
                        {
                            gendata = await _task.GetControllerDataByNameAndDataType(val.Value, val.InstData.DataType);
                            if (gendata != null)
                            {
                                gendata.SetSyncToModuleSetting(SyncToModuleSetting.DefinedModule);
                                ArcHelperFunctions.WithUndo("Created station data " + gendata.DataType + " : " + gendata.Name, () => _task.DataDeclarations.Add(gendata));
                            }
                        }

                        if (gendata != null)
                        {
                            // Any equal entry is removed before adding, so the collection keeps
                            // one entry built from the newest declaration; Contains and Remove
                            // rely on the type's equality.
                            var genericdat = new PpGenericDataTemplate(gendata);
                            if (selectedProcessTemplate.GenericDataCollection.List.Contains(genericdat))
                                selectedProcessTemplate.GenericDataCollection.List.Remove(genericdat);
                            selectedProcessTemplate.GenericDataCollection.List.Add(genericdat);
                        }
                    }
                }
                // The inverse of UpdateOffsetPosition and UpdateOrientation: a displayed 12.5
                // becomes 0.0125, and degrees go back through ToRadians.
                inst.ToolPosition.Offset.x = TemplateEditorModel.Instance.PositionXYZ[0] / 1000;
                inst.ToolPosition.Offset.y = TemplateEditorModel.Instance.PositionXYZ[1] / 1000;
                inst.ToolPosition.Offset.z = TemplateEditorModel.Instance.PositionXYZ[2] / 1000;
                inst.ToolPosition.Orientation.x = Common.MathHelper.ToRadians(TemplateEditorModel.Instance.OrientationXYZ[0]);
                inst.ToolPosition.Orientation.y = Common.MathHelper.ToRadians(TemplateEditorModel.Instance.OrientationXYZ[1]);
                inst.ToolPosition.Orientation.z = Common.MathHelper.ToRadians(TemplateEditorModel.Instance.OrientationXYZ[2]);
            }
        }

        /// <summary>
        /// Applies the same division by 1000 and ToRadians conversion as the end of
        /// UpdateInstructionArgsData to the given instruction.
        /// </summary>
        private void UpdateOffsets(PpInstructionTemplate inst)
        {
            inst.ToolPosition.Offset.x = TemplateEditorModel.Instance.PositionXYZ[0] / 1000;
            inst.ToolPosition.Offset.y = TemplateEditorModel.Instance.PositionXYZ[1] / 1000;
            inst.ToolPosition.Offset.z = TemplateEditorModel.Instance.PositionXYZ[2] / 1000;
            inst.ToolPosition.Orientation.x = Common.MathHelper.ToRadians(TemplateEditorModel.Instance.OrientationXYZ[0]);
            inst.ToolPosition.Orientation.y = Common.MathHelper.ToRadians(TemplateEditorModel.Instance.OrientationXYZ[1]);
            inst.ToolPosition.Orientation.z = Common.MathHelper.ToRadians(TemplateEditorModel.Instance.OrientationXYZ[2]);
        }

        /// <summary>
        /// A null selection leaves IsOrientationVisible at its previous value.
        /// </summary>
        internal void OrientationVisible()
        {
            if (TemplateEditorModel.Instance.SelectedInstruction != null)
            {
                if (TemplateEditorModel.Instance.SelectedInstruction.InstructionType == PpInstructionType.Approach ||
                                    TemplateEditorModel.Instance.SelectedInstruction.InstructionType == PpInstructionType.Depart)
                {
                    IsOrientationVisible = false;
                }
                else
                {
                    IsOrientationVisible = true;
                }
            }
        }
        /// <summary>
        /// Closes the right tool window panel without saving; unsaved edits remain only in the
        /// shared model.
        /// </summary>
        private void Close()
        {
            UIManager.Instance.CloseRightTWControl();
        }
        #endregion
    }
}
