/*
 * View model behind a dialog that creates a part procedure or a process-path procedure in the
 * active task of the station. On construction it proposes a unique name, gathers module names and
 * the workpieces known to the workpiece manager, and for the selected workpiece builds one pending
 * process path for each graphic group that holds wire geometry. Pending paths live in three
 * parallel collections (bare names, procedure objects, and display strings with the group in
 * brackets), which the create, remove and rebuild steps keep in step. The create command checks
 * names and adds the pending paths and the new procedure to the task inside one undo step, then
 * closes the tool window. Name generation shares the newNodeName, index, newIndex and pathindex
 * fields, so their values carry over from one call to the next.
 */
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Markup;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Manage_Programs
{
    #region UCPartProgramsViewModel

    /// <summary>
    /// Every public property setter raises NotifyPropertyChanged from ViewBase with the property's
    /// own name, which is how bound controls learn of changes.
    /// </summary>
    public class UCPartProgramsViewModel : ViewBase
    {
        #region Private members

        /// <summary>
        /// Backing field of PartName. The constructor, GetAllMarkUpGroups and ChangeVisibility all
        /// overwrite it, and ProcessPathCreation() uses it as the prefix of new path names.
        /// </summary>
        private string _partName;
        private string newPartName;
        private string _moduleName;
        /// <summary>
        /// Backing field of SelectedModule. Writing it directly, as the constructor does, raises no
        /// change notification.
        /// </summary>
        public string selectedModule;
        private Visibility _isPartTypeSelected = Visibility.Collapsed;
        private Visibility _isPathTypeSelected = Visibility.Collapsed;
        private Visibility _noWorkpieceSelected = Visibility.Collapsed;
        private Visibility _noWorkpieceSelected2 = Visibility.Collapsed;
        private ObservableCollection<GraphicComponent> _partComponentCollection = new ObservableCollection<GraphicComponent>();
        /// <summary>
        /// Part is the first entry, and the constructor selects entry 0 as the default type, so the
        /// Part-specific setup in the constructor runs on every construction.
        /// </summary>
        private ObservableCollection<PpPathProcedureType> _pathTypeCollection = new ObservableCollection<PpPathProcedureType>()
        {
           PpPathProcedureType.Part,
           PpPathProcedureType.ProcessPath,
           PpPathProcedureType.Unknown,
           PpPathProcedureType.Student_MarkUpGroup
        };

        private GraphicComponent _selectedCmbItem;
        private PpPathProcedureType _selectedPathCmbItem;
        private GraphicComponentGroup _selectedMarkUpGroup;
        private RsPathProcedure _selectedPartProgram;
        /// <summary>
        /// Copied into a new list when the view model is built, so procedures added to the task
        /// afterwards are not seen by the name-clash checks.
        /// </summary>
        List<RsPathProcedure> availablePrograms = new List<RsPathProcedure>(StationHelper.GetStation().ActiveTask.PathProcedures);
        /// <summary>
        /// Filled by GetValidPartName with the task's Part-type procedures. The constructor selects
        /// its first entry as SelectedPartProgram.
        /// </summary>
        List<RsPathProcedure> partProcedures = new List<RsPathProcedure>();
        ObservableCollection<GraphicComponentGroup> markupGroupList = new ObservableCollection<GraphicComponentGroup>();
        /// <summary>
        /// PathProcedures, RSPathProcedures and PathProceduresWithMKG hold the same pending process
        /// paths in the same order: the bare name, the procedure object, and the name followed by
        /// two spaces and the markup group in brackets.
        /// </summary>
        private ObservableCollection<string> pathProcedures = new ObservableCollection<string>();
        private ObservableCollection<string> pathProceduresWithMKG = new ObservableCollection<string>();
        private ObservableCollection<RsPathProcedure> rspathProcedures = new ObservableCollection<RsPathProcedure>();
        private string selectedListViewItem;
        /// <summary>
        /// Numeric suffix, held as text, that GetValidPartName increments. Empty means no suffix
        /// has been read yet, and listContainsNewNodeName moves it forward on each name clash.
        /// </summary>
        private string index = string.Empty;
        private int newIndex;
        /// <summary>
        /// Candidate name shared by both name generators and both clash checks.
        /// </summary>
        public string newNodeName;
        private ICommand regionChangedCmd;
        private ICommand _closeCommand;
        private ICommand _removeCommand;
        private ICommand workPieceChanged;
        List<string> moduleNameList = new List<string>();
        /// <summary>
        /// Close clears this list and sets it to null.
        /// </summary>
        public TempWireList _TempWireList = new TempWireList();
        /// <summary>
        /// Index for path names. Helper.RemoveIndexNumber writes it, and listContainsNewPathName
        /// moves it forward on each clash.
        /// </summary>
        int pathindex;
        /// <summary>
        /// Scratch value written by both ProcessPathCreation overloads. It holds the last path name
        /// built.
        /// </summary>
        private string pathName { get; set; }
        private ICommand _createPartNode;
        public ICommand CreatePartNode
        {
            get => _createPartNode;
            set
            {
                _createPartNode = value;
                NotifyPropertyChanged("CreatePartNode");
            }
        }
        #endregion Private members
        #region Public members
        /// <summary>
        /// The order matters: the part name must exist before the module name is derived from it,
        /// and the workpiece must be chosen before GetAllMarkUpGroups reads it to build the pending
        /// paths.
        /// </summary>
        public UCPartProgramsViewModel()
        {
            newPartName = GetValidPartName();
            _partName = newPartName;
            _moduleName = "m" + _partName.Trim();

            // This call is not awaited. Its loop over the task's procedures runs before the
            // constructor goes on, while names read from the controller are added and the list
            // sorted only once that await completes.
            GetAllModuleName();
            if (!moduleNameList.Contains(_moduleName))
            {
                // Puts the derived module name first so that the next line selects it by default.
                moduleNameList.Insert(0, _moduleName);
            }
            selectedModule = moduleNameList[0];
            // GetAllParts always returns the placeholder entry first, so the default workpiece is
            // that blank item.
            _partComponentCollection = GetAllParts();
            if (_partComponentCollection.Count > 0)
            {
                _selectedCmbItem = _partComponentCollection[0];
            }
            // This may overwrite PartName and SelectedModule, which were set above, with values
            // derived from the workpiece or from a fresh task name.
            GetAllMarkUpGroups();
            if (markupGroupList.Count > 0)
            {
                _selectedMarkUpGroup = markupGroupList[0];
            }
            _createPartNode = new RelayCommand(PartNodeCreation);
            _selectedPathCmbItem = _pathTypeCollection[0];
            if (_selectedPathCmbItem == PpPathProcedureType.Part)
            {
                _isPartTypeSelected = Visibility.Visible;
                _isPathTypeSelected = Visibility.Collapsed;
                // Preselects the first pending path, if any, as the list view item.
                if (pathProceduresWithMKG.Count > 0)
                {
                    selectedListViewItem = pathProceduresWithMKG[0];
                }
                if (PartProcedures.Count > 0)
                {
                    SelectedPartProgram = PartProcedures[0];
                }
            }
            else
            {
                _isPartTypeSelected = Visibility.Collapsed;
            }
            // The region command proposes a new name when the path type changes. The workpiece
            // command rebuilds the markup groups and pending paths.
            regionChangedCmd = new RelayCommand(ChangeVisibility);
            workPieceChanged = new RelayCommand(ChangeMarkUpGroup);
        }

        /// <summary>
        /// Gets a valid name for the Part node 
        /// </summary>
        private string GetValidPartName()
        {
            newNodeName = String.Empty;
            // Gathers the Part-type procedures; the last one found provides the suffix to continue
            // from.
            foreach (RsPathProcedure rsPathProcedure in availablePrograms)
            {
                if (rsPathProcedure.GetPathProcedureType() == PpPathProcedureType.Part)
                {
                    partProcedures.Add(rsPathProcedure);
                }
            }
            if (partProcedures.Count > 0)
            {
                int count = partProcedures.Count;
                string partProgramName = partProcedures[count - 1].Name;
                if (partProgramName.Length > 0)
                {
                    string progName = partProgramName.Trim();
                    // Scans the trimmed name from its end. The first digit met sets index to that
                    // single digit and stops the scan; each non-digit seen before it sets index to
                    // "0". So "Part_4" gives "4" and "Part_A" gives "0". Only that one trailing
                    // digit is read.
                    for (int i = (progName.Length - 1); i >= 0; --i)
                    {
                        char ch = progName[i];
                        if (Char.IsDigit(ch))
                        {
                            index = string.Empty;
                            index += ch.ToString();
                            break;
                        }
                        else
                        {
                            index = 0.ToString();
                        }
                    }
                }
                // Proposes Part_ followed by index plus 1, and repeats while a task procedure
                // already has that name, because listContainsNewNodeName raises index on each
                // clash. With index "4" and Part_5 taken, the result is Part_6.
                do
                {
                    newIndex = Convert.ToInt32(index) + 1;
                    newNodeName = "Part_" + newIndex;
                } while (listContainsNewNodeName());
                return newNodeName;
            }
            else
            {
                do
                {
                    // With no Part procedures and no earlier suffix, numbering starts at Part_1.
                    if (index == string.Empty)
                        newIndex = 1;
                    else
                        newIndex = Convert.ToInt32(index) + 1;
                    newNodeName = "Part_" + newIndex;
                } while (listContainsNewNodeName());
                return newNodeName;
            }
        }
        /// <summary>
        /// Rebuilds the markup groups and all three pending-path collections from the current
        /// workpiece. It clears them first so that a rebuild does not duplicate entries.
        /// </summary>
        private void GetAllMarkUpGroups()
        {
            markupGroupList.Clear();
            PathProcedures.Clear();
            PathProceduresWithMKG.Clear();
            RSPathProcedures.Clear();
            NoWorkpieceSelected2 = Visibility.Collapsed;
            // Each read of SelectedWorkPiece also replaces the station selection with the combo
            // item.
            if (WorkpieceHelper.IsIdentifiedAsWorkpiece(SelectedWorkPiece))
            {
                NoWorkpieceSelected = Visibility.Collapsed;
                // Keeps a name the user already entered and only falls back to the workpiece name
                // when PartName is empty.
                if (string.IsNullOrEmpty(PartName))
                {
                    PartName = SelectedWorkPiece.Name;
                }
                SelectedModule = "m" + SelectedWorkPiece.Name;
                foreach (ProjectObject projectObject in SelectedWorkPiece.Children.ToList())
                {
                    // Matches on the runtime type name, so only objects whose exact type is
                    // GraphicComponentGroup count, not derived types.
                    if (projectObject.GetType().Name.Equals("GraphicComponentGroup") && projectObject.Children.Count() > 0)
                    {
                        foreach (ProjectObject childObject in projectObject.Children)
                        {
                            // A group qualifies through the first Part child that has at least one
                            // body with wires; Parts without wires are passed over.
                            if (childObject is Part)
                            {
                                bool containsWire = false;
                                foreach (Body body in (childObject as Part).Bodies)
                                {
                                    if (body.Wires.Count > 0)
                                    {
                                        containsWire = true;
                                        break;
                                    }
                                }
                                if (containsWire && !markupGroupList.Contains(projectObject))
                                {
                                    GraphicComponentGroup ggroup = projectObject as GraphicComponentGroup;
                                    markupGroupList.Add(ggroup);
                                    ProcessPathCreation(projectObject.Name, ggroup);
                                    // The break stops the scan of this group once it is added, so
                                    // each group yields one pending path.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Without a workpiece, the part name and one default path name come from the
                // task's own unique-name generator.
                NoWorkpieceSelected = Visibility.Visible;
                RsTask task = Station.ActiveStation.ActiveTask;
                PartName = task.GetValidRapidName("Part", "_", 1);
                SelectedModule = "m" + PartName;
                // This local variable hides the pathName property for the rest of the block.
                string pathName = task.GetValidRapidName(PartName, "_Pth_", 1);
                ProcessPathCreation(pathName, null);
            }
        }

        /// <summary>
        /// Helper.RemoveIndexNumber returns the base text used as the prefix and writes an index
        /// into pathindex. Candidates are that base followed by pathindex plus 1, repeated while
        /// listContainsNewPathName reports a clash, which raises pathindex each time.
        /// </summary>
        private string GetValidPathName(string InitialName)
        {
            string procedure = Helper.RemoveIndexNumber(InitialName, out pathindex);
            do
            {
                newIndex = pathindex + 1;
                newNodeName = procedure + newIndex;
            } while (listContainsNewPathName(newNodeName));
            return newNodeName;
        }
        private void ShowMarkUp()
        { }
        /// <summary>
        /// Replaces the station selection with the current combo item. Both the getter and the
        /// setter of SelectedWorkPiece call it, so merely reading that property changes the
        /// selection.
        /// </summary>
        private void ClearSelection()
        {
            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.Add(_selectedCmbItem);
        }

        /// <summary>
        /// Checks only the snapshot in availablePrograms. On a clash it stores newIndex in index,
        /// so the caller's next try uses a higher number.
        /// </summary>
        private bool listContainsNewNodeName()
        {
            foreach (RsPathProcedure rspath in availablePrograms)
            {
                if (rspath.Name == newNodeName)
                {
                    index = newIndex.ToString();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests the field this.newNodeName against the pending names and the parameter against the
        /// task snapshot. GetValidPathName passes the same value, so both tests use the current
        /// candidate.
        /// </summary>
        private bool listContainsNewPathName(string newNodeName)
        {
            if (PathProcedures.Contains(this.newNodeName))
            {
                pathindex = newIndex;
                return true;
            }
            foreach (RsPathProcedure rspath in availablePrograms)
            {
                if (rspath.Name == newNodeName)
                {
                    pathindex = newIndex;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds the workpiece combo list: a placeholder Part first, then each station Part or
        /// GraphicComponentGroup whose UniqueId matches a WorkPieceUniqueId in the workpiece
        /// manager's references. Because of the placeholder, the list is never empty.
        /// </summary>
        private ObservableCollection<GraphicComponent> GetAllParts()
        {
            ObservableCollection<GraphicComponent> observableCollection = new ObservableCollection<GraphicComponent>();
            Station station = Project.ActiveProject as Station;
            Part part = new Part();
            part.Name = " ";                            //Adds an empty item to the combobox
            observableCollection.Add(part);
            // "Type Part or Graphic Component Group" (they are in the same collection) is checked against the workpiece list
            // If it matches, then its added to the Part/Graphic group combo box
            foreach (GraphicComponent comp in station.GraphicComponents)
            {
                if (comp is Part || comp is GraphicComponentGroup)
                {
                    ArcWorkpiece matchedWorkpice = WorkPieceManager.Instance.WorkPieceCollection.WorkpieceRefs.FirstOrDefault(x => x.WorkPieceUniqueId == comp.UniqueId);
                    if (matchedWorkpice != null)
                    {
                        observableCollection.Add(comp);
                    }
                }
            }
            return observableCollection;
        }
        /// <summary>
        /// Handler of CreatePartNode. It checks the name, adds any pending process paths, builds
        /// the new procedure with call instructions and adds it to the task, all inside one undo
        /// step.
        /// </summary>
        private void PartNodeCreation(object ob)
        {
            // The finally block ends the undo step on every exit, including the early returns
            // after a rejected name.
            Project.UndoContext.BeginUndoStep("Program name creation");
            try
            {
                // Rejects an empty name, one longer than 32 characters, or one that starts with a
                // digit; for example "1Part" logs a warning and creates nothing.
                if (string.IsNullOrEmpty(PartName) || PartName.Length > 32 || Char.IsDigit(PartName[0]))
                {
                    Helper.OutputLog(LogMessageSeverity.Warning, ResManager.GetString("INVALID_RAPID_NAME"));
                    return;
                }

                if (SelectedPathCmbItem == PpPathProcedureType.Part)
                {
                    //For the path procedures (role is Process Path) we need to set the path module, markup group, is constant and add call instructions
                    foreach (RsPathProcedure rsPathProcedure in RSPathProcedures)
                    {
                        // Each pending path is checked with the same rules as the part name, and
                        // the first bad one stops the whole creation.
                        if (string.IsNullOrEmpty(rsPathProcedure.ToString()) || rsPathProcedure.Name.Length > 32 || Char.IsDigit(rsPathProcedure.Name[0]))
                        {
                            Helper.OutputLog(LogMessageSeverity.Warning, ResManager.GetString("INVALID_RAPID_NAME"));
                            return;
                        }
                        if (!string.IsNullOrWhiteSpace(SelectedModule))
                        {
                            rsPathProcedure.ModuleName = SelectedModule;
                        }
                        // Sets the markup group to the currently selected one, replacing the group
                        // each path received when it was built.
                        rsPathProcedure.SetMarkUpGroupInfo(SelectedMarkUpGroup);
                        // A pending path is added only if its name is still free in the task.
                        if (StationHelper.GetStation().ActiveTask.IsValidRapidNameInTaskScope(rsPathProcedure.Name))
                            StationHelper.GetStation().ActiveTask.PathProcedures.Add(rsPathProcedure);
                    }
                }
                string name;
                // A name the task would reject is cleaned of invalid characters and made unique by
                // the task before use.
                if (!StationHelper.GetStation().ActiveTask.IsValidRapidNameInTaskScope(PartName))
                {
                    string notValidName = Helper.RemoveInvalidCharsInRapidName(PartName);
                    name = StationHelper.GetStation().ActiveTask.GetValidRapidName(string.Empty, notValidName);
                }
                else { name = PartName; }
                RsPathProcedure rspath = new RsPathProcedure(name);
                rspath.SetPathProcedureType(SelectedPathCmbItem);
                if (SelectedWorkPiece != null)
                {
                    rspath.SetPartComponent(SelectedWorkPiece.Name);
                }
                if (!string.IsNullOrWhiteSpace(SelectedModule))
                {
                    rspath.ModuleName = SelectedModule;
                }
                rspath.SetMarkUpGroupInfo(SelectedMarkUpGroup);
                if (SelectedPathCmbItem == PpPathProcedureType.Part)
                {
                    // Adds one call instruction for each pending path, in list order, so the part
                    // procedure runs its paths in that sequence.
                    foreach (RsPathProcedure procedure in RSPathProcedures)
                    {
                        RsPathCallInstruction callInstruction = new RsPathCallInstruction(procedure.Name);
                        rspath.Instructions.Add(callInstruction);
                    }
                }
                // For a new process path, the call to it goes into the chosen part program
                // instead.
                if (SelectedPathCmbItem == PpPathProcedureType.ProcessPath)
                {
                    RsPathCallInstruction callInstruction = new RsPathCallInstruction(rspath.Name);
                    if (SelectedPartProgram != null)
                    {
                        SelectedPartProgram.Instructions.Add(callInstruction);
                    }
                }
                // On a name clash it logs and returns without closing, so the dialog stays open
                // for another name.
                if (StationHelper.GetStation().ActiveTask.IsValidRapidNameInTaskScope(rspath.Name))
                    StationHelper.GetStation().ActiveTask.PathProcedures.Add(rspath);
                else
                {
                    Helper.OutputLog(LogMessageSeverity.Information, ResManager.GetString("Path_already_exists"));
                    return;
                }
                UIManager.Instance.RefreshProjectBrowser();
                // Brings the path browser tab forward only if its tool window is currently open.
                if (UIEnvironment.Windows.Contains(UIManager.Instance.PowerPacPathBrowser.BrowserToolWindow))
                {
                    UIManager.Instance.PowerPacPathBrowser.BrowserToolWindow.ActiveTab = true;
                }
                Close();
            }
            catch (Exception e)
            {
                Logger.AddMessage(e.Message, LogMessageSeverity.Warning);
                // Any exception rolls back everything done in this undo step before the finally
                // block ends it.
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }

        /// <summary>
        /// Handler of RegionChangedCmd. It shows the panel that matches the chosen type and
        /// proposes a fresh name: Part_ numbering for Part, Path_ numbering for the other types.
        /// </summary>
        private void ChangeVisibility(object ob)
        {
            if (SelectedPathCmbItem == PpPathProcedureType.Part)
            {
                IsPartTypeSelected = Visibility.Visible;
                IsPathTypeSelected = Visibility.Collapsed;
                // GetValidPartName scans the task snapshot again to find the next free Part_ name.
                PartName = GetValidPartName();
            }
            else if (SelectedPathCmbItem == PpPathProcedureType.ProcessPath)
            {
                IsPartTypeSelected = Visibility.Collapsed;
                IsPathTypeSelected = Visibility.Visible;
                PartName = GetValidPathName("Path_");
            }
            else
            {
                IsPartTypeSelected = Visibility.Collapsed;
                IsPathTypeSelected = Visibility.Collapsed;
                PartName = GetValidPathName("Path_");
            }
        }

        /// <summary>
        /// Handler of WorkPieceChanged. It rebuilds the groups and pending paths for the new
        /// workpiece and selects the first group, if there is one.
        /// </summary>
        private void ChangeMarkUpGroup(object ob)
        {
            MarkUpGroupList.Clear();
            GetAllMarkUpGroups();
            if (markupGroupList != null && markupGroupList.Count > 0)
            {
                // Assigning the same instance still raises the change notification for
                // MarkUpGroupList.
                MarkUpGroupList = markupGroupList;
                // The field is set as well as the property, so the value is in place before the
                // notification is raised.
                _selectedMarkUpGroup = markupGroupList[0];
                SelectedMarkUpGroup = markupGroupList[0];
            }
        }

        /// <summary>
        /// Adds a new process path to the list
        /// </summary>
        private void ProcessPathCreation()
        {
            // Uses PartName plus "_Pth_" as the base, so with PartName "Part_1" the candidates are
            // built from "Part_1_Pth_".
            pathName = GetValidPathName(_partName + "_Pth_");
            PathProcedures.Add(pathName);
            RsPathProcedure rspath = new RsPathProcedure(pathName);
            rspath.SetPathProcedureType(PpPathProcedureType.ProcessPath);
            if (!string.IsNullOrWhiteSpace(SelectedModule))
            {
                rspath.ModuleName = SelectedModule;
            }
            if (!string.IsNullOrWhiteSpace(SelectedModule))
            {
                rspath.SetMarkUpGroupInfo(SelectedMarkUpGroup);
            }
            RSPathProcedures.Add(rspath);
            // Only the display list gets the group name appended. PathProcedures keeps the bare
            // name that RemovePath matches against.
            if (SelectedMarkUpGroup != null)
            {
                pathName = pathName + "  [" + SelectedMarkUpGroup.Name + "]";
            }
            PathProceduresWithMKG.Add(pathName);
        }

        /// <summary>
        ///This is used for auto generation of the Name for the default path
        /// </summary>
        private void ProcessPathCreation(string ProcedureName, GraphicComponentGroup MarkUpGroup)
        {
            RsTask task = Station.ActiveStation.ActiveTask;
            // A name the task accepts is used unchanged; otherwise invalid characters are removed
            // and the task makes the result unique.
            if (task.IsValidRapidNameInTaskScope(ProcedureName))
            {
                pathName = ProcedureName;
            }
            else
            {
                string notValidName = Helper.RemoveInvalidCharsInRapidName(ProcedureName);
                pathName = task.GetValidRapidName(string.Empty, notValidName);
            }
            PathProcedures.Add(pathName);
            RsPathProcedure rspath = new RsPathProcedure(pathName);
            rspath.SetPathProcedureType(PpPathProcedureType.ProcessPath);
            if (!string.IsNullOrWhiteSpace(SelectedModule))
            {
                rspath.ModuleName = SelectedModule;
            }
            string proceduresWithMkg = pathName;
            // With a group, both its info and its unique id are stored on the procedure, and the
            // display string gains the group name in brackets.
            if (MarkUpGroup != null)
            {
                rspath.SetMarkUpGroupInfo(MarkUpGroup);
                rspath.SetMarkUpGroupUniqueId(MarkUpGroup);
                proceduresWithMkg = pathName + "  [" + MarkUpGroup.Name + "]";
            }
            RSPathProcedures.Add(rspath);
            PathProceduresWithMKG.Add(proceduresWithMkg);
        }

        /// <summary>
        /// Collects the module names of the task's procedures and of the program modules open in
        /// the controller, without duplicates, then sorts them.
        /// </summary>
        private async Task GetAllModuleName()
        {
            try
            {
                foreach (RsPathProcedure path in StationHelper.GetStation().ActiveTask.PathProcedures)
                {
                    if (!moduleNameList.Contains(path.ModuleName))
                    {
                        moduleNameList.Add(path.ModuleName);
                    }
                }
                string[] moduleNames = await PpControllerHelper.GetOpenProgramModuleNamesInController(StationHelper.GetStation().ActiveTask, true);
                for (int i = 0; i < moduleNames.Length; i++)
                {
                    if (!moduleNameList.Contains(moduleNames[i]))
                    {
                        moduleNameList.Add(moduleNames[i]);
                    }
                }
                moduleNameList.Sort();
            }
            catch (AggregateException ex)
            {
                foreach (var innerEx in ex.InnerExceptions)
                {
                    if (innerEx is NullReferenceException)
                        Helper.OutputLog(LogMessageSeverity.Warning, innerEx.Message);
                }
                return;
            }
            catch (Exception rEx)
            {
                Helper.OutputLog(LogMessageSeverity.Warning, rEx.Message);
            }
        }
        /// <summary>
        /// Called by CloseCommand and after a successful creation. It releases the temporary wire
        /// list, closes the right-hand tool window and clears the station selection.
        /// </summary>
        private void Close()
        {
            _TempWireList?.Clear();
            _TempWireList = null;
            UIManager.Instance.CloseRightTWControl();
            Selection.SelectedObjects.Clear();
        }
        /// <summary>
        /// The parameter is the display string of a pending path. It matches the bare name either
        /// exactly or as a prefix followed by two spaces and "[", so "Part_1_Pth_1  [G1]" matches
        /// "Part_1_Pth_1".
        /// </summary>
        private void RemovePath(object ob)
        {
            this.SelectedListViewItem = ob.ToString();
            foreach (string item in PathProcedures)
            {
                if (selectedListViewItem == item || selectedListViewItem.StartsWith(item + "  ["))
                {
                    PathProcedures.Remove(item);
                    // The break is required: removing from a collection while a foreach runs over
                    // it would throw on the next step. Only the first match is removed.
                    break;
                }
            }
            foreach (RsPathProcedure item in RSPathProcedures)
            {
                if (selectedListViewItem == item.Name || selectedListViewItem.StartsWith(item.Name + "  ["))
                {
                    RSPathProcedures.Remove(item);
                    break;
                }
            }
            PathProceduresWithMKG.Remove(SelectedListViewItem);
        }

        /// <summary>
        /// The three commands below are created on first read and reused after that.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return this._closeCommand ?? (this._closeCommand = new RelayCommand(param => this.Close()));
            }
        }
        public ICommand RemovePathCommand
        {
            get
            {
                return this._removeCommand ?? (this._removeCommand = new RelayCommand(RemovePath));
            }
        }
        public ICommand CreateProcessPath
        {
            get
            {
                return this._createProcessPath ?? (this._createProcessPath = new RelayCommand(param => this.ProcessPathCreation()));
            }
        }

        /// <summary>
        /// Backing field of CreateProcessPath, filled the first time that getter runs.
        /// </summary>
        public ICommand _createProcessPath;
        public ICommand RegionChangedCmd
        {
            get
            {
                return regionChangedCmd;
            }
            set
            {
                regionChangedCmd = value;
                NotifyPropertyChanged("RegionChangedCmd");
            }
        }
        public ICommand WorkPieceChanged
        {
            get
            {
                return workPieceChanged;
            }
            set
            {
                workPieceChanged = value;
                NotifyPropertyChanged("WorkPieceChanged");
            }
        }
        public ObservableCollection<PpPathProcedureType> PathTypeCollection
        {
            get
            {
                return _pathTypeCollection;
            }
            set
            {
                _pathTypeCollection = value;
                NotifyPropertyChanged("PathTypeCollection");
            }
        }

        public string PartName
        {
            get { return _partName; }
            set
            {
                _partName = value;
                NotifyPropertyChanged("PartName");
            }
        }

        /// <summary>
        /// The constructor picks its first entry as the default SelectedPartProgram.
        /// </summary>
        public List<RsPathProcedure> PartProcedures
        {
            get { return partProcedures; }
            set { partProcedures = value; NotifyPropertyChanged("PartProcedures"); }
        }
        public ObservableCollection<string> PathProcedures
        {
            get { return pathProcedures; }
            set { pathProcedures = value; NotifyPropertyChanged("PathProcedures"); }
        }
        public ObservableCollection<RsPathProcedure> RSPathProcedures
        {
            get { return rspathProcedures; }
            set { rspathProcedures = value; NotifyPropertyChanged("RSPathProcedures"); }
        }
        public ObservableCollection<string> PathProceduresWithMKG
        {
            get { return pathProceduresWithMKG; }
            set { pathProceduresWithMKG = value; NotifyPropertyChanged("PathProceduresWithMKG"); }
        }
        public string SelectedModule
        {
            get
            {
                return selectedModule;
            }
            set
            {
                selectedModule = value;
                NotifyPropertyChanged("SelectedModule");
            }
        }
        public string SelectedListViewItem
        {
            get { return selectedListViewItem; }
            set { selectedListViewItem = value; NotifyPropertyChanged("SelectedListViewItem"); }
        }
        public List<string> ModuleNameList
        {
            get { return moduleNameList; }
            set
            {
                moduleNameList = value;
                NotifyPropertyChanged("ModuleNameList");
            }
        }
        public ObservableCollection<GraphicComponent> PartComponentCollection
        {
            get
            {
                return _partComponentCollection;
            }
            set
            {
                _partComponentCollection = value;
                NotifyPropertyChanged("PartComponentCollection");
            }
        }
        public Visibility IsPartTypeSelected
        {
            get
            {
                return _isPartTypeSelected;
            }
            set
            {
                _isPartTypeSelected = value;
                NotifyPropertyChanged("IsPartTypeSelected");
            }
        }
        public Visibility IsPathTypeSelected
        {
            get
            {
                return _isPathTypeSelected;
            }
            set
            {
                _isPathTypeSelected = value;
                NotifyPropertyChanged("IsPathTypeSelected");
            }
        }
        public Visibility NoWorkpieceSelected
        {
            get
            {
                return _noWorkpieceSelected;
            }
            set
            {
                _noWorkpieceSelected = value;
                NotifyPropertyChanged("NoWorkpieceSelected");
            }
        }
        public Visibility NoWorkpieceSelected2
        {
            get
            {
                return _noWorkpieceSelected2;
            }
            set
            {
                _noWorkpieceSelected2 = value;
                NotifyPropertyChanged("NoWorkpieceSelected2");
            }
        }
        public ObservableCollection<GraphicComponentGroup> MarkUpGroupList
        {
            get { return markupGroupList; }
            set { markupGroupList = value; NotifyPropertyChanged("MarkUpGroupList"); }
        }

        /// <summary>
        /// The getter also resets the station selection through ClearSelection, so each read has
        /// that side effect.
        /// </summary>
        public GraphicComponent SelectedWorkPiece
        {
            get
            {
                ClearSelection();
                return _selectedCmbItem;
            }
            set
            {
                _selectedCmbItem = value;
                ClearSelection();
                NotifyPropertyChanged("SelectedWorkPiece");
            }
        }
        /// <summary>
        /// Changing this does not by itself update visibility or the proposed name;
        /// RegionChangedCmd does that.
        /// </summary>
        public PpPathProcedureType SelectedPathCmbItem
        {
            get
            {
                return _selectedPathCmbItem;
            }
            set
            {
                _selectedPathCmbItem = value;
                NotifyPropertyChanged("SelectedPathCmbItem");
            }
        }
        public GraphicComponentGroup SelectedMarkUpGroup
        {
            get { ShowMarkUp(); return _selectedMarkUpGroup; }
            set { _selectedMarkUpGroup = value; ShowMarkUp(); NotifyPropertyChanged("SelectedMarkUpGroup"); }
        }
        /// <summary>
        /// When the type is ProcessPath, PartNodeCreation adds the call to the new path into this
        /// procedure.
        /// </summary>
        public RsPathProcedure SelectedPartProgram
        {
            get
            {
                return _selectedPartProgram;
            }
            set
            {
                _selectedPartProgram = value;
                NotifyPropertyChanged("SelectedPartProgram");
            }
        }
        #endregion Public members
    }
    #endregion
}
