/*
 * Runs a VR interaction mode for the active robot task, in which the user picks, creates and
 * inspects path procedures and animates or simulates the active path. Three static command buttons
 * switch a static active-mode value. On each frame, Update compares that value with the last
 * handled mode: when they differ it reruns that mode's setup, and otherwise it handles wand
 * picking, the scroll selector and the attached menu pane for the current mode. Pane buttons call
 * ExecuteOptionButton, which creates a path, steps the mechanism along the active path through
 * MoveAlongActivePath, or synchronizes the path to the controller and runs a simulation. While an
 * animation or simulation runs, flags make Update return early and disable the mode buttons.
 * Activate must run before Update, and Deactivate stops a running simulation, cancels a running
 * animation and disposes the visual helpers.
 */
using System;
using RobotStudio.API;
using RobotStudio.API.Internal;
using DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes.Tools;
using System.Collections.Generic;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Graphics.VR;
using System.Linq;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudio;
using System.Drawing;
using System.Threading.Tasks;
using RobotStudio.Services.Graphics.Internal;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using Debugger = System.Diagnostics.Debugger;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using RobotStudio.Services.RobApi;
using SegmentMoveResult = DRAVEVIO.Robotics.ProcessPac.SegmentMoveResult;
using System.Threading;
using DRAVEVIO.Robotics.ProcessPac;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
	using static DRAVEVIO.Robotics.RobotStudio.Project;
	internal class SelectCreateProcMode : VrUpdateHandler
	{
		#region Private Class Variables
		/// <summary>
		/// Path currently under the wand in select-procedure mode; a trigger press acts on it.
		/// </summary>
		private DRAVEVIO.Robotics.RobotStudio.Stations.RsPathProcedure _currentPath = null;
		/// <summary>
		/// Path shown through the scroll selector rather than by pointing; it becomes the trigger
		/// target when nothing is pointed at.
		/// </summary>
		private DRAVEVIO.Robotics.RobotStudio.Stations.RsPathProcedure _ViewPath = null;
		/// <summary>
		/// Move instruction currently picked in select-instruction mode; it is kept while the
		/// controller is touched or the pointer stays near _pickedPos.
		/// </summary>
		private DRAVEVIO.Robotics.RobotStudio.Stations.RsMoveInstruction _currentMoveInstruction = null;
		/// <summary>
		/// Shared wand scroll selector. It lists path procedures in select-procedure mode and
		/// animation speeds 1 to 10 in select-instruction mode, and it is disposed before each
		/// replacement.
		/// </summary>
		private VrScrollSelector _selector;
		/// <summary>
		/// Pointer position at the moment the current move instruction was picked; it is the anchor
		/// for the sticky-distance test.
		/// </summary>
		private DRAVEVIO.Robotics.Math.Vector3 _pickedPos;
		private IndicatorTool _TempIndicatorTool = null;
		/// <summary>
		/// Snap position of the last path pick, where that path's name label is shown.
		/// </summary>
		private DRAVEVIO.Robotics.Math.Vector3 _PathSnapPos = new DRAVEVIO.Robotics.Math.Vector3();
		private VrPicker _picker = new VrPicker();
		private VrPickPreview _pickPreview = new VrPickPreview();
		/// <summary>
		/// Distance the pointer may drift from _pickedPos while keeping the picked instruction; it
		/// is set to 0.01 for path and target picking and 0.03 for instruction picking.
		/// </summary>
		private double _stickyDist = 0.03;
		private TempInformationObject _TempInfoObject = new TempInformationObject();
		/// <summary>
		/// Info boxes for the selected instruction and the active work object; Activate replaces
		/// both and Deactivate disposes them.
		/// </summary>
		private TempInformationObject _SelectedInstructionTextBox = new TempInformationObject(7000.0);
		private TempInformationObject _SelectedWorkObjectTextBox = new TempInformationObject(7000.0);
		/// <summary>
		/// While true, Update clears the indicator and returns; it is set during Activate and while
		/// a test animation runs.
		/// </summary>
		private bool _BlockUpdate = false;
		/// <summary>
		/// Cancels a running test animation; a new source is created for each run.
		/// </summary>
		private CancellationTokenSource _Cts = new CancellationTokenSource();
		/// <summary>
		/// Static so the static command-button update handlers can disable the mode buttons while
		/// Sync and Play runs.
		/// </summary>
		private static bool _SyncAndPlayActive = false;

		/// <summary>
		/// Index of the instruction MoveAlongActivePath is at. After a cancel or failure it stays
		/// on the interrupted instruction, so Continue resumes there and the error display points
		/// at it.
		/// </summary>
		private int _PathIndex = 0;
		/// <summary>
		/// True after a cancelled test, so that ContinueTest resumes from _AnimationPointEnd.
		/// </summary>
		private bool _IsRestart = false;
		/// <summary>
		/// Animation point at which the last test run ended; a continued run starts from it.
		/// </summary>
		private double _AnimationPointEnd = 0.0;
		/// <summary>
		/// Index of the instruction where the last test failed, or -1 when there is nothing to
		/// report.
		/// </summary>
		private int _ErrorAtIndex = -1;
		/// <summary>
		/// Speed setting for test animations. The speed selector needs it in the range 1 to 10,
		/// because it indexes a ten-entry list with the value minus one.
		/// </summary>
		private int _AnimationSpeed = 5;
		/// <summary>
		/// True while a failure indicator is shown; Update does nothing else until the indicator
		/// clears.
		/// </summary>
		private bool _ShowErrorInfo = false;
		/// <summary>
		/// Checked after an awaited test run, so that results are not applied once Deactivate has
		/// run.
		/// </summary>
		bool _ModeActive = false;
		/// <summary>
		/// Records that the info display turned on mechanism highlighting, so highlighting is
		/// turned off once the instruction box times out.
		/// </summary>
		private bool _HighlightOn = false;
		/// <summary>
		/// Set after a controller or task switch so that the next Update shows the info boxes.
		/// </summary>
		private bool _ShowInfoMessages = false;
		private string _SelectedProcName = "";
		#region Menu Pane

		private VrMenuPane _pane = null;
		/// <summary>
		/// Action button being executed, or -1 when none is.
		/// </summary>
		private int _selectedActionButton = -1;
		/// <summary>
		/// Combination of all three mode flags, value 7.
		/// </summary>
		private const byte AllModes = (byte)(VrSelectCreateProcMode.SelectProcedure | VrSelectCreateProcMode.CreateProcedure | VrSelectCreateProcMode.SelectInstruction);
		private string _SelectedControllerName = string.Empty;
		private string _SelectedTaskName = string.Empty;
		private string _SelectedPathName = string.Empty;
		private string _SelectedWObjName = string.Empty;
		private List<string> _TaskWobjNames = new List<string>();
		private string _SelectedToolName = string.Empty;
		private List<string> _TaskToolNames = new List<string>();
		/// <summary>
		/// One enable flag per action button, five entries indexed by the button enum; the pane
		/// button lambdas read it each time they are queried.
		/// </summary>
		private bool[] _ActionButtonEnabled = new bool[(int)VrSelectCreateProcActionButton.SyncAndPlay + 1];
		/// <summary>
		/// Static so the static update handlers can disable Select and Inst when the active task
		/// has no path procedures.
		/// </summary>
		private static bool _TaskkHasPaths = true;
		/// <summary>
		/// Mode values are distinct bits starting at 1, so 0 never matches a mode; _ActiveModeLast
		/// uses 0 to force the next Update to rerun the mode setup.
		/// </summary>
		enum VrSelectCreateProcMode
		{
			SelectProcedure = 1 << 0,
			CreateProcedure = 1 << 1,
			SelectInstruction = 1 << 2,
		}

		/// <summary>
		/// Indices into _ActionButtonEnabled, also used as the codes passed to ExecuteOptionButton.
		/// </summary>
		enum VrSelectCreateProcActionButton
		{
			CreatePath,
			TestPath,
			ContinueTest,
			StopTest,
			SyncAndPlay,
		}

		/// <summary>
		/// Static mode written by the command-button handlers, by Update and by
		/// ExecuteOptionButton; Update detects changes by comparing it with _ActiveModeLast.
		/// </summary>
		private static VrSelectCreateProcMode _ActiveMode = VrSelectCreateProcMode.SelectInstruction;
		private VrSelectCreateProcMode _ActiveModeLast = 0;
		#endregion

		#region Command Bar Controls
		/// <summary>
		/// Registers the three mode command buttons once for the type; UpdateRightAttachedPane
		/// places these same IDs in the pane as command buttons.
		/// </summary>
		static SelectCreateProcMode()
		{
			CommandBarButton SelectProcModeActiveSe = new CommandBarButton("VrAWPP2SelectProcModeActiveSe");
			SelectProcModeActiveSe.Caption = "Select";
			SelectProcModeActiveSe.UpdateCommandUI += SelectProcModeActiveSeUpdate;
			SelectProcModeActiveSe.ExecuteCommand += SelectProcModeActiveSeExec;
			UIEnvironment.CommandBarControls.Add(SelectProcModeActiveSe);

			CommandBarButton CreateProcModeActiveSe = new CommandBarButton("VrAWPP2CreateProcModeActiveSe");
			CreateProcModeActiveSe.Caption = "New";
			CreateProcModeActiveSe.UpdateCommandUI += CreateProcModeActiveSeUpdate;
			CreateProcModeActiveSe.ExecuteCommand += CreateProcModeActiveSeExec;
			UIEnvironment.CommandBarControls.Add(CreateProcModeActiveSe);

			CommandBarButton SelectInstModeActiveSe = new CommandBarButton("VrAWPP2SelectInstModeActiveSe");
			SelectInstModeActiveSe.Caption = "Inst";
			SelectInstModeActiveSe.UpdateCommandUI += SelectInstModeActiveSeUpdate;
			SelectInstModeActiveSe.ExecuteCommand += SelectInstModeActiveSeExec;
			UIEnvironment.CommandBarControls.Add(SelectInstModeActiveSe);

		}

		/// <summary>
		/// Select needs a task with paths and no running Sync and Play; Checked marks the button of
		/// the current mode.
		/// </summary>
		private static void SelectProcModeActiveSeUpdate(object sender, UpdateCommandUIEventArgs e)
		{
			e.Enabled = _TaskkHasPaths && !_SyncAndPlayActive;
			e.Checked = (_ActiveMode == VrSelectCreateProcMode.SelectProcedure);

		}

		/// <summary>
		/// Only stores the mode; the next Update sees it differ from _ActiveModeLast and runs that
		/// mode's setup.
		/// </summary>
		private static void SelectProcModeActiveSeExec(object sender, ExecuteCommandEventArgs e)
		{
			_ActiveMode = VrSelectCreateProcMode.SelectProcedure;
		}

		private static void CreateProcModeActiveSeUpdate(object sender, UpdateCommandUIEventArgs e)
		{
			// New stays enabled for a task without paths, and creating a path through it sets
			// _TaskkHasPaths so Select and Inst become available.
			e.Enabled = !_SyncAndPlayActive;
			e.Checked = (_ActiveMode == VrSelectCreateProcMode.CreateProcedure);
		}

		private static void CreateProcModeActiveSeExec(object sender, ExecuteCommandEventArgs e)
		{
			_ActiveMode = VrSelectCreateProcMode.CreateProcedure;
		}

		private static void SelectInstModeActiveSeUpdate(object sender, UpdateCommandUIEventArgs e)
		{
			e.Enabled = _TaskkHasPaths && !_SyncAndPlayActive;
			e.Checked = (_ActiveMode == VrSelectCreateProcMode.SelectInstruction);
		}

		private static void SelectInstModeActiveSeExec(object sender, ExecuteCommandEventArgs e)
		{
			_ActiveMode = VrSelectCreateProcMode.SelectInstruction;
		}
		#endregion

		#region TEXT HELP
		/// <summary>
		/// Tip texts shown through the session user interface next to the pane; _Tip_SyncAndPlay is
		/// overwritten with the path name when Sync and Play starts.
		/// </summary>
		private string _Tip_InvalidTask = "Control can only be used for tasks with a TCP robot that has a Search instruction template defined";
		private string _Tip_SelectProcedure = "Select active path procedure \r\nAll paths are visible \r\nPress trigger to select";
		private string _Tip_CreateProcedure = "Create new path procedure";
		private string _Tip_SelectInstruction = "Select instruction \r\nTest path \r\nSync and Play";
		private string _Tip_NotReachable = "Position not reachable \r\nAdjust position";
		private string _Tip_SyncAndPlay = "Position not reachable \r\nAdjust position";
		#endregion

		#endregion

		#region WireList
		/// <summary>
		/// Shows the markup group of the previewed or selected path; Activate replaces it with a
		/// font-sized instance and Deactivate disposes it.
		/// </summary>
		private ProcessPathVisualizerList _TempWireList = new ProcessPathVisualizerList();
		#endregion

		#region Constructors
		/// <summary>
		/// Starts with the picker configured for path selection.
		/// </summary>
		public SelectCreateProcMode() : base()
		{
			SetSelectionModeToPath();
		}
		#endregion

		#region Public Class Methods
		public override void Activate()
		{

			double temp = 0.0;
			Options.TryGetValue("RobotStudio", "Mechanism.JumpToAnimationSpeed", out temp);
			// The option value is truncated to int, so for example 5.7 becomes 5.
			_AnimationSpeed = (int)temp;

			// Both modes are reset to 0, so a later non-zero _ActiveMode differs from
			// _ActiveModeLast and the first Update runs the mode setup.
			_ActiveModeLast = 0;
			_ActiveMode = 0;
			if (_selector != null)
			{
				_selector.Dispose();
				_selector = null;
			}
			// Update returns early while this is true. It is cleared only at the end, so an early
			// return for a missing station leaves Update idle.
			_BlockUpdate = true;
			_IsRestart = false;
			_ShowErrorInfo = false;
			Station stn = Station.ActiveStation;
			if (stn == null)
				return;

			VrSession session = Session;
			_SelectedInstructionTextBox = new TempInformationObject(10000);
			_SelectedWorkObjectTextBox = new TempInformationObject(10000);
			_TempIndicatorTool = new IndicatorTool(stn, "ArcTempIndicator", AppSettings.IndicatorSize);
			_TempInfoObject = new TempInformationObject(5000,0.05);
			// A task with path procedures opens in instruction selection and an empty task opens
			// in path creation; _TaskkHasPaths mirrors that choice for the mode button handlers.
			if (stn.ActiveTask.PathProcedures.Count > 0)
				_ActiveMode = VrSelectCreateProcMode.SelectInstruction;
			else
				_ActiveMode = VrSelectCreateProcMode.CreateProcedure;

			_TaskkHasPaths = _ActiveMode == VrSelectCreateProcMode.SelectInstruction;
			#region  AttachedPanel Layout
			//Add the pane
			AddRightAttachedPane(session);
			// The pane must exist before this call, because UpdateRightAttachedPane adds items to
			// it.
			UpdateRightAttachedPane(_ActiveMode);
			#endregion
			// Hides the paths and targets of the whole station as an appended undo step.
			ArcHelperFunctions.WithUndoAppend("Hide all in station", () => ArcHelperFunctions.HideAllPathAndTargetsInStation(Station.ActiveStation), true);

			// Create the WireList Manager
			_TempWireList = new ProcessPathVisualizerList(AppSettings.VrFontSize);
			
			_ModeActive = true;
			_BlockUpdate = false;
			_SyncAndPlayActive = false;
		}

		

		/// <summary>
		/// Every step runs inside a try with an empty catch, so a failing step skips the remaining
		/// steps without raising.
		/// </summary>
		public override void Deactivate()
		{
			try
			{
				// The simulation is stopped first, before the objects it may still use are
				// disposed.
				if (_SyncAndPlayActive)
					StopSimulation();

				_TempWireList.Dispose();
				_TempWireList = null;
				_SyncAndPlayActive = false;
				Session.UserInterface.HideTip();
				_ModeActive = false;
				Station.ActiveStation?.ActiveTask?.Mechanism.Highlight(false);
				_ActiveModeLast = 0;
				_ActiveMode = 0;
				_SelectedInstructionTextBox.Dispose();

				_SelectedInstructionTextBox = null;
				_SelectedWorkObjectTextBox.Dispose();
				_SelectedWorkObjectTextBox = null;

				_TempInfoObject.Dispose();
				_TempInfoObject = null;
				VrSession session = Session;
				_pickPreview.Clear(session);
				// A running test animation holds _BlockUpdate. Cancelling its token lets
				// MoveAlongActivePath break, and ExecuteOptionButton then returns because
				// _ModeActive is false.
				if (_BlockUpdate)
					_Cts.Cancel();
				if (_selector != null)
				{
					_selector.Dispose();
					_selector = null;
				}
				#region Right Panel
				session.UserInterface.Panes.Remove(_pane);
				_pane = null;
				#endregion
				_TempIndicatorTool.Dispose();
				_TempIndicatorTool = null;

			}
			catch
			{
			}
		}
		#endregion
		#region Private Class Methods
		#region Right attached AR Panel
		/// <summary>
		/// Needs an active station, and returns without touching the pane when there is no active
		/// task. The pane and the controller list are created only once, while the task, path type,
		/// tool and work object selectors are rebuilt on each call to match the active task.
		/// </summary>
		private void AddRightAttachedPane(VrSession session)
		{
			Station station = Station.ActiveStation;
			RsTask task = station.ActiveTask;
			if (task == null)
				return;
			//Add the pane
			RsIrc5Controller controller =task.GetInternalParentOfType<RsIrc5Controller>();
			_SelectedControllerName = controller.Name;
			if (_pane == null)
			{
				_pane = VrTools.GetInterfaceMenuPane(session, SpectatorData.DemoModeActive, 0.18, 0.34);
				VrIrc5ControllerSelector.Init(station.GetAllIrc5ControllerNames(), controller.Name);
			}

			VrTaskSelector.Init(controller.GetAllMotionTaskNames(), task.Name);

			// The path type list starts with three fixed labels followed by the names of Part path
			// procedures, and defaults to Process Paths.
			List<string> pathTypeNames = new List<string> { "Process Paths", "Setup Paths", "Service Paths" };

			pathTypeNames.AddRange(task.GetAllPathProceduresNames(PpPathProcedureType.Part));
			VrPathTypeSelector.Init(pathTypeNames);
			VrPathTypeSelector.SetListIndexByName("Process Paths");
			// Tools
			_TaskToolNames = task.GetAllToolNames();
			VrToolDataSelector.Init(_TaskToolNames, task.ActiveTool.Name);
			// Work Objects           
			_TaskWobjNames = task.GetAllWorkObjectNames();
            VrWorkObjectDataSelector.Init(_TaskWobjNames, task.ActiveWorkObject.Name);


        }

		/// <summary>
		/// Rebuilds the pane from scratch: the controller and task selectors and the three mode
		/// buttons always, then a block for the given mode. Each selector callback maps the chosen
		/// display string back to a list index with IndexOf on the captured list, so an unknown
		/// string yields -1.
		/// </summary>
		private void UpdateRightAttachedPane(VrSelectCreateProcMode Mode)
		{
			
			RemoveRightAttachedPaneItems(_pane);
			_pane.Items.Add(new VrMenuHeader("Controller"));
			List<string> controlDispNames = VrIrc5ControllerSelector.DisplayNames;
			_pane.Items.Add(new VrMenuSelector(
				VrIrc5ControllerSelector.GetSelectedtDisplayName(),
				controlDispNames,
				delegate (string s) { VrIrc5ControllerSelector.NamesListIndex = controlDispNames.IndexOf(s); }));
				
			
			_pane.Items.Add(new VrMenuHeader("Task"));
			List<string> taskDispNames = VrTaskSelector.DisplayNames;               
			_pane.Items.Add(new VrMenuSelector(
				VrTaskSelector.GetSelectedtDisplayName(),
				taskDispNames,
				delegate (string s) { VrTaskSelector.NamesListIndex = taskDispNames.IndexOf(s); }));


			_pane.Items.Add(new VrMenuHeader("Mode"));
			_pane.Items.Add(new VrMenuCommandButton("VrAWPP2SelectProcModeActiveSe"));
			_pane.Items.Add(new VrMenuCommandButton("VrAWPP2CreateProcModeActiveSe"));
			_pane.Items.Add(new VrMenuCommandButton("VrAWPP2SelectInstModeActiveSe"));

			if (Mode == VrSelectCreateProcMode.SelectProcedure)
			{
				_pane.Items.Add(new VrMenuHeader("Proc Type/ Part Name"));
				List<string> pathTypeDispNames = VrPathTypeSelector.DisplayNames;
				_pane.Items.Add(new VrMenuSelector(
					VrPathTypeSelector.GetSelectedtDisplayName(),
					pathTypeDispNames,
					delegate (string s) { VrPathTypeSelector.NamesListIndex = pathTypeDispNames.IndexOf(s); }));
						
				_pane.Items.Add(new VrMenuHeader("Tool"));
				List<string> toolDispNames = VrToolDataSelector.DisplayNames;               
				_pane.Items.Add(new VrMenuSelector(
					VrToolDataSelector.GetSelectedtDisplayName(),
					toolDispNames,
					delegate (string s) { VrToolDataSelector.NamesListIndex = toolDispNames.IndexOf(s); }));

				_pane.Items.Add(new VrMenuHeader("Work Object"));
				List<string> wObjDispNames = VrWorkObjectDataSelector.DisplayNames;               
				_pane.Items.Add(new VrMenuSelector(
					VrWorkObjectDataSelector.GetSelectedtDisplayName(),
					wObjDispNames,
					delegate (string s) { VrWorkObjectDataSelector.NamesListIndex = wObjDispNames.IndexOf(s); }));

			}
			else if (Mode == VrSelectCreateProcMode.CreateProcedure)
			{
				// The name field offers a single entry, the name prepared by
				// SetupProcSelectorForCreateProcedureMode.
				_pane.Items.Add(new VrMenuHeader("New Path Name"));
				List<string> displayNames = new List<string>();

				displayNames.Add(_SelectedPathName);
				_pane.Items.Add(new VrMenuSelector(
					_SelectedPathName,
					displayNames,
					delegate (string s) { SetActivePathName(s); }));

		
				_pane.Items.Add(new VrMenuHeader("Tool"));
				List<string> toolDispNames = VrToolDataSelector.DisplayNames;               
				_pane.Items.Add(new VrMenuSelector(
					VrToolDataSelector.GetSelectedtDisplayName(),
					toolDispNames,
					delegate (string s) { VrToolDataSelector.NamesListIndex = toolDispNames.IndexOf(s); }));

				_pane.Items.Add(new VrMenuHeader("Work Object"));
				List<string> wObjDispNames = VrWorkObjectDataSelector.DisplayNames;               
				_pane.Items.Add(new VrMenuSelector(
					VrWorkObjectDataSelector.GetSelectedtDisplayName(),
					wObjDispNames,
					delegate (string s) { VrWorkObjectDataSelector.NamesListIndex = wObjDispNames.IndexOf(s); }));

				_pane.Items.Add(new VrMenuNewLine());
				// The index is held in a local so that both lambdas use CreatePath.
				int buttonIndex = (int)VrSelectCreateProcActionButton.CreatePath;
				// The enabled state is read from _ActionButtonEnabled through the lambda each time
				// the pane asks, so later flag changes apply without rebuilding the pane.
				_pane.Items.Add(new VrMenuButton("Create Path",
					() => _ActionButtonEnabled[buttonIndex],
					() => ExecuteOptionButton(buttonIndex)));
			}
			else if (Mode == VrSelectCreateProcMode.SelectInstruction)
			{
				// Start runs a test from the first instruction, Cont resumes after a cancel, Stop
				// cancels a test or stops Sync and Play, and Sync and Play simulates the active
				// path.
				_pane.Items.Add(new VrMenuHeader("Test Path"));           
				_pane.Items.Add(new VrMenuButton("Start",
					() => _ActionButtonEnabled[(int)VrSelectCreateProcActionButton.TestPath],
					() => ExecuteOptionButton((int)VrSelectCreateProcActionButton.TestPath)));

				_pane.Items.Add(new VrMenuButton("Cont",
						() => _ActionButtonEnabled[(int)VrSelectCreateProcActionButton.ContinueTest],
						() => ExecuteOptionButton((int)VrSelectCreateProcActionButton.ContinueTest)));

				_pane.Items.Add(new VrMenuButton("Stop",
					()=>_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.StopTest],
					()=>ExecuteOptionButton((int)VrSelectCreateProcActionButton.StopTest)));

				_pane.Items.Add(new VrMenuButton("Sync and Play",
					()=>_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.SyncAndPlay],
					()=>ExecuteOptionButton((int)VrSelectCreateProcActionButton.SyncAndPlay)));
			}
		}

		/// <summary>
		/// Removes items from last to first, so each removal does not shift the indices still to be
		/// visited.
		/// </summary>
		private void RemoveRightAttachedPaneItems(VrMenuPane RightPane)
		{
			if (RightPane != null && RightPane.Items.Count > 0)
			{
				for (int i = RightPane.Items.Count - 1; i >= 0; i--)
				{ RightPane.Items.Remove(RightPane.Items[i]); }
			}

		}


		private void SetActiveControllerName(string SelectedName)
		{
		}
		

		/// <summary>
		/// Looks up the controller by the stored controller name and the motion task by the given
		/// name, then makes that task active as one undo step.
		/// </summary>
		private void SetActiveTaskName(string SelectedName)
		{
			_SelectedTaskName = SelectedName;
			Station stn = Station.ActiveStation;
			RsIrc5Controller controller = stn.GetIrc5ControllerByName(_SelectedControllerName);
			RsTask task = controller.GetMotionTaskByName(SelectedName);
			ArcHelperFunctions.WithUndo("Activated " + controller.Name + ":" + task.Name, ()=> stn.ActiveTask = task);
		}

		

		private void SetActivePathName(string SelectedPathName)
		{
		}
		

		/// <summary>
		/// Prepares the create-mode defaults. Tool and work object names come from the active task,
		/// or from those used by the active path if there is one. The new path name is the active
		/// path's name without trailing digits, or VrPath_ when no path is active, passed through
		/// GetValidRapidName for the task. Throws when no task is active.
		/// </summary>
		private void SetupProcSelectorForCreateProcedureMode() // still using this one, last active path is used to create defaults
		{
			Selection.SelectedObjects.Clear();
			RsTask task = Station.ActiveStation?.ActiveTask;
			if (task == null)
				throw new NullReferenceException("Station.ActiveStation.ActiveTask is null");

			RsPathProcedure CurrentActivePath = task.ActivePathProcedure;
			_SelectedWObjName = task.ActiveWorkObject.Name;
			_SelectedToolName = task.ActiveTool.Name;
			string newPathName = "VrPath_";
			if (CurrentActivePath != null)
			{
				CurrentActivePath.GetUsedToolAndWObjNames(out _SelectedToolName, out _SelectedWObjName);
				newPathName = GetNewPathNamePrefix(CurrentActivePath);
			}

			// The pane selectors point to the task's active work object and tool, not to the names
			// read from the path.
			VrWorkObjectDataSelector.SetListIndexByName(task.ActiveWorkObject.Name);
			VrToolDataSelector.SetListIndexByName(task.ActiveTool.Name);

			List<string> displayNames = new List<string>();
			displayNames.Add(newPathName);
			_SelectedPathName = task.GetValidRapidName(newPathName, string.Empty);

		}

		/// <summary>
		/// Strips trailing digits from the path name. For Weld_12 the scan stops at the underscore
		/// with startNr 5, giving Weld_. A name without trailing digits leaves startNr at -1 and an
		/// all-digit name gives 0; neither is above 0, so both return the name unchanged.
		/// </summary>
		private string GetNewPathNamePrefix(RsPathProcedure Path)
		{
			string pathName = Path.Name;
			char[] sd = pathName.ToCharArray();
			int startNr = -1;
			for (int i = (sd.Length - 1); i >= 0; i--)
			{
				if (!char.IsNumber(sd[i]))
					break;

				startNr = i;
			}
			if (startNr > 0)
			{
				pathName = string.Empty;
				for (int i = 0; i < startNr; i++)
					pathName += sd[i].ToString();
			}
			return pathName;
		}

		/// <summary>
		/// Fills the path procedure scroll selector for a path type or a part. All visible
		/// procedures of the task are hidden first, and then only the listed ones are made visible:
		/// for Part, the procedures called by the named part procedure; otherwise every procedure
		/// of that type. The active path is preselected if it is in the list, and its markup is
		/// shown. Errors are logged, not raised.
		/// </summary>
		private void SetWandToSelectPathProc(VrHandController wand,RsTask task,PpPathProcedureType PathProcedureType, string PartName)
		{
			try
			{
				if (_selector != null)
				{
					_selector.Dispose();
					_selector = null;
				}
				if (task == null)
					return;

				foreach(RsPathProcedure part in task.PathProcedures.Where(x=>x.Visible))
				{
					part.Visible = false;
				}
				RsPathProcedure CurrentActivePath = task.ActivePathProcedure;

				List<string> procNames = new List<string>();
				if (PathProcedureType == PpPathProcedureType.Part)
				{
					RsPathProcedure partProcedure = task.FindPathProcedureFromModuleScope(PartName);
					if (partProcedure != null)
					{
						procNames = GetProcessPathsList(partProcedure);
					}
				}
				else
				{
					foreach (RsPathProcedure pathProcedure in task.PathProcedures.Where(x => x.GetPathProcedureType() == PathProcedureType))
					{
						procNames.Add(pathProcedure.Name);
						pathProcedure.Visible = true;
					}
				}
				VrSelectedPathProcedure.Init(procNames);

				// Markup is cleared even when no path is active, so no markup from a previous list
				// remains.
				_TempWireList.Clear();
				if (CurrentActivePath != null)
				{
					VrSelectedPathProcedure.SetListIndexByName(CurrentActivePath.Name);
					_TempWireList.ShowMarkup(CurrentActivePath.GetMarkupGroup(), false);
				}
				_SelectedProcName = VrSelectedPathProcedure.GetSelectedtName();
				_selector = new VrScrollSelector(wand, "Select Proc", VrSelectedPathProcedure.DisplayNames, VrSelectedPathProcedure.GetSelectedtDisplayName());

			}
			catch (Exception ex)
			{
				Logger.AddMessage(new LogMessage("SetWandToSelectPathProc " + ex.Message));
			}
		}

		/// <summary>
		/// Collects the names of procedures the part calls through path call instructions and makes
		/// each found procedure visible. Calls are matched by TypeDisplayName. A call that resolves
		/// to no procedure is skipped, and a procedure called twice is listed twice.
		/// </summary>
		private List<string> GetProcessPathsList(RsPathProcedure part)
		{
			List<string> PathProcedurePaths = new List<string>();
			if ((part == null) || (part.Instructions.Count == 0))
				return PathProcedurePaths;

			foreach (RsInstruction inst in part.Instructions)
			{
				if (inst.TypeDisplayName == "RsPathCallInstruction")
				{
					RsPathProcedure pathProc = ((RsPathCallInstruction)inst).FindPathProcedure();

					if (pathProc != null)
					{
						PathProcedurePaths.Add(pathProc.Name);
						pathProc.Visible = true;
					}
				}
			}
			return PathProcedurePaths;
		}

		/// <summary>
		/// Returns the first procedure whose name matches exactly, or null.
		/// </summary>
		private RsPathProcedure GetPathProceduresByName(RsTask Task, string ProcedureName)
		{
			foreach (RsPathProcedure p in Task.PathProcedures)
			{
				if (p.Name == ProcedureName)
					return p;
			}
			return null;
		}

		#region Selecting Things
		/// <summary>
		/// Path picking: only path procedures pass the filter, within a 0.1 pick radius, and the
		/// Test Path button is disabled.
		/// </summary>
		private void SetSelectionModeToPath()
		{
			_stickyDist = 0.01;
			_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.TestPath] = false; // Disable The Test Path button
			_picker.SelectionModes = SelectionModes.Path;
			_picker.Filter = (PickData pd) =>
			{
				if (pd.selectedObject is RsPathProcedure)
					return true;
				return false;
			};
			_picker.PickRadius = 0.1;
		}

		/// <summary>
		/// Target picking accepts targets and work objects, with the same radius and sticky
		/// distance as path picking.
		/// </summary>
		private void SetSelectionModeToTarget()
		{
			_stickyDist = 0.01;
			_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.TestPath] = false; // Disable The Test Path button
			_picker.SelectionModes = SelectionModes.Target;
			_picker.Filter = (PickData pd) =>
			{
				if ((pd.selectedObject is RsTarget) || (pd.selectedObject is RsWorkObject))
					return true;

				return false;
			};

			_picker.PickRadius = 0.1;
		}
		/// <summary>
		/// Instruction picking accepts only visible move instructions, with a tighter 0.05 radius
		/// and a larger 0.03 sticky distance.
		/// </summary>
		private void SetSelectionModeToInstruction()
		{
			_stickyDist = 0.03;
			_picker.SelectionModes = SelectionModes.RobotInstruction;
			_picker.Filter = (PickData pd) =>
			{
				RsMoveInstruction mv = pd.selectedObject as RsMoveInstruction;
				if ((mv != null) && mv.Visible)
					return true;
				return false;
			};
			_picker.PickRadius = 0.05;

			// reset the path index
			this._PathIndex = 0;
			this._IsRestart = false;
		}
		#endregion

		#region SpeedAnimations

		/// <summary>
		/// Builds a speed selector with the values 1 to 10, preset to _AnimationSpeed; for speed 5
		/// the list index is 4 and the preset is "5".
		/// </summary>
		private void SetWandToSelectMoveToSpeed(VrHandController wand)
		{
			if (_selector != null)
			{
				_selector.Dispose();
				_selector = null;
			}
			List<string> PathTypes = new List<string> { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" };
			_selector = new VrScrollSelector(wand, "Select Speed", PathTypes, PathTypes[_AnimationSpeed-1]);

		}
		#endregion
		#endregion

		#region Global Events
		/// <summary>
		/// Called on each frame, in this order. First the info toggle runs. Then Update returns
		/// early for a shown failure, a running animation or Sync and Play. Next it handles at most
		/// one changed pane drop-down. Finally it either runs the mode setup on a mode change or
		/// does the per-frame work for the current mode. Any exception is logged and ends the
		/// frame.
		/// </summary>
		public override void Update(VrUpdateArgs args)
		{

			SpectatorData.UpdateAvatar(args);
			#region Try Updates
			try
			{
				_TempInfoObject.ClearAfterDelay();

				VrSession session = Session;
				VrHandController rWand = args.Right.Controller;


				#region ToggleHideInfo

				// The info button, or a pending request after a controller or task switch, toggles
				// the instruction and work object boxes together with mechanism highlighting.
				if (VrTools.InfoButtonClicked(args) || _ShowInfoMessages)
				{
					if (_SelectedInstructionTextBox.IsShown())
					{
						_SelectedInstructionTextBox.Clear();
						_SelectedWorkObjectTextBox.Clear();
						Station.ActiveStation?.ActiveTask?.Mechanism.Highlight(false);
					}
					else
					{
						_SelectedInstructionTextBox.ShowSelectedInstruction(true, true );
						_SelectedWorkObjectTextBox.ShowActiveWorkObject(true);
						Station.ActiveStation?.ActiveTask?.Mechanism.Highlight(true);
						_HighlightOn = true;
					}
					_ShowInfoMessages = false;
				}
				else
				{
					// Without a toggle, the boxes clear themselves after their delay, and
					// highlighting is turned off once the instruction box is gone.
					_SelectedInstructionTextBox.ClearAfterDelay();
					_SelectedWorkObjectTextBox.ClearAfterDelay();

					if (!_SelectedInstructionTextBox.IsShown() && _HighlightOn)
					{
						Station.ActiveStation?.ActiveTask?.Mechanism.Highlight(false);
						_HighlightOn = false;
					}
				}
				#endregion

				// While the failure indicator is shown nothing else runs; when it clears, the
				// error state and the info label are reset.
				if (_ShowErrorInfo)
				{
					if (_TempIndicatorTool.ClearAfterDelay())
					{
						_ShowErrorInfo = false;
						_ErrorAtIndex = -1;
						_TempInfoObject.Clear();
					}
					return;
				}

				#region BlockUpdate
				if (_BlockUpdate)
				{
					_TempIndicatorTool.Clear();
					return; // Dont do anything while animation is running, can be cancelled
				}

				if (_SyncAndPlayActive)
				{
					return; // do ntothing until simulation is stopped
				}
				#endregion

				#region Check the Pane Drop Downs

				// The drop-downs are checked in an else-if chain, so only one change is handled
				// per frame.
				if (VrIrc5ControllerSelector.Updated)
				{
					VrIrc5ControllerSelector.Updated = false;
					ArcHelperFunctions.WithUndoAppend("SetActiveControllerByName", () => SetActiveControllerByName(VrIrc5ControllerSelector.GetSelectedtName()), true);

					// Check if First time
				
					if (Station.ActiveStation.ActiveTask.PathProcedures.Count == 0)
					{
						_ActiveMode = VrSelectCreateProcMode.CreateProcedure;
						_TaskkHasPaths = false;
					}
					else
					{
						_ActiveMode = VrSelectCreateProcMode.SelectInstruction;
						_TaskkHasPaths = true;
					}

					AddRightAttachedPane(session);
					UpdateRightAttachedPane(_ActiveMode);
					_ActiveModeLast = 0;  // This Will Force the SelectInstruction type mode Update

				}
				else if (VrTaskSelector.Updated)
				{
					VrTaskSelector.Updated = false;
					ArcHelperFunctions.WithUndoAppend("SetActiveTaskByName", () =>SetActiveTaskByName(VrTaskSelector.GetSelectedtName()), true);

                    // Check if First time               
                    if (Station.ActiveStation.ActiveTask.PathProcedures.Count == 0)
                    {
                        _ActiveMode = VrSelectCreateProcMode.CreateProcedure;
                        _TaskkHasPaths = false;
                    }
                    else
                    {
                        _ActiveMode = VrSelectCreateProcMode.SelectInstruction;
                        _TaskkHasPaths = true;
                    }
                    AddRightAttachedPane(session);
					UpdateRightAttachedPane(_ActiveMode);
					_ActiveModeLast = 0;  // This Will Force the SelectInstruction type mode Update

                   
                }
				else if (VrToolDataSelector.Updated)
				{
					VrToolDataSelector.Updated = false;
					

					// Tool changes use a plain undo step, while the other drop-downs append to the
					// current step.
					ArcHelperFunctions.WithUndo("Set Active Tool", () => ArcHelperFunctions.SetActiveToolByName(Station.ActiveStation.ActiveTask, VrToolDataSelector.GetSelectedtName()));
				}
				else if (VrWorkObjectDataSelector.Updated)
				{
					VrWorkObjectDataSelector.Updated = false;
					ArcHelperFunctions.WithUndoAppend("SetActiveWorkObjectByName", () => SetActiveWorkObjectByName(VrWorkObjectDataSelector.GetSelectedtName()), true);
				}
				#endregion

				#region Handle the Current Mode 
				// Mode setup runs once per change, and the pane is then rebuilt for the new mode
				// at the end of this branch.
				if (_ActiveMode != _ActiveModeLast)
				{
					_ActiveModeLast = _ActiveMode;
					if (_ActiveMode == VrSelectCreateProcMode.SelectProcedure)
					{
						args.Right.Controller.Session.UserInterface.ShowTip(_Tip_SelectProcedure, _pane);
						_SelectedInstructionTextBox.Clear();
						_SelectedWorkObjectTextBox.Clear();
						_TempInfoObject.Clear();
						_TempIndicatorTool.Clear();
						Selection.SelectedObjects.Clear();
						if (_selector != null)
						{
							_selector.Dispose();
							_selector = null;
						}
						RsTask task = Station.ActiveStation?.ActiveTask;
						// Targets are hidden across all controllers before the procedure list
						// makes its paths visible.
						ArcHelperFunctions.WithUndoAppend("SelectProcedure", () => HideAllTargets(Station.ActiveStation), true);
						ArcHelperFunctions.WithUndoAppend("SelectProcedure", () => SetWandToSelectPathProc(rWand, task, VrPathTypeSelector.SelectedPathType(), VrPathTypeSelector.GetSelectedtName()), true);
						SetSelectionModeToPath();
						_currentPath = null;
						_ViewPath = null;
					}
					else if (_ActiveMode == VrSelectCreateProcMode.CreateProcedure)
					{
						args.Right.Controller.Session.UserInterface.ShowTip(_Tip_CreateProcedure, _pane);
						_SelectedInstructionTextBox.Clear();
						_SelectedWorkObjectTextBox.Clear();
						_TempInfoObject.Clear();
						_TempIndicatorTool.Clear();
						Selection.SelectedObjects.Clear();

						if (_selector != null)
						{
							_selector.Dispose();
							_selector = null;
						}

						// CreatePath is enabled here and disabled again on entering instruction
						// selection.
						_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.CreatePath] = true;

						ArcHelperFunctions.WithUndo("Hide all in Task", () => ArcHelperFunctions.HideAllPathAndTargetsInTask(Station.ActiveStation.ActiveTask, true));
						SetupProcSelectorForCreateProcedureMode();
					}
					else if (_ActiveMode == VrSelectCreateProcMode.SelectInstruction)
					{
						args.Right.Controller.Session.UserInterface.ShowTip(_Tip_SelectInstruction, _pane);
						if (_selector != null)
						{
							_selector.Dispose();
							_selector = null;
						}
						// The active path is selected again so that its tools and markup show;
						// with no active path, SelectPath returns at once.
						RsPathProcedure p = Station.ActiveStation?.ActiveTask?.ActivePathProcedure;
						SelectPath(p);
						_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.CreatePath] = false;
						_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.TestPath] = true;
						_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.ContinueTest] = false;
						_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.StopTest] = false;
						_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.SyncAndPlay] = true;
						SetSelectionModeToInstruction();
					}

					UpdateRightAttachedPane(_ActiveMode);

				}
				else
				{
					if (_ActiveMode == VrSelectCreateProcMode.SelectInstruction)
					{
						#region Chase Animation Speed

						// The speed selector is recreated whenever it has been disposed, for
						// example after a test run starts.
						if (_selector == null)
						{
							SetWandToSelectMoveToSpeed(session.RightController);
						}

						if (_selector.Update(args))
						{
							VrTools.UpdateAnimationSpeedSetting(_selector, ref _AnimationSpeed);
						}

						// Reports a failed test. If the failing instruction is a move, a red
						// indicator with its information string is placed at its target;
						// _ShowErrorInfo then holds off further work until the indicator clears.
						if (_ErrorAtIndex >= 0)
						{
							Logger.AddMessage(new LogMessage("Move failed at Index: " + _ErrorAtIndex));
							RsPathProcedure p = Station.ActiveStation.ActiveTask.ActivePathProcedure;
							if (p.Instructions[_ErrorAtIndex].TypeDisplayName == "RsMoveInstruction")
							{
								RsMoveInstruction ins = (RsMoveInstruction)p.Instructions[_ErrorAtIndex];
								string msg = ins.GetVrInformationString("MoveTo Failed");
								_TempIndicatorTool.Show(ins.GetToTarget(), Color.FromArgb(175, Color.Red), msg, true);
							}

							_ErrorAtIndex = -1;
							_currentMoveInstruction = null;
							_ShowErrorInfo = true;
							return;
						}

						#endregion

						#region Selected Item Delete

						// The delete button only clears the current selection and the info
						// displays here.
						if (args.DeleteButtonEvent)
						{
							_SelectedInstructionTextBox.Clear();
							_SelectedWorkObjectTextBox.Clear();
							_TempInfoObject.Clear();
							_TempIndicatorTool.Clear();
							Selection.SelectedObjects.Clear();
							_currentMoveInstruction = null;
						}

						#endregion

						RsMoveInstruction picked = null;

						// Touching the controller keeps the current instruction; otherwise it is
						// kept while the pointer stays within _stickyDist of where it was picked.
						// With 0.03, a drift of 0.02 keeps it and a drift of 0.04 lets a new pick
						// run.
						bool use_last = VrTools.VrHandControllerTouched(args);
						if (_currentMoveInstruction != null)
						{
						
							if (use_last || (_pickedPos.Distance(rWand.PointerTransform.Translation) < _stickyDist))
								picked = _currentMoveInstruction;
						}

						// No new pick is made while the trigger is pressed or delete was just
						// used, so picked stays null and a current instruction outside the sticky
						// range is dropped.
						if ((picked == null) && !use_last && !args.IsPrimaryTriggerPressed && !args.DeleteButtonEvent)
							picked = ArcHelperFunctions.GetPickedMoveInstruction(session, _picker, _pickPreview);

						// Work is done only when the picked instruction changes. A new instruction
						// gets an indicator at its robtarget, coloured by configuration, or at its
						// joint target; its work object becomes the task's active work object, the
						// instruction becomes the selected object, and the info boxes are filled.
						if (picked != _currentMoveInstruction)
						{
							_currentMoveInstruction = picked;

							if (_currentMoveInstruction != null)
							{
								_pickedPos = rWand.PointerTransform.Translation;
								RsTask task = _currentMoveInstruction.GetInternalParentOfType<RsTask>();
								if (_currentMoveInstruction.HasToRobTarget())
								{
									_TempIndicatorTool.Show(_currentMoveInstruction.GetToTarget(),
														_currentMoveInstruction.GetToRobTargetConfigurationColor(),
														"", false);
								}
								else
								{
									RsJointTarget j = picked.GetToJointTarget();
									_TempIndicatorTool.ShowJointTarget(j.GetGlobalMatrix(), "", false);
								}
								RsWorkObject wObj = _currentMoveInstruction.GetWorkObject();
								if (wObj != null)
								{
									ArcHelperFunctions.WithUndo("Set Selected Instruction ", () => task.ActiveWorkObject = wObj);
								}
								ArcHelperFunctions.WithUndo("Set Selected Instruction ", () => ArcHelperFunctions.SetAsSelectedObject(_currentMoveInstruction));
								_SelectedInstructionTextBox.ShowSelectedInstruction(false,true);
								_SelectedWorkObjectTextBox.ShowActiveWorkObject(true);
							}
							else if (_currentMoveInstruction == null)
							{
								_TempInfoObject.Clear();
							}
						}
						else if (picked == null)
						{
							_TempInfoObject.Clear();
						}
						_BlockUpdate = false;
					}
					else if (_ActiveMode == VrSelectCreateProcMode.SelectProcedure)
					{

						// A path type change rebuilds the procedure list and skips picking for
						// that frame.
						if (VrPathTypeSelector.Updated)
						{
							VrPathTypeSelector.Updated = false;
							RsTask task = Station.ActiveStation?.ActiveTask;
							ArcHelperFunctions.WithUndoAppend("SetWandToSelectPathProc", () => SetWandToSelectPathProc(rWand, task, VrPathTypeSelector.SelectedPathType(), VrPathTypeSelector.GetSelectedtName()), true);

						}
						else
						{


							// Scrolling previews a path without selecting it. Its name is shown at
							// the robtarget chosen by GetFirstRobTarget, or at the active tool
							// frame for a path without one, and its markup is shown.
							if (_selector != null)
							{
								if (_selector.Update(args))
								{
									VrSelectedPathProcedure.NamesListIndex = _selector.SelectedIndex;
									_SelectedProcName = VrSelectedPathProcedure.GetSelectedtName();
									_ViewPath = GetPathProceduresByName(Station.ActiveStation.ActiveTask, _SelectedProcName);
									_currentPath = null;

									if (_ViewPath != null)
									{
										DRAVEVIO.Robotics.Math.Vector3 v = _ViewPath.GetGfx().GetBoundingBox().Center();
										RsTarget target = GetFirstRobTarget(_ViewPath);
										if (target != null)
										{
											string displayName = _ViewPath.Name + Environment.NewLine + "Press Trigger to Select";
											_TempInfoObject.Show(target.Transform.GlobalMatrix.Translation, displayName, true);

										}
										else
										{
											string displayName = "Empty Path: " + _ViewPath.Name + Environment.NewLine + "Press Trigger to Select";
											_TempInfoObject.Show(Station.ActiveStation.ActiveTask.ActiveTool.Frame.GlobalMatrix.Translation, displayName, true);
										}

										Helper.OutputLogDebug(LogMessageSeverity.Information, "SelectedPath " + _ViewPath.Name);
										
										_TempWireList.Clear();
										GraphicComponentGroup markupGrp = _ViewPath.GetMarkupGroup();
										if (markupGrp != null)
											_TempWireList.ShowMarkup(markupGrp, false);
									}
								}

							}
						

							// Check for Touching current if Any
							RsPathProcedure picked = null;

							// Touching the controller keeps the pointed path; otherwise the
							// nearest path under the pointer is picked, together with its snap
							// position.
							bool use_last = VrTools.VrHandControllerTouched(args);
							if (_currentPath != null)
							{
								if (use_last)
									picked = _currentPath;
							}

							if (picked == null)
								picked = GetPickedPath(session, out _PathSnapPos);




							// A newly pointed path replaces any scroll preview, gets a label at
							// the snap point and haptic pulses, and shows its markup.
							if (picked != _currentPath)
							{
								_ViewPath = null;
								_currentPath = picked;

								if (_currentPath != null)
								{
									rWand.HapticFeedback(1, 3);
									string displayName = _currentPath.Name + Environment.NewLine + "Press Trigger to Select";
									_TempInfoObject.Show(_PathSnapPos, displayName, true);
									rWand.HapticFeedback(1, 10);
									
									_TempWireList.Clear();
									GraphicComponentGroup markupGrp = _currentPath.GetMarkupGroup();
									if (markupGrp != null)
										_TempWireList.ShowMarkup(markupGrp, false);
								}

							}
							else if (picked == null)
							{
								// When nothing is pointed at, the scroll-previewed path becomes
								// the trigger target.
								picked = _ViewPath;
							}
							// The trigger selects the path and switches to instruction selection;
							// the next Update runs that mode's setup.
							if ((picked != null) && args.PrimaryTriggerDownEvent )
							{
								SelectPath(picked);
								if (_selector != null)
								{
									_selector.Dispose();
									_selector = null;
								}
								_ActiveMode = VrSelectCreateProcMode.SelectInstruction;
							}
						}
					}
				}
				#endregion
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException("SelectCreateProcMode Update",ex);
			}
			#endregion
		}
		#endregion

		#region Pane Button Events

		/// <summary>
		/// Clears the info boxes and highlighting and hides the paths and targets of the current
		/// task. It then makes the first motion task with a TCP robot mechanism in the named
		/// controller active; a controller without such a task leaves the active task unchanged.
		/// The selection is dropped if it is a move instruction outside the new task, and the info
		/// boxes are requested for the next frame.
		/// </summary>
		private void SetActiveControllerByName(string ControllerName)
		{
			Station stn = Station.ActiveStation;
			_SelectedInstructionTextBox.Clear();
			_SelectedWorkObjectTextBox.Clear();
			stn.ActiveTask?.Mechanism.Highlight(false);

			ArcHelperFunctions.HideAllPathAndTargetsInTask(stn.ActiveTask, false);
			foreach (RsIrc5Controller ctrl in stn.Irc5Controllers)
			{
				if (ctrl.Name == ControllerName)
				{
					foreach (RsTask task in ctrl.Tasks)
					{
						if (task.IsMotionTask && (task.Mechanism.MechanismType == MechanismType.TcpRobot))
						{
							stn.ActiveTask = task;
							VerifySelectedObject(stn.ActiveTask);
							_ShowInfoMessages = true;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Works like the controller switch, but searches the active task's controller by task name
		/// without checking the mechanism type; an unknown name changes nothing beyond the
		/// clean-up.
		/// </summary>
		private void SetActiveTaskByName(string TaskName)
		{
			Station stn = Station.ActiveStation;

			RsTask task = stn.ActiveTask;
			_SelectedInstructionTextBox.Clear();
			_SelectedWorkObjectTextBox.Clear();
			task.Mechanism.Highlight(false);
			ArcHelperFunctions.HideAllPathAndTargetsInTask(task, false);
			RsIrc5Controller ctrl = task.GetInternalParentOfType<RsIrc5Controller>();
			foreach (RsTask t in ctrl.Tasks)
			{
				if (t.Name == TaskName)
				{
					stn.ActiveTask = t;
					VerifySelectedObject(stn.ActiveTask);
					_ShowInfoMessages = true;
					return;
				}
			}
		}

		/// <summary>
		/// Unknown names are ignored; otherwise the old work object is hidden and the new one is
		/// made active and visible.
		/// </summary>
		private void SetActiveWorkObjectByName(string WorkObjectName)
		{
			RsTask task = Station.ActiveStation.ActiveTask;

			RsWorkObject wObj = task.GetWorkObjectByName(WorkObjectName);
			if (wObj == null)
				return;

			task.ActiveWorkObject.Visible = false;
			task.ActiveWorkObject = wObj;
			task.ActiveWorkObject.Visible = true;

		}
		/// <summary>
		/// Keeps a selected move instruction only if it belongs to the given task; other kinds of
		/// selection are left as they are.
		/// </summary>
		private void VerifySelectedObject(RsTask task)
		{
			ProjectObject objectSelected = Selection.SelectedObjects.SingleSelectedObject as ProjectObject;
			if ((objectSelected != null) && (objectSelected.TypeDisplayName == "RsMoveInstruction"))
			{
				if (!((RsMoveInstruction)objectSelected).IsDescendant(task) )
				{
					Selection.SelectedObjects.Clear();
				}
			}
		}

		
		#region Search for GetElements and Set Target
		/// <summary>
		/// Prefers the first linear or circular move with a robtarget, then the first move with a
		/// robtarget, and otherwise returns null. For a Joint move to A followed by a Linear move
		/// to B it returns B; for a single Joint move to A it returns A.
		/// </summary>
		public RsTarget GetFirstRobTarget(RsPathProcedure path)
		{
			RsTarget retTarget = null;

			if(path.Instructions.Count > 0)
			{
				for(int i = 0; i < path.Instructions.Count; i++)
				{
					if (path.Instructions[i].TypeDisplayName == "RsMoveInstruction" )
					{
						if (((RsMoveInstruction)path.Instructions[i]).HasToRobTarget())
						{
							RsTarget target = ((RsMoveInstruction)path.Instructions[i]).GetToTarget();
							if (retTarget == null)
								retTarget = target;

							if ((((RsMoveInstruction)path.Instructions[i]).GetMotionType() == MotionType.Linear) ||
								(((RsMoveInstruction)path.Instructions[i]).GetMotionType() == MotionType.Circular))
							{
								retTarget = target;
								break;
							}
						}
					}
				}
			}
			return retTarget;
		}
		#endregion

		#endregion

		#region Buttons

		/// <summary>
		/// Runs a pane action. The pane discards the returned task, so any exception is caught and
		/// logged here. Test, Continue, Stop and Sync and Play each set _ActionButtonEnabled so
		/// that only the next actions that apply are offered.
		/// </summary>
		private async Task ExecuteOptionButton(int buttonIndex)
		{
			try
			{
				_selectedActionButton = buttonIndex;
				if (_selectedActionButton == (int)VrSelectCreateProcActionButton.CreatePath)
				{
					RsTask task = Station.ActiveStation?.ActiveTask;
					RsWorkObject wObj = task.ActiveWorkObject;
					string mechUnitname = string.Empty;
					// A mechanical unit name is passed to path creation only for a work object
					// that is not robot-held, has no programmed user frame and names a user frame
					// unit; otherwise the name stays empty.
					if ((!wObj.RobotHold) && (!wObj.UserFrameProgrammed) && (wObj.UserFrameMechanicalUnit.Length > 0))
					{
						mechUnitname = wObj.UserFrameMechanicalUnit; 
					}
					
					RsPathProcedure newPath = null;
                    ArcHelperFunctions.WithUndo("Create Path ", () => newPath = ArcHelperFunctions.CreateProcessPath(task, _SelectedPathName, false,mechUnitname));
				
						// Selecting the new path and switching the mode makes the next Update
						// enter instruction selection, with Select and Inst enabled again.
						SelectPath(newPath);
				

					_ActiveMode = VrSelectCreateProcMode.SelectInstruction;
                    _TaskkHasPaths = true;
				}
				else if ((_selectedActionButton == (int)VrSelectCreateProcActionButton.TestPath) ||
						 (_selectedActionButton == (int)VrSelectCreateProcActionButton.ContinueTest))
				{
					// A test request is ignored while a test is already running.
					if (!_BlockUpdate)
					{
						_BlockUpdate = true;
						_IsRestart = (_selectedActionButton == (int)VrSelectCreateProcActionButton.ContinueTest);
						_TempInfoObject.Clear();
						_pickPreview.Clear(Session);
						if (_selector != null)
						{
							_selector.Dispose();
							_selector = null;
						}
						_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.TestPath] = false;
						_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.ContinueTest] = false;
						_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.StopTest] = true;
						_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.SyncAndPlay] = false;
						// Continue resumes from the stored end point; Start uses 0.0, which
						// MoveAlongActivePath treats as a fresh run from index 0.
						double startMoveToPoint;
						if (_IsRestart)
						{
							startMoveToPoint = _AnimationPointEnd;
						}
						else
						{
							startMoveToPoint = 0.0;
						}
						this._Cts = new CancellationTokenSource();
						SegmentMoveResult mvResult;
						// If the move throws, the buttons and the block flag are restored before
						// the exception is rethrown to the outer log handler.
						try
						{
							mvResult = await MoveAlongActivePath(_Cts.Token, _AnimationSpeed, startMoveToPoint);
						}
						catch
						{
							_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.TestPath] = true;
							_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.ContinueTest] = false;
							_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.StopTest] = false;
							_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.SyncAndPlay] = true;
							_BlockUpdate = false;
							throw;
						}
						// After Deactivate, the result is dropped.
						if (_ModeActive == false)
							return;

						_AnimationPointEnd = mvResult.MoveToResultEnd.AnimationPointEnd;
						// A cancelled run keeps _PathIndex and offers Continue. A finished or
						// failed run resets the index, and a failure stores the index for Update
						// to show.
						if (mvResult.Canceled == true)
						{
							this._IsRestart = true;
							_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.TestPath] = true;
							_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.ContinueTest] = true;
							_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.StopTest] = false;
							_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.SyncAndPlay] = true;
						}
						else
						{

							if (mvResult.MoveToResultEnd.MoveFailed == true)
							{
								_ErrorAtIndex = _PathIndex;
								_IsRestart = false;
							}
							else
							{
								_IsRestart = false;
							}

							this._PathIndex = 0;
							_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.TestPath] = true;
							_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.ContinueTest] = false;
							_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.StopTest] = false;
							_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.SyncAndPlay] = true;
						}
						_BlockUpdate = false;
					}
				}

				else if (_selectedActionButton == (int)VrSelectCreateProcActionButton.StopTest)
				{
					// Stop acts only while a test or Sync and Play is running: it stops the
					// simulation or cancels the test token.
					if (_BlockUpdate || _SyncAndPlayActive)
					{
						if (_SyncAndPlayActive)
							StopSimulation();
						else
							this._Cts.Cancel();
					}
				}
				else if (_selectedActionButton == (int)VrSelectCreateProcActionButton.SyncAndPlay)
				{
					// Setting the static flag disables the mode buttons and keeps Update idle
					// until the awaited run returns; _ActiveModeLast = 0 then reruns the mode
					// setup.
					_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.TestPath] = false;
					_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.ContinueTest] = false;
					_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.StopTest] = true;
					_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.SyncAndPlay] = false;
					_SyncAndPlayActive = true;
					await SyncAndPlayActivePath_Execute();
					_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.TestPath] = true;
					_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.ContinueTest] = false;
					_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.StopTest] = false;
					_ActionButtonEnabled[(int)VrSelectCreateProcActionButton.SyncAndPlay] = true;
					_SyncAndPlayActive = false;
					_ActiveModeLast = 0;
					
				}
				_selectedActionButton = -1;
			}
			catch (Exception ex)
			{
				Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
			}
		}

		/// <summary>
		/// Stops a running or paused simulation and waits for it while pumping, inside an undo step
		/// that is cancelled and closed in finally even if stopping throws.
		/// </summary>
		private void StopSimulation()
		{
			UndoContext.BeginUndoStep("Exiting");
			try
			{
				if ((RobotStudio.Stations.Simulator.State == SimulationState.Running) ||
					(RobotStudio.Stations.Simulator.State == SimulationState.Paused))
				{
					ExtensionMethods.PumpingWait(RobotStudio.Stations.Simulator.StopAsync());
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex);
			}
			finally
			{
				UndoContext.CancelUndoStep(CancelUndoStepType.Undo);
				UndoContext.EndUndoStep();
			}
		}


		#region PickingAndMoving
		/// <summary>
		/// Picks the nearest object through the current filter and updates the preview; SnapPos
		/// stays a zero vector when nothing was picked.
		/// </summary>
		private RsPathProcedure GetPickedPath(VrSession session, out Vector3 SnapPos)
		{
			SnapPos = new Vector3();
			PickData pickData = _picker.PickNearest(session);
			_pickPreview.Update(session, pickData);
			if (pickData.selectedObject != null)
			{
				SnapPos = pickData.snapPos;
			}
			return pickData.selectedObject as RsPathProcedure;
		}

		/// <summary>
		/// Makes the same pick as GetPickedPath but returns a target.
		/// </summary>
		private RsTarget GetPickedFrame(VrSession session, out Vector3 SnapPos)
		{
			SnapPos = new Vector3();
			PickData pickData = _picker.PickNearest(session);
			_pickPreview.Update(session, pickData);
			if (pickData.selectedObject != null)
			{
				SnapPos = pickData.snapPos;
			}
			return pickData.selectedObject as RsTarget;
		}


		#region Animate
		/// <summary>
		/// Steps through the active path's instructions from _PathIndex, animating each move
		/// instruction and skipping the others. A start point of 0.0 resets the index and runs the
		/// first move at speed 8, and later moves use SpeedSetting from point 0.0. A cancel, or a
		/// move that does not complete, breaks without advancing, so _PathIndex names that
		/// instruction. For a completed move whose configuration differs, the new configuration is
		/// stored as an undo step. Completed moves are followed by a 10 ms pause, except the last.
		/// Returns the result of the last move attempted.
		/// </summary>
		private async Task<SegmentMoveResult> MoveAlongActivePath(CancellationToken Token, int SpeedSetting,  double AnimationPointStart = 0.0)
		{
			SegmentMoveResult result = new SegmentMoveResult();

			Station stn = Station.ActiveStation;
			RsPathProcedure path = stn.ActiveTask.ActivePathProcedure;
			int useSpeedSetting = SpeedSetting;
			double useAnimationPointStart = AnimationPointStart;
			if (AnimationPointStart == 0.0)
			{
				_PathIndex = 0;
				useSpeedSetting = 8;

			}
			while (_PathIndex < path.Instructions.Count)
			{
				if (path.Instructions[_PathIndex].TypeDisplayName == "RsMoveInstruction")
				{
					RsMoveInstruction mv = (RsMoveInstruction)path.Instructions[_PathIndex];
					result = await MoveToHelper.MoveToInstruction(mv, Token, useSpeedSetting, false, false, useAnimationPointStart, true);
					useSpeedSetting = SpeedSetting;// set everything back to the default passed in case this was a restart
					useAnimationPointStart = 0.0;   // change the start value back to zero only required first time, subsequent calls continue from first time

					if (Token.IsCancellationRequested == true)
					{
						Helper.OutputLog(LogMessageSeverity.Information, "MoveAlong Cancelled: " + mv.DisplayName + " t " + result.MoveToResultEnd.AnimationPointEnd);
						break;
					}

					if (result.Complete == true)
					{
						if (mv.ConfigurationAndOrStatusNeedToBeUpdated(result.MoveToResultEnd.ConfigData, ConfigurationStatus.Both))
						{
							ArcHelperFunctions.WithUndo("Updated Configuration: " + mv.GetToTarget().Name, () => MoveToHelper.SetToPointConfiguration(mv, result.MoveToResultEnd.ConfigData, ConfigurationStatus.Executed));
						}
						if (_PathIndex < (path.Instructions.Count - 1))
							await Task.Delay(10);
					}
					else
					{
						Helper.OutputLog(LogMessageSeverity.Information, "MoveAlong Failed at Path Index: " + _PathIndex + ", Instruction:" + mv.DisplayName);
						break;
					}
				}
				_PathIndex++;
			}
			return result;
		}


		/// <summary>
		/// Moves to a single instruction. If there is a prior move, it first jumps there at fast
		/// speed unless restarting, then makes a joint jump or a linear or circular move to the
		/// instruction; without a prior move it jumps directly. A completed move stores its
		/// configuration. Exceptions are swallowed and the partial result is returned.
		/// </summary>
		private async Task<SegmentMoveResult> MoveToInstruction(RsMoveInstruction mv, CancellationToken Token, bool IsRestart, IncMoveToSpeedSetting SpeedSetting)
		{
			SegmentMoveResult result = new SegmentMoveResult();

			try
			{
				RsMoveInstruction start = mv.GetPriorMoveInstruction();
				if (start != null)
				{
					if (!IsRestart)
						result.MoveToResultStart = await MoveToHelper.JumpToMoveAsync(start, Token, MoveToHelper.GetFastMoveToSpeedSetting(), false);

					if (mv.GetMotionType() == MotionType.Joint)
					{
						result.MoveToResultEnd = await MoveToHelper.JumpToMoveAsync(mv, Token, SpeedSetting, false);
					}
					else
					{
						result.MoveToResultEnd = await MoveToHelper.MoveToCircLinAsync(mv, Token, SpeedSetting);
					}
				}
				else
				{
					result.MoveToResultEnd = await MoveToHelper.JumpToMoveAsync(mv, Token, SpeedSetting, false);
				}
				if (result.MoveToResultEnd.Complete == true)
				{ // Check if Configuration made an update to be saved
					ArcHelperFunctions.WithUndo("Updated Configuration: " + mv.GetToTarget().Name, () => MoveToHelper.SetToPointConfiguration(mv, result.MoveToResultEnd.ConfigData, ConfigurationStatus.Executed));
				}
			}
			catch (Exception)
			{ }

			return result;
		}
		#endregion

		#endregion


		#endregion

		/// <summary>
		/// Makes a path the selected and active one. The name is stored, the path is selected and
		/// activated with its last move instruction selected, and the tool mechanisms it uses are
		/// shown, all appended to the current undo step. SetPathActive must return at least one
		/// tool name, because the first one is read. Null is ignored.
		/// </summary>
		private void SelectPath(RsPathProcedure SelectedPath)
		{
			

			if (SelectedPath == null)
				return;

			_SelectedPathName = SelectedPath.Name;

			Selection.SelectedObjects.Clear();
			Selection.SelectedObjects.Add(SelectedPath);
			List<string> usedToolNames = new List<string>();
			RsMoveInstruction lastMoveInstruction = null;
			ArcHelperFunctions.WithUndoAppend("Activate Path" + SelectedPath.Name, () =>  lastMoveInstruction = ArcHelperFunctions.SetPathActive(SelectedPath, out usedToolNames), true);
			if (lastMoveInstruction != null)
			{

				ArcHelperFunctions.WithUndoAppend("Activate Path" + SelectedPath.Name, ()=>  ArcHelperFunctions.SetAsSelectedObject(lastMoveInstruction), true);
			}
			_SelectedToolName = usedToolNames[0];
			ArcHelperFunctions.WithUndoAppend("Activate Path", () => ArcHelperFunctions.ShowToolMechanismsInList(Station.ActiveStation.ActiveTask, usedToolNames, true), true);
			_TempWireList.Clear();
			GraphicComponentGroup markupGrp = SelectedPath.GetMarkupGroup();
			if (markupGrp != null)
				_TempWireList.ShowMarkup(markupGrp, false);

			
		}

		/// <summary>
		/// Hides visible robtargets and joint targets in every named motion task of all
		/// controllers; the task list is copied with ToList before the loop.
		/// </summary>
		private void HideAllTargets(Station stn)
		{

			foreach (RsTask t in stn.Irc5Controllers.SelectMany(t => t.Tasks).ToList())
			{
				RsIrc5Controller contrl = t.GetInternalParentOfType<RsIrc5Controller>();
				if (t.IsMotionTask && (t.Name.Length > 0))
				{
					foreach (RsTarget target in t.Targets.Where(f => f.Visible))
					{ target.Visible = false; }

					foreach (RsJointTarget jt in t.FindDataDeclarationsByType(typeof(RsJointTarget)))
					{
						if (jt.Visible)
							jt.Visible = false;
					}
				}
			}
		}

		/// <summary>
		/// Synchronizes the active path to the controller and simulates it. The procedure list
		/// holds the path plus the module-scope procedures it calls directly, without duplicates
		/// and without recursion. The mechanism first moves to the first move instruction. Sync
		/// references are then updated, and flagged procedures and partdata declarations are sent
		/// as Module/Name strings; any sync message returns false before the simulation. After
		/// simulating, objects are restored and a two-second pause keeps the final tip visible.
		/// Returns the sync result; exceptions are logged.
		/// </summary>
		private async Task<bool> SyncAndPlayActivePath_Execute()
		{
			bool result = false;
			try
			{
				PostMotionCleanupPP postCleanupObject = new PostMotionCleanupPP();

				RsTask task = Station.ActiveStation?.ActiveTask;

				// Reset Any Sync Flags if synchronized proceduces were already done, will create a mismatch message
				Helper.ResetAllPathsSynchronizeFlag(task);

				RsPathProcedure path = task.ActivePathProcedure;
				_Tip_SyncAndPlay = "SyncAndPlay: " + path.Name + "\r\n";
				Session.UserInterface.ShowTip(_Tip_SyncAndPlay + "Syncing progress: 0", _pane);
				// Lets start of a PathProcedure list so that we can make them all syncable
				List<RsPathProcedure> procedureList = new List<RsPathProcedure>();
				procedureList.Add(path);
				// lets find any other paths called from within the active path
				for (int i = 0; i < path.Instructions.Count; i++)
				{
					RsInstruction instr = path.Instructions[i];
					if (instr.TypeDisplayName == "RsPathCallInstruction")
					{
						RsPathCallInstruction pathCallInstruction = (RsPathCallInstruction)instr;
						// Looked up by the call's name in module scope; only procedures found
						// there are added.
						RsPathProcedure foundPath = task.FindPathProcedureFromModuleScope(pathCallInstruction.Name);
						// we don't want to add paths that  are not module scope as we can't sync on them, this also protects against duplicate path names
						if (foundPath != null && !procedureList.Contains(foundPath))
						{
							// Add the proceduree to the list 
							procedureList.Add(foundPath);
						}
					}
				}

				#region run the simulation from the first move to instruction to ensure the mechanism is in the correct position as target position may be different due to configuration change
				// Moving to the first move instruction puts the mechanism where the path starts
				// before the simulation runs.
				RsMoveInstruction mvInstr = path.GetFirstMoveInstruction();
				if (mvInstr != null)
				{
					this._Cts = new CancellationTokenSource();
					await MoveToHelper.MoveToInstruction(mvInstr, _Cts.Token, 6, true, true, 0.0, false);
				}
				#endregion

				ArcHelperFunctions.WithUndo("UpdateSyncReferences: " + path.Name, () => Helper.UpdateSyncReferences(task, procedureList));
				string[] newProcedures = task.PathProcedures.Where(p => p.Synchronize && p.ModuleName.Length > 0).
											Select(p => string.Format("{0}/{1}", p.ModuleName, p.Name)).ToArray();
				string[] newDataDeclarations = task.DataDeclarations.Where(d => d.Synchronize && d.ModuleName.Length > 0 && d.DataType.ToLower() == "partdata").
											Select(d => string.Format("{0}/{1}", d.ModuleName, d.Name)).ToArray();
				List<SyncLogMessage> _SyncMessage = new List<SyncLogMessage>();

				result = await task.SynchronizeAsync(
					newProcedures,
					newDataDeclarations,
					SyncDirection.PcToRob,
					_SyncMessage,
					SyncProgress);
				// Waits briefly after synchronizing before the sync messages are checked.
				await Task.Delay(100);

				if (_SyncMessage.Count > 0)
				{
					return false;
				}
				Session.UserInterface.ShowTip(_Tip_SyncAndPlay + "Started simulation", _pane);
				// Simulation errors are swallowed, and the finally block restores objects in that
				// case as well.
				try
				{
					postCleanupObject.ModifiedTask = task;
					await ExecuteMoveOperationAsync(task, path.Name, postCleanupObject, RobotStudio.Stations.Simulator.SimulationSpeed, RobotStudio.Stations.Simulator.Resolution, RobotStudio.Stations.Simulator.FullSpeed, true);
				}
				catch
				{
				}
				finally
				{
					if (_pane != null)
					{
						Session.UserInterface.ShowTip(_Tip_SyncAndPlay + "Simulation complete/stopped " + Environment.NewLine + "cleaning up", _pane);
					}

					await postCleanupObject.TryRestoreAllObjects();
					
					await Task.Delay(2000);
				}				
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex);
			}
			return result;
		}

		/// <summary>
		/// Progress callback for synchronization; the value is shown in the tip.
		/// </summary>
		void SyncProgress(double progress)
		{
			Session.UserInterface.ShowTip(_Tip_SyncAndPlay + "Syncing progress: " + progress, _pane);
		}
		#region CustomSimulate

		/// <summary>
		/// Runs one task of a controller in a new simulation configuration. The previous
		/// configuration is stored in the clean-up object, event table entries are copied when
		/// requested, only the given task is active with the given entry point, and the new
		/// configuration is made active. Controller error messages logged during the run make the
		/// result false. Speed, resolution and full speed are set for the run and read back from
		/// the options afterwards.
		/// </summary>
		public static async Task<bool> ExecuteMoveOperationAsync(RsTask task, string entryPoint, PostMotionCleanupPP postCleanupObject, double SimulationSpeed, double SimulationResolution, bool fullSpeed = false, bool useEventTable= true)
		{
			RsIrc5Controller irc5Controller = (RsIrc5Controller)task.Parent;
			RsTask[] tasks = irc5Controller.Tasks;

			// The connection comes from the station's active task, not from the controller of the
			// task argument.
			RobControllerConnection conn = StationHelper.GetStation().ActiveTask.GetControllerConnection();
			postCleanupObject.ActiveConfigurationBefore = Simulator.ActiveConfiguration;
			postCleanupObject.TryRemoveClientObjects();

			SimulationConfigurationCollection simulationConfigurationCollection = ((Station)irc5Controller.ContainingProject).SimulationConfigurations;
			SimulationConfiguration newConfiguration = new SimulationConfiguration();
			newConfiguration.DataRecordingEnabled = false;

			if (useEventTable)
			{
				// Null entries are skipped, and each entry is copied into the new configuration's
				// table.
				foreach (EventTableEntry eventTableEntry in Simulator.ActiveConfiguration.EventTable.EventTableEntries.Where(e => e != null))
				{
					EventTableEntry testMoveToGroup = (EventTableEntry)eventTableEntry.Copy();
					newConfiguration.EventTable.EventTableEntries.Add(testMoveToGroup);
				}
			}
			simulationConfigurationCollection.Add(newConfiguration);

			newConfiguration.SimulatedObjects.Add(irc5Controller);
			newConfiguration.VirtualTimeMode = VirtualTimeMode.RestartedFromEachCycle;

			ControllerSimulationConfiguration ctrlConf = newConfiguration.ControllerConfigurations[irc5Controller];
			ctrlConf.RunMode = (SimulationRunMode)1;
			await conn.Rapid.GetControllerExecutionState();


			// Only the given task runs with the entry point; every other task of the controller is
			// deactivated.
			foreach (RsTask t in irc5Controller.Tasks)
			{
				TaskSimulationConfiguration simConf = ctrlConf.TaskConfigurations[t];
				if (t == task)
				{
					simConf.Active = true;
					simConf.EntryPoint = entryPoint;
					await conn.Rapid.GetTaskState(t.Name);
				}
				else
				{
					simConf.Active = false;
				}
			}

			//start simulation
			Simulator.ActiveConfiguration = newConfiguration;
			// Wait for the simulation to start, so we can access the controller.
			await Task.Delay(500);


			// Captured by the log handler, which sets it to false on any error-type message.
			bool result = true;
			var elog = await conn.GetRetained().EventLog;
			Action<global::RobotStudio.Services.RobApi.Retained.RobRetainedEventLogMessage> elogHandler = msg =>
			{
				if (msg.Message.Type == global::RobotStudio.Services.RobApi.RobEventLogMessageType.Error)
				{
					Logger.AddMessage(new LogMessage(msg.DomainName + " Title " + msg.Title + " Message " + msg.Message));
					result = false;
				}
			};

			elog.MessageAdded += elogHandler;
			Simulator.SimulationSpeed = SimulationSpeed;
			Simulator.Resolution = SimulationResolution;
			if (fullSpeed)
			{
				Simulator.FullSpeed = true;
			}

			await Simulator.StartAsync();

			await Simulator.WaitForState(SimulationState.Completed);
			// A short wait after completion before the log count is read and the handler is
			// removed.
			await Task.Delay(500);
			Logger.AddMessage(new LogMessage("elog.Messages.Count " + elog.Messages.Count));
			elog.MessageAdded -= elogHandler;

			object obj;
			obj = Options.GetValue("RobotStudio", "Simulator.FullSpeed");
			// Full speed is restored only when the option holds a bool.
			if (obj is bool)
			{
				Simulator.FullSpeed = (bool)obj;
			}


			// This cast requires the option to hold a double, whereas the resolution is converted.
			Simulator.SimulationSpeed = (double)Options.GetValue("RobotStudio", "Simulator.Speed");
			Simulator.Resolution = Convert.ToDouble(Options.GetValue("RobotStudio", "Simulator.Resolution"));
			return result;
		}

		#endregion
		#endregion
	}
}
