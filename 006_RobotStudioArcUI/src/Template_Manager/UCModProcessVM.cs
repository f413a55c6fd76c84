/*
 * Edits which process definition and which process template each of the five move slots of a
 * selected path process template uses (approach, process start, via, process end and depart), then
 * saves the result back to the station's project document. The constructor loads the process list,
 * finds the template named by the first selected object, and fills the shared TemplateEditorModel
 * singleton. It stores the candidate definition names, the current selections, the template names
 * per definition and a text summary per slot, all indexed in InstructionType order. Bound commands
 * rebuild those lists when the user changes a choice and mark the model dirty. Apply rewrites the
 * changed instruction entries, prunes unused common arguments and saves.
 */
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Template_Manager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Template_Manager
{
    /// <summary>
    /// The state the view shows lives in TemplateEditorModel.Instance rather than in this class, so
    /// later steps read back from the singleton what earlier steps wrote there.
    /// </summary>
    public class UCModProcessVM : ViewBase
    {
        /// <summary>
        /// The active task, captured once at construction; definition, template and data lookups
        /// all go through it even if the active task changes afterwards.
        /// </summary>
        private RsTask task;
        private bool _isDirty;
        /// <summary>
        /// Its order is the slot index into SelectedProcessDefinition, SelectedTemplateName,
        /// DefinitionNames and TemplateNames, and its member count bounds every per-slot loop, so
        /// reordering or adding members shifts every index.
        /// </summary>
        private enum InstructionType { Approach, ProcStart, ProcVia, ProcEnd, Depart };
        private ICommand _closeCommand;
        private ICommand _ApplyProcessDefinitions;
        private ICommand _UpdateTemplateslistCommand;
        private ICommand _OnUpdateTemplateListCommand;
        /// <summary>
        /// Candidate definition names per slot, filled by GetInstructionDefinitionNames with each
        /// name at most once per list.
        /// </summary>
        private List<string> approachDefNames = new List<string>();
        private List<string> procStartDefNames = new List<string>();
        private List<string> procViaDefNames = new List<string>();
        private List<string> procEndDefNames = new List<string>();
        private List<string> departDefNames = new List<string>();
        public UCModProcessVM()
        {
            this.task = DRAVEVIO.Robotics.RobotStudio.Stations.Station.ActiveStation.ActiveTask;
            // The model is filled only when something is selected and the first selected object's
            // text names a path process in the loaded list; otherwise the model keeps whatever it
            // held before.
            if (DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.Count > 0)
            {
                TemplateEditorModel.Instance.ProcessList = ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(DRAVEVIO.Robotics.RobotStudio.Stations.Station.ActiveStation, AppSettings.GetPathProcessListDocName(DRAVEVIO.Robotics.RobotStudio.Stations.Station.ActiveStation.ActiveTask));
                if (TemplateEditorModel.Instance.ProcessList.ContainsProcessPath(DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.FirstOrDefault()?.ToString()))
                {
                    TemplateEditorModel.Instance.Description = "";
                    TemplateEditorModel.Instance.TemplateName = DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects?.FirstOrDefault()?.ToString();
                    TemplateEditorModel.Instance.SelectedTemplate = TemplateEditorModel.Instance.ProcessList.GetProcessPath(TemplateEditorModel.Instance.TemplateName);
                    TemplateEditorModel.Instance.Description = TemplateEditorModel.Instance.SelectedTemplate.Description;

                    // The order matters: PopulateTemplateNames looks up the definitions already
                    // stored by PopulateSelectedDefinitionNames, and the summaries below read both
                    // stored selections.
                    GetInstructionDefinitionNames();
                    PopulateDefinitionNames();
                    PopulateSelectedDefinitionNames();
                    PopulateTemplateNames();
                    PopulateSelectedTemplateNames();
                    // DisplayAvailableInstructions appends rather than sets, so the list is
                    // cleared first and the loop's append order makes entry i belong to slot i.
                    TemplateEditorModel.Instance.AvailableInstructionNames.Clear();
                    for (int i = 0; i < Enum.GetValues(typeof(InstructionType)).Length; i++)
                    {
                        DisplayAvailableInstructions(TemplateEditorModel.Instance.SelectedProcessDefinition[i], TemplateEditorModel.Instance.SelectedTemplateName[i]);
                    }
                }
            }
        }
        public bool IsDirty
        {
            get { return _isDirty; }
            // Raises the change notification on every set, even when the value is unchanged, so
            // bindings to the flag refresh.
            set
            {
                _isDirty = value;
                this.NotifyPropertyChanged("IsDirty");
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                // Each command is built on first read and cached in its backing field, so the view
                // binds to a single instance.
                return _closeCommand ?? (_closeCommand = new RelayCommand(
                    param =>
                    {
                        Close();
                        return;
                    }));
            }
        }
        public ICommand ApplyProcessDefinitions
        {
            get
            {
                // Apply can run only while IsDirty is true; ApplyChanges clears the flag after a
                // successful save.
                return _ApplyProcessDefinitions ?? (_ApplyProcessDefinitions = new RelayCommand(
                    param =>
                    {
                        ApplyChanges();
                        return;
                    },
                    param =>
                    {
                        return IsDirty;
                    }));
            }
        }

        public ICommand UpdateTemplateslistCommand
        {
            get
            {
                // Used after a definition choice changes, to rebuild the template lists and reset
                // the template choices.
                return _UpdateTemplateslistCommand ?? (_UpdateTemplateslistCommand = new RelayCommand(
                    param =>
                    {
                        UpdateTemplatesList();
                        return;
                    }));
            }
        }
        public ICommand OnUpdateTemplateListCommand
        {
            get
            {
                // Used after only a template choice changes, to refresh the summaries while
                // keeping the chosen names.
                return _OnUpdateTemplateListCommand ?? (_OnUpdateTemplateListCommand = new RelayCommand(
                    param =>
                    {
                        OnTemplateListUpdate();
                        return;
                    }));
            }
        }

        /// <summary>
        /// Sorts each process definition of the task into the slots it can serve, judged by which
        /// of its move instruction descriptions has a ToPoint parameter: joint qualifies approach
        /// and depart, linear qualifies all five slots, and circular qualifies process end and
        /// depart. A definition whose joint and circular descriptions qualify but whose linear one
        /// does not therefore lands in approach, process end and depart. The lists are cleared
        /// first so that repeated calls do not accumulate names.
        /// </summary>
        private void GetInstructionDefinitionNames()
        {
            approachDefNames.Clear();
            procStartDefNames.Clear();
            procViaDefNames.Clear();
            procEndDefNames.Clear();
            departDefNames.Clear();
            foreach (RsProcessDefinition procDef in task.ProcessDefinitions)
            {
                // An empty description name skips that motion type for this definition.
                string jointdesp = procDef.GetMoveInstructionDescriptionName(MotionType.Joint);
                string lineardesp = procDef.GetMoveInstructionDescriptionName(MotionType.Linear);
                string circdesp = procDef.GetMoveInstructionDescriptionName(MotionType.Circular);

                //check for approach and depart definition 
                if (jointdesp != "")
                {
                    // The description is looked up by name in the definition's parent task; if no
                    // description matches, or it lacks a ToPoint parameter, the null-conditional
                    // chain yields null and nothing is added for this motion.
                    if (((RsTask)procDef.Parent).InstructionDescriptions.FirstOrDefault(x => x.Name == jointdesp)?.FindInstructionParameter("ToPoint") != null)
                    {
                        // The Contains checks keep a name once per list when several motion types
                        // qualify the same definition.
                        if (!approachDefNames.Contains(procDef.Name)) { approachDefNames.Add(procDef.Name); }
                        if (!departDefNames.Contains(procDef.Name)) { departDefNames.Add(procDef.Name); }
                    }
                }

                //check for approach,prosstart, procvia, proceend and depart definition
                if (lineardesp != "")
                {
                    if (((RsTask)procDef.Parent).InstructionDescriptions.FirstOrDefault(x => x.Name == lineardesp)?.FindInstructionParameter("ToPoint") != null)
                    {
                        {
                            if (!approachDefNames.Contains(procDef.Name)) { approachDefNames.Add(procDef.Name); }
                            if (!procStartDefNames.Contains(procDef.Name)) { procStartDefNames.Add(procDef.Name); }
                            if (!procViaDefNames.Contains(procDef.Name)) { procViaDefNames.Add(procDef.Name); }
                            if (!procEndDefNames.Contains(procDef.Name)) { procEndDefNames.Add(procDef.Name); }
                            if (!departDefNames.Contains(procDef.Name)) { departDefNames.Add(procDef.Name); }
                        }
                    }
                }
                //check for proceend and depart definition
                if (circdesp != "")
                {
                    if (((RsTask)procDef.Parent).InstructionDescriptions.FirstOrDefault(x => x.Name == circdesp)?.FindInstructionParameter("ToPoint") != null)
                    {
                        {
                            if (!procEndDefNames.Contains(procDef.Name)) { procEndDefNames.Add(procDef.Name); }
                            if (!departDefNames.Contains(procDef.Name)) { departDefNames.Add(procDef.Name); }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds the five lists in InstructionType order, so DefinitionNames[i] holds the candidates
        /// for slot i.
        /// </summary>
        private void PopulateDefinitionNames()
        {
            TemplateEditorModel.Instance.DefinitionNames.Clear();
            TemplateEditorModel.Instance.DefinitionNames.Add(approachDefNames);
            TemplateEditorModel.Instance.DefinitionNames.Add(procStartDefNames);
            TemplateEditorModel.Instance.DefinitionNames.Add(procViaDefNames);
            TemplateEditorModel.Instance.DefinitionNames.Add(procEndDefNames);
            TemplateEditorModel.Instance.DefinitionNames.Add(departDefNames);
        }
        /// <summary>
        /// Returns the first instruction of each type in the selected template, or null for a type
        /// it does not contain; a further instruction of the same type is ignored.
        /// </summary>
        private void GetInstructions(out PpInstructionTemplate approach,out PpInstructionTemplate procStart, out PpInstructionTemplate procVia, out PpInstructionTemplate procEnd, out PpInstructionTemplate depart)
        {
            approach = TemplateEditorModel.Instance.SelectedTemplate.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.Approach);
            procStart = TemplateEditorModel.Instance.SelectedTemplate.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.ProcStart);
            procVia = TemplateEditorModel.Instance.SelectedTemplate.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.ProcVia);
            procEnd = TemplateEditorModel.Instance.SelectedTemplate.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.ProcEnd);
            depart = TemplateEditorModel.Instance.SelectedTemplate.Instructions.FirstOrDefault(x => x.InstructionType == PpInstructionType.Depart);
        }
        private void PopulateSelectedDefinitionNames()
        {
            GetInstructions(out PpInstructionTemplate approach, out PpInstructionTemplate procStart, out PpInstructionTemplate procVia, out PpInstructionTemplate procEnd, out PpInstructionTemplate depart);
            // A slot without an instruction gets a null definition name, which later steps treat
            // as nothing selected.
            TemplateEditorModel.Instance.SelectedProcessDefinition[(int)InstructionType.Approach] = approach?.DefinitionName;
            TemplateEditorModel.Instance.SelectedProcessDefinition[(int)InstructionType.ProcStart] = procStart?.DefinitionName;
            TemplateEditorModel.Instance.SelectedProcessDefinition[(int)InstructionType.ProcVia] = procVia?.DefinitionName;
            TemplateEditorModel.Instance.SelectedProcessDefinition[(int)InstructionType.ProcEnd] = procEnd?.DefinitionName;
            TemplateEditorModel.Instance.SelectedProcessDefinition[(int)InstructionType.Depart] = depart?.DefinitionName;
        }
        private void PopulateSelectedTemplateNames()
        {
            GetInstructions(out PpInstructionTemplate approach, out PpInstructionTemplate procStart, out PpInstructionTemplate procVia, out PpInstructionTemplate procEnd, out PpInstructionTemplate depart);
            TemplateEditorModel.Instance.SelectedTemplateName[(int)InstructionType.Approach] = approach?.TemplateName;
            TemplateEditorModel.Instance.SelectedTemplateName[(int)InstructionType.ProcStart] = procStart?.TemplateName;
            TemplateEditorModel.Instance.SelectedTemplateName[(int)InstructionType.ProcVia] = procVia?.TemplateName;
            TemplateEditorModel.Instance.SelectedTemplateName[(int)InstructionType.ProcEnd] = procEnd?.TemplateName;
            TemplateEditorModel.Instance.SelectedTemplateName[(int)InstructionType.Depart] = depart?.TemplateName;
        }
        /// <summary>
        /// Builds one list of template names per slot from the definition selected for that slot,
        /// without duplicates. When no definition is selected or the task has no definition of that
        /// name, the slot gets a single empty string, so TemplateNames still holds exactly one
        /// entry per slot and index i stays aligned.
        /// </summary>
        private void PopulateTemplateNames()
        {
            TemplateEditorModel.Instance.TemplateNames.Clear();
            for (int i = 0; i < Enum.GetValues(typeof(InstructionType)).Length; i++)
            {
                RsProcessDefinition def = task.GetRsProcessDefinition(TemplateEditorModel.Instance.SelectedProcessDefinition[i]);
                List<string> templates = new List<string>();
                if (TemplateEditorModel.Instance.SelectedProcessDefinition[i] != null && def != null)
                {
                    foreach (RsProcessTemplate temp in def.ProcessTemplates)
                    {
                        if (!templates.Contains(temp.Name)) { templates.Add(temp.Name); }
                    }
                }
                else templates.Add("");
                TemplateEditorModel.Instance.TemplateNames.Add(templates);
            }
        }
        /// <summary>
        /// Rebuilds the template lists and resets each slot's template to the first name in its new
        /// list. That name is an empty string for a slot without a found definition, and null when
        /// the definition has no templates. The summaries are then redrawn and the model is marked
        /// dirty.
        /// </summary>
        public void UpdateTemplatesList()
        {
            TemplateEditorModel.Instance.AvailableInstructionNames.Clear();
            PopulateTemplateNames();
            for (int i = 0; i < Enum.GetValues(typeof(InstructionType)).Length; i++)
            {
                TemplateEditorModel.Instance.SelectedTemplateName[i] = TemplateEditorModel.Instance.TemplateNames[i].FirstOrDefault();
                DisplayAvailableInstructions(TemplateEditorModel.Instance.SelectedProcessDefinition[i], TemplateEditorModel.Instance.SelectedTemplateName[i]);
            }
            this.IsDirty = true;
        }
        /// <summary>
        /// Keeps every selection as it is and only rebuilds the summaries, then marks the model
        /// dirty.
        /// </summary>
        public void OnTemplateListUpdate()
        {
            IsDirty = true;
            TemplateEditorModel.Instance.AvailableInstructionNames.Clear();
            for (int i = 0; i < Enum.GetValues(typeof(InstructionType)).Length; i++)
            {
                DisplayAvailableInstructions(TemplateEditorModel.Instance.SelectedProcessDefinition[i], TemplateEditorModel.Instance.SelectedTemplateName[i]);
            }
        }
        /// <summary>
        /// Appends exactly one summary entry per call. The entry is the instruction templates of
        /// the named process template, joined by comma and space through each item's string form; a
        /// template with two children yields their two strings separated by a comma. The entry is
        /// an empty string when either name is null, the template is not found or it has no
        /// children.
        /// </summary>
        private void DisplayAvailableInstructions(string def, string temp)
        {
            RsProcessTemplate processtemp = null;
            if (def != null &&  temp != null)
            {
                processtemp = task.GetRsProcessTemplate(def, temp);
            }
            ObservableCollection<RsInstructionTemplate> templateList = new ObservableCollection<RsInstructionTemplate>(); ;
            if (processtemp != null && processtemp.Children.Any())
            {
                foreach (RsInstructionTemplate instruction in processtemp.Children)
                {
                    templateList.Add(instruction);
                }
            }
            if (templateList.Count > 0)
            {                
                TemplateEditorModel.Instance.AvailableInstructionNames.Add(String.Join(", ", templateList));
            }
            else TemplateEditorModel.Instance.AvailableInstructionNames.Add("");
        }
        /// <summary>
        /// Writes the chosen definition and template for one slot into its instruction entry only
        /// when either name differs, then rebuilds the entry's arguments through UpdateDefinition;
        /// unchanged entries and missing slots keep their current arguments.
        /// </summary>
        private void UpdateInstructionDefinitionTemplate(PpInstructionTemplate instTemp, InstructionType instructionType)
        {
            if (instTemp != null && (instTemp.DefinitionName != TemplateEditorModel.Instance.SelectedProcessDefinition[(int)instructionType]
                || instTemp.TemplateName != TemplateEditorModel.Instance.SelectedTemplateName[(int)instructionType]))
            {
                instTemp.DefinitionName = TemplateEditorModel.Instance.SelectedProcessDefinition[(int)instructionType];
                instTemp.TemplateName = TemplateEditorModel.Instance.SelectedTemplateName[(int)instructionType];
                UpdateDefinition(instTemp);
            }
        }
        /// <summary>
        /// The collection is reloaded from the project document, and the template with the same
        /// name as SelectedTemplate is looked up in it. Changed instruction entries are updated in
        /// the in-memory SelectedTemplate, and common arguments used by no slot are pruned. The
        /// edited instruction list is then placed in the reloaded template, which becomes
        /// SelectedTemplate before the reloaded collection is saved.
        /// </summary>
        public void ApplyChanges()
        {
            try
            {
                PpPathProcessCollection processes = ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(Station.ActiveStation, AppSettings.GetPathProcessListDocName(Station.ActiveStation?.ActiveTask));
                PpPathProcessTemplate selectedProcessTemplate = processes.Templates.FirstOrDefault(x => x.Name == TemplateEditorModel.Instance.SelectedTemplate.Name);
                PpInstructionTemplate approachInst, procStartInst, procViaInst, procEndInst, departInst;
                GetInstructions(out approachInst, out procStartInst, out procViaInst, out procEndInst, out departInst);
                this.UpdateInstructionDefinitionTemplate(approachInst, InstructionType.Approach); this.UpdateInstructionDefinitionTemplate(procStartInst, InstructionType.ProcStart);
                this.UpdateInstructionDefinitionTemplate(procViaInst, InstructionType.ProcVia); this.UpdateInstructionDefinitionTemplate(procEndInst, InstructionType.ProcEnd);
                this.UpdateInstructionDefinitionTemplate(departInst, InstructionType.Depart);
                // This must follow the updates above, because the pruning reads the instruction
                // names that UpdateDefinition may just have changed.
                this.RemoveCommonArgList(selectedProcessTemplate, approachInst, procStartInst, procViaInst, procEndInst, departInst);
                // SelectedTemplate becomes the reloaded object only when the name matched, so the
                // description set next is written into the collection that gets saved.
                if (selectedProcessTemplate != null)
                {
                    selectedProcessTemplate.Instructions = TemplateEditorModel.Instance.SelectedTemplate.Instructions;
                    TemplateEditorModel.Instance.SelectedTemplate = selectedProcessTemplate;
                }
                TemplateEditorModel.Instance.SelectedTemplate.Description = TemplateEditorModel.Instance.Description;
                ArcHelperFunctions.SaveProcessPathsCollectionProjectDocument(Station.ActiveStation, processes, AppSettings.GetPathProcessListDocName(this.task));
                Helper.OutputLog(LogMessageSeverity.Information, AppSettings.GetPathProcessListDocName(this.task) + " is updated.");
                IsDirty = false;
            }
            catch (Exception e)
            {
                // Any failure in loading, updating or saving is only logged; IsDirty stays true,
                // so Apply remains available.
                Helper.OutputLog(LogMessageSeverity.Error, e.Message);
            }
        }

        /// <summary>
        /// Drops each common process instruction argument whose name is not a parameter of any of
        /// the five slots' move instruction descriptions, each looked up by that slot's instruction
        /// name. An argument that is a parameter of even one slot, say only depart, is kept.
        /// Nothing happens when no template was found.
        /// </summary>
        private void RemoveCommonArgList(PpPathProcessTemplate selectedProcessTemplate, PpInstructionTemplate approachInst, PpInstructionTemplate procStartInst, PpInstructionTemplate procViaInst, PpInstructionTemplate procEndInst, PpInstructionTemplate departInst)
        {
            if (selectedProcessTemplate != null)
            {
                selectedProcessTemplate.Instructions = TemplateEditorModel.Instance.SelectedTemplate.Instructions;
                // Iterates over a ToList snapshot, so removing items from the live collection does
                // not disturb the enumeration.
                foreach (var item in selectedProcessTemplate.CommonProcInstructionArguments.ToList())
                {
                    if (item != null)
                    {
                        // The five descriptions are looked up again for each argument.
                        RsMoveInstructionDescription approach_def = task.GetRsMoveInstructionDescription(approachInst?.InstructionName);
                        RsMoveInstructionDescription procstart_def = task.GetRsMoveInstructionDescription(procStartInst?.InstructionName);
                        RsMoveInstructionDescription procvia_def = task.GetRsMoveInstructionDescription(procViaInst?.InstructionName);
                        RsMoveInstructionDescription procend_def = task.GetRsMoveInstructionDescription(procEndInst?.InstructionName);
                        RsMoveInstructionDescription depart_def = task.GetRsMoveInstructionDescription(departInst?.InstructionName);
                        if (approach_def.FindInstructionParameter(item.Name) == null && procstart_def.FindInstructionParameter(item.Name) == null
                              && procvia_def.FindInstructionParameter(item.Name) == null && procend_def.FindInstructionParameter(item.Name) == null
                              && depart_def.FindInstructionParameter(item.Name) == null)
                        {
                            selectedProcessTemplate.CommonProcInstructionArguments.Remove(item);
                        }
                    }
                }
            }
            else return;
        }

        /// <summary>
        /// Rebuilds an instruction entry's instruction name and enabled argument list from the
        /// station instruction template that matches its definition and template names. The early
        /// return comes before the list is cleared, so when no matching template exists the entry
        /// keeps its previous arguments.
        /// </summary>
        private void UpdateDefinition(PpInstructionTemplate InstructionTemplate)
        {
            RsInstructionTemplate newInst = ArcHelperFunctions.GetRsInstructionTemplate(task, InstructionTemplate);
            if (newInst == null) { return; }
            InstructionTemplate.EnabledInstructionArguments.Clear();
            PpInstructionParameters parms = ArcHelperFunctions.GetInstructionParameters(newInst, true);
            InstructionTemplate.InstructionName = parms.InstructionName;
            foreach (RsInstructionArgument inst in newInst.InstructionArguments)
            {
                // Considers only arguments that are enabled, are parameters of the instruction,
                // and for which IsSyncIdArgument is false.
                if (parms.ContainsArgument(inst.Name, true) && inst.Enabled && !parms.IsSyncIdArgument(inst.Name))
                {
                    // An empty value is first filled with the first data of the parameter's data
                    // type found in the task.
                    if (inst.Value.Length == 0)
                    {
                        RsInstructionParameter para = parms.GetInstructionParameter(inst.Name);
                        inst.Value = task.GetFirstDataNameByDataType(null, null, para.DataType, true, para.SyncReferencedData);
                        // If no such data exists and the parameter refers to synchronized data, a
                        // declaration is created from the generic data template registered for
                        // that data type. It gets a name made valid and checked for the task
                        // scope, and the argument then takes that name.
                        if (inst.Value.Length == 0 && para.SyncReferencedData)
                        {
                            PpGenericDataTemplateCollection Col = ArcHelperFunctions.LoadGenericDataCollectionProjectDocument(AppSettings.SupportedGenDataListDocName);
                            if (!(Col is null) && !(Col.GetGenDataByDataType(para.DataType) is null))
                            {
                                PpGenericDataTemplate template = Col.GetGenDataByDataType(para.DataType);
                                string validName = task.GetValidRapidName(template.Name, "", 1);
                                if (task.IsValidRapidNameInTaskScope(validName))
                                {
                                    RsGenericDataDeclaration newGenData = new RsGenericDataDeclaration(validName, para.DataType);
                                    // An empty template expression leaves the declaration's
                                    // initial expression unset.
                                    if (template.Expression != string.Empty) { newGenData.InitialExpression = template.Expression; }
                                    newGenData.StorageType = template.StorageType;
                                    newGenData.Synchronize = true; newGenData.ModuleName = template.ModuleName;
                                    newGenData.SetSyncToModuleSetting(template.SyncSetting);
                                    // The declaration is added through
                                    // ArcHelperFunctions.WithUndo, under a step title that names
                                    // the new data.
                                    ArcHelperFunctions.WithUndo("Created Generic Data " + validName, delegate ()
                                    {
                                        task.DataDeclarations.Add(newGenData);
                                    });
                                    inst.Value = validName;
                                }
                            }
                        }
                    }
                    // An argument whose value is still empty after these steps is left out of the
                    // enabled list.
                    if (inst.Value != "")
                        InstructionTemplate.EnabledInstructionArguments.Add(new PpInstructionArgument(inst.Name, inst.Value));
                }
            }
        }
        /// <summary>
        /// Closes the control through UIManager.Instance.CloseRightTWControl; unsaved edits are
        /// neither applied nor asked about.
        /// </summary>
        private void Close()
        {
            UIManager.Instance.CloseRightTWControl();
        }


    }
}
