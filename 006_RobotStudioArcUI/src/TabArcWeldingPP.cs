/*
 * Builds the arc-welding ribbon tabs and reacts to what the user does in the station editor.
 * Ribbon groups and command buttons are created here, and every registered button is wired to one
 * shared enable-state handler and one shared execute handler. Host events for project-object
 * changes, selection, tab switches, simulator state and command execution keep the path,
 * multi-move, template and workpiece trees in step. The execute handler dispatches on command id:
 * it opens panes, animates MoveTo over the selection, manages process templates and generic data,
 * and starts simulations. Simulation commands build a fresh configuration through
 * SynchronizeAndSetupSimulation and SetupSimulation and keep the returned cleanup object in a
 * field, which the simulator state handler consumes when the run completes. InitTab must run
 * before any button works, and UninitTab detaches the same handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudioArc.VR;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.ProcessPac;
using RobotStudio.API.Internal;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Template_Manager;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Markup;
using System.Threading;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;
using static DRAVEVIO.Robotics.RobotStudio.Selection;
using Path = System.IO.Path;
using DRAVEVIO.Robotics.RobotStudio.Controllers;
using System.Diagnostics;
using DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser;
using DRAVEVIOInternal.GUISupport;
using RobApi = global::RobotStudio.Services.RobApi;
using ApiExtension = global::RobotStudio.API.Internal.ApiExtensionMethods;
namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public partial class TabArcWeldingPP
    {
        // Command bar suppliers
        private readonly List<CommandBarButton> _cmdBarBtnList = new List<CommandBarButton>();
        /// <summary>
        /// AddCmdBarComboBoxIntoGroup appends combo boxes here. No handlers are attached to them in
        /// this class.
        /// </summary>
        private readonly List<CommandBarComboBox> _cmdBarCBList = new List<CommandBarComboBox>();
        /// <summary>
        /// AddCmdBarGalleryPopupIntoGroup appends gallery popups here after attaching
        /// cmdBarGalleryPopup_UpdateContent to each one's UpdateContent event.
        /// </summary>
        private readonly List<CommandBarGalleryPopup> _cmdBarGalleryPopupList = new List<CommandBarGalleryPopup>();

        /// <summary>
        /// InitArcTab creates this tab with the id "ArcWeldingTab" and inserts it as the first
        /// ribbon tab. UIEnvironment_ActiveRibbonTabChanged compares the active tab id with that
        /// same literal, and UIEnvironment_ExecutedCommand compares the active tab with this
        /// property to decide whether imported parts become workpieces. The id and the literal must
        /// therefore stay in step.
        /// </summary>
        public RibbonTab RibbonTabArcWelding
        {
            get;
            private set;
        } // Arc Welding Tab

        /// <summary>
        /// InitComponentsTab creates this tab hidden at ribbon index 1. RemoveWorkpieceTab takes it
        /// out of the ribbon again and resets the property to null.
        /// </summary>
        public RibbonTab RibbonTabWorkpiece
        {
            get;
            private set;
        }

        public RibbonTab RibbonTabModify
        {
            get;
            private set;
        }

        /// <summary>
        /// Maps a command id to the text shown as the reason that command is disabled. The field is
        /// static, so every instance shares one table. Entries are only overwritten, never removed.
        /// An empty string is stored when the host's own play command is already disabled.
        /// </summary>
        private static readonly Dictionary<string, string> CmdId2DisableReason = new Dictionary<string, string>();

        private RibbonGroup group;

        private const string _ProcessMarkupId = "Arc_VrProcessMarkup";
        private const string _ProcessMarkupCaption = "Markup";

        public UCPropertyPaneHost PropertyPane
        { get; set; }

        /// <summary>
        /// Placed in the Identify Workpiece group. The online stream command sets its enable mode
        /// to Never while the stream panes are open and back to Always when they close.
        /// </summary>
        CommandBarPopup cmdPopUp;
        /// <summary>
        /// Static field reloaded through CommandBarComboBox.FromID each time the sync-and-play
        /// button state is queried, and read by the online stream command to lock the program
        /// selector. Simulator_StateChanged and the play command cases declare locals with this
        /// same name, which hide the field inside those blocks.
        /// </summary>
        private static CommandBarComboBox programsComboBox;
        /// <summary>
        /// Locked together with the program selector while the online stream panes are shown, and
        /// unlocked when they close.
        /// </summary>
        CommandBarComboBox freeHandReferencecmdBox;

        public DRAVEVIO.Robotics.RobotStudioArc.Online.UcRcInterfacePaneHost OnelineStream
        { get; set; }

        public DRAVEVIO.Robotics.RobotStudioArc.Online.UcRcControlPaneHost RcControlPaneHost
        { get; set; }

        /// <summary>
        /// Cancellation source for robot moves. The MoveTo command and
        /// SynchronizeAndSetupSimulation each replace it with a new instance before moving, so
        /// Cancel on this field reaches only the most recently started move. A second MoveTo click
        /// during a run calls Cancel instead of starting another run.
        /// </summary>
        CancellationTokenSource _Cts = new CancellationTokenSource();
        static ToolWindow _MarkupInterface = null;
        /// <summary>
        /// The last move instruction animated by the MoveTo command. It is cleared at the start of
        /// each run and handed to ExecuteMoveToAnimated so the previous node loses its highlight.
        /// When the run ends it is stored as the task's last executed instruction.
        /// </summary>
        RsMoveInstruction prevInstruction = null;
        /// <summary>
        /// Coordinated counterpart of prevInstruction, as returned by
        /// MathHelper.GetCoordRsMoveInstruction. It is highlighted, reset and recorded alongside
        /// prevInstruction.
        /// </summary>
        RsMoveInstruction prevCoordInstruction = null;

        /// <summary>
        /// Static flag set while the MoveTo loop runs and cleared in its finally block. While it is
        /// set, a further MoveTo click cancels the running move instead of starting one, and the
        /// markup properties button reports itself disabled.
        /// </summary>
        static bool IsMoveToExecuting = false;

        /// <summary>
        /// Cleanup object returned by SynchronizeAndSetupSimulation for a simulation this tab
        /// started. When the simulation completes, Simulator_StateChanged uses it to restore
        /// objects and report controller messages, then sets it back to null so a later completion
        /// does not repeat the cleanup.
        /// </summary>
        Simulation.PostMotionCleanupPP _SimulationPostCleanupObject = null;



        /// <summary>
        /// InitArcTab runs first so the arc tab takes index 0, and the workpiece tab inserted at
        /// index 1 then lands right after it. Events are subscribed only once both tabs exist.
        /// </summary>
        internal void InitTab()
        {
            InitArcTab();
            InitComponentsTab();
            SubscribeUIEnvironmentEvents();
        }

        /// <summary>
        /// UninitTab detaches each handler attached here. Calling this method again without
        /// UninitTab in between attaches every handler a second time, and each event then runs its
        /// handler twice.
        /// </summary>
        public void SubscribeUIEnvironmentEvents()
        {
            //subscribe events
            UIEnvironment.ExecutedCommand += UIEnvironment_ExecutedCommand;
            UIEnvironment.ExecutingCommand += UIEnvironment_ExecutingCommand;
            ProjectObject.ProjectObjectChanged += Project_ProjectObjectChanged;
            UIEnvironment.ActiveRibbonTabChanged += UIEnvironment_ActiveRibbonTabChanged;

            Simulator.StateChanged += Simulator_StateChanged;

            SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
        }

        /// <summary>
        /// Runs on every simulator state change. The cleanup block runs only for a completed
        /// simulation that this tab set up with at least one task. The button updates after it run
        /// for every state. Because the method is async void, the host's event call returns at the
        /// first await while the cleanup continues.
        /// </summary>
        private async void Simulator_StateChanged(object sender, EventArgs e)
        {
            if (Simulator.State == SimulationState.Completed && _SimulationPostCleanupObject != null && _SimulationPostCleanupObject.SimulationTaskNameList.Count > 0)
            {
                // Restores the station objects recorded by the cleanup object, then waits one
                // second before the collected error and warning lists are read.
                await _SimulationPostCleanupObject.TryRestoreAllObjects();

                await System.Threading.Tasks.Task.Delay(1000);

                // Controller errors produce a blocking message box. Otherwise only the warning
                // count is logged, for example "Simulation ended 3 Warning messages added".
                if (_SimulationPostCleanupObject.ErrorMessages.Count > 0)
                {
                    MessageBox.Show(_SimulationPostCleanupObject.GetControllerErrorText(), "Controller error during simulation", MessageBoxButtons.OK, MessageBoxIcon.Hand );
                }
                else
                {
                    Logger.AddMessage(new LogMessage("Simulation ended " + _SimulationPostCleanupObject.WarningMessages.Count.ToString() + " Warning messages added"));
                }

                // The message collector is switched off and the field cleared, so a later
                // Completed event with no new run skips this block.
                await _SimulationPostCleanupObject.DisableMessageCollector();
                _SimulationPostCleanupObject = null;

                object option = Options.GetValue("RobotStudio", "Simulator.FullSpeed");
                if (option is bool)
                {
                    Simulator.FullSpeed = (bool)option;
                }
                Simulator.SimulationSpeed = (double)Options.GetValue("RobotStudio", "Simulator.Speed");
                Simulator.Resolution = Convert.ToDouble(Options.GetValue("RobotStudio", "Simulator.Resolution"));

            }
            // The full simulation button's Tag records whether the simulator is paused. Its
            // caption is copied from the play button returned by UIHelper, so the label follows
            // that button's text.
            CommandBarButton cmdID = CommandBarButton.FromID("Rbn_Full_Simulation_ID");
            if (null != cmdID)
            {
                cmdID.Tag = Simulator.State == SimulationState.Paused;
                cmdID.Caption = UIHelper.GetCmdBarSimulatePlay().Caption;

                // This local hides the static field of the same name. The program selector is
                // locked while a simulation runs and unlocked in every other state, including
                // paused and completed.
                CommandBarComboBox programsComboBox = CommandBarComboBox.FromID("RBN_PROGRAM_COMBO_BOX_ID");
                if (Simulator.State == SimulationState.Running)
                {
                    programsComboBox.Enabled = false;
                }
                else {
                    programsComboBox.Enabled = true;
                }
            }
            // Sync-and-play is hidden while the simulation is paused. A paused run is continued
            // through the full simulation button, which resumes when paused.
            CommandBarButton cmdIDSyncPlay = CommandBarButton.FromID("RbnMenuId_SyncAndPlayActivePath");
            if (null != cmdIDSyncPlay)
            {
                if (Simulator.State == SimulationState.Paused)
                {
                    cmdIDSyncPlay.Visible = false;
                }
                else {
                    cmdIDSyncPlay.Visible = true;
                }
            }
        }

        /// <summary>
        /// Switching to the arc tab with a station open performs a pending project browser refresh
        /// once and clears its flag, then highlights the active task's node. Switching to the Home
        /// tab refreshes the object browser tree. The object browser window is looked up on every
        /// tab change, with or without a station.
        /// </summary>
        private void UIEnvironment_ActiveRibbonTabChanged(object sender, System.EventArgs e)
        {
            if (Station.ActiveStation != null && UIEnvironment.ActiveRibbonTab.Id == "ArcWeldingTab")
            {
                if (ArcStation.Instance.IsBrowserRefreshNeeded)
                {
                    UIManager.Instance.RefreshProjectBrowser();
                    ArcStation.Instance.IsBrowserRefreshNeeded = false;
                }
                UIManager.Instance.PowerPacPathBrowser.HighlightNode(ArcStation.Instance.ActiveTask?.ID, true);
            }
            // refresh browser to match right click menu
            IObjectBrowser objectBrowser = UIEnvironment.Windows["ObjectBrowser"].Control as IObjectBrowser;
            if (Station.ActiveStation != null && UIEnvironment.ActiveRibbonTab.Equals(UIEnvironment.RibbonTabs["Home"]))
            {
                objectBrowser.TreeView.Refresh(true);
            }

        }

        /// <summary>
        /// Keeps the path browser, multi-move view and template nodes in step with edits to station
        /// objects. The type checks run in order, so an object matching an earlier branch never
        /// reaches a later one. Unless a branch returns early, the handler finishes by highlighting
        /// the active task node again. Every exception is logged, so nothing is thrown back into
        /// the host's event.
        /// </summary>
        private void Project_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            // Bulk operations can set this global flag to skip all handling while they change many
            // objects.
            if (AppSettings.BlockProjectObjectChangedEvent)
            {
                return;
            }
            try
            {
                if (e.ChangedObject == null)
                {
                    return;
                }

                // An argument change refreshes the node of the instruction that owns the argument.
                // If the argument has no instruction parent, or the instruction has no browser
                // node, the handler stops without highlighting anything.
                if (e.ChangedObject is RsInstructionArgument)
                {
                    RsInstructionArgument argument = e.ChangedObject as RsInstructionArgument;
                    RsInstruction instruction = argument.Parent as RsInstruction;
                    if (instruction == null)
                    {
                        return;
                    }

                    ArcInstructionNode node = NodeHelper.GetNodeFromUniqueId(instruction.UniqueId);
                    if (node == null)
                    {
                        return;
                    }
                    // The tree's node property-changed subscription is detached during the node
                    // update and attached again afterwards, so the tree's own handler does not run
                    // for these programmatic changes.
                    UIManager.Instance.PowerPacPathBrowser.pathTreeView.WpfTree.UnsubscribeNodePropertyChanged();
                    node.UpdateTreeNode();
                    node.UpdateTreeNodeText();
                    UIManager.Instance.PowerPacPathBrowser.pathTreeView.WpfTree.SubscribeNodePropertyChanged();
                    // Only action instructions whose name starts with "SetBrush", compared
                    // ignoring case, continue to the final highlight. Every other instruction
                    // returns here. An action named "setbrushstart" continues, while a move
                    // instruction returns.
                    if (!(instruction is RsActionInstruction) || !instruction.Name.StartsWith("SetBrush", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return;
                    }
                }
                else if (e.ChangedObject is RsPathProcedure)
                {
                    if (e.ChangeType == ProjectObjectChangeType.AttributeModified || e.ChangeType == ProjectObjectChangeType.NameChanged)
                    {

                        if ((e.ChangeType == ProjectObjectChangeType.Moved)) { return; }

                        // The as-cast yields null when the node for this id is not a
                        // NodeProcedure, and then nothing is refreshed.
                        NodeProcedure node = NodeHelper.GetNodeFromUniqueId(e.ChangedObject.UniqueId) as NodeProcedure;
                        if (node != null)
                        {
                            UIManager.Instance.PowerPacPathBrowser.pathTreeView.WpfTree.UnsubscribeNodePropertyChanged();
                            node.UpdateTreeNode();
                            node.UpdateTreeNodeText();
                            UIManager.Instance.RefreshProjectBrowser();
                            UIManager.Instance.PowerPacPathBrowser.pathTreeView.WpfTree.SubscribeNodePropertyChanged();
                        }
                    }
                }
                else if (e.ChangedObject is RsPathCallInstruction)
                {
                    // Removing or renaming a path call rebuilds the whole path tree rather than
                    // updating a single node.
                    if (e.ChangeType == ProjectObjectChangeType.Removed || e.ChangeType == ProjectObjectChangeType.NameChanged)
                    {
                        UIManager.Instance.PowerPacPathBrowser.RefreshProjectTreeNodes();
                    }
                }
                else if (e.ChangedObject is RsTarget)
                {
                    // A renamed or modified target refreshes the browser node of every instruction
                    // that references its robtarget declaration. Targets without a parent are
                    // skipped. If the robtarget is not an RsDataDeclaration the cast throws, and
                    // the outer catch logs the exception.
                    RsTarget target = e.ChangedObject as RsTarget;
                    if (e.ChangeType == ProjectObjectChangeType.AttributeModified || e.ChangeType == ProjectObjectChangeType.NameChanged)
                    {
                        if (target.Parent == null)
                        {
                            return;
                        }
                        List<RsInstruction> referenceList = ((RsDataDeclaration)target.RobTarget).GetReferencingInstructions().ToList(); ;
                        foreach (RsInstruction reference in referenceList)
                        {
                            UIManager.Instance.PowerPacPathBrowser.UpdateBrowserNode(reference.UniqueId);
                        }
                    }
                }
                else if (e.ChangedObject is RsInstruction)
                {
                    RsInstruction instruction = e.ChangedObject as RsInstruction;
                    if (e.ChangeType == ProjectObjectChangeType.AttributeModified || e.ChangeType == ProjectObjectChangeType.NameChanged)
                    {
                        UIManager.Instance.PowerPacPathBrowser.UpdateBrowserNode(instruction.UniqueId);
                        // The multi-move node is updated only while at least one task node is
                        // selected in the multi-move view.
                        if (MultiMoveBrowserViewModel.SelectedTaskNodes != null && MultiMoveBrowserViewModel.SelectedTaskNodes.Count > 0)
                        {
                            MultiMoveNodeHelper.UpdateNode(MultiMoveNodeHelper.GetNode(instruction));
                        }
                    }
                    else if (e.ChangeType == ProjectObjectChangeType.Removed && instruction.Parent == null)
                    {                        
                        //Delete multpane node too
                        UIManager.Instance.PowerPacPathBrowser.RefreshProjectTreeNodes();
                    }
                }
                else if (e.ChangedObject is RsTask)
                {
                    if (e.ChangeType == ProjectObjectChangeType.AttributeModified || e.ChangeType == ProjectObjectChangeType.NameChanged) 
                    {
                        // A renamed or modified task updates only that task's node and its text. A
                        // node that is not a NodeTask gives null from the cast and is skipped.
                        NodeTask node = NodeHelper.GetNodeFromUniqueId(e.ChangedObject.UniqueId) as NodeTask;
                        if (node != null)
                        {
                            node.UpdateTreeNode();
                            node.UpdateTreeNodeText();
                        }
                    }
                }
                else if (e.ChangedObject is ArcProcess || e.ChangedObject is ArcTemplates)
                {
                    // Changes to a process or to the template collection refresh the templates
                    // node and then the whole project browser.
                    if (e.ChangeType == ProjectObjectChangeType.AttributeModified || e.ChangeType == ProjectObjectChangeType.NameChanged)
                    {
                        NodeTemplates.Instance.RefreshTreeNode();
                        UIManager.Instance.RefreshProjectBrowser();
                    }
                }

                // The active task's node is highlighted again after any refresh above. When no
                // task is active, the null-conditional passes a null id.
                UIManager.Instance.PowerPacPathBrowser.HighlightNode(ArcStation.Instance.ActiveTask?.ID, true);
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Acts only when exactly one object is selected and that object is an instruction or a
        /// target. If the path browser window is open, it is brought to the front and told to sync
        /// its own selection with the target or instruction. Otherwise nothing happens.
        /// </summary>
        private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {
            object singleObject = SelectedObjects.SingleSelectedObject;
            RsInstruction instruction = singleObject as RsInstruction;
            if (instruction != null || singleObject is RsTarget)
            {
                if (UIEnvironment.Windows.Contains(UIManager.Instance.PowerPacPathBrowser.BrowserToolWindow))
                {
                    UIManager.Instance.PowerPacPathBrowser.BrowserToolWindow.ActiveTab = true;

                    if (singleObject is RsTarget)
                    {
                        UIManager.Instance.PowerPacPathBrowser.SetTargetSelection();
                    }
                    else
                    {
                        UIManager.Instance.PowerPacPathBrowser.SetInstructionSelection();
                    }
                }
            }
        }
        private void InitComponentsTab()
        {
            RibbonTabWorkpiece = null;

            // The property is set to null just before this check, so every call builds a new
            // workpiece tab at index 1, fills it and hides it. Calling this twice without
            // RemoveWorkpieceTab leaves the earlier tab in the ribbon.
            if (RibbonTabWorkpiece == null)
            {
                RibbonTabWorkpiece = new RibbonTab("FunctionsTabPanel", ResManager.GetString("Arc Panel"));
                UIEnvironment.RibbonTabs.Insert(1, RibbonTabWorkpiece);

                AddRibbonTabsWorkpieceFunctions();

                AddProcessFunctions();
                AddGenericDataFunctions();

                RibbonTabWorkpiece.Visible = false;
            }
        }


        private void AddRibbonTabsWorkpieceFunctions()
        {
            // One three-entry layout array is shared by every control placed in the group.
            RibbonControlLayout[] layoutButtonRow23 = new RibbonControlLayout[3];
          
            RibbonGroup rbnGroupComponents = new RibbonGroup("Rbn_ImportGroup_ID", ResManager.GetString("Identify Workpiece"));
            RibbonTabWorkpiece.Groups.Add(rbnGroupComponents);
            // The import buttons come from UIHelper and get this tab's handlers.
            // UIEnvironment_ExecutingCommand and UIEnvironment_ExecutedCommand track the
            // components they add by the ids "FileImportGeometry" and "FileImportLibrary".
            CommandBarButton cmdBarBtnImportGeometry = UIHelper.GetCmdBarFileImportGeometry();                        
            AddRSCmdBarButton(cmdBarBtnImportGeometry, rbnGroupComponents, layoutButtonRow23);

            CommandBarButton cmdBarBtnImportSmartComponent = UIHelper.GetCmdBarFileImportLibrary();
            AddRSCmdBarButton(cmdBarBtnImportSmartComponent, rbnGroupComponents, layoutButtonRow23);

            AddCmdBarPopUpBtnIntoGroup(cmdPopUp, rbnGroupComponents, layoutButtonRow23);
        }


        /// <summary>
        /// Each template command is looked up by id, and it is created with a caption and help text
        /// from resources only when no button with that id exists yet. Repeated calls therefore
        /// reuse the same button object. The ids match cases in cmd_ExecuteCommand, which carries
        /// out the edit, copy, save-as and delete actions.
        /// </summary>
        private void AddProcessFunctions()
        {
            RibbonControlLayout[] layoutButtonRow23 = new RibbonControlLayout[3];
            RibbonGroup rbnGroupProcessCommands = new RibbonGroup("ProcessTemplates", ResManager.GetString("PROCESS_TEMPLATES"));
            CommandBarButton cmdBarBtnTemplatesProperties = CommandBarButton.FromID("TemplatesProperties_ID");
            if (null == cmdBarBtnTemplatesProperties)
            {
                cmdBarBtnTemplatesProperties = new CommandBarButton("TemplatesProperties_ID", ResManager.GetString("PROCESS_EDIT"));
                cmdBarBtnTemplatesProperties.HelpText = ResManager.GetString("PROCESS_PROPERTIES_HELP_TEXT");
            }
            AddCmdBarBtnIntoGroup(cmdBarBtnTemplatesProperties, rbnGroupProcessCommands, layoutButtonRow23);
            CommandBarButton cmdBarBtnCreateTemplateCopy = CommandBarButton.FromID("TemplateCreateCopy_ID");
            if (null == cmdBarBtnCreateTemplateCopy)
            {
                cmdBarBtnCreateTemplateCopy = new CommandBarButton("TemplateCreateCopy_ID", ResManager.GetString("PROCESS_CREATE_COPY"));
                cmdBarBtnCreateTemplateCopy.HelpText = ResManager.GetString("PROCESS_CREATE_COPY_HELP_TEXT");
            }
            AddCmdBarBtnIntoGroup(cmdBarBtnCreateTemplateCopy, rbnGroupProcessCommands, layoutButtonRow23);

            CommandBarButton cmdBarBtnCreateTemplateSaveAs = CommandBarButton.FromID("TemplateSaveAs_ID");
            if (null == cmdBarBtnCreateTemplateSaveAs)
            {
                cmdBarBtnCreateTemplateSaveAs = new CommandBarButton("TemplateSaveAs_ID", ResManager.GetString("PROCESS_SAVE_AS"));
                cmdBarBtnCreateTemplateSaveAs.HelpText = ResManager.GetString("PROCESS_SAVE_AS_HELP_TEXT");
            }
            AddCmdBarBtnIntoGroup(cmdBarBtnCreateTemplateSaveAs, rbnGroupProcessCommands, layoutButtonRow23);

            CommandBarButton cmdBarBtnDeleteTemplate = CommandBarButton.FromID("TemplateDelete_ID");
            if (null == cmdBarBtnDeleteTemplate)
            {
                cmdBarBtnDeleteTemplate = new CommandBarButton("TemplateDelete_ID", ResManager.GetString("PROCESS_DELETE"));
                cmdBarBtnDeleteTemplate.HelpText = ResManager.GetString("PROCESS_DELETE_HELP_TEXT");
            }

            AddCmdBarBtnIntoGroup(cmdBarBtnDeleteTemplate, rbnGroupProcessCommands, layoutButtonRow23);
        }
        /// <summary>
        /// Uses the same lookup-or-create pattern as AddProcessFunctions, but with fixed English
        /// captions and help texts. In cmd_ExecuteCommand the Create New and Create Copy buttons
        /// open the same form with the same argument.
        /// </summary>
        private void AddGenericDataFunctions()
        {
            RibbonControlLayout[] layoutButtonRow23 = new RibbonControlLayout[3];
            RibbonGroup rbnGroupGenericDataCommands = new RibbonGroup("GenericData", "Generic Data");
            CommandBarButton cmdBarBtnSyncToRapid = CommandBarButton.FromID("GenericDataSyncronizeToRapid_ID");
            if (null == cmdBarBtnSyncToRapid)
            {
                cmdBarBtnSyncToRapid = new CommandBarButton("GenericDataSyncronizeToRapid_ID", "SyncronizeToRapid");
                cmdBarBtnSyncToRapid.HelpText = "Syncronize selected data to Rapid";
            }
            AddCmdBarBtnIntoGroup(cmdBarBtnSyncToRapid, rbnGroupGenericDataCommands, layoutButtonRow23);
            CommandBarButton cmdBarBtnSyncToStation = CommandBarButton.FromID("GenericDataSyncronizeToStation_ID");
            if (null == cmdBarBtnSyncToStation)
            {
                cmdBarBtnSyncToStation = new CommandBarButton("GenericDataSyncronizeToStation_ID", "SyncronizeToStation");
                cmdBarBtnSyncToStation.HelpText = "Syncronize selected data to the station";
            }
            AddCmdBarBtnIntoGroup(cmdBarBtnSyncToStation, rbnGroupGenericDataCommands, layoutButtonRow23);
            CommandBarButton cmdBarBtnDelete = CommandBarButton.FromID("GenericDataDelete_ID");
            if (null == cmdBarBtnDelete)
            {
                cmdBarBtnDelete = new CommandBarButton("GenericDataDelete_ID", "Delete");
                cmdBarBtnDelete.HelpText = "Only unused data can be deleted";
            }
            AddCmdBarBtnIntoGroup(cmdBarBtnDelete, rbnGroupGenericDataCommands, layoutButtonRow23);
            CommandBarButton cmdBarBtnCreate = CommandBarButton.FromID("GenericDataCreateNew_ID");
            if (null == cmdBarBtnCreate)
            {
                cmdBarBtnCreate = new CommandBarButton("GenericDataCreateNew_ID", "Create New");
                cmdBarBtnCreate.HelpText = "Create a new instance of the selected type from default";
            }
            AddCmdBarBtnIntoGroup(cmdBarBtnCreate, rbnGroupGenericDataCommands, layoutButtonRow23);
            CommandBarButton cmdBarBtnCreateCopy = CommandBarButton.FromID("GenericDataCreateCopy_ID");
            if (null == cmdBarBtnCreateCopy)
            {
                cmdBarBtnCreateCopy = new CommandBarButton("GenericDataCreateCopy_ID", "Create Copy");
                cmdBarBtnCreateCopy.HelpText = "Create a copy of selected data";
            }
            AddCmdBarBtnIntoGroup(cmdBarBtnCreateCopy, rbnGroupGenericDataCommands, layoutButtonRow23);
            CommandBarButton cmdBarBtnProperties = CommandBarButton.FromID("GenericDataProperties_ID");
            if (null == cmdBarBtnProperties)
            {
                cmdBarBtnProperties = new CommandBarButton("GenericDataProperties_ID", "Show Properties");
                cmdBarBtnProperties.HelpText = "Show properties window";
            }
            AddCmdBarBtnIntoGroup(cmdBarBtnProperties, rbnGroupGenericDataCommands, layoutButtonRow23);

        }


        /// <summary>
        /// Passed as the progress callback to SynchronizeAsync so sync progress is shown in the
        /// progress pane.
        /// </summary>
        private void SyncProgress(double progress)
        {
            ProgressPane.OnProgress(progress);
        }

        /// <summary>
        /// Popups placed here are forced to stay enabled. A null popup or group is skipped without
        /// error.
        /// </summary>
        private void AddCmdBarPopUpBtnIntoGroup(CommandBarPopup cmdBarPopup, RibbonGroup rbnGroup, RibbonControlLayout[] ribbonControlLayout)
        {
            if (cmdBarPopup != null && rbnGroup != null)
            {
                cmdBarPopup.Enabled = CommandBarPopupEnableMode.Always;
                rbnGroup.Controls.Add(cmdBarPopup);
                rbnGroup.SetControlLayout(cmdBarPopup, ribbonControlLayout);
            }
        }

        /// <summary>
        /// Marks the GraphicComponent held in the clicked button's Tag as an arc workpiece. The
        /// attribute is removed first so that adding it cannot clash with an existing key. The
        /// component is then added to the components browser, the selection is cleared and the
        /// workpiece tree refreshed. One undo step wraps all of it; when the Tag is not a
        /// GraphicComponent, that step is opened and closed with no change.
        /// </summary>
        private static void menuItemPanel2_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            try
            {
                PPUndo.UndoStepStart("Identify as Workpiece", false);
                GraphicComponent gc = (sender as CommandBarButton).Tag as GraphicComponent;
                if (gc != null)
                {
                    gc.Attributes.Remove("ArcWorkpiece");
                    gc.Attributes.Add("ArcWorkpiece", true);

                    WorkPieceManager.Instance.AddToComponentsBrowser(gc);
                    SelectedObjects.Clear();
                    NodeWorkpieces.Instance.RefreshTreeNode();
                }
                PPUndo.UndoStepEnd();
            }
            catch (System.Exception error)
            {
                Helper.ErrorLog(error);
            }
        }

        /// <summary>
        /// The import buttons are enabled by default, placed in the group with the shared layout,
        /// recorded in _cmdBarBtnList and given this tab's update and execute handlers.
        /// </summary>
        private void AddRSCmdBarButton(CommandBarButton cmd, RibbonGroup group, RibbonControlLayout[] layoutButtonRow23)
        {
            if (cmd != null && group != null)
            {
                cmd.DefaultEnabled = true;
                group.Controls.Add(cmd);
                group.SetControlLayout(cmd, layoutButtonRow23);

                _cmdBarBtnList.Add(cmd);
                cmd.UpdateCommandUI += new UpdateCommandUIEventHandler(cmd_UpdateCommandUI);
                cmd.ExecuteCommand += new ExecuteCommandEventHandler(cmd_ExecuteCommand);
            }
        }

        private void InitArcTab()
        {
            // Same reset-then-create pattern as InitComponentsTab. Here the tab goes to index 0
            // and stays visible.
            RibbonTabArcWelding = null;
            if (RibbonTabArcWelding == null)
            {
                RibbonTabArcWelding = new RibbonTab("ArcWeldingTab", ResManager.GetString("ArcWelding2"));
                UIEnvironment.RibbonTabs.Insert(0, RibbonTabArcWelding);

                AddRibbonTabs();

                RibbonTabArcWelding.Visible = true;
            }
        }

        private void AddCmdBarGalleryPopupIntoGroup(CommandBarGalleryPopup cmdBarGalleryPopup, RibbonGroup rbnGroup, RibbonControlLayout[] ribbonControlLayout)
        {
            // Each gallery popup gets the content handler, joins the group with the shared layout
            // and is recorded in _cmdBarGalleryPopupList.
            if (cmdBarGalleryPopup != null && rbnGroup != null)
            {
                cmdBarGalleryPopup.UpdateContent += new EventHandler(cmdBarGalleryPopup_UpdateContent);
                rbnGroup.Controls.Add(cmdBarGalleryPopup);
                rbnGroup.SetControlLayout(cmdBarGalleryPopup, ribbonControlLayout);

                _cmdBarGalleryPopupList.Add(cmdBarGalleryPopup);
            }
        }
        private void cmdBarGalleryPopup_UpdateContent(object sender, EventArgs e)
        {
        }

        private void AddCmdBarBtnIntoCmdGallery(CommandBarButton cmdBarBtn, CommandBarGalleryPopup cmdBarGalleryPopup)
        {
            // Gallery buttons are recorded in _cmdBarBtnList, so UninitTab detaches their handlers
            // just like those of group buttons.
            if (cmdBarBtn != null && cmdBarGalleryPopup != null)
            {
                cmdBarBtn.DefaultEnabled = true;
                cmdBarGalleryPopup.GalleryControls.Add(cmdBarBtn);
                _cmdBarBtnList.Add(cmdBarBtn);
                cmdBarBtn.UpdateCommandUI += new UpdateCommandUIEventHandler(cmd_UpdateCommandUI);
                cmdBarBtn.ExecuteCommand += new ExecuteCommandEventHandler(cmd_ExecuteCommand);
            }
        }

        private void AddCmdBarComboBoxIntoGroup(CommandBarComboBox cmdBarCB, RibbonGroup rbnGroup, RibbonControlLayout[] ribbonControlLayout)
        {
            // Items tagged "empty", compared ignoring case, are removed. Then one blank item with
            // that tag is appended at the end before the box is placed in the group. No handlers
            // are attached to combo boxes here.
            if (cmdBarCB != null && rbnGroup != null)
            {
                for (int i = 0; i < cmdBarCB.Items.Count; i++)
                {
                    if (cmdBarCB.Items[i].Tag != null && cmdBarCB.Items[i].Tag.ToString().Equals("empty", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cmdBarCB.Items.Remove(cmdBarCB.Items[i]);
                    }
                }
                cmdBarCB.Enabled = true;
                cmdBarCB.Items.Add(new CommandBarComboBoxItem(string.Empty, "empty"));
                rbnGroup.Controls.Add(cmdBarCB);
                rbnGroup.SetControlLayout(cmdBarCB, ribbonControlLayout);

                // adding to overall call back commandbar list
                _cmdBarCBList.Add(cmdBarCB);
            }
        }

        private void AddCmdBarBtnIntoGroup(CommandBarButton cmdBarBtn, RibbonGroup rbnGroup, RibbonControlLayout[] ribbonControlLayout)
        {
            // The common path for this tab's own buttons. Recording a button in _cmdBarBtnList is
            // what lets UninitTab and ReInitializeEvents find its handlers later.
            if (cmdBarBtn != null && rbnGroup != null)
            {
                cmdBarBtn.DefaultEnabled = true;
                rbnGroup.Controls.Add(cmdBarBtn);
                rbnGroup.SetControlLayout(cmdBarBtn, ribbonControlLayout);

                _cmdBarBtnList.Add(cmdBarBtn);
                cmdBarBtn.UpdateCommandUI += new UpdateCommandUIEventHandler(cmd_UpdateCommandUI);
                cmdBarBtn.ExecuteCommand += new ExecuteCommandEventHandler(cmd_ExecuteCommand);
            }
        }

        private void AddCmdBarBtnIntoCmdBarPopup(CommandBarButton cmdBarBtn, CommandBarPopup cmdBarPopup)
        {
            // Unlike the other helpers, this one does not record the button in _cmdBarBtnList, so
            // UninitTab leaves its handlers attached.
            if (cmdBarBtn != null && cmdBarPopup != null)
            {
                cmdBarBtn.DefaultEnabled = true;
                cmdBarPopup.Controls.Add(cmdBarBtn);
                cmdBarBtn.UpdateCommandUI += new UpdateCommandUIEventHandler(cmd_UpdateCommandUI);
                cmdBarBtn.ExecuteCommand += new ExecuteCommandEventHandler(cmd_ExecuteCommand);
            }
        }


        /// <summary>
        /// The host calls this to ask whether a command should be enabled or checked. The
        /// missing-station check only lowers e.Enabled. Some cases later assign it outright, so a
        /// command can still end up enabled without a station. Most cases end by disabling the
        /// command while the Rbn_OnlineStream_ID button is checked.
        /// </summary>
        private void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {

            // The online stream button is fetched before the sender check. Most cases below read
            // its DefaultChecked state.
            CommandBarButton cmdVRToggle = CommandBarButton.FromID("Rbn_OnlineStream_ID");
            if (!(sender is CommandBarButton))
            {
                return;
            }
            // The simulation gallery popup is enabled or disabled on every query, whichever
            // command triggered it.
            if (Helper.IsRobotStudioSimulationRunning())
            {
                CommandBarGalleryPopup.FromID("RBN_GALLERYPOPUP_SIMULATION_ID").Enabled = CommandBarPopupEnableMode.Never;
            }
            else
            {
                CommandBarGalleryPopup.FromID("RBN_GALLERYPOPUP_SIMULATION_ID").Enabled = CommandBarPopupEnableMode.Always;
            }
            // Check for valid Station
            if (StationHelper.GetStation() == null)
            {
                e.Enabled = false;
            }


            switch (e.Id)// e must not be null
            {
                // Sync-and-play can only be switched off here: when the first program entry (index
                // 0) is selected, when the online stream is open, when a simulation is running, or
                // when it is paused. The combo box is fetched again so the static field follows
                // the current ribbon control.
                case "RbnMenuId_SyncAndPlayActivePath":
                    {
                        programsComboBox = CommandBarComboBox.FromID("RBN_PROGRAM_COMBO_BOX_ID");
                        if (programsComboBox.SelectedItem != null && programsComboBox.SelectedIndex == 0)
                        {
                            e.Enabled = false;
                        }
                        if (cmdVRToggle.DefaultChecked)
                        {
                            e.Enabled = false;
                        }
                        if (Helper.IsRobotStudioSimulationRunning())
                        {
                            e.Enabled = false;
                        }
                        if (Simulator.State == SimulationState.Paused)
                        {
                            e.Enabled = false;
                        }
                    }
                    break;
                // Starts from the state of the play button returned by UIHelper. If that button is
                // disabled, the stored reason is set to an empty string. Otherwise a missing
                // active controller or a running simulation disables the command with a resource
                // text. The checks form an if/else-if chain, so only the first matching reason is
                // stored. The online stream check then applies on top.
                case "Rbn_Full_Simulation_ID":
                    {

                        CommandBarButton cmdID1 = UIHelper.GetCmdBarSimulatePlay();
                        e.Enabled = cmdID1.IsEnabled;

                        if (!cmdID1.IsEnabled)
                        {
                            //Robotstudio disables &if true VR overrides is useless.
                            SetDisableReason(e.Id, "");
                        }
                        else if (ArcStation.Instance == null || ArcStation.Instance.ActiveController == null)
                        {
                            SetDisableReason(e.Id, ResManager.GetString("RBN_DISABLEDREASON_NOACTIVECONTROLLER"));
                            e.Enabled = false;
                        }
                        else if (Helper.IsRobotStudioSimulationRunning())
                        {
                            SetDisableReason(e.Id, ResManager.GetString("RBN_DISABLED_REASON_EXECUTING"));
                            e.Enabled = false;
                        }
                        if (cmdVRToggle.DefaultChecked)
                        {
                            e.Enabled = false;
                        }
                    }
                    break;
                // Play with recording first requires a premium license. Without one it is disabled
                // with the FeatureNotAvailable text, and the controller and running checks are
                // skipped.
                case "Rbn_SimulationGroup_RecordViewer_ID":
                    {
                        CommandBarButton cmdID2 = UIHelper.GetCmdBarSimulatePlayWithRecord();
                        e.Enabled = cmdID2.IsEnabled;

                        if (!UIManager.Instance.IsLicensePremium())
                        {
                            SetDisableReason(e.Id, ResManager.GetString("FeatureNotAvailable"));
                            e.Enabled = false;
                        }
                        else if (ArcStation.Instance == null || ArcStation.Instance.ActiveController == null)
                        {
                            SetDisableReason(e.Id, ResManager.GetString("RBN_DISABLEDREASON_NOACTIVECONTROLLER"));
                            e.Enabled = false;
                        }
                        else if (Helper.IsRobotStudioSimulationRunning())
                        {
                            SetDisableReason(e.Id, ResManager.GetString("RBN_DISABLED_REASON_EXECUTING"));
                            e.Enabled = false;
                        }
                        if (cmdVRToggle.DefaultChecked)
                        {
                            e.Enabled = false;
                        }
                    }
                    break;
                // MoveTo has no check on IsMoveToExecuting, so it stays clickable during a run,
                // and a second click cancels that run. It is disabled while the markup properties
                // button is checked, while the online stream is open, or when there is no active
                // controller.
                case "Rbn_MoveTo_ID":
                    {
                        CommandBarButton cmdBarLabel = CommandBarButton.FromID("Rbn_MarkUp_Properties_ID");
                        if (null != cmdBarLabel && cmdBarLabel.IsChecked)
                        {
                            e.Enabled = false;
                        }
                        if (cmdVRToggle.DefaultChecked)
                        {
                            e.Enabled = false;
                        }

                        if (ArcStation.Instance == null || ArcStation.Instance.ActiveController == null)
                        {
                            SetDisableReason(e.Id, ResManager.GetString("RBN_DISABLEDREASON_NOACTIVECONTROLLER"));
                            e.Enabled = false;
                        }
                    }
                    break;
                 #region buttons that only disabel VR
                // Program creation is enabled only when the active task's controller reports
                // Motoron. This assignment also overrides the earlier station check. When any link
                // in the chain to the controller is missing, the command is disabled with the
                // no-controller reason.
                case "CreateProgram_ID":
                    {
                        {
                            RsIrc5Controller irc5Con = ArcStation.Instance?.ActiveTask?.ParentController?.Irc5Controller;
                            if (irc5Con != null)
                            {
                                if (irc5Con.SystemState == SystemState.Motoron)
                                {
                                    e.Enabled = true;
                                }
                                else
                                {
                                    e.Enabled = false;
                                }
                            }
                            else
                            {
                                SetDisableReason(e.Id, ResManager.GetString("RBN_DISABLEDREASON_NOACTIVECONTROLLER"));
                                e.Enabled = false;
                            }
                        }


                        if (cmdVRToggle.DefaultChecked)
                        {
                            e.Enabled = false;
                        }
                    }
                    break;
                // Markup properties is disabled while a MoveTo run is in progress in any instance,
                // since IsMoveToExecuting is static.
                case "Rbn_MarkUp_Properties_ID":
                    {
                        if (ArcStation.Instance == null || ArcStation.Instance.ActiveController == null)
                        {
                            SetDisableReason(e.Id, ResManager.GetString("RBN_DISABLEDREASON_NOACTIVECONTROLLER"));
                            e.Enabled = false;
                        }

                        // If moveto is currently executing in this instance disable the button
                        if (IsMoveToExecuting)
                        {
                            e.Enabled = false;
                        }

                        if (cmdVRToggle.DefaultChecked)
                        {
                            e.Enabled = false;
                        }
                    }
                    break;

                // Enabled when there is an active graphics view and either interleaved stereo mode
                // is available. Shown as checked while the view is in one of those modes. The
                // online stream state is not consulted for this command.
                case "VR_ID":
                    {
                        GraphicControl graphicControl = GraphicControl.ActiveGraphicControl;
                        e.Enabled = (graphicControl != null) && (GraphicControl.IsStereoModeAvailable(GraphicStereoMode.AnaglyphInterleaved) ||
                            GraphicControl.IsStereoModeAvailable(GraphicStereoMode.Interleaved));
                        e.Checked = (graphicControl != null) && (graphicControl.StereoMode == GraphicStereoMode.AnaglyphInterleaved ||
                            graphicControl.StereoMode == GraphicStereoMode.Interleaved);
                    }
                    break;
                // These commands are disabled only by an open online stream. In every other state
                // the incoming value stands.
                case "Create Process Markup":
                case "Rbn_Editor_ID":
                case "Rbn_Help_ID":
                case "Rbn_Help_About_ID":
                case "ControllerIOSimulator":
                case "TcpTraceTool":
                case "SimulationStep":
                case "SimulationStop":
                //enhancements buttons
                case "ComboFreehandReference":
                case "ViewFreehandModeMove":
                case "ViewFreehandModeRotate":
                case "ViewFreehandModeJogJoint":
                case "ViewFreehandModeJogLinear":
                case "ViewFreehandModeJogReorient":
                case "MenuMultiRobotJog":
                #endregion buttons that only disabel VR
                    {
                        if (cmdVRToggle.DefaultChecked)
                        {
                            e.Enabled = false;
                        }
                        break;
                    }
                // The online stream command needs an active controller. Its own checked state
                // never disables it.
                case "Rbn_OnlineStream_ID":
                    if (ArcStation.Instance == null || ArcStation.Instance.ActiveController == null)
                    {
                        SetDisableReason(e.Id, ResManager.GetString("RBN_DISABLEDREASON_NOACTIVECONTROLLER"));
                        e.Enabled = false;
                    }
                    break;
             
            }
        }

        internal static void LaunchMarkup()
        {
            // A new markup tool is created on every call and shown in the right tool window.
            UCMarkupTool tabWindow = new UCMarkupTool();
            UIManager.Instance.ShowUCIntoRightTW(tabWindow);
        }

        internal static void SetDisableReason(string id, string reason)
        {
            // Adds the reason for a new id or overwrites the one already stored. A null id throws,
            // because Dictionary keys cannot be null.
            if (!CmdId2DisableReason.ContainsKey(id))
            {
                CmdId2DisableReason.Add(id, reason);
            }
            else
            {
                CmdId2DisableReason[id] = reason;
            }
        }

        internal void RemoveWorkpieceTab()
        {
            // Works even when the tab has already been removed. The property is null afterwards in
            // both cases.
            if (RibbonTabWorkpiece != null)
            {
                UIEnvironment.RibbonTabs.Remove(RibbonTabWorkpiece);
            }
            RibbonTabWorkpiece = null;
        }

        /// <summary>
        /// Mirrors SubscribeUIEnvironmentEvents, then removes the workpiece tab, all labels and the
        /// selection, and detaches the handlers of every button in _cmdBarBtnList. Removing a newly
        /// constructed delegate works because delegates compare equal when their target and method
        /// match. The arc tab stays in the ribbon. An exception is logged and skips the remaining
        /// steps.
        /// </summary>
        public void UninitTab()
        {
            try
            {
                //unsubscribe events
                UIEnvironment.ExecutedCommand -= UIEnvironment_ExecutedCommand;
                UIEnvironment.ExecutingCommand -= UIEnvironment_ExecutingCommand;
                ProjectObject.ProjectObjectChanged -= Project_ProjectObjectChanged;
                UIEnvironment.ActiveRibbonTabChanged -= UIEnvironment_ActiveRibbonTabChanged;

                Simulator.StateChanged -= Simulator_StateChanged;

                SelectedObjects.ObjectAdded -= SelectedObjects_ObjectAdded;

                RemoveWorkpieceTab();
                ShowLabelManager.Instance.RemoveAllLabel();
                SelectedObjects.Clear();

                foreach (CommandBarButton cmdBarBtn in _cmdBarBtnList)
                {
                    cmdBarBtn.ExecuteCommand -= new ExecuteCommandEventHandler(cmd_ExecuteCommand);
                    cmdBarBtn.UpdateCommandUI -= new UpdateCommandUIEventHandler(cmd_UpdateCommandUI);
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Removing before adding means a button that held zero or one subscription ends with
        /// exactly one of each handler.
        /// </summary>
        public void ReInitializeEvents()
        {
            foreach (CommandBarButton cmdBarBtn in _cmdBarBtnList)
            {
                cmdBarBtn.ExecuteCommand -= new ExecuteCommandEventHandler(cmd_ExecuteCommand);
                cmdBarBtn.ExecuteCommand += new ExecuteCommandEventHandler(cmd_ExecuteCommand);
                cmdBarBtn.UpdateCommandUI -= new UpdateCommandUIEventHandler(cmd_UpdateCommandUI);
                cmdBarBtn.UpdateCommandUI += new UpdateCommandUIEventHandler(cmd_UpdateCommandUI);
            }
        }

        /// <summary>
        /// Replaces the host selection with the nodes multi-selected in the multi-move view. This
        /// happens only when a task-node list exists and at least one element is multi-selected;
        /// otherwise the selection is left as it was.
        /// </summary>
        private void UpdateSelecetedObjectsForNodesSelectedFromMultipane()
        {
            try
            {
                if (MultiMoveBrowserViewModel.SelectedTaskNodes != null && GenericTreeViewModel.MultiSelectedElements != null && GenericTreeViewModel.MultiSelectedElements.Count > 0)
                {
                    SelectedObjects.Clear();
                    foreach (ITreeNode selectedNode in GenericTreeViewModel.MultiSelectedElements)
                    {
                        MultiMoveNodeHelper.AddSelectedNode(selectedNode);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Dispatches every click on a registered button by its command id. Because the method is
        /// async void, the outer try catches and logs exceptions from awaited work instead of
        /// letting them reach the host. A sender that is not a CommandBarButton makes the cast
        /// throw, and that exception is logged too.
        /// </summary>
        private async void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            try
            {
                CommandBarButton cmd = (CommandBarButton)sender;

                if (cmd == null)
                {
                    return;
                }
                Station station = Station.ActiveStation;
                RsTask activeTask = station?.ActiveTask;

                switch (e.Id)
                {
                    case "ShowLabelMP":
                        {
                            // Flips the checked state and passes it to the label manager as the
                            // markup switch.
                            cmd.DefaultChecked = !cmd.DefaultChecked;
                            ShowLabelManager.Instance.IsMarkupEnabled = cmd.DefaultChecked;
                            break;
                        }
                    case "Rbn_MarkUp_Properties_ID":
                        {
                            // Each check opens a new property pane in the right properties window.
                            // Unchecking closes that window's control.
                            cmd.DefaultChecked = !cmd.DefaultChecked;
                            if (cmd.DefaultChecked)
                            {
                                PropertyPane = new UCPropertyPaneHost();
                                UIManager.Instance.ShowUCIntoRightPropertiesTW(PropertyPane);
                            }
                            else
                            {
                                UIManager.Instance.CloseRightPropertiesTWControl();                                
                            }
                        }
                        break;
                    case "Rbn_OnlineStream_ID":
                        {
                            // Checking opens the interface pane on the left and the control pane
                            // on the right, hooks VisibleChanged on both tool windows so they
                            // reappear if hidden, and locks the popup, the program selector and
                            // the freehand reference box. Unchecking detaches those handlers
                            // before hiding the windows; in the reverse order the handlers would
                            // make the windows visible again at once.
                            cmd.DefaultChecked = !cmd.DefaultChecked;
                            if (cmd.DefaultChecked)
                            {
                                UIManager.Instance.DisableBrowserWindow();
                                OnelineStream = new DRAVEVIO.Robotics.RobotStudioArc.Online.UcRcInterfacePaneHost();
                                UIManager.Instance.ShowUCIntoLeftTW(OnelineStream);
                                UIManager.Instance.leftNewTW.VisibleChanged += new EventHandler(this.OnelineStream_VisibleChanged);
                                RcControlPaneHost = new DRAVEVIO.Robotics.RobotStudioArc.Online.UcRcControlPaneHost();
                                UIManager.Instance.ShowUCIntoRightPropertiesTW(RcControlPaneHost);
                                UIManager.Instance.rightPropertiesTW.VisibleChanged += new EventHandler(this.RcControlPaneHost_VisibleChanged);
                                cmdPopUp.Enabled = CommandBarPopupEnableMode.Never;
                                programsComboBox.Enabled = false;
                                freeHandReferencecmdBox.Enabled = false;
                            }
                            else
                            {
                                UIManager.Instance.leftNewTW.VisibleChanged -= new EventHandler(this.OnelineStream_VisibleChanged);
                                UIManager.Instance.rightPropertiesTW.VisibleChanged -= new EventHandler(this.RcControlPaneHost_VisibleChanged);
                                UIManager.Instance.leftNewTW.Visible = false;
                                UIManager.Instance.rightPropertiesTW.Visible = false;
                                UIManager.Instance.EnableBrowserWindow();
                                cmdPopUp.Enabled = CommandBarPopupEnableMode.Always;
                                programsComboBox.Enabled = true;
                                freeHandReferencecmdBox.Enabled = true;
                            }
                        }
                        break;
                    case "RbnMenuId_SyncAndPlayActivePath":
                        {
                            // Sync-and-play synchronizes paths to the controller before building
                            // the simulation. The play command runs only if at least one task was
                            // configured, and the message collector is started before it.
                            // Otherwise the sync error text is shown as a warning.
                            _SimulationPostCleanupObject = await this.SynchronizeAndSetupSimulation(true);

                            if (_SimulationPostCleanupObject != null && _SimulationPostCleanupObject.SimulationTaskNameList.Count > 0)
                            {
                                await _SimulationPostCleanupObject.InitMessageCollector();

                                Logger.AddMessage(new LogMessage("Started simulation: " + _SimulationPostCleanupObject.TaskListDisplayString()));
                                UIHelper.GetCmdBarSimulatePlay().Execute();
                            }
                            else
                            {
                                if (_SimulationPostCleanupObject != null)
                                {
                                    MessageBox.Show(_SimulationPostCleanupObject.SyncErrorMessage, "SyncAndPlay", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                            }
                        }
                        break;
                    case "Rbn_Full_Simulation_ID":
                        {
                            // A paused simulation is resumed through the play command. With the
                            // second program entry (index 1) selected, the simulation is built
                            // without synchronizing and started as in sync-and-play. With any
                            // other selection, the play command runs with the simulator's current
                            // configuration.
                            CommandBarComboBox programsComboBox = CommandBarComboBox.FromID("RBN_PROGRAM_COMBO_BOX_ID");
                            if (Simulator.State == SimulationState.Paused)
                            {
                                UIHelper.GetCmdBarSimulatePlay().Execute();
                            }
                            else
                            {
                                if (programsComboBox?.SelectedItem != null && programsComboBox.SelectedIndex == 1)
                                {
                                    _SimulationPostCleanupObject = await this.SynchronizeAndSetupSimulation(false);
                                    if (_SimulationPostCleanupObject != null && _SimulationPostCleanupObject.SimulationTaskNameList.Count > 0)
                                    {
                                        await _SimulationPostCleanupObject.InitMessageCollector();

                                        Logger.AddMessage(new LogMessage("Started simulation: " + _SimulationPostCleanupObject.TaskListDisplayString()));
                                        UIHelper.GetCmdBarSimulatePlay().Execute();

                                    }
                                    else
                                    {
                                        if (_SimulationPostCleanupObject != null)
                                        {
                                            MessageBox.Show(_SimulationPostCleanupObject.SyncErrorMessage, "Play", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        }
                                    }
                                }
                                else
                                {
                                    UIHelper.GetCmdBarSimulatePlay().Execute();
                                }
                            }
                        }
                        break;
                    case "Rbn_SimulationGroup_RecordViewer_ID":
                        {
                            // Works like the play case, but builds the configuration with data
                            // recording on and starts the play-with-recording command.
                            CommandBarComboBox programsComboBox = CommandBarComboBox.FromID("RBN_PROGRAM_COMBO_BOX_ID");
                            if (programsComboBox?.SelectedItem != null && programsComboBox.SelectedIndex == 1)
                            {
                                _SimulationPostCleanupObject = await this.SynchronizeAndSetupSimulation(false, true);
                                if (_SimulationPostCleanupObject != null && _SimulationPostCleanupObject.SimulationTaskNameList.Count > 0)
                                {
                                    await _SimulationPostCleanupObject.InitMessageCollector();

                                    Logger.AddMessage(new LogMessage("Started simulation: " + _SimulationPostCleanupObject.TaskListDisplayString()));
                                    UIHelper.GetCmdBarSimulatePlayWithRecord().Execute();
                                }
                                else
                                {
                                    if (_SimulationPostCleanupObject != null)
                                    {
                                        MessageBox.Show(_SimulationPostCleanupObject.SyncErrorMessage,"Play with Recording", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    }
                                }
                            }
                            else
                            {
                                UIHelper.GetCmdBarSimulatePlayWithRecord().Execute();
                            }
                        }
                        break;
                    #region Rbn_Editor_ID
                    case "Create Process Markup":
                        {
                            LaunchMarkup();
                        }
                        break;
                    case "CreateProgram_ID":
                        {
                            UCPartPrograms ucPartProgramsToolWindow = new UCPartPrograms(new Manage_Programs.UCPartProgramsViewModel());
                            // The pane title is the resource text followed by the active task's
                            // display name in parentheses, such as " (T_ROB1)". Without an active
                            // task the parentheses are empty.
                            string title = ResManager.GetString("Create_Program") + " (" + activeTask?.DisplayName + ")";
                            UCHost pane = new UCHost(ucPartProgramsToolWindow, title, new System.Windows.Size(ucPartProgramsToolWindow.Width, ucPartProgramsToolWindow.Height));
                            UIManager.Instance.ShowUCIntoRightTW(pane);
                        }
                        break;
                    case "Rbn_Editor_ID":
                        {
                            // Opens a new template editor in the right tool window, sized from the
                            // editor's Width and Height.
                            MainTemplateEditor tabWindow = new MainTemplateEditor();
                            string title = ResManager.GetString("Template_Editor");
                            UCHost pane = new UCHost(tabWindow, title, new System.Windows.Size(tabWindow.Width, tabWindow.Height));
                            UIManager.Instance.ShowUCIntoRightTW(pane);

                        }
                        break;
                    case "Rbn_Help_ID":
                        {
                            Common.HelpTool.ShowHelp();
                        }
                        break;
                    case "Rbn_Help_About_ID":
                        {
                            DRAVEVIO.Robotics.RobotStudioArc.UI.About.FrmAboutPP frmAboutPP = new DRAVEVIO.Robotics.RobotStudioArc.UI.About.FrmAboutPP();
                            // The About form is shown modally over the main window.
                            frmAboutPP.ShowDialog(UIEnvironment.MainWindow);
                        }
                        break;
                    case "Rbn_MoveTo_ID":
                        {
                            // Animates the robot through the selected moves. Active markup is
                            // hidden for the run and shown again in the finally block. A click
                            // during a running move only cancels it and returns before the try, so
                            // the finally of the running call clears the flag.
                            ShowLabelManager.Instance.ShowActiveMarkup = false;
                            if (IsMoveToExecuting)
                            {
                                _Cts.Cancel();
                                return;
                            }

                            RsMoveInstruction selInstr;

                            try
                            {
                                IsMoveToExecuting = true;
                                prevInstruction = null;
                                // Each instruction recorded as last executed, one per task, gets
                                // its normal tree styling back before the new run starts.
                                foreach (KeyValuePair<string, RsMoveInstruction> kvp in ArcStation.Instance?.LastExecutedInstructions)
                                {
                                    selInstr = kvp.Value;
                                    if (selInstr != null)
                                    {
                                        ResetInstructionNode(selInstr);
                                    }
                                }

                                // The animation speed comes from the host option and stays 0 when
                                // the option is missing. It is truncated to int when passed on, so
                                // 2.7 becomes 2.
                                double SpeedSetting = 0.0;
                                Options.TryGetValue<double>("RobotStudio", "Mechanism.JumpToAnimationSpeed", out SpeedSetting);
                                 _Cts = new CancellationTokenSource();

                                List<IncMoveToSpeedSetting> speedList = MoveToHelper.GetMoveToSpeedSettingList();
                                // The multi-move selection is copied into SelectedObjects first,
                                // so nodes chosen in that view are part of the run.
                                UpdateSelecetedObjectsForNodesSelectedFromMultipane();

                                // A snapshot is taken because ExecuteMoveToAnimated clears and
                                // refills SelectedObjects for every move, which would otherwise
                                // change the collection being iterated.
                                var selectedObjects = SelectedObjects.ToList();
                                bool MuExec = false, lastMoveInstructionSelected = false;
                                if (null != selectedObjects && selectedObjects.Count > 0)
                                {
                                    bool firstInstruction = true;
                                    // Only a move instruction that is itself the last selected
                                    // object asks for the controller to be updated. For a
                                    // selection of MoveL p10 then MoveL p20, p10 passes false and
                                    // p20 passes true. Moves reached through procedures or path
                                    // calls always pass false.
                                    object lastItem = selectedObjects.Last();
                                    foreach (Object instr in selectedObjects)
                                    {
                                        switch (instr)
                                        {
                                            // After a successful move, the parent process-section
                                            // node is deselected.
                                            case RsMoveInstruction instruction:
                                                lastMoveInstructionSelected = instr.Equals(lastItem);
                                                MuExec = await ExecuteMoveToAnimated(instruction, _Cts.Token, (int)SpeedSetting, firstInstruction, prevInstruction, lastMoveInstructionSelected);
                                                prevInstruction = instruction;
                                                prevCoordInstruction = DRAVEVIO.Robotics.ProcessPac.MathHelper.GetCoordRsMoveInstruction(prevInstruction);
                                                if (MuExec)
                                                {
                                                    NodeProcessSection instructionNode = NodeHelper.GetNodeFromUniqueId(instruction.UniqueId)?.Parent as NodeProcessSection;
                                                    if (instructionNode != null)
                                                    {
                                                        instructionNode.IsSelected = false;
                                                    }
                                                }
                                                break;
                                            // A selected procedure animates each of its move
                                            // instructions in order and expands path calls inside
                                            // it by one level. A failed move stops the loop over
                                            // that procedure's instructions.
                                            case RsPathProcedure instruction:
                                                foreach (var pinstruction in instruction.Instructions)
                                                {
                                                    RsMoveInstruction moveInstruction = pinstruction as RsMoveInstruction;
                                                    if (moveInstruction != null)
                                                    {
                                                        MuExec = await ExecuteMoveToAnimated(moveInstruction, _Cts.Token, (int)SpeedSetting, firstInstruction, prevInstruction,false);
                                                        prevInstruction = moveInstruction;
                                                        prevCoordInstruction = DRAVEVIO.Robotics.ProcessPac.MathHelper.GetCoordRsMoveInstruction(prevInstruction);
                                                        if (MuExec == false)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        RsPathCallInstruction pcallInstruction = pinstruction as RsPathCallInstruction;
                                                        if (pcallInstruction != null)
                                                        {
                                                            RsPathProcedure procedure = pcallInstruction.FindPathProcedure();
                                                            foreach (var pinstruction1 in procedure.Instructions)
                                                            {
                                                                RsMoveInstruction moveInstruction1 = pinstruction1 as RsMoveInstruction;
                                                                if (moveInstruction1 != null)
                                                                {
                                                                    MuExec = await ExecuteMoveToAnimated(moveInstruction1, _Cts.Token, (int)SpeedSetting, firstInstruction, prevInstruction,false);
                                                                    prevInstruction = moveInstruction1;
                                                                    prevCoordInstruction = DRAVEVIO.Robotics.ProcessPac.MathHelper.GetCoordRsMoveInstruction(prevInstruction);
                                                                    if (MuExec == false)
                                                                    {
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                break;
                                            // A selected path call animates the moves of the
                                            // procedure it calls and stops at the first failure.
                                            case RsPathCallInstruction instruction:
                                                RsPathProcedure procedure1 = instruction.FindPathProcedure();
                                                foreach (var pinstruction in procedure1.Instructions)
                                                {
                                                    RsMoveInstruction moveInstruction = pinstruction as RsMoveInstruction;
                                                    if (moveInstruction != null)
                                                    {
                                                        MuExec = await ExecuteMoveToAnimated(moveInstruction, _Cts.Token, (int)SpeedSetting, firstInstruction, prevInstruction, false);
                                                        prevInstruction = moveInstruction;
                                                        prevCoordInstruction = DRAVEVIO.Robotics.ProcessPac.MathHelper.GetCoordRsMoveInstruction(prevInstruction);
                                                        if (MuExec == false)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                }
                                                break;

                                        }
                                        // An object that is not a move, procedure or path call
                                        // leaves MuExec false, so a selection holding only a
                                        // target ends the loop at once without any motion.
                                        if (MuExec == false)
                                        {
                                            break; //There is no point in move execution if the first execution failed.
                                        }

                                        // Remove node from Lastexecuted instruction after first successful run only
                                        if (firstInstruction)
                                        {
                                            // After the first object succeeds, the last-executed
                                            // record for the task of the instruction just moved is
                                            // removed. firstInstruction then turns false, so later
                                            // objects skip this.
                                            ArcStation.Instance.RemoveLastExecutedInstruction(prevInstruction?.GetInternalParentOfType<RsTask>());
                                            firstInstruction = false;
                                        }

                                    }
                                }

                                // Update lastexecuted move instruction in arcstation
                                if (prevInstruction != null)
                                {
                                    // The final animated instruction is stored as last executed
                                    // for its task, its styling is reset and its node selected.
                                    // The next run finds it there and resets it.
                                    ArcStation.Instance.SetLastExecutedInstruction(prevInstruction.GetInternalParentOfType<RsTask>(), prevInstruction);
                                    ResetInstructionNode(prevInstruction);                                    
                                    TreeNodeEx expectednode = NodeHelper.GetNode(prevInstruction);
                                    if (expectednode != null)
                                    {
                                        expectednode.IsSelected = true;
                                    }
                                }

                                if (prevCoordInstruction != null)
                                {
                                    // The coordinated counterpart is recorded, reset and selected
                                    // in the same way.
                                    ArcStation.Instance.SetLastExecutedInstruction(prevCoordInstruction.GetInternalParentOfType<RsTask>(), prevCoordInstruction);
                                    ResetInstructionNode(prevCoordInstruction);

                                    TreeNodeEx expectednode = NodeHelper.GetNode(prevCoordInstruction);
                                    if (expectednode != null)
                                    {
                                        expectednode.IsSelected = true;
                                    }
                                }
                            }
                            catch (Exception error)
                            {
                                Helper.ErrorLog(error);
                            }
                            finally
                            {
                                ShowLabelManager.Instance.ShowActiveMarkup = true;
                                IsMoveToExecuting = false;
                            }
                            break;
                        }
                    #endregion
                    case "VR_ID":
                        // Toggles the path interface. When it is initiated and its menus are
                        // added, it is removed and both browsers are rebuilt. Otherwise all labels
                        // are cleared and the interface is started. Either way the
                        // VirtualRealityToggle command then runs if it exists.
                        if (VrPathInterface.InterfaceInitiated && VrPathInterface.MenusAdded)
                        {
                            VrPathInterface.RemoveInterface();                            
                            UIManager.Instance.PowerPacPathBrowser.RefreshProjectTreeNodes();
                            UIManager.Instance.RefreshProjectBrowser();
                        }
                        else
                        {
                            ShowLabelManager.Instance.RemoveAllLabel();
                            VrPathInterface.InitInterface();
                        }
                        CommandBarButton vrtoggle = CommandBarButton.FromID("VirtualRealityToggle");
                        if (null != vrtoggle)
                        {
                            vrtoggle.Execute();
                        }  
                        break;

                    case "ShowMarkups":
                        ShowLabelManager.Instance.ShowAllMarkupLabels();
                        break;
                    case "ClearMarkups":
                        ShowLabelManager.Instance.RemoveAllLabel();
                        break;
                    #region Template
                    case "TemplatesProperties_ID":
                        {
                            // Same editor as Rbn_Editor_ID, but sized from the editor's initial
                            // form width and height.
                            MainTemplateEditor tabWindow = new MainTemplateEditor();
                            string title = ResManager.GetString("Template_Editor");
                            UCHost pane = new UCHost(tabWindow, title, new System.Windows.Size(tabWindow.InitialFormWidth, tabWindow.InitialFormHeight));
                            UIManager.Instance.ShowUCIntoRightTW(pane);
                            break;
                        }
                    case "TemplateCreateCopy_ID":
                        {
                            // Proposes a copy name by appending _2, _3 and so on to the selected
                            // process name until IsValidProcessName accepts it. For a selected
                            // "Arc" where "Arc_2" already exists, j becomes 2 and fails, then 3,
                            // giving "Arc_3". Numbering starts at 2 because j is incremented
                            // before its first use.
                            string txtNewName = string.Empty;
                            PpPathProcessCollection processCollection = ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(Station.ActiveStation, AppSettings.GetPathProcessListDocName(Station.ActiveStation?.ActiveTask));
                            List<string> processNames = processCollection.GetAllNamesAsList(true);
                            string duplicator = SelectedObjects.FirstOrDefault()?.ToString();
                            string txtDescription = processCollection.GetProcessPath(duplicator).Description;
                            int j = 1;
                            do
                            {
                                j++;
                                txtNewName = duplicator +"_" + j;
                            }
                            while (!IsValidProcessName(txtNewName, processNames));

                            CopyProcess form = new CopyProcess(ResManager.GetString("PROCESS_TEMPLATE_POPUPMENU_COPY_PROC_TMPL") + " : " + duplicator, txtNewName, txtDescription);


                            // The user may edit the name in the dialog, so it is validated again.
                            // On failure the undo step is rolled back and the exception rethrown.
                            // EndUndoStep runs in the finally either way, and the rethrown
                            // exception ends in the outer catch.
                            DialogResult result = form.ShowDialog();
                            if (result == DialogResult.OK)
                            {
                                Project.UndoContext.BeginUndoStep("CopyTemplate");
                                try
                                {
                                    if (IsValidProcessName(form.NewName, processNames))
                                    {
                                        if (activeTask != null)
                                        {
                                            // The template is looked up again from the current
                                            // selection. The copy happens only when there is an
                                            // active task and the template is found.
                                            PpPathProcessTemplate sel = processCollection.GetProcessPath(SelectedObjects.FirstOrDefault()?.ToString());
                                            
                                            if (null != sel)
                                            {
                                                // The deep copy is added to the collection and the
                                                // document saved. Only then is the ArcProcess
                                                // reference registered and the templates node
                                                // refreshed.
                                                PpPathProcessTemplate newproc = sel.DeepCopy(form.NewName, form.Description);
                                                processCollection.Templates.Add(newproc);
                                                ArcHelperFunctions.SaveProcessPathsCollectionProjectDocument(station, processCollection, AppSettings.GetPathProcessListDocName(activeTask));

                                                ArcProcess ap = TemplateHelper.CreateArcProcess(form.NewName);
                                                TemplateManager.Instance.ArcTemplatesCollection.AddProcessRef(ap);

                                                NodeTemplates.Instance.RefreshTreeNode();
                                                Helper.OutputLog(LogMessageSeverity.Information, ResManager.GetString("LOG_MSG_TEMPLATE_COPIED") + ": " + form.NewName);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Helper.OutputLog(LogMessageSeverity.Error, ResManager.GetString("LOG_MSG_INVALID_RAPID_NAME"));
                                    }
                                }
                                catch (Exception error)
                                {
                                    Helper.ErrorLog(error);
                                    Project.UndoContext.CancelUndoStep(CancelUndoStepType.RollBack);
                                    throw;
                                }
                                finally
                                {
                                    Project.UndoContext.EndUndoStep();
                                }
                            }
                        }
                        break;
                    case "TemplateSaveAs_ID":
                        {
                            PpPathProcessCollection processCollection = ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(Station.ActiveStation, AppSettings.GetPathProcessListDocName(Station.ActiveStation?.ActiveTask));
                            List<string> processNames = processCollection.GetAllNamesAsList(true);
                            string selectedProcessName = SelectedObjects.FirstOrDefault()?.ToString();
                            PpPathProcessTemplate selectedProcessTemplate = processCollection.GetProcessPath(selectedProcessName);
                           
                            // The dialog opens in the user's Documents folder and offers XML files
                            // only. The template's generic data collection is refreshed from the
                            // active task before the chosen file is written.
                            SaveFileDialog saveFileDialog = new SaveFileDialog {InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal), RestoreDirectory = true, Title = ResManager.GetString("TITLE_SAVE_APPLICATION_TEMPLATE"), DefaultExt = "xml", Filter = "ProcessDefinitions (*.xml)|*.xml" };
                            DialogResult result = saveFileDialog.ShowDialog();
                            if (result == DialogResult.OK)
                            {
                                await selectedProcessTemplate.UpdateGenericDataCollection(Station.ActiveStation.ActiveTask);
                                ArcHelperFunctions.SaveProcessPathTemplate(selectedProcessTemplate, saveFileDialog.FileName);
                                Helper.OutputLog(LogMessageSeverity.Information, string.Format(ResManager.GetString("LOG_MSG_TEMPLATE_SAVED"), saveFileDialog.FileName));
                            }
                        }
                        break;
                    case "TemplateDelete_ID":
                        {
                            PpPathProcessCollection processCollection = ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(Station.ActiveStation, AppSettings.GetPathProcessListDocName(Station.ActiveStation?.ActiveTask));
                            string selectedProcessName = SelectedObjects.FirstOrDefault()?.ToString();
                            PpPathProcessTemplate template = processCollection.GetProcessPath(selectedProcessName);
                            // Templates named "arc" or "move", compared after trimming and
                            // ignoring case, cannot be deleted. Any other template is removed only
                            // after the user answers Yes.
                            if (selectedProcessName?.Trim().ToLower() == "arc" || selectedProcessName?.Trim().ToLower() == "move")
                            {
                                MessageBox.Show(string.Format(ResManager.GetString("MSG_CANNOT_DELETE_DEFAULT_TEMPLATE"), selectedProcessName), ResManager.GetString("PROCESS_TEMPLATES"), MessageBoxButtons.OK);
                                return;
                            }
                            DialogResult result = MessageBox.Show(string.Format(ResManager.GetString("MSG_POP_UP_TEMPLATE_DELETE"), selectedProcessName), ResManager.GetString("PROCESS_TEMPLATES"), MessageBoxButtons.YesNo);
                            if (result == DialogResult.Yes)
                            {
                                // The template is removed from the collection and the document
                                // saved. If the selection is a ProjectObject, its process
                                // reference is removed by UniqueId before the tree refreshes.
                                processCollection.Templates.Remove(template);
                                ArcHelperFunctions.SaveProcessPathsCollectionProjectDocument(station, processCollection, AppSettings.GetPathProcessListDocName(activeTask));

                                var proc = SelectedObjects.FirstOrDefault() as ProjectObject;
                                if (proc != null)
                                {
                                    TemplateManager.Instance.ArcTemplatesCollection.RemoveProcessRef(proc.UniqueId);
                                }

                                NodeTemplates.Instance.RefreshTreeNode();
                                Helper.OutputLog(LogMessageSeverity.Information, string.Format(ResManager.GetString("LOG_MSG_TEMPLATE_DELETED"), selectedProcessName));
                            }
                        }
                        break;
                    #endregion
                    #region GenericData
                    case "GenericDataSyncronizeToRapid_ID":
                        {
                            // Works on either one selected declaration or a selected generic data
                            // type node (ArcObjectType "GenericDataType"), which expands to every
                            // declaration of that type in its task. The tree node for that type is
                            // refreshed only when something was synchronized and both the task and
                            // the type are known.
                            List<RsGenericDataDeclaration> GenericDataList = new List<RsGenericDataDeclaration>();
                            RsGenericDataDeclaration selectedGenericDataDeclaration = SelectedObjects.FirstOrDefault() as RsGenericDataDeclaration;
                            RsTask parentTaskOfData = null;
                            string dataType = string.Empty;
                            if (selectedGenericDataDeclaration != null)
                            {
                                parentTaskOfData = selectedGenericDataDeclaration.GetInternalParentOfType<RsTask>();
                                dataType = selectedGenericDataDeclaration.DataType;
                                GenericDataList.Add(selectedGenericDataDeclaration);
                            }
                            else
                            {
                                ArcGenericData selectedArcGenericData = SelectedObjects.FirstOrDefault() as ArcGenericData;
                                if (selectedArcGenericData != null)
                                {
                                    if (selectedArcGenericData.ArcObjectType == "GenericDataType")
                                    {
                                        parentTaskOfData = selectedArcGenericData.GetInternalParentOfType<RsTask>();
                                        dataType = selectedArcGenericData.Name;//same as Datatype
                                        GenericDataList = parentTaskOfData.GetGenericDataDeclarationsByDataType(selectedArcGenericData.Name);
                                    }
                                }
                            }
                            if (GenericDataList.Count > 0)
                            {
                                List<string> syncronized = await SynchronizeGenericDataToRapid(GenericDataList);
                                if (syncronized.Count > 0)
                                {
                                    foreach (string created in syncronized)
                                    {
                                        Logger.AddMessage(new LogMessage("Created: " + created));
                                    }
                                    if ((parentTaskOfData != null)&&(dataType.Length>0))
                                    {
                                        NodeGenericDataRoot.Instance.RefreshTreeNode(parentTaskOfData, dataType);
                                    }
                                }
                            }

                        }
                        break;
                    case "GenericDataSyncronizeToStation_ID":
                        {
                            // For a type node, declarations that are new on the controller are
                            // first pulled into the station, and then the collected declarations
                            // are updated. A single selected declaration is only updated. The tree
                            // refreshes if either step returned any names.
                            bool data_syncronized = false;

                            List<RsGenericDataDeclaration> GenericDataList = new List<RsGenericDataDeclaration>();
                            RsGenericDataDeclaration selectedGenericDataDeclaration = SelectedObjects.FirstOrDefault() as RsGenericDataDeclaration;
                            RsTask parentTaskOfData = null;
                            string dataType = string.Empty;

                            if (selectedGenericDataDeclaration != null)
                            {
                                parentTaskOfData = selectedGenericDataDeclaration.GetInternalParentOfType<RsTask>();
                                dataType = selectedGenericDataDeclaration.DataType;
                                GenericDataList.Add(selectedGenericDataDeclaration);
                            }
                            else
                            {
                                ArcGenericData selectedArcGenericData = SelectedObjects.FirstOrDefault() as ArcGenericData;
                                if (selectedArcGenericData != null)
                                {
                                    if (selectedArcGenericData.ArcObjectType == "GenericDataType")
                                    {
                                        parentTaskOfData = selectedArcGenericData.GetInternalParentOfType<RsTask>();
                                        dataType = selectedArcGenericData.Name;//same as Datatype
                                        GenericDataList = parentTaskOfData.GetGenericDataDeclarationsByDataType(selectedArcGenericData.Name);
                                        List<string> syncronizedData = await SynchronizeNewGenericDataToStation(parentTaskOfData, selectedArcGenericData.Name);
                                        if (syncronizedData.Count > 0)
                                        {
                                            data_syncronized = true;
                                            foreach (string created in syncronizedData)
                                            {
                                                Logger.AddMessage(new LogMessage("Created: " + created));
                                            }
                                        }
                                    }
                                }
                            }

                            if (GenericDataList.Count > 0)
                            {
                                List<string> syncronized = await SynchronizeGenericDataToStation(GenericDataList);
                                if (syncronized.Count > 0)
                                {
                                    data_syncronized = true;

                                    foreach (string created in syncronized)
                                    {
                                        Logger.AddMessage(new LogMessage("Updated: " + created));
                                    }
                                }
                            }

                            if (data_syncronized==true)
                            {
                                if ((parentTaskOfData != null) && (dataType.Length > 0))
                                {
                                    NodeGenericDataRoot.Instance.RefreshTreeNode(parentTaskOfData, dataType);
                                }
                            }
                        }
                        break;
                    case "GenericDataDelete_ID":
                        {
                            // Deletion proceeds only when DeleteGenericData finds no reference. A
                            // declaration in use is logged as information and stays selected.
                            RsGenericDataDeclaration selectedGenericData = SelectedObjects.FirstOrDefault() as RsGenericDataDeclaration;
                            if (selectedGenericData != null)
                            {
                                if (DeleteGenericData(selectedGenericData) == true)
                                {
                                    SelectedObjects.Clear();
                                }
                                else
                                {
                                    Logger.AddMessage(new LogMessage("Data: " + selectedGenericData + " is used and can not be deleted", LogMessageSeverity.Information));
                                }
                            }
                        }
                        break;
                    case "GenericDataCreateNew_ID":
                        {
                            // Create New and Create Copy both open the form with false. The
                            // Properties command below opens it with true.
                            var uc = new ucCreateGenDataForm(false);
                            uc.Name = "ucCreateGenDataForm";
                            string title = "Create New/Copy";
                            UCHost pane = new UCHost(uc, title, new System.Windows.Size(uc.InitialFormWidth, uc.InitialFormHeight));
                            UIManager.Instance.ShowUCIntoRightTW(pane);
                        }
                        break;
                    case "GenericDataCreateCopy_ID":
                        {
                            var uc = new ucCreateGenDataForm(false);
                            uc.Name = "ucCreateGenDataForm";
                            string title = "Create New/Copy";
                            UCHost pane = new UCHost(uc, title, new System.Windows.Size(uc.InitialFormWidth, uc.InitialFormHeight));
                            UIManager.Instance.ShowUCIntoRightTW(pane);
                        }
                        break;
                    case "GenericDataProperties_ID":
                        {
                            var uc = new ucCreateGenDataForm(true);
                            string title = "Properties";
                            UCHost pane = new UCHost(uc, title, new System.Windows.Size(uc.InitialFormWidth, uc.InitialFormHeight));
                            UIManager.Instance.ShowUCIntoRightTW(pane);
                        }
                        break;
                    #endregion GenericData
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Moves the robot to one instruction with animation. The previous instruction and its
        /// coordinated partner lose their highlight, then the current instruction and its partner
        /// are selected and highlighted before MoveToHelper.MoveToInstruction runs. Cancellation is
        /// checked first, so a cancelled move logs a warning rather than an error. An incomplete
        /// joint move is reported as not reachable and any other incomplete move by its motion
        /// type; both return false.
        /// </summary>
        private async Task<bool> ExecuteMoveToAnimated(RsMoveInstruction inst, CancellationToken token, int SpeedSetting, bool FirstInstruction, RsMoveInstruction prevInstruction, bool UpdateController)
        {
            
            double JumpSpeedSetting = 0.0;
            Options.TryGetValue<double>("RobotStudio", "Mechanism.JumpToAnimationSpeed", out JumpSpeedSetting);

            ResetInstructionNode(prevInstruction);
            var prevInstructionCoord = DRAVEVIO.Robotics.ProcessPac.MathHelper.GetCoordRsMoveInstruction(prevInstruction);
            if (prevInstructionCoord != null)
            {
                ResetInstructionNode(prevInstructionCoord);
            }

            SelectedObjects.Clear();
            SelectedObjects.Add(inst);
            HighlightNode(inst);
            var instCoord = DRAVEVIO.Robotics.ProcessPac.MathHelper.GetCoordRsMoveInstruction(inst);
            if (instCoord != null) 
            {
                HighlightNode(instCoord);
            }
            // now move the robot
            SegmentMoveResult MoveResult = await MoveToHelper.MoveToInstruction(inst, token, SpeedSetting, false, UpdateController);
            if (token.IsCancellationRequested)
            {
                Helper.OutputLog(LogMessageSeverity.Warning, "MoveTo cancelled: " + inst.DisplayName);
                return false;
            }

            if (!MoveResult.Complete && (MoveResult.MoveToResultEnd.MotionType == MotionType.Joint))
            {
                Helper.OutputLog(LogMessageSeverity.Error, MoveResult.ToPointDisplayName + " " + ResManager.GetString("NOT_REACHABLE"));
                return false;
            }
            else if (!MoveResult.Complete)
            {
                Helper.OutputLog(LogMessageSeverity.Error, MoveResult.ToPointDisplayName + " " + MoveResult.MoveToResultEnd.MotionType.ToString() +" move failed");
                
                
                return false;
            }

            // A completed move that had to start from the robot's present position logs the start
            // point as not reachable, but it still counts as a success.
            if (MoveResult.MovedFromPresentLocation && MoveResult.StartPointDisplayName != String.Empty)
            {
                Helper.OutputLog(LogMessageSeverity.Warning, "Start Point: " + MoveResult.StartPointDisplayName + ResManager.GetString("NOT_REACHABLE"));
            }
            return true;
        }

        /// <summary>
        /// Resets the previous instruction's node, then runs the MoveToResult overload and treats a
        /// failed or incomplete result as not reachable.
        /// </summary>
        private async Task<bool> ExecuteMoveTo(RsMoveInstruction inst, CancellationToken cts, List<IncMoveToSpeedSetting> speedList, bool firstInstruction, RsMoveInstruction prevInstruction)
        {
            ResetInstructionNode(prevInstruction);
            
            var moveToResult = await ExecuteMoveTo(inst,cts,speedList,firstInstruction);

            if (moveToResult.MoveFailed || !moveToResult.Complete)
            {
                Helper.OutputLog(LogMessageSeverity.Warning, inst.DisplayName + ResManager.GetString("NOT_REACHABLE"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// A valid name has 1 to 32 characters, is a valid RAPID name and is not already in the
        /// list, compared case-sensitively. "Arc_3" passes when the list holds only "Arc" and
        /// "Arc_2". A 33-character name fails.
        /// </summary>
        private bool IsValidProcessName(string name, List<string> processNames)
        {
            if ((name == string.Empty) || (name.Length <= 0 || name.Length > 32))
            {
                return false;
            }

            if (!RsTask.IsValidRapidName(name))
            {
                return false;
            }

            if (processNames.Contains(name))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// While the interface pane exists, any change in the left window's visibility makes it
        /// visible again. The window cannot stay hidden until the online stream command detaches
        /// this handler.
        /// </summary>
        private void OnelineStream_VisibleChanged(object sender, EventArgs e)
        {
            if ( OnelineStream!=null && UIManager.Instance.leftNewTW!=null)
            {
                UIManager.Instance.leftNewTW.Visible = true;
            }
        }

        /// <summary>
        /// Does the same for the right properties window holding the control pane.
        /// </summary>
        private void RcControlPaneHost_VisibleChanged(object sender, EventArgs e)
        {
            if (RcControlPaneHost != null && UIManager.Instance.rightPropertiesTW != null)
            {
                UIManager.Instance.rightPropertiesTW.Visible = true;
            }
        }

        /// <summary>
        /// Undoes HighlightNode in both the path tree and the multi-move view, restoring normal
        /// weight, black text and the motion-type image. A null instruction does nothing, and
        /// errors are logged.
        /// </summary>
        void ResetInstructionNode(RsMoveInstruction instr)
        {
            try
            {
                if (instr != null)
                {
                    TreeNodeEx node = NodeHelper.GetNode(instr);
                    if (node != null)
                    {
                        node.FontWeight = System.Windows.FontWeights.Normal;
                        node.Foreground = System.Windows.Media.Brushes.Black;
                        ResetImage(instr, node);
                    }
                    ITreeNode node1 = MultiMoveNodeHelper.GetNode(instr);
                    if (node1 != null)
                    {
                        ResetImage(instr, node1);
                        if (node1 is NodeMove)
                        {
                            (node1 as NodeMove).ItemFontWeight = System.Windows.FontWeights.Normal;
                            (node1 as NodeMove).ItemForeGround = System.Windows.Media.Brushes.Black;
                        }
                        else if (node1 is NodeArcL)
                        {
                            (node1 as NodeArcL).ItemFontWeight = System.Windows.FontWeights.Normal;
                            (node1 as NodeArcL).ItemForeGround = System.Windows.Media.Brushes.Black;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Helper.OutputLog(LogMessageSeverity.Error, exp.ToString());
            }
        }
        /// <summary>
        /// The image name follows the motion type and the instruction's visibility: a visible
        /// linear move uses "RsMoveInstructionL" and a hidden one "RsMoveInstructionL_Invisible". A
        /// reachable instruction gets the BookmarkTree overlay, a warning state the Bookmark
        /// overlay, and any other state the plain image. TreeNodeEx is tested first, so such a node
        /// has its Image set; other ITreeNode nodes have NodeImage set.
        /// </summary>
        void ResetImage(RsMoveInstruction prevInstruction, object node)
        {
            MotionType MT = Helper.GetMotionType(prevInstruction);
            string path = string.Empty;
            switch (MT)
            {
                case MotionType.Circular:
                    path = (prevInstruction.Visible == true) ? "RsMoveInstructionC" : "RsMoveInstructionC_Invisible";
                    break;
                case MotionType.Linear:
                    path = (prevInstruction.Visible == true) ? "RsMoveInstructionL" : "RsMoveInstructionL_Invisible";
                    break;
                case MotionType.Joint:
                    path = (prevInstruction.Visible == true) ? "RsMoveInstructionJ" : "RsMoveInstructionJ_Invisible";
                    break;
            }
            if (node is TreeNodeEx)
            {
                TreeNodeEx node1 = (TreeNodeEx)node;
                switch (prevInstruction.Reachable)
                {
                    case ReachabilityState.Reachable:
                        {
                            node1.Image = DRAVEVIOInternal.GUISupport.TreeImageHelper.AddOverlay(new System.Windows.Media.Imaging.BitmapImage(UIDef.ImageSource(path, ".png")), DRAVEVIOInternal.GUISupport.TreeImageOverlay.BookmarkTree);
                            break;
                        }
                    case ReachabilityState.Warning:
                        {
                            node1.Image = DRAVEVIOInternal.GUISupport.TreeImageHelper.AddOverlay(new System.Windows.Media.Imaging.BitmapImage(UIDef.ImageSource(path, ".png")), DRAVEVIOInternal.GUISupport.TreeImageOverlay.Bookmark);
                            break;
                        }
                    default:
                        {
                            node1.Image = new System.Windows.Media.Imaging.BitmapImage(UIDef.ImageSource(path, ".png"));
                            break;
                        }
                }
            }
            else if (node is ITreeNode)
            {
                ITreeNode node1 = (ITreeNode)node;
                switch (prevInstruction.Reachable)
                {
                    case ReachabilityState.Reachable:
                    {
                            node1.NodeImage = DRAVEVIOInternal.GUISupport.TreeImageHelper.AddOverlay(new System.Windows.Media.Imaging.BitmapImage(UIDef.ImageSource(path, ".png")), DRAVEVIOInternal.GUISupport.TreeImageOverlay.BookmarkTree);
                            break;
                        }
                    case ReachabilityState.Warning:
                        {
                            node1.NodeImage = DRAVEVIOInternal.GUISupport.TreeImageHelper.AddOverlay(new System.Windows.Media.Imaging.BitmapImage(UIDef.ImageSource(path, ".png")), DRAVEVIOInternal.GUISupport.TreeImageOverlay.Bookmark);
                            break;
                        }
                    default:
                        {
                            node1.NodeImage = new System.Windows.Media.Imaging.BitmapImage(UIDef.ImageSource(path, ".png"));
                            break;
                        }
                }
            }
        }


        /// <summary>
        /// Selects and highlights the instruction. For the first instruction, the robot first jumps
        /// to the prior move using speedList[4]. Joint moves then use a jump and other moves the
        /// circular/linear move, both with speedList[2]. The list must hold at least five entries
        /// when FirstInstruction is true and three otherwise, or the indexer throws. Segment
        /// recording is started before the motion and completed after it.
        /// </summary>
        private async Task<MoveToResult> ExecuteMoveTo(RsMoveInstruction inst, CancellationToken cts, List<IncMoveToSpeedSetting> speedList, bool FirstInstruction)
        {
            //Highlight node
            SelectedObjects.Clear();
            SelectedObjects.Add(inst);
            HighlightNode(inst);

            RsTask task = inst.GetInternalParentOfType<RsTask>();

            RsIrc5Controller controller = task.GetInternalParentOfType<RsIrc5Controller>();

            if (FirstInstruction)
            {
                RsMoveInstruction priorMovetoInstruction = inst.GetPriorMoveInstruction();
                if (priorMovetoInstruction != null)
                {
                    await MoveToHelper.JumpToMoveAsync(priorMovetoInstruction, cts, speedList[4], false);
                }
            }

            MoveToSegmentRecorder.Init(controller.SystemId);
            MoveToSegmentRecorder.SendRecordingStartedEvent();

            MoveToResult result = new MoveToResult();

            if (inst.GetMotionType() == MotionType.Joint)
            {
                result = await MoveToHelper.JumpToMoveAsync(inst, cts, speedList[2], false);
            }
            else
            {
                result = await MoveToHelper.MoveToCircLinAsync(inst, cts, speedList[2]);
            }

            // When the move completed and the result shows that configuration or status need
            // updating from the controller, the target's configuration is set inside an undo step
            // named after the target.
            if ((result.Complete) && (inst.ConfigurationAndOrStatusNeedToBeUpdated(result.ConfigData, ConfigurationStatus.FromController)))
            {
                ArcHelperFunctions.WithUndo("Updated Configuration: " + inst.GetToTarget().Name, () =>
                {
                    MoveToHelper.SetToPointConfiguration(inst, result.ConfigData , ConfigurationStatus.FromController );
                }
                );
            }

            MoveToSegmentRecorder.SendCompleteEvent();

            return result;
        }


        /// <summary>
        /// Marks an instruction as the current one in both trees with bold SaddleBrown text and the
        /// program pointer image. ResetInstructionNode undoes this.
        /// </summary>
        void HighlightNode(RsMoveInstruction inst)
        {
            try
            {
                TreeNodeEx node = NodeHelper.GetNode(inst);
                if (node != null)
                {
                    node.Foreground = System.Windows.Media.Brushes.SaddleBrown;
                    node.FontWeight = System.Windows.FontWeights.Bold;
                    node.Image = new System.Windows.Media.Imaging.BitmapImage(UIDef.ImageSource("ProgPointer", ".png"));
                }

                ITreeNode node1 = MultiMoveNodeHelper.GetNode(inst);
                if (node1 != null)
                {
                    node1.NodeImage = new System.Windows.Media.Imaging.BitmapImage(UIDef.ImageSource("ProgPointer", ".png"));
                    if (node1 is NodeMove)
                    {
                        (node1 as NodeMove).ItemFontWeight = System.Windows.FontWeights.Bold;
                        (node1 as NodeMove).ItemForeGround = System.Windows.Media.Brushes.SaddleBrown;
                    }
                    else if (node1 is NodeArcL)
                    {
                        (node1 as NodeArcL).ItemFontWeight = System.Windows.FontWeights.Bold;
                        (node1 as NodeArcL).ItemForeGround = System.Windows.Media.Brushes.SaddleBrown;
                    }
                }

            }
            catch (Exception exp)
            {
                Helper.OutputLog(LogMessageSeverity.Error, exp.ToString());
            }
        }

        /// <summary>
        /// Updates a System.Drawing.Image to an image understandable by WPF
        /// </summary>
        /// <param name="image">target image</param>
        /// <returns>converted image</returns>
        public static System.Windows.Controls.Image ConvertImage(System.Drawing.Image image)
        {
            // The bitmap is written as BMP into memory and the stream rewound so decoding starts
            // at the first byte. OnLoad caching reads every pixel during decoding, so the frame
            // stays usable after the using block disposes the stream. On failure the message is
            // logged and null is returned.
            System.Windows.Controls.Image Image = null;

            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    image.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);// ImageFormat.Bmp
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    BitmapDecoder Decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad); // create the image from stream
                    Image = new System.Windows.Controls.Image { Source = Decoder.Frames[0] };
                }
                return Image;
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Information, ex.Message);
                return Image;
            }
        }

        /// <summary>
        /// Runs before a host command executes. For the import commands it stores the current
        /// graphic component count so UIEnvironment_ExecutedCommand can find the newly added
        /// components. For delete, each selected component is released as the imported workpiece if
        /// it is that workpiece, and removed from the components browser. The targets of selected
        /// move instructions are deleted as well.
        /// </summary>
        void UIEnvironment_ExecutingCommand(object sender, ExecutingCommandEventArgs e)
        {
            CommandBarControl cmd = e.Control;
            if (cmd.Id == "FileImportGeometry" || cmd.Id == "FileImportLibrary")
            {
                //불러오기 전에 그래픽 구성 요소 개수를 저장
                WorkPieceManager.Instance.GraphicalComponentCount = ArcStation.Instance.Station.GraphicComponents.Count;
            }
            else if (cmd.Id == "EditDelete")
            {
                foreach (object selobject in SelectedObjects)
                {
                    if (selobject is GraphicComponent)
                    {
                        GraphicComponent selGraphicComp = selobject as GraphicComponent;
                        if (selGraphicComp == WorkPieceManager.Instance.ImportedWorkpiece)
                        {
                            WorkPieceManager.Instance.DisposeImportedWorkpiece();
                        }
                        UIManager.Instance.PowerPacComponentsBrowser.DeleteWorkpiece(selGraphicComp);
                    }
                    else if (selobject is RsInstruction)
                    {
                        // Delete Applicable Targets
                        if (selobject is RsMoveInstruction instruction)
                        {
                            // A robtarget is removed from the active task's targets, and its
                            // declaration from the data declarations. A joint target has only a
                            // declaration to remove.
                            List<ProjectObject> targets = Helper.GetTargetByInstruction(instruction);
                            foreach (ProjectObject target in targets)
                            {
                                if (target is RsTarget)
                                {
                                    RsTarget rsTarget = target as RsTarget;
                                    ArcStation.Instance.ActiveTask.Task.Targets.Remove(rsTarget);
                                    ArcStation.Instance.ActiveTask.Task.DataDeclarations?.Remove(rsTarget.RobTarget);
                                }
                                else if (target is RsJointTarget)
                                {
                                    RsJointTarget rsTarget = target as RsJointTarget;
                                    ArcStation.Instance.ActiveTask.Task.DataDeclarations?.Remove(rsTarget);
                                }
                            }
                        }
                    }
                }
            }
        }

        void UIEnvironment_ExecutedCommand(object sender, ExecutedCommandEventArgs e)
        {
            CommandBarControl cmd = e.Control;
            // UIHelper.RemoveClosePowerPacButton runs after every command, whatever its id.
            UIHelper.RemoveClosePowerPacButton();
            if (cmd.Id == "FileImportGeometry" || cmd.Id == "FileImportLibrary")
            {
                // Workpiece 불러오기 후의 추가된 GC(GraphicComponent)의 개수만큼 반복
                int AddedGraphicComponentCount = Station.ActiveStation.GraphicComponents.Count - WorkPieceManager.Instance.GraphicalComponentCount;
                // The import appends its components at the end of the list, so they are visited
                // from the last one backwards. With 10 components before and 13 after, i runs from
                // 1 to 3 and visits indexes 12, 11 and 10. Components whose display name starts
                // with "MeshModel_" are skipped.
                for (int i = 1; i <= AddedGraphicComponentCount; i++)
                {
                    // 불러온 Workpiece - StationTree에서 추가된 순서대로 뒤에서부터 추가.
                    GraphicComponent gc = Station.ActiveStation.GraphicComponents[Station.ActiveStation.GraphicComponents.Count - i];

                    // Controller에 pp 다른 컨트롤러에 있는 _MeshModel_* 라는 파트도 로드 되는 것을 방지 위함
                    if (!gc.DisplayName.StartsWith("MeshModel_"))
                    {

                        // Parts and groups always end up with a MarkUpInfo attribute, and they are
                        // flagged as arc workpieces when the arc tab is active.
                        if (gc is Part || gc is GraphicComponentGroup)
                        {
                            if (!gc.Attributes.ContainsAttributeKey("MarkUpInfo"))
                            {
                                gc.Attributes.Add("MarkUpInfo", string.Empty);
                            }

                            if (UIEnvironment.ActiveRibbonTab.Id == RibbonTabArcWelding.Id)
                            {
                            gc.Attributes.Add("ArcWorkpiece", true);
                            }
                            else if (!gc.Attributes.ContainsAttributeKey("MarkUpInfo"))
                            {
                                gc.Attributes.Add("ArcWorkpiece", false);
                            }
                        }

                        // Each imported component is loaded into the components browser and
                        // registered if that yields a workpiece, then set as the imported
                        // workpiece, updated from the configuration and selected. The selection
                        // ends on the last one visited, index 10 in the example above.
                        ArcWorkpiece tmpArcWorkpiece = UIManager.Instance.PowerPacComponentsBrowser.LoadComponentsBrowser(gc);
                        if (tmpArcWorkpiece != null)
                        {
                            WorkPieceManager.Instance.WorkPieceCollection.AddWorkpieceRef(tmpArcWorkpiece);
                        }
                        // Set ImportedWorkpiece for workpiece position manager.
                        WorkPieceManager.Instance.SetImportedWorpiece(gc);
                        WorkPieceManager.Instance.UpdateWorkpieceBasedOnConfiguration(gc);
                        NodeWorkpieces.Instance.RefreshTreeNode();


                        SelectedObjects.Clear();
                        SelectedObjects.Add(gc);
                    }
                }
            }
            else if (cmd.Id == "ViewVisible")
            {
                // Copies the selected component's new visibility to the workpiece reference with
                // the same UniqueId, then refreshes the workpiece tree.
                GraphicComponent gc = SelectedObjects.SingleSelectedObject as GraphicComponent;
                if (gc is object)
                {
                    var wp = WorkPieceManager.Instance.WorkPieceCollection.WorkpieceRefs.FirstOrDefault(x => x.WorkPieceUniqueId == gc.UniqueId);
                    if (wp is object)
                    {
                        wp.Visible = gc.Visible;
                    }
                }
                NodeWorkpieces.Instance.RefreshTreeNode();
            }
            else if (cmd.Id == "EditRename")
            {
                // Renaming a single part, group or body starts inline renaming in the workpiece
                // tree, but only while the arc tab is the active tab or the active non-contextual
                // tab.
                if (SelectedObjects.Count == 1)
                {
                    if ((SelectedObjects.OfType<GraphicComponentGroup>().Any() || SelectedObjects.OfType<Part>().Any() || SelectedObjects.OfType<Body>().Any()))
                    {
                        if (UIManager.Instance?.PowerPacComponentsBrowser?.ComponentsTreeView?.WorkpieceTree != null && RibbonTabArcWelding != null)
                        {
                            if (UIEnvironment.ActiveRibbonTab == RibbonTabArcWelding || UIEnvironment.ActiveNonContextualRibbonTab == RibbonTabArcWelding)
                            {
                                UIManager.Instance.PowerPacComponentsBrowser.ComponentsTreeView.WorkpieceTree._treeView.RenameSelectedNode();
                            }
                        }
                    }
                }
            }
            // After a delete, the project browser and the workpiece tree are refreshed so removed
            // objects disappear from both.
            if ((cmd.Id == "EditDelete") && (ArcStation.Instance != null))
            {
                UIManager.Instance.RefreshProjectBrowser();
                NodeWorkpieces.Instance?.RefreshTreeNode();
            }
        }

        /// <summary>
        /// Prepares a simulation for the active task and every task it runs in sync with. The
        /// returned object is never null. When a sync reports messages, or an exception occurs, it
        /// holds no task names, and callers then treat the run as not started.
        /// </summary>
        private async Task<Simulation.PostMotionCleanupPP> SynchronizeAndSetupSimulation(bool Synchronize, bool DataRecordingEnabled = false)
        {
            Simulation.PostMotionCleanupPP postCleanupObject = new Simulation.PostMotionCleanupPP();

            try
            {

                RsTask task = Station.ActiveStation?.ActiveTask;
                Helper.ResetAllPathsSynchronizeFlag(task);

                if (null != task)
                {
                    // The sync task list comes from the active procedure. An empty list falls back
                    // to the active task alone, giving a list such as ["T_ROB1"].
                    List<string> taskList = await task.ActivePathProcedure.GetSyncTasksList(true);
                    if (taskList.Count == 0)
                    {
                        taskList.Add(task.Name);
                    }

                    RsIrc5Controller irc5Controller = task.GetInternalParentOfType<RsIrc5Controller>();

                    

                    ProgressPane.SetupProgressBar("Sync", false);

                    // Only motion tasks named in the list are handled. Each one collects its
                    // active procedure plus the procedures it calls.
                    foreach (RsTask selectedObj in irc5Controller.Tasks)
                    {
                        if (selectedObj.IsMotionTask && taskList.Contains(selectedObj.Name))
                        {
                            List<RsPathProcedure> procedureList = new List<RsPathProcedure>();

                            RsPathProcedure mainPathProcedure = selectedObj.ActivePathProcedure;
                            procedureList.Add(mainPathProcedure);

                            List<RsPathProcedure> callPathProcedure = mainPathProcedure.GetPathCallInstruction();
                            if (callPathProcedure.Count > 0)
                            {
                                procedureList.AddRange(callPathProcedure);
                            }

                            // The robot moves to the first move instruction of the first procedure
                            // that has one, after the mechanical units referenced before that move
                            // are activated. The move uses speed 10 with both flags true, and the
                            // break keeps it to one move per task.
                            foreach (RsPathProcedure pathProdedure in procedureList)
                            {
                                RsMoveInstruction firstMove = pathProdedure.GetFirstMoveInstruction();
                                if (null != firstMove)
                                {
                                    List<string> nameList = firstMove.GetPriorReferencedMechUnitNames();
                                    if (nameList.Count > 0)
                                    {
                                        selectedObj.ActivateMechUnitByNameList(nameList);
                                    }

                                    _Cts = new CancellationTokenSource();
                                    await MoveToHelper.MoveToInstruction(firstMove, _Cts.Token, 10, true, true);
                                    break;
                                }
                            }

                            if (Synchronize)
                            {
                                ProgressPane.SetText("Synchronize: " + selectedObj.Name);

                                // Sync references are updated for the collected procedures inside
                                // an appended undo step before anything is sent.
                                ArcHelperFunctions.WithUndoAppend("UpdateSyncReferences",
                                () =>
                                {
                                    Helper.UpdateSyncReferences(selectedObj, procedureList);

                                });

                                //module function and data names
                                string[] taskArray = selectedObj.PathProcedures.Where(p => p.Synchronize && (p.ModuleName.Length > 0)).Select(p => $"{p.ModuleName}/{p.Name}").ToArray();
                                // Only procedures, and declarations of type partdata (compared in
                                // lowercase), that are flagged Synchronize and have a module name
                                // are sent. Each is written as "module/name", such as
                                // "MainModule/main".
                                string[] dataArray = selectedObj.DataDeclarations.Where(d => d.Synchronize && (d.ModuleName.Length > 0) && d.DataType.ToLower() == "partdata").Select(d => $"{d.ModuleName}/{d.Name}").ToArray();
                                List<SyncLogMessage> _SyncMessage = new List<SyncLogMessage>();

                                Logger.AddMessage(new LogMessage("Synchronizing: " + selectedObj.Name + TaskListDisplayString(taskArray.ToList())));
                                // After the sync and a 100 ms wait, any reported sync message
                                // aborts the whole setup. The progress bar is removed and an
                                // object with error text and no tasks is returned.
                                bool synced = await selectedObj.SynchronizeAsync(taskArray, dataArray, SyncDirection.ToController, _SyncMessage, SyncProgress);

                                await Task.Delay(100);

                                if (_SyncMessage.Count>0)
                                {
                                    ProgressPane.RemoveProgressBar();
                                    postCleanupObject.SyncErrorMessage = "Synchronization of " + selectedObj.Name + " to the controller reported messages";
                                    return postCleanupObject;
                                }
                            }
                        }
                    }
                    ProgressPane.RemoveProgressBar();


                    try
                    {
                        // Builds the configuration with the simulator's current speed, resolution
                        // and full-speed flag. An exception is logged and leaves the empty cleanup
                        // object in place.
                        postCleanupObject = await SetupSimulation(irc5Controller, taskList, Simulator.SimulationSpeed, Simulator.Resolution, Simulator.FullSpeed, true, DataRecordingEnabled, Synchronize);
                    }
                    catch (System.Exception exp)
                    {
                        Logger.AddMessage(new LogMessage("ExecuteMoveOperationAsync: " + exp.Message));
                        ApplicationLogger.LogException(exp);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }

           

            return postCleanupObject;
        }

        /// <summary>
        /// Marks the given declarations for synchronization inside an undo step, then sends every
        /// declaration of that task that is flagged Synchronize and has a module name, not only the
        /// given ones. The names are returned only when the sync reports success. The task is taken
        /// from the first entry, so the list must not be empty; the caller checks this.
        /// </summary>
        private async Task<List<string>> SynchronizeGenericDataToRapid(List<RsGenericDataDeclaration> GenericDatas)
        {
            List<string> result = new List<string>();

            RsTask task = GenericDatas[0].GetInternalParentOfType<RsTask>();

            ArcHelperFunctions.WithUndoAppend("UpdateSyncReferences",
                        () =>
                        {
                            Helper.UpdateDataDeclarationSynchronizeSettings(task, GenericDatas);
                        });

            string[] dataArray = task.DataDeclarations.Where(d => d.Synchronize && (d.ModuleName.Length > 0)).Select(d => $"{d.ModuleName}/{d.Name}").ToArray();
            ProgressPane.SetText("Synchronize: " + task.Name);
            List<SyncLogMessage> _SyncMessage = new List<SyncLogMessage>();
            bool synced = await task.SynchronizeAsync(Enumerable.Empty<string>(), dataArray, SyncDirection.ToController, _SyncMessage, SyncProgress);
            ProgressPane.RemoveProgressBar();

            if (synced)
            {
                result = dataArray.ToList();
            }

            return result;
        }

        /// <summary>
        /// An empty list returns an empty result without opening an undo step. Otherwise the
        /// station update runs inside one undo step for the task of the first entry.
        /// </summary>
        private async Task<List<string>> SynchronizeGenericDataToStation(List<RsGenericDataDeclaration> GenericDatas)
        {
            List<string> result = new List<string>();

            if (GenericDatas.Count == 0)
            {
                return result;
            }
            RsTask task = GenericDatas[0].GetInternalParentOfType<RsTask>();

            Project.UndoContext.BeginUndoStep("Sync gen data to station");
            result = await Helper.SynchronizeGenericDataToStation(task, GenericDatas);
            Project.UndoContext.EndUndoStep();

            return result;
        }

        /// <summary>
        /// Pulls declarations of the given data type from the controller into the station inside
        /// one undo step and returns the names the helper reports.
        /// </summary>
        private async Task<List<string>> SynchronizeNewGenericDataToStation(RsTask task, string DataType)
        {
            List<string> result = new List<string>();

            Project.UndoContext.BeginUndoStep("Sync gen data to the station");
            result = await Helper.SynchronizeNewGenericDataToStation(task, DataType);
            Project.UndoContext.EndUndoStep();

            return result;
        }

        /// <summary>
        /// Deletes only when no instruction, template or path process definition refers to the
        /// name; each finder returns an empty string when it finds nothing. The removal runs in an
        /// undo step, and the tree node for the data type is refreshed afterwards.
        /// </summary>
        private bool DeleteGenericData(RsGenericDataDeclaration GenericData)
        {
            bool Result = false;
            string dataType = GenericData.DataType;
            string DeleataMessage = "Deleted " + dataType + " " + GenericData.Name;

            RsTask task = GenericData.GetInternalParentOfType<RsTask>();
            string instrFnd = task.FindFirstGenericDataReferenceInInstructions(GenericData.Name);
            string templFnd = task.FindFirstGenericDataReferenceInTemplates(GenericData.Name);

            PpPathProcessCollection processCollection = ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(Station.ActiveStation, AppSettings.GetPathProcessListDocName(task));
            string pathFnd = FindFirstGenericDataReferenceInPathProcess(processCollection, GenericData.Name);

            if ((instrFnd == string.Empty) && (templFnd == string.Empty) && (pathFnd == string.Empty))
            {
                ArcHelperFunctions.WithUndo(DeleataMessage, () =>
                {
                    task.DataDeclarations.Remove(GenericData);
                });
                NodeGenericDataRoot.Instance.RefreshTreeNode(task, dataType);

                Result = true;
            }

            return Result;
        }
        /// <summary>
        /// Scans each template's approach, start, via, end and depart definitions in that order.
        /// The first hit is returned as "template, definition, name". A null collection or no hit
        /// gives an empty string.
        /// </summary>
        private string FindFirstGenericDataReferenceInPathProcess(PpPathProcessCollection ProcessCollection, string DataName)
        { // find first template with this name in processCollection
            if (ProcessCollection == null)
            {
                return (string.Empty);
            }
            foreach (PpPathProcessTemplate processTemplate in ProcessCollection.Templates)
            {
                var fnd = FindFirstGenericDataReferenceInPathProcessDefinition(processTemplate.GetDefinition(PpInstructionType.Approach, false), DataName);

                if (fnd != string.Empty)
                {
                    return (processTemplate + ", " + fnd);
                }

                fnd = FindFirstGenericDataReferenceInPathProcessDefinition(processTemplate.GetDefinition(PpInstructionType.ProcStart, true), DataName);
                if (fnd != string.Empty)
                {
                    return (processTemplate + ", " + fnd);
                }

                fnd = FindFirstGenericDataReferenceInPathProcessDefinition(processTemplate.GetDefinition(PpInstructionType.ProcVia, true), DataName);
                if (fnd != string.Empty)
                {
                    return (processTemplate + ", " + fnd);
                }

                fnd = FindFirstGenericDataReferenceInPathProcessDefinition(processTemplate.GetDefinition(PpInstructionType.ProcEnd, true), DataName);
                if (fnd != string.Empty)
                {
                    return (processTemplate + ", " + fnd);
                }

                fnd = FindFirstGenericDataReferenceInPathProcessDefinition(processTemplate.GetDefinition(PpInstructionType.Depart, false), DataName);
                if (fnd != string.Empty)
                {
                    return (processTemplate + ", " + fnd);
                }
            }
            return (string.Empty);
        }

        private string FindFirstGenericDataReferenceInPathProcessDefinition(PpInstructionTemplate procDefDep, string DataName)
        {
            // Names are compared ignoring case, and empty argument values are skipped. An argument
            // "Weld1" matches DataName "weld1", and the result is "DefinitionName, weld1".
            foreach (PpInstructionArgument arg in procDefDep.EnabledInstructionArguments)
            {
                if (arg.Value.Length > 0 && (arg.Value.ToLower() == DataName.ToLower()))
                {
                    return procDefDep.DefinitionName + ", " + DataName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds a new simulation configuration for one controller and adds it to the station. It
        /// copies the current event table when asked, simulates the controller in episode time and
        /// continuous run mode, and activates each listed task at its active procedure. The
        /// configuration becomes the active one only when at least one task qualifies.
        /// </summary>
        public static async Task<Simulation.PostMotionCleanupPP> SetupSimulation(RsIrc5Controller Irc5Controller, List<string> TaskList, double SimulationSpeed, double SimulationResolution, bool fullSpeed = false, bool useEventTable = true, bool DataRecordingEnabled = false, bool Synchronize = false)
        {
            // The cleanup object captures the simulator's active configuration before it is
            // replaced below.
            Simulation.PostMotionCleanupPP postCleanupObject = new Simulation.PostMotionCleanupPP(Irc5Controller, Simulator.ActiveConfiguration);
            var Rapid = StationHelper.GetStation().ActiveTask.GetControllerConnection().Rapid;

            SimulationConfigurationCollection ConfigurationCollection = ((Station)Irc5Controller.ContainingProject).SimulationConfigurations;
            SimulationConfiguration newConfiguration = new SimulationConfiguration();
            newConfiguration.DataRecordingEnabled = DataRecordingEnabled;
            if (useEventTable)
            {
                // Only non-null entries are copied, and each copy goes into the new
                // configuration's event table.
                foreach (EventTableEntry e in (from e in Simulator.ActiveConfiguration.EventTable.EventTableEntries where e != null select e))
                {
                    EventTableEntry newE = (EventTableEntry)e.Copy();
                    newConfiguration.EventTable.EventTableEntries.Add(newE);
                }
            }

            // The configuration joins the station's collection here, whether or not it is
            // activated later.
            ConfigurationCollection.Add(newConfiguration);

            //Add the tasks
            newConfiguration.SimulatedObjects.Add(Irc5Controller);

            newConfiguration.VirtualTimeMode = VirtualTimeMode.Episode;
            ControllerSimulationConfiguration ctrlConf = newConfiguration.ControllerConfigurations[Irc5Controller];
            ctrlConf.RunMode = SimulationRunMode.Continuous;

            await Rapid.GetControllerExecutionState();

            foreach (RsTask TEMPtask in Irc5Controller.Tasks)
            {
                TaskSimulationConfiguration TASKconf = ctrlConf.TaskConfigurations[TEMPtask];
                // A task is activated only when it is in TaskList, has an active procedure, and
                // that procedure is on the controller; Synchronize true skips the last check. Each
                // activated task adds "task:procedure" to the list, such as "T_ROB1:main".
                if (TaskList.Contains(TEMPtask.Name) && (null != TEMPtask.ActivePathProcedure))
                {
                    if (TEMPtask.ProcedurePresentInController(TEMPtask.ActivePathProcedure.Name)|| Synchronize)
                    {
                        TASKconf.Active = true;
                        TASKconf.EntryPoint = TEMPtask.ActivePathProcedure.Name;
                        postCleanupObject.SimulationTaskNameList.Add(TEMPtask.Name +":" + TEMPtask.ActivePathProcedure.Name);
                    }
                    else
                    {
                        TASKconf.Active = false;
                    }
                }
                else
                {
                    TASKconf.Active = false;
                }
            }

            if (postCleanupObject.SimulationTaskNameList.Count > 0)
            {
                //Activate Simulation
                Simulator.ActiveConfiguration = newConfiguration;
                // Recording, speed and resolution are applied only together with the new
                // configuration. FullSpeed is only ever set to true here, never cleared.
                Simulator.RecordingEnabled = DataRecordingEnabled;
                Simulator.SimulationSpeed = SimulationSpeed;
                Simulator.Resolution = SimulationResolution;
                if (fullSpeed)
                {
                    Simulator.FullSpeed = true;
                }
            }
            else
            {
                postCleanupObject.SyncErrorMessage = "No valid simulation objects found";
            }

            return postCleanupObject;
        }
        private static string TaskListDisplayString(List<string> taskList)
        {
            // Brackets each name with two leading spaces, so ["T_ROB1", "T_ROB2"] gives "
            // [T_ROB1]  [T_ROB2]". An empty list gives an empty string.
            string result = string.Empty;

            foreach (string task in taskList)
            {
                result += "  [" + task +"]";
            }

            return result;
        }
    }
}
