/*
 * Builds, runs and tears down the arc-welding user interface inside the host application through
 * one lazily created instance: a ribbon tab, the components, path and program browsers, and four
 * docked tool windows whose references are stored in UIHelper. Setup has an order: InitRibbonTabs
 * must run before InitUI because every tool window reads the ribbon tab id, and InitBrowsers
 * should run before it so LeftTW can dock beside the path browser window.
 * InitControllersAndArcObjects loads controllers and arc objects, then hooks graphic-pick,
 * active-task, active-path and undo/redo events that keep the browsers and the active paths in
 * step. The ShowUC methods host a UCBase in a tool window and wire its data-changed, header-text,
 * close and cancel events, using the window Tag as an unsaved-changes flag. ClearUIContents
 * empties content and unhooks events when a station closes, while ClearUI removes the tab,
 * browsers and windows entirely.
 */
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Simulation;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    using static DRAVEVIO.Robotics.RobotStudio.Project;
    /// <summary>
    /// This is singleton class
    /// </summary>
    public class UIManager
    {
        /// <summary>
        /// Backing field for Instance; it is created on the first read of Instance, with no
        /// locking, and nothing shown here resets it.
        /// </summary>
        private static UIManager _uiManager;

        #region Variables

        /// <summary>
        /// Created by InitBrowsers and set to null by RemoveBrowsers, which is why many callers
        /// reach it through the null-conditional operator.
        /// </summary>
        internal UCWPFPathBrowser PowerPacPathBrowser;
        internal ProgramBrowser ProgramBrowser;
        internal UCComponentsBrowser PowerPacComponentsBrowser;

        /// <summary>
        /// Identifiers of the four docked tool windows; STRTOOLWINDOW is only the initial caption,
        /// which the ShowUC methods replace with the hosted control's header text.
        /// </summary>
        private const string leftTW_ID = "ArcWelding_LeftTW_ID";
        private const string rightTW_ID = "ArcWelding_RightTW_ID";
        private const string STRTOOLWINDOW = "Tool Window";
        private const string rightPropertiesTW_ID = "ArcWelding_RightPropertiesTW_ID";
        private const string leftNewTW_ID = "ArcWelding_leftPropertiesTW_ID";

        /// <summary>
        /// Appended to the RightTW caption while its hosted control reports unsaved data;
        /// rightTW_DataChanged removes it by cutting the last character.
        /// </summary>
        private const string STRSTAR = "*";
        #endregion Variables

        #region Private Variables
        /// <summary>
        /// Every use below goes through the null-conditional operator, so when it is null
        /// AddController skips it and ClearUIContents skips unsubscribing controller events.
        /// </summary>
        private ControllerOperation controllerManager;
        private ArcObjectsHandler arcObjectsHandler;

        public ContextMenuHandler MenuHandler { get; } = new ContextMenuHandler();
        #endregion Private Variables

        /// <summary>
        /// Last pick in the graphics view, written by GraphicPicker_GraphicPick and reset to the
        /// origin and null by ActiveGraphicControl_Leave.
        /// </summary>
        public Vector3 pickedPosition;
        public ProjectObject pickedObject;

        /// <summary>
        /// Both flags must be true for IsLicensePremium to report a premium license.
        /// </summary>
        internal bool RobotStudioLicenseValid;
        internal bool PowerPacLicenseValid;

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        private UIManager()
        {
        }

        public static UIManager Instance => _uiManager ?? (_uiManager = new UIManager());

        #endregion Constructor

        #region Properties

        #region RightTW

        /// <summary>
        /// These four properties hold no state of their own; they read and write UIHelper.Instance,
        /// so the Close*Control methods of UIHelper act on the same windows created here.
        /// </summary>
        public ToolWindow RightTW
        {
            get => UIHelper.Instance.RightTW;
            set => UIHelper.Instance.RightTW = value;
        }

        #endregion

        #region LeftTW

        public ToolWindow LeftTW
        {
            get => UIHelper.Instance.LeftTW;
            set => UIHelper.Instance.LeftTW = value;
        }

        #endregion

        #region rightPropertiesTW

        public ToolWindow rightPropertiesTW
        {
            get => UIHelper.Instance.rightPropertiesTW;
            set => UIHelper.Instance.rightPropertiesTW = value;
        }

        #endregion 

        #region leftNewTW

        public ToolWindow leftNewTW
        {
            get => UIHelper.Instance.leftNewTW;
            set => UIHelper.Instance.leftNewTW = value;
        }

        #endregion

        /// <summary>
        /// Set by InitRibbonTabs; the Init*TW methods read TabArcPP.RibbonTabArcWelding.Id, so this
        /// must be set before InitUI runs.
        /// </summary>
        public TabArcWeldingPP TabArcPP { get; private set; }

        public bool IsLicensePremium()
            => RobotStudioLicenseValid && PowerPacLicenseValid;

        #endregion Properties

        #region Internal Methods

        #region Initiate

        /// <summary>
        /// Creates the arc-welding ribbon tab; RemoveRibbonTabs uninitializes it but leaves this
        /// reference in place.
        /// </summary>
        internal void InitRibbonTabs()
        {
            TabArcPP = new TabArcWeldingPP();
            TabArcPP.InitTab();
        }

        /// <summary>
        /// Creates and shows the components and path browsers and constructs the program browser
        /// without showing it; the path browser window must exist before InitLeftTW so LeftTW can
        /// dock next to it.
        /// </summary>
        internal void InitBrowsers()
        {
            PowerPacComponentsBrowser = new UCComponentsBrowser();
            PowerPacComponentsBrowser.Show();

            PowerPacPathBrowser = new UCWPFPathBrowser();
            PowerPacPathBrowser.Show();

            ProgramBrowser = new ProgramBrowser();
        }

        internal void DisableBrowserWindow()
        {
            // Returns unless both browser windows are still registered with the environment, so
            // either both are hidden or neither is.
            if (!UIEnvironment.Windows.Contains(PowerPacComponentsBrowser._componentsBrowserToolWindow) ||
                !UIEnvironment.Windows.Contains(PowerPacPathBrowser.BrowserToolWindow))
                return;

            PowerPacComponentsBrowser._componentsBrowserToolWindow.Visible = false;
            PowerPacPathBrowser.BrowserToolWindow.Visible = false;
        }

        /// <summary>
        /// Unlike DisableBrowserWindow there is no registration check here, so InitBrowsers must
        /// have run and RemoveBrowsers must not have nulled the browsers, or a
        /// NullReferenceException follows.
        /// </summary>
        internal void EnableBrowserWindow()
        {
            PowerPacComponentsBrowser._componentsBrowserToolWindow.Visible = true;
            PowerPacPathBrowser.BrowserToolWindow.Visible = true;
            TreeViewHelper.ShowToolBar(true);
        }

        /// <summary>
        /// Controllers are loaded first, then arc objects are initialized, and only then are events
        /// subscribed and the simulation manager started in InitOthers.
        /// </summary>
        internal void InitControllersAndArcObjects()
        {
            InitControllers();
            InitArcObjects();
            InitOthers();
        }

        internal void InitArcObjects()
        {
            arcObjectsHandler = new ArcObjectsHandler();
            arcObjectsHandler.InitializeArcObjects();
        }

        /// <summary>
        /// An exception in any step is logged and the remaining windows are not created; for
        /// example, a failure in InitRightTW leaves leftNewTW and rightPropertiesTW unset.
        /// </summary>
        public void InitUI()
        {
            try
            {
                InitLeftTW();
                InitRightTW();
                InitLeftNewTw();
                InitRightPropertiesTW();
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }
        }

        private void InitRightPropertiesTW()
        {
            // Each window starts with an empty placeholder Control, which is not a UCBase, so the
            // VisibleChanged handler has nothing to deactivate until a ShowUC method puts a real
            // control in.
            rightPropertiesTW = new ToolWindow(rightPropertiesTW_ID, new Control(), STRTOOLWINDOW);
            rightPropertiesTW.Control.Controls.Clear();
            rightPropertiesTW.Visible = false;

            rightPropertiesTW.VisibleChanged += rightPropertiesTW_VisibleChanged;

            //Dock the tool window on the right side
            UIEnvironment.Windows.AddDocked(rightPropertiesTW, DockStyle.Right);

            rightPropertiesTW.Visible = false;
            // The window is marked visible for the arc-welding ribbon tab while its default tab
            // visibility is turned off.
            rightPropertiesTW.SetTabVisibility(TabArcPP.RibbonTabArcWelding.Id, true);
            rightPropertiesTW.DefaultTabVisibility = false;
        }

        private void InitLeftNewTw()
        {
            // Built the same way as rightPropertiesTW but docked on the left; ShowUCIntoLeftTW is
            // the method that fills it.
            leftNewTW = new ToolWindow(leftNewTW_ID, new Control(), STRTOOLWINDOW);
            leftNewTW.Control.Controls.Clear();
            leftNewTW.Visible = false;

            leftNewTW.VisibleChanged += leftPropertiesTW_VisibleChanged;

            //Dock the tool window on the left side
            UIEnvironment.Windows.AddDocked(leftNewTW, DockStyle.Left);

            leftNewTW.Visible = false;
            leftNewTW.SetTabVisibility(TabArcPP.RibbonTabArcWelding.Id, true);
            leftNewTW.DefaultTabVisibility = false;
        }

        /// <summary>
        /// Any visibility change, showing or hiding, deactivates the UCBase currently hosted; the
        /// null-conditional keeps a late event harmless after the property has been nulled.
        /// </summary>
        private void rightPropertiesTW_VisibleChanged(object sender, EventArgs e)
        {
            if (rightPropertiesTW?.Control is UCBase ctrl)
                ctrl.DeactivateControl();
        }

        private void leftPropertiesTW_VisibleChanged(object sender, EventArgs e)
        {
            if (leftNewTW?.Control is UCBase ctrl)
                ctrl.DeactivateControl();
        }

        /// <summary>
        /// Hooks graphic-pick and station events, then undo and redo, and finally initializes the
        /// simulation manager.
        /// </summary>
        private void InitOthers()
        {
            SubscribeEvents();
            UndoContext.Redone += UndoContext_Redone;
            UndoContext.Undone += UndoContext_Undone;

            SimulationManager.Instance.Init();
        }

        internal void InitControllers()
        {
            ArcStation.Instance.LoadControllers();
        }

        #endregion Initiate

        /// <summary>
        /// The path browser is refreshed whenever it exists; the program browser only when the
        /// multi-move view has at least one task node selected.
        /// </summary>
        public void RefreshProjectBrowser()
        {
            PowerPacPathBrowser?.RefreshProjectTreeNodes();

            if (MultiMoveBrowserViewModel.SelectedTaskNodes != null && MultiMoveBrowserViewModel.SelectedTaskNodes.Count > 0)
            {
                Instance.ProgramBrowser.RefreshProjectTreeNodes();
            }

        }

        /// <summary>
        /// Unlike the other windows, LeftTW is docked on top relative to the path browser window
        /// and hidden only after docking; if the path browser is null the anchor window passed is
        /// null.
        /// </summary>
        private void InitLeftTW()
        {
            LeftTW = new ToolWindow(leftTW_ID, new Control(), STRTOOLWINDOW);
            LeftTW.Control.Controls.Clear();
            LeftTW.VisibleChanged += LeftTW_VisibleChanged;

            //Dock the tool window alongside the PowerPac tool window
            UIEnvironment.Windows.AddDocked(LeftTW, DockStyle.Top, PowerPacPathBrowser?.BrowserToolWindow);

            LeftTW.Visible = false;
            LeftTW.SetTabVisibility(TabArcPP.RibbonTabArcWelding.Id, true);
            LeftTW.DefaultTabVisibility = false;
        }

        /// <summary>
        /// Deactivates the hosted UCBase on every show or hide, the same as the other windows.
        /// </summary>
        private void LeftTW_VisibleChanged(object sender, EventArgs e)
        {
            if (LeftTW?.Control is UCBase ctrl)
                ctrl.DeactivateControl();
        }

        /// <summary>
        /// Built like rightPropertiesTW; ShowUCIntoRightTW hosts controls here and uc_ClosePressed
        /// and ToolWindow_CancelPressed return it to the placeholder.
        /// </summary>
        private void InitRightTW()
        {
            RightTW = new ToolWindow(rightTW_ID, new Control(), STRTOOLWINDOW);
            RightTW.Control.Controls.Clear();
            RightTW.Visible = false;

            RightTW.VisibleChanged += RightTW_VisibleChanged;

            //Dock the tool window on the right side
            UIEnvironment.Windows.AddDocked(RightTW, DockStyle.Right);

            RightTW.Visible = false;
            RightTW.SetTabVisibility(TabArcPP.RibbonTabArcWelding.Id, true);
            RightTW.DefaultTabVisibility = false;
        }
        private void RightTW_VisibleChanged(object sender, EventArgs e)
        {
            if (RightTW?.Control is UCBase ctrl)
                ctrl.DeactivateControl();
        }

        /// <summary>
        /// Forwards to the shared ContextMenuHandler; CustomizeContextMenuCommands below does the
        /// opposite step.
        /// </summary>
        public void ResetContextMenuCommands()
        {
            MenuHandler.ResetContextMenu();
        }

        public void CustomizeContextMenuCommands()
        {
            MenuHandler.CustomizeContextMenu();
        }

        private void SubscribeEvents()
        {
            // The pick handler is attached even when no station is open; the station and task
            // handlers are attached only when one is active.
            GraphicPicker.GraphicPick += GraphicPicker_GraphicPick;

            if (Station.ActiveStation == null) return;
            Station.ActiveStation.ActiveTaskChanged += ActiveStation_ActiveTaskChanged;
            InitActiveStation(Station.ActiveStation);
        }

        /// <summary>
        /// Hooks the active task's path change and applies its current active path; with no task or
        /// no active path, SetSelectPathActive receives null and does nothing.
        /// </summary>
        private void InitActiveStation(Station stn)
        {
            var ActiveTask = stn.ActiveTask;
            if (ActiveTask != null)
                ActiveTask.ActivePathProcedureChanged += Task_ActivePathProcedureChanged;
            SetSelectPathActive(ActiveTask?.ActivePathProcedure);
        }

        private void Task_ActivePathProcedureChanged(object sender, ProjectObjectPropertyChangedEventArgs e)
        {
            // The new value is cast directly, so a null value passes through as null while a value
            // of another type would throw InvalidCastException.
            var newActivePath = (RsPathProcedure)e.NewValue;
            SetSelectPathActive(newActivePath);

            SimulationManager.Instance.PopulateProgramsComboBox();
        }

        /// <summary>
        /// Activates SelectedPath in its task and, for multi-motion controllers, offers to activate
        /// the same-named path in coordinated tasks; a null path or one with no RsTask ancestor
        /// returns without doing anything.
        /// </summary>
        private async Task SetSelectPathActive(RsPathProcedure SelectedPath)
        {
            RsTask task = SelectedPath?.GetInternalParentOfType<RsTask>();
            if (task != null)
            {
                RsMoveInstruction lastMoveInstruction = null;
                // Raised only around the first two undo steps so project-object change handlers
                // elsewhere ignore the bulk changes, then lowered before selection and task
                // changes.
                AppSettings.BlockProjectObjectChangedEvent = true;
                List<string> usedToolNames = new List<string>();

                // All steps share the label "Activate Path" followed by the path name, so path
                // "Weld1" gives "Activate PathWeld1"; the later calls pass true to append to that
                // entry.
                ArcHelperFunctions.WithUndo("Activate Path" + SelectedPath.Name,
                    () => lastMoveInstruction = ArcHelperFunctions.SetPathActive(SelectedPath, out usedToolNames));

                ArcHelperFunctions.WithUndoAppend("Activate Path" + SelectedPath.Name,
                    () => ArcHelperFunctions.ShowToolMechanismsInList(task, usedToolNames, true), true);

                AppSettings.BlockProjectObjectChangedEvent = false;

                // When a move instruction came back it becomes the selection; otherwise the task's
                // active path is assigned only if it is set and differs from SelectedPath, so an
                // already-active path is not set again.
                if (lastMoveInstruction != null)
                {
                    ArcHelperFunctions.WithUndoAppend("Activate Path" + SelectedPath.Name,
                        () => ArcHelperFunctions.SetAsSelectedObject(lastMoveInstruction), true);
                }
                else if (task.ActivePathProcedure != null && !task.ActivePathProcedure.Equals(SelectedPath))
                {
                    ArcHelperFunctions.WithUndoAppend("Activate Path" + SelectedPath.Name,
                        () => task.ActivePathProcedure = SelectedPath, true);
                }

                ShowLabelManager.Instance.ShowActiveMarkup = true;
                ShowLabelManager.Instance.ShowPathMarkups(SelectedPath);

                RsIrc5Controller irc5Controller = task.GetInternalParentOfType<RsIrc5Controller>();
                // Execution resumes here after the awaited sync-task lookup, on whatever context
                // the awaiting code continues on.
                if (irc5Controller.HasMultiMotionTasks())
                {
                    List<string> syncTasksList = await SelectedPath.GetSyncTasksList(true);
                    if (syncTasksList.Count > 0)
                    {
                        StringBuilder stringBuilder = new StringBuilder();
                        // Lists each other task in the sync list whose active path has a different
                        // name; for example, current task T1, T2 in the list with active path
                        // "Other" and selected path "Weld1" adds a line "T2 : Weld1".
                        foreach (RsTask coordinatedTask in irc5Controller.Tasks)
                        {
                            if (!coordinatedTask.Name.Equals(task.Name) &&
                                syncTasksList.Contains(coordinatedTask.Name) &&
                                coordinatedTask.ActivePathProcedure != null &&
                                !coordinatedTask.ActivePathProcedure.Name.Equals(SelectedPath.Name))
                            {
                                stringBuilder.Append(Environment.NewLine);
                                stringBuilder.Append(coordinatedTask.Name);
                                stringBuilder.Append(" : ");
                                stringBuilder.Append(SelectedPath.Name);
                            }
                        }

                        // The dialog appears only when at least one line was collected, and only
                        // Yes applies the change.
                        if (stringBuilder.Length > 0 &&
                            System.Windows.Forms.MessageBox.Show(ResManager.GetString("MSG_CHANGE_ACTIVE_PATH") + stringBuilder.ToString(),
                                ResManager.GetString("TITLE_COORDINATED_PATH_IN_OTHER_TASKS"),
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Asterisk) ==
                                System.Windows.Forms.DialogResult.Yes)
                        {
                            // Repeats the same filter as the message loop, so exactly the listed
                            // tasks are considered.
                            foreach (RsTask coordinatedTask in irc5Controller.Tasks)
                            {
                                if (!coordinatedTask.Name.Equals(task.Name) &&
                                    syncTasksList.Contains(coordinatedTask.Name) &&
                                    coordinatedTask.ActivePathProcedure != null &&
                                    !coordinatedTask.ActivePathProcedure.Name.Equals(SelectedPath.Name))
                                {
                                    // Looks up a path procedure with the selected path's name in
                                    // that task; tasks without one keep their current active path.
                                    RsPathProcedure path = coordinatedTask.FindPathProcedureFromModuleScope(SelectedPath.Name, "");
                                    if (path != null)
                                    {
                                        coordinatedTask.ActivePathProcedure = path;
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Mirrors SubscribeEvents but acts on the station and task active now, so handlers added
        /// to an earlier task are removed only if it is still the active one.
        /// </summary>
        private void UnSubscribeEvents()
        {
            GraphicPicker.GraphicPick -= GraphicPicker_GraphicPick;

            if (Station.ActiveStation == null) return;
            Station.ActiveStation.ActiveTaskChanged -= ActiveStation_ActiveTaskChanged;
            RsTask activeTask = Station.ActiveStation?.ActiveTask;
            if (activeTask != null)
                activeTask.ActivePathProcedureChanged -= Task_ActivePathProcedureChanged;
        }

        /// <summary>
        /// Skipped while an undo step is still open; otherwise both browsers and the workpiece node
        /// are rebuilt to match the restored project state.
        /// </summary>
        private void UndoContext_Undone(object sender, EventArgs e)
        {
            if (UndoContext.IsInUndoStep)
                return;

            RefreshProjectBrowser();
            NodeWorkpieces.Instance?.RefreshTreeNode();
        }

        /// <summary>
        /// Same refresh as after undo, and likewise skipped while an undo step is open.
        /// </summary>
        private void UndoContext_Redone(object sender, EventArgs e)
        {
            if (UndoContext.IsInUndoStep)
                return;

            RefreshProjectBrowser();
            NodeWorkpieces.Instance?.RefreshTreeNode();
        }

        /// <summary>
        /// Moves the path-change subscription from the old task to the new one, applies the new
        /// task's active path, updates browsers and controllers, and refreshes the program list.
        /// </summary>
        private void ActiveStation_ActiveTaskChanged(object sender, ProjectObjectPropertyChangedEventArgs e)
        {
            try
            {
                if (Station.ActiveStation == null) return;
                // The wait cursor is restored in finally, so it resets even after the early
                // returns or a logged exception.
                Cursor.Current = Cursors.WaitCursor;

                if (e.OldValue is RsTask previousTask)
                    previousTask.ActivePathProcedureChanged -= Task_ActivePathProcedureChanged;

                if (e.NewValue is RsTask newActiveTask)
                {
                    newActiveTask.ActivePathProcedureChanged += Task_ActivePathProcedureChanged;

                    var selectedPath = newActiveTask.ActivePathProcedure;

                    // The path is applied only when its direct parent is the new task itself.
                    if (selectedPath != null && selectedPath.Parent.Equals(newActiveTask))
                    {
                        SetSelectPathActive(newActiveTask.ActivePathProcedure);
                    }

                    // Highlighting runs whenever the selected-node list exists, even if it is
                    // empty, unlike RefreshProjectBrowser which also requires a count above zero.
                    if (MultiMoveBrowserViewModel.SelectedTaskNodes != null)
                    {
                        Instance.ProgramBrowser.HighlightActiveTaskAndPathProcedure(newActiveTask);
                    }

                    // If the new task sits under an IRC5 controller, that controller is added;
                    // otherwise the old task's controller is removed from the path browser.
                    RsIrc5Controller newController = newActiveTask.Parent as RsIrc5Controller;
                    if (newController != null)
                        AddController(newController);
                    else
                    {
                        RsTask oldActiveTask = e.OldValue as RsTask;
                        RsIrc5Controller oldController = oldActiveTask?.Parent as RsIrc5Controller;
                        // This return also skips PopulateProgramsComboBox, though the finally
                        // block still restores the cursor.
                        if (oldController == null)
                            return;
                        RemoveController(oldController);
                    }
                }

                SimulationManager.Instance.PopulateProgramsComboBox();
            }
            catch (Exception exception)
            {
                Helper.ErrorLog(exception);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Clears the stored pick when the graphics control loses focus; ClearOthers detaches this
        /// handler from the active graphic control.
        /// </summary>
        private void ActiveGraphicControl_Leave(object sender, EventArgs e)
        {
            pickedPosition = new Vector3(0, 0, 0);
            pickedObject = null;
        }

        private void GraphicPicker_GraphicPick(object sender, GraphicPickEventArgs e)
        {
            pickedPosition = e.PickedPosition;
            pickedObject = e.PickedObject;
        }

        /// <summary>
        /// A controller ArcStation already knows by UniqueId is only selected in the path browser;
        /// an unknown one goes to the controller manager and is added to the path browser.
        /// </summary>
        public void AddController(RsIrc5Controller rsIrc5Controller)
        {
            if (ArcStation.Instance.GetArcController(rsIrc5Controller.UniqueId) != null)
            {
                Instance.PowerPacPathBrowser.SelectController(rsIrc5Controller);
                return;
            }
            controllerManager?.AddController(rsIrc5Controller);
            Instance.PowerPacPathBrowser.AddControllerToLoadPathBrowser(rsIrc5Controller);
        }

        /// <summary>
        /// Only the path browser entry is removed; the controller manager is not told.
        /// </summary>
        public void RemoveController(RsIrc5Controller rsIrc5Controller)
        {
            Instance.PowerPacPathBrowser.RemoveControllerFromPathBrowser(rsIrc5Controller);
        }

        #endregion Internal Methods

        #region Clear

        /// <summary>
        /// Empties content while keeping the windows and browsers registered; RightTW and leftNewTW
        /// are not deactivated here, only LeftTW and rightPropertiesTW.
        /// </summary>
        internal void ClearUIContents()
        {
            WorkPieceManager.Instance.DisposeOnStationClose();
            PowerPacPathBrowser?.Clear();
            PowerPacComponentsBrowser?.Clear();
            DeactivateLeftTWControl();
            DeactivateRightPropertiesTWControl();
            ClearOthers();
            controllerManager?.UnsubscribeControllerEvents();
        }

        /// <summary>
        /// Removes everything InitRibbonTabs, InitBrowsers and InitUI created; each Remove method
        /// checks for null, so a second call does no further removal.
        /// </summary>
        public void ClearUI()
        {
            RemoveRibbonTabs();
            RemoveBrowsers();
            RemoveMultiPaneBrowser();
            RemoveLeftTW();
            RemoveOnlineTW();
            RemoveRightTW();
            RemoveRightPropertiesTW();
        }

        /// <summary>
        /// Handles leftNewTW using the general-purpose DeactivateRightTWControl; the property is
        /// nulled only if the window was still registered, otherwise the reference stays.
        /// </summary>
        private void RemoveOnlineTW()
        {
            if (leftNewTW == null) return;
            DeactivateRightTWControl(leftNewTW);

            if (!UIEnvironment.Windows.Contains(leftNewTW))
                return;

            UIEnvironment.Windows.Remove(leftNewTW);
            leftNewTW = null;
        }

        /// <summary>
        /// Same pattern: deactivate the hosted control, then remove and null only when the window
        /// is registered.
        /// </summary>
        private void RemoveRightTW()
        {
            if (RightTW == null) return;
            DeactivateRightTWControl(RightTW);

            if (!UIEnvironment.Windows.Contains(RightTW))
                return;

            UIEnvironment.Windows.Remove(RightTW);
            RightTW = null;
        }

        /// <summary>
        /// Works for any tool window, but tw must not be null because its Control is read directly.
        /// </summary>
        internal void DeactivateRightTWControl(ToolWindow tw)
        {
            if (tw.Control is UCBase ctrl)
                ctrl.DeactivateControl();
        }

        /// <summary>
        /// Detaches the station, task and pick handlers plus the graphics-control leave handler.
        /// </summary>
        private void ClearOthers()
        {
            UnSubscribeEvents();
            if (GraphicControl.ActiveGraphicControl != null)
                GraphicControl.ActiveGraphicControl.Leave -= ActiveGraphicControl_Leave;
        }

        /// <summary>
        /// Same remove pattern as RemoveRightTW, using DeactivateLeftTWControl for the hosted
        /// control.
        /// </summary>
        private void RemoveLeftTW()
        {
            if (LeftTW == null) return;
            DeactivateLeftTWControl();

            if (!UIEnvironment.Windows.Contains(LeftTW))
                return;

            UIEnvironment.Windows.Remove(LeftTW);
            LeftTW = null;
        }

        /// <summary>
        /// Same remove pattern for rightPropertiesTW, which also tears down the ribbon property
        /// pane first.
        /// </summary>
        private void RemoveRightPropertiesTW()
        {
            if (rightPropertiesTW == null) return;
            DeactivateRightPropertiesTWControl();

            if (!UIEnvironment.Windows.Contains(rightPropertiesTW))
                return;

            UIEnvironment.Windows.Remove(rightPropertiesTW);
            rightPropertiesTW = null;
        }

        /// <summary>
        /// Besides deactivating the hosted control, this detaches the ribbon property pane from
        /// selection events, unchecks the markup properties ribbon button if found, and drops the
        /// pane reference.
        /// </summary>
        private void DeactivateRightPropertiesTWControl()
        {
            if (TabArcPP?.PropertyPane != null)
            {
                TabArcPP.PropertyPane.UnsubscribeSelectionEvents();
                CommandBarButton mPropertiesButton = CommandBarButton.FromID("Rbn_MarkUp_Properties_ID");
                if (mPropertiesButton != null)
                    mPropertiesButton.DefaultChecked = false;
                TabArcPP.PropertyPane = null;
            }

            if (rightPropertiesTW?.Control is UCBase ctrl)
                ctrl.DeactivateControl();
        }

        private void DeactivateLeftTWControl()
        {
            if (LeftTW?.Control is UCBase ctrl)
                ctrl.DeactivateControl();
        }

        private void RemoveRibbonTabs()
        {
            TabArcPP?.UninitTab();
        }

        /// <summary>
        /// Each browser is unsubscribed, its window removed if registered and the reference nulled;
        /// only the components browser is also cleared here.
        /// </summary>
        private void RemoveBrowsers()
        {
            if (PowerPacPathBrowser != null)
            {
                PowerPacPathBrowser.UnsubscribeSelectionEvents();
                if (UIEnvironment.Windows.Contains(PowerPacPathBrowser.BrowserToolWindow))
                    UIEnvironment.Windows.Remove(PowerPacPathBrowser.BrowserToolWindow);
                PowerPacPathBrowser = null;
            }

            if (PowerPacComponentsBrowser != null)
            {
                PowerPacComponentsBrowser.UnsubscribeSelectionEvents();
                if (UIEnvironment.Windows.Contains(PowerPacComponentsBrowser.ComponentsBrowserToolWindow))
                    UIEnvironment.Windows.Remove(PowerPacComponentsBrowser.ComponentsBrowserToolWindow);
                PowerPacComponentsBrowser.Clear();
                PowerPacComponentsBrowser = null;
            }
        }

        /// <summary>
        /// The program browser is only unsubscribed; its reference is kept.
        /// </summary>
        private void RemoveMultiPaneBrowser()
        {
            ProgramBrowser?.UnsubscribeSelectionEvents();
        }

        #endregion

        #region LeftTW

        /// <summary>
        /// Uses the default CloseButtonBehavior value.
        /// </summary>
        public void ShowUCIntoRightPropertiesTW(UCBase ucProperties)
        {
            ShowUCIntoRightPropertiesTW(ucProperties, default(CloseButtonBehavior));
        }

        /// <summary>
        /// Requires InitUI to have created rightPropertiesTW. Handlers are attached on every call
        /// and nothing here detaches them, so showing the same control twice attaches them twice.
        /// </summary>
        public void ShowUCIntoRightPropertiesTW(UCBase ucProperties, CloseButtonBehavior CloseButtonBehavior)
        {
            if (ucProperties == null) return;

            if (rightPropertiesTW.Control is UCBase ctrl)
                ctrl.DeactivateControl();

            ucProperties.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            ucProperties.ParentObject = rightPropertiesTW;

            ucProperties.DataChanged += rightPropertiesTW_DataChanged;
            ucProperties.ControlHeaderTextChanged += rightPropertiesTW_ControlHeaderTextChanged;
            ucProperties.ClosePressed += ucProperties_ClosePressed;

            // Visible is set before Control is swapped, so the VisibleChanged handler deactivates
            // the outgoing control, not the incoming one.
            rightPropertiesTW.PreferredSize = ucProperties.Size;
            rightPropertiesTW.Visible = true;
            rightPropertiesTW.Control = ucProperties;
            rightPropertiesTW.Caption = ucProperties.ControlHeaderText;
            rightPropertiesTW.CloseButtonBehavior = CloseButtonBehavior;
            // After hosting, the control is sized one pixel wider than the preferred width, so a
            // 300 by 500 control becomes 301 by 500.
            ucProperties.Size = new Size(rightPropertiesTW.PreferredSize.Width + 1, rightPropertiesTW.PreferredSize.Height);
            ucProperties.ActivateControl();

            //immediate focus the active docked window.
            Window.ActiveWindow = rightPropertiesTW;
        }

        /// <summary>
        /// Same flow as the properties window but also wires CancelPressed, keeps the default close
        /// behavior and does not adjust the control size.
        /// </summary>
        public void ShowUCIntoRightTW(UCBase uc)
        {
            if (uc == null) return;

            if (RightTW.Control is UCBase ctrl)
                ctrl.DeactivateControl();

            uc.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            uc.ParentObject = RightTW;

            uc.DataChanged += rightTW_DataChanged;
            uc.ControlHeaderTextChanged += rightTW_ControlHeaderTextChanged;
            uc.CancelPressed += ToolWindow_CancelPressed;
            uc.ClosePressed += uc_ClosePressed;

            RightTW.PreferredSize = uc.Size;
            RightTW.Visible = true;
            RightTW.Control = uc;
            RightTW.Caption = uc.ControlHeaderText;
            uc.ActivateControl();

            //immediate focus the active docked window.
            Window.ActiveWindow = RightTW;
        }

        /// <summary>
        /// With unsaved data the user is asked first; otherwise the window is hidden, which
        /// deactivates the control through VisibleChanged, the star flag is cleared and the
        /// placeholder goes back in.
        /// </summary>
        private void uc_ClosePressed(object sender, EventArgs e)
        {
            if (RightTW == null) return;

            if (RightTW.Control is UCBase { UcDataChanged: true } ctrl)
                CheckForSaveChanges(ctrl);
            else
            {
                try
                {
                    if (RightTW.Visible)
                        RightTW.Visible = false;
                }
                catch (Exception ex)
                {
                    // A failure while hiding is only logged, so the Tag and Control reset below
                    // still happens.
                    Helper.OutputLogDebug(LogMessageSeverity.Error, ex.Message.ToString());
                }

                RightTW.Tag = null;
                RightTW.Control = new Control();
            }
        }

        /// <summary>
        /// Yes applies the changes and leaves the window as it is; No marks the control unchanged
        /// and raises ClosePressed again so uc_ClosePressed takes the close path; any other answer
        /// does nothing.
        /// </summary>
        private void CheckForSaveChanges(UCBase control)
        {
            DialogResult dr = UIHelper.ConfirmClose(ResManager.GetString("MSG_CONFIRMSAVINGCHANGESFOR"));
            if (dr == DialogResult.Yes)
            {
                control.Apply();
                return;
            }

            // set dataChanged to false, so it can be closed
            if (dr == DialogResult.No)
            {
                control.SendDataChanged(false);
                control.SendClosePressed();
            }
        }

        /// <summary>
        /// Tag acts as a bool flag recording whether STRSTAR is on the caption, so the star is
        /// added and removed once each; "Weld Data" becomes "Weld Data*" and then "Weld Data"
        /// again.
        /// </summary>
        private void rightTW_DataChanged(object sender, bool e)
        {
            if (e)
            {
                if (RightTW.Tag == null || !(bool)RightTW.Tag)
                {
                    RightTW.Caption += STRSTAR;
                    RightTW.Tag = true;
                }
            }
            else
            {
                if (RightTW.Tag != null && (bool)RightTW.Tag)
                {
                    RightTW.Caption = RightTW.Caption.Substring(0, RightTW.Caption.Length - 1);
                    RightTW.Tag = false;
                }
            }

        }

        /// <summary>
        /// Keeps the RightTW caption in step with the hosted control's header text.
        /// </summary>
        private void rightTW_ControlHeaderTextChanged(object sender, EventArgs e)
        {
            UCBase ctrl = sender as UCBase;
            if (ctrl == null) return;

            if (RightTW != null)
                RightTW.Caption = ctrl.ControlHeaderText;
        }

        /// <summary>
        /// Shared by any control whose ParentObject is a tool window; when that is not a ToolWindow
        /// the LeftTW caption names the prompt. Yes applies and closes, No closes without applying,
        /// Cancel keeps the window open.
        /// </summary>
        private void ToolWindow_CancelPressed(object sender, EventArgs e)
        {
            UCBase ctrl = sender as UCBase;
            if (ctrl == null) return;

            ToolWindow tw = ctrl.ParentObject as ToolWindow;
            bool closeForm = true;

            if (ctrl.UcDataChanged)
            {
                string sCaption = tw?.Caption ?? LeftTW.Caption;
                // Removes the trailing star from the caption used in the prompt, so "Weld Data*"
                // is shown as "Weld Data".
                if (tw?.Tag != null && (bool)tw.Tag)
                    sCaption = sCaption.Substring(0, sCaption.Length - 1);

                DialogResult dr = UIHelper.ConfirmClose(string.Format(ResManager.GetString("MSG_CONFIRMSAVINGCHANGESFOR"), sCaption));
                if (dr == DialogResult.Yes)
                {
                    ctrl.Apply();
                    closeForm = true;
                }
                else if (dr == DialogResult.Cancel)
                {
                    closeForm = false;
                }
            }

            if (!closeForm) return;

            // The control is deactivated, then the window flag is cleared, the window hidden and
            // the placeholder restored.
            ctrl.DeactivateControl();
            if (tw != null)
            {
                tw.Tag = null;
                tw.Visible = false;
                tw.Control = new Control();
            }
        }

        #endregion LeftTW

        #region LeftNewTW

        /// <summary>
        /// Hosts the control in leftNewTW with the default CloseButtonBehavior.
        /// </summary>
        public void ShowUCIntoLeftTW(UCBase ucProperties)
        {
            ShowUCIntoLeftTW(ucProperties, default(CloseButtonBehavior));
        }

        /// <summary>
        /// Same flow as ShowUCIntoRightPropertiesTW, including the one-pixel width adjustment and
        /// the deactivation of the outgoing control when Visible changes.
        /// </summary>
        public void ShowUCIntoLeftTW(UCBase ucProperties, CloseButtonBehavior CloseButtonBehavior)
        {
            if (ucProperties == null) return;

            if (leftNewTW.Control is UCBase ctrl)
                ctrl.DeactivateControl();

            ucProperties.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            ucProperties.ParentObject = leftNewTW;

            ucProperties.DataChanged += rightPropertiesTW_DataChanged;
            ucProperties.ControlHeaderTextChanged += leftTw_ControlHeaderTextChanged;
            ucProperties.ClosePressed += ucleft_ClosePressed;

            leftNewTW.PreferredSize = ucProperties.Size;
            leftNewTW.Visible = true;
            leftNewTW.Control = ucProperties;
            leftNewTW.Caption = ucProperties.ControlHeaderText;
            leftNewTW.CloseButtonBehavior = CloseButtonBehavior;
            ucProperties.Size = new Size(leftNewTW.PreferredSize.Width + 1, leftNewTW.PreferredSize.Height);
            ucProperties.ActivateControl();

            //immediate focus the active docked window.
            Window.ActiveWindow = leftNewTW;
        }

        /// <summary>
        /// No unsaved-changes check here. Control is replaced before hiding, so the VisibleChanged
        /// handler sees the placeholder and does not deactivate the closed control.
        /// </summary>
        private void ucProperties_ClosePressed(object sender, EventArgs e)
        {
            if (rightPropertiesTW == null) return;

            rightPropertiesTW.Tag = null;
            rightPropertiesTW.Control = new Control();
            rightPropertiesTW.Visible = false;
        }


        /// <summary>
        /// Same reset as ucProperties_ClosePressed, applied to leftNewTW.
        /// </summary>
        private void ucleft_ClosePressed(object sender, EventArgs e)
        {
            if (leftNewTW == null) return;

            leftNewTW.Tag = null;
            leftNewTW.Control = new Control();
            leftNewTW.Visible = false;
        }

        #endregion Left TW

        /// <summary>
        /// Closes the hosted controls through UIHelper while leaving the windows registered.
        /// </summary>
        public void CloseToolWindows()
        {
            CloseLeftTWControl();
            CloseRightTWControl();
            CloseRightPropertiesTWControl();
            CloseLeftOnlineTWControl();
        }

        public void CloseLeftTWControl()
        {
            UIHelper.Instance.CloseLeftTWControl();
        }

        public void CloseRightTWControl()
        {
            UIHelper.Instance.CloseRightTWControl();
        }

        public void CloseLeftNewTWControl()
        {
            UIHelper.Instance.CloseLeftNewTWControl();
        }

        public void CloseRightPropertiesTWControl()
        {
            UIHelper.Instance.CloseRightPropertiesTWControl();
        }

        public void CloseLeftOnlineTWControl()
        {
            UIHelper.Instance.CloseLeftOnlineTWControl();
        }

        /// <summary>
        /// Keeps the rightPropertiesTW caption in step with the sender's header text, ignoring
        /// senders that are not UCBase.
        /// </summary>
        private void rightPropertiesTW_ControlHeaderTextChanged(object sender, EventArgs e)
        {
            UCBase ctrl = sender as UCBase;
            if (ctrl == null) return;

            if (rightPropertiesTW != null)
                rightPropertiesTW.Caption = ctrl.ControlHeaderText;
        }

        /// <summary>
        /// Keeps the leftNewTW caption in step with the sender's header text.
        /// </summary>
        private void leftTw_ControlHeaderTextChanged(object sender, EventArgs e)
        {
            UCBase ctrl = sender as UCBase;
            if (ctrl == null) return;

            if (leftNewTW != null)
                leftNewTW.Caption = ctrl.ControlHeaderText;
        }

        /// <summary>
        /// Tracks unsaved data in the Tag only; unlike rightTW_DataChanged it never adds a star to
        /// the caption.
        /// </summary>
        private void rightPropertiesTW_DataChanged(object sender, bool isDataChanged)
        {
            if (isDataChanged)
            {
                if (rightPropertiesTW.Tag == null || !(bool)rightPropertiesTW.Tag)
                {
                    rightPropertiesTW.Tag = true;
                }
            }
            else
            {
                if (rightPropertiesTW.Tag != null && (bool)rightPropertiesTW.Tag)
                {
                    rightPropertiesTW.Tag = false;
                }
            }
        }
    }
}
