/*
 * Runs a VR mode in which the user picks a visible wire with the right controller, previews a tool
 * target snapped to that wire and moves the active task's robot there. The mode then generates
 * process points along the wire and inserts them as move instructions after the selected
 * instruction. The menu buttons registered in the static constructor only flip static flags.
 * Update runs once per frame and notices those changes by comparing each flag with an instance
 * copy ending in Last, then resets or reconfigures the session. Update sets _BlockUpdate before
 * each await, so frames that arrive during a robot move return early. Nothing happens until
 * Activate sets _ModeActive, and Deactivate disposes the visual helpers and clears it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes.Tools;
using DRAVEVIOInternal.ElementCommands;
using RobotStudio.API.Internal;
using RobotStudio.Services.Graphics.VR;
namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    using Math = System.Math;
    /// <summary>
    /// Most state is per instance, but the toggle flags are static so that the static command
    /// handlers can write them, and they keep their values from one activation to the next.
    /// </summary>
    internal class CreateProcessPathMode : VrUpdateHandler
    {
        /// <summary>
        /// The picker decides what the pointer can select; SetSelectionModeToCurve and
        /// SetSelectionModeToInstruction swap its SelectionModes and Filter between wire picking
        /// and move-instruction picking.
        /// </summary>
        VrPicker _picker = new VrPicker();
        VrPickPreview _pickPreview = new VrPickPreview();
        /// <summary>
        /// Set once a wire has been chosen; while set, Update marks every frame's controller input
        /// as handled, as it also does when _BlockUpdate is set.
        /// </summary>
        bool _BlockJogMode = false;
        /// <summary>
        /// The wire the process path is being built on; null means the user is still choosing one,
        /// and while it is set the picker filter accepts only this wire.
        /// </summary>
        Wire _CurrentWire;
        string _CurrentWireParentUniqueId = string.Empty;
        /// <summary>
        /// _PresentSnapPos is the latest point snapped on the wire; the preview frame is only
        /// rebuilt when it is more than 0.01 away from _SnapPosLast.
        /// </summary>
        Vector3 _PresentSnapPos;
        Vector3 _SnapPosLast;
        RsInstruction _SelectedInstruction;
        RsMoveInstruction _CurrentMoveInstruction;
        PpConfigurationSelectionTools _ConfigurationDatas = new PpConfigurationSelectionTools();
        /// <summary>
        /// Pointer position at the time of the pick or snap; the vector from the snap point to it
        /// is used to find the base plate normal on the side the user pointed from.
        /// </summary>
        Vector3 _pickedPos;
        /// <summary>
        /// Static flags written by the command handlers; each flag that changes the session has an
        /// instance twin ending in Last, and Update compares the two to detect a click.
        /// </summary>
        static bool _SelectInstModeActive = false;
        static bool _ReversePath = false;
        bool _ReversePathLast = false;
        static bool _TrackModeSwitched = false;
        bool _BlockUpdate = false;
        bool _LastMoveResult = true;
        /// <summary>
        /// 1 means Left and -1 means Right, as set by SearchLeftExecute and SearchRightExecute;
        /// toggling Reverse flips the sign inside Update.
        /// </summary>
        static double _SelectedSearchSide = 1;
        double _SelectedSearchSideLast = 1;
        static bool _SetToolOrientToTmpl = true;
        bool _SetToolOrientToTmplLast = true;
        static bool _SetToolOrientToCenter = false;
        bool _SetToolOrientToCenterLast = false;
        static bool _ProcessPointsGenerated = false;
        static bool _KeepToolSpinInWorld = false;
        static bool _AlignAllRCS_Frames = false;
        /// <summary>
        /// Tool frame expressed in the wand frame when wand-driven reorientation starts, so that
        /// later wand poses carry the tool along with the same offset.
        /// </summary>
        Matrix4 _IndicatorInWand;
        bool _InitialOrientationStored = false;
        /// <summary>
        /// Set on the first frame of a trigger press or after a trim step once points exist; it is
        /// cleared on release after the release handling has used it.
        /// </summary>
        bool _TriggerPressed = false;
        IndicatorTool _TempIndicatorTool;
        Matrix4 _ToolIndicatorPosition;
        Vector3 _LastSnapPos;
        TempInformationObject _TempInfoObject = new TempInformationObject();
        TempInformationObject _SelectedInstructionTextBox = new TempInformationObject(10000);
        TempInformationObject _SelectedWorkObjectTextBox = new TempInformationObject(10000);
        ProcessPathVisualizerList _TempWireList = new ProcessPathVisualizerList();
        GraphicComponentGroup _ActiveMarkup;
        TempSegmentArrows _NewSegmentIndicator = new TempSegmentArrows();
        /// <summary>
        /// Token source for path moves; a new one is made before each move, and the current one is
        /// cancelled by Deactivate or by a trigger press while Update is blocked.
        /// </summary>
        System.Threading.CancellationTokenSource _Cts = new System.Threading.CancellationTokenSource();
        /// <summary>
        /// Frame at the current point on the path; the tool angles in _ActiveToolAngleXYS are
        /// measured relative to it.
        /// </summary>
        Matrix4 _ActiveReferenceFrame;
        PpProcessPathSection _ActiveProcessPath = new PpProcessPathSection();
        PpPathProcessTemplate _SelectedPpProcess;
        /// <summary>
        /// Tool X angle, Y angle and spin in radians relative to _ActiveReferenceFrame, with spin
        /// stored in the z component.
        /// </summary>
        Vector3 _ActiveToolAngleXYS;
        bool _ModeActive = false;
        string _SelectedProcessName = "";
        List<string> _ExcluedPartList = new List<string>();
        VrMenuPane _pane = null;
        bool _SelectInstModeActiveLast = true;
        /// <summary>
        /// Bit set built from the three trim constants below; X and Y are set together or alone,
        /// while spin is only ever set on its own by TrimAngleSExecute.
        /// </summary>
        static byte _TrimSelection = 0;
        const byte _TrimX = 2;
        const byte _TrimY = 4;
        const byte _TrimSpin = 8;
        byte _TrimSelectionLast = 0;
        /// <summary>
        /// Enabled state of the Reset and Create Process menu buttons, indexed by
        /// _ActionButton_Reset (0) and _ActionButton_CreateWeld (1).
        /// </summary>
        bool[] _ActionButtonEnabled = new bool[2];
        int _selectedActionButton = 0;
        int _ActionButton_Reset = 0;
        int _ActionButton_CreateWeld = 1;
        /// <summary>
        /// World direction of the tool indicator's X axis; it is passed along to the path moves and
        /// target creation together with _KeepToolSpinInWorld.
        /// </summary>
        Vector3 _ToolInd_XV_InWorld = new Vector3(1, 0, 0);
        bool _ResetSelection = false;
        /// <summary>
        /// Counts successful path-parameter moves since the wire was picked; the first such move
        /// clears the trim selection.
        /// </summary>
        int _MoveToParameterFirstTimeCount;
        /// <summary>
        /// Path parameter reached by the last move along the generated points; -1 means no valid
        /// parameter is known yet.
        /// </summary>
        double _ParameterLast = -1;
        VrScrollSelector _selector;
        int _AnimationSpeed = 5;
        static ElementNameServices _elementNameServices = new ElementNameServices();
        string _Tip_InvalidTask = "Control can only be used for tasks with a TCP robot that has a Search instruction template defined";
        string _Tip_SelectWire = "Select a wire/markup";
        string _Tip_MoveToPosition = "Press trigger to move the robot to the selected position \r\nReset to Clear";
        string _Tip_CreateInstruction = "Create instruction or \r\nAdjust tool angle \r\nReset to Clear";
        string _Tip_SelectInstruction = "Select instruction before process";
        string _Tip_NotReachable = "Position not reachable \r\nAdjust position";
        /// <summary>
        /// Tip shown before switching into instruction-selection mode, so that it can be restored
        /// when that mode is left.
        /// </summary>
        string _Tip_Last = "";

        /// <summary>
        /// Wire picking is installed at construction, and _ModeActive stays false until Activate
        /// completes.
        /// </summary>
        public CreateProcessPathMode()
        {
            _ModeActive = false;
            SetSelectionModeToCurve();
        }

        public override void Activate()
        {
            // The option value is truncated when cast to int, so 5.9 becomes 5.
            double jumpToAnimationSpeed = 0;
            Options.TryGetValue<double>("RobotStudio", "Mechanism.JumpToAnimationSpeed", out jumpToAnimationSpeed);
            _AnimationSpeed = (int)jumpToAnimationSpeed;
            Station stn = Station.ActiveStation;
            // Returning early here leaves _ModeActive false, so Update ignores every frame until a
            // later Activate gets past these checks.
            if (stn == null) return;
            VrSession session = Session;
            if (session.RightController == null) return;
            // These helpers are rebuilt on every activation because Deactivate disposes them and
            // sets them to null.
            _NewSegmentIndicator = new TempSegmentArrows();
            AddRightAttachedPane(session);
            _TempInfoObject = new TempInformationObject(5000, 0.05);
            _SelectedInstructionTextBox = new TempInformationObject(10000);
            _SelectedWorkObjectTextBox = new TempInformationObject(10000);
            _TempWireList = new ProcessPathVisualizerList(AppSettings.VrFontSize);
            _CurrentWire = null;
            _CurrentWireParentUniqueId = string.Empty;
            _picker = new VrPicker();
            _pickPreview = new VrPickPreview();
            _ActiveProcessPath = new PpProcessPathSection();
            _ActionButtonEnabled[_ActionButton_Reset] = false;
            _ActionButtonEnabled[_ActionButton_CreateWeld] = false;
            _TempIndicatorTool = new IndicatorTool(stn, "ArcTempIndicator", AppSettings.IndicatorSize, true);
            bool alreadySelected = false;
            // When a starting instruction is found but is not yet the selected object, it is
            // selected inside an undo step appended to the previous one.
            _SelectedInstruction = VrTools.GetInitialInstruction(stn.ActiveTask, out alreadySelected);
            if (_SelectedInstruction != null && !alreadySelected)
            {
                ArcHelperFunctions.WithUndoAppend("Set Selected Instruction", new Action(() => { ArcHelperFunctions.SetAsSelectedObject(_SelectedInstruction); }));
            }
            if (_SelectedInstruction != null)
            {
                // The markup group of the selected instruction's path procedure; the reset branch
                // of Update shows it through _TempWireList.
                RsPathProcedure selectedPath = _SelectedInstruction.GetInternalParentOfType<RsPathProcedure>();
                _ActiveMarkup = selectedPath.GetMarkupGroup();
            }
            // Parts whose UniqueId is in this list are skipped when the base plate normal is
            // computed and in GetPickedFace.
            _ExcluedPartList = Helper.GetExcludedPartList(stn);
            _BlockUpdate = false;
            // Forces the first pass through the wire-picking branch to run the full reset, which
            // clears the path, shows the markup and shows the select-wire tip.
            _ResetSelection = true;
            _ProcessPointsGenerated = false;
            // Last starts as true while the flag is false, so the first Update sees a change,
            // installs wire picking, shows _Tip_Last and returns.
            _SelectInstModeActiveLast = true;
            _SelectInstModeActive = false;
            _ModeActive = true;
            _BlockJogMode = false;
            _TrimSelectionLast = 0;
        }

        /// <summary>
        /// Tears the mode down in a fixed order; any exception is swallowed and the steps after the
        /// failing one are skipped, but _BlockUpdate is cleared regardless.
        /// </summary>
        public override void Deactivate()
        {
            VrSession session = Session;
            try
            {
                session.UserInterface.HideTip();
                _NewSegmentIndicator.Clear();
                _NewSegmentIndicator.Dispose();
                _NewSegmentIndicator = null;
                _BlockJogMode = false;
                _ModeActive = false;
                // _BlockUpdate is only true while Update is awaiting a robot move, so this cancels
                // the move that is running.
                if (_BlockUpdate)
                {
                    _Cts.Cancel();
                }
                _TempInfoObject.Dispose();
                _TempInfoObject = null;
                _SelectedInstructionTextBox.Dispose();
                _SelectedInstructionTextBox = null;
                _SelectedWorkObjectTextBox.Dispose();
                _SelectedWorkObjectTextBox = null;
                _TempIndicatorTool.Dispose();
                _TempIndicatorTool = null;
                _TempWireList.Dispose();
                _TempWireList = null;
                _ActiveMarkup = null;
                if (_selector != null) { _selector.Dispose(); _selector = null; }
                if (_pane != null)
                {
                    // Removes the pane that AddRightAttachedPane created for this activation.
                    session.UserInterface.Panes.Remove(_pane);
                }
                _pane = null;
                _pickPreview.Clear(session);
                if (_ActiveProcessPath != null)
                {
                    // Releases the inverse kinematics that Update set up with InitInvKin after
                    // process points were generated.
                    _ActiveProcessPath.DisableInvKin();
                    _ActiveProcessPath?.Clear();
                }
                _ActiveProcessPath = null;
                _CurrentWire = null;
                _SelectedInstruction = null;
                _picker = null;
                _pickPreview = null;
                _ExcluedPartList.Clear();
            }
            catch { }
            _BlockUpdate = false;
        }

        /// <summary>
        /// Runs once per type, so the command buttons stay registered for the whole session, and
        /// the menu in AddRightAttachedPane refers to them by these command IDs. The locals here
        /// share names with static fields and constants, so inside this constructor those names
        /// mean the buttons and not the flags.
        /// </summary>
        static CreateProcessPathMode()
        {
            CommandBarButton _SelectInstModeActivePr = new CommandBarButton("VrAWPP2SelectInstModeActivePr");
            _SelectInstModeActivePr.Caption = "Select Inst";
            _SelectInstModeActivePr.ExecuteCommand += new ExecuteCommandEventHandler(SelectInstModeActivePrExec);
            _SelectInstModeActivePr.UpdateCommandUI += new UpdateCommandUIEventHandler(SelectInstModeActivePrUpdate);
            UIEnvironment.CommandBarControls.Add(_SelectInstModeActivePr);

            CommandBarButton _ReverseDirection = new CommandBarButton("VrAWPP2ReverseDirection");
            _ReverseDirection.Caption = "Reverse";
            _ReverseDirection.ExecuteCommand += new ExecuteCommandEventHandler(ReverseDirectionExec);
            _ReverseDirection.UpdateCommandUI += new UpdateCommandUIEventHandler(ReverseDirectionUpdate);
            UIEnvironment.CommandBarControls.Add(_ReverseDirection);

            CommandBarButton _SetToolOrientToTmpl = new CommandBarButton("VrAWPP2SetToolOrientToTmpl");
            _SetToolOrientToTmpl.Caption = "Use Templ";
            _SetToolOrientToTmpl.ExecuteCommand += new ExecuteCommandEventHandler(SetToolOrientExec);
            _SetToolOrientToTmpl.UpdateCommandUI += new UpdateCommandUIEventHandler(SetToolOrientUpdate);
            UIEnvironment.CommandBarControls.Add(_SetToolOrientToTmpl);

            CommandBarButton _SetToolOrientToCenter = new CommandBarButton("VrAWPP2SetToolOrientToCenter");
            _SetToolOrientToCenter.Caption = "Set to Center";
            _SetToolOrientToCenter.ExecuteCommand += new ExecuteCommandEventHandler(SetToolOrientToCenterExec);
            _SetToolOrientToCenter.UpdateCommandUI += new UpdateCommandUIEventHandler(SetToolOrientToCenterUpdate);
            UIEnvironment.CommandBarControls.Add(_SetToolOrientToCenter);

            CommandBarButton _AlignAllRCS_Frames = new CommandBarButton("VrAWPP2AlignAllRCS_Frames");
            _AlignAllRCS_Frames.Caption = "Align All";
            _AlignAllRCS_Frames.ExecuteCommand += new ExecuteCommandEventHandler(AlignAllRCS_FramesExec);
            _AlignAllRCS_Frames.UpdateCommandUI += new UpdateCommandUIEventHandler(AlignAllRCS_FramesUpdate);
            UIEnvironment.CommandBarControls.Add(_AlignAllRCS_Frames);

            CommandBarButton _KeepToolSpinInWorld = new CommandBarButton("VrAWPP2KeepToolSpinInWorld");
            _KeepToolSpinInWorld.Caption = "Spin In World";
            _KeepToolSpinInWorld.ExecuteCommand += new ExecuteCommandEventHandler(KeepToolSpinInWorldExec);
            _KeepToolSpinInWorld.UpdateCommandUI += new UpdateCommandUIEventHandler(KeepToolSpinInWorldUpdate);
            UIEnvironment.CommandBarControls.Add(_KeepToolSpinInWorld);

            CommandBarButton _SearchRight = new CommandBarButton("VrAWPP2SearchRight");
            _SearchRight.Caption = "Right";
            _SearchRight.ExecuteCommand += new ExecuteCommandEventHandler(SearchRightExecute);
            _SearchRight.UpdateCommandUI += new UpdateCommandUIEventHandler(SearchRightUpdate);
            UIEnvironment.CommandBarControls.Add(_SearchRight);

            CommandBarButton _SearchLeft = new CommandBarButton("VrAWPP2SearchLeft");
            _SearchLeft.Caption = "Left";
            _SearchLeft.ExecuteCommand += new ExecuteCommandEventHandler(SearchLeftExecute);
            _SearchLeft.UpdateCommandUI += new UpdateCommandUIEventHandler(SearchLeftUpdate);
            UIEnvironment.CommandBarControls.Add(_SearchLeft);

            CommandBarButton _TrimX = new CommandBarButton("VrAWPP_TrimAngleX");
            _TrimX.Caption = "RX";
            _TrimX.ExecuteCommand += new ExecuteCommandEventHandler(TrimAngleXExecute);
            _TrimX.UpdateCommandUI += new UpdateCommandUIEventHandler(TrimAngleXUpdate);
            UIEnvironment.CommandBarControls.Add(_TrimX);

            CommandBarButton _TrimY = new CommandBarButton("VrAWPP_TrimAngleY");
            _TrimY.Caption = "RY";
            _TrimY.ExecuteCommand += new ExecuteCommandEventHandler(TrimAngleYExecute);
            _TrimY.UpdateCommandUI += new UpdateCommandUIEventHandler(TrimAngleYUpdate);
            UIEnvironment.CommandBarControls.Add(_TrimY);

            CommandBarButton _TrimS = new CommandBarButton("VrAWPP_TrimAngleS");
            _TrimS.Caption = "RS";
            _TrimS.ExecuteCommand += new ExecuteCommandEventHandler(TrimAngleSExecute);
            _TrimS.UpdateCommandUI += new UpdateCommandUIEventHandler(TrimAngleSUpdate);
            UIEnvironment.CommandBarControls.Add(_TrimS);
        }

        /// <summary>
        /// The update handlers report check state from the bit set; they are always enabled.
        /// </summary>
        private static void TrimAngleXUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = ((_TrimSelection & _TrimX) > 0);
        }
        /// <summary>
        /// Clicking RX while it is off selects X and Y together (2 + 4 = 6); clicking it while it
        /// is on keeps only Y if Y was set, otherwise clears everything. Example: 0 becomes 6, and
        /// a second click turns 6 into 4.
        /// </summary>
        private static void TrimAngleXExecute(object sender, ExecuteCommandEventArgs e)
        {
            if ((_TrimSelection & _TrimX) > 0)
            {
                _TrimSelection = (_TrimSelection & _TrimY) > 0 ? _TrimY : (byte)0;
            }
            else
                _TrimSelection = (_TrimX + _TrimY);
        }

        private static void TrimAngleYUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = ((_TrimSelection & _TrimY) > 0);
        }
        /// <summary>
        /// Same rule as RX with the roles swapped: 0 or 2 becomes 6, and a click on 6 leaves 2.
        /// </summary>
        private static void TrimAngleYExecute(object sender, ExecuteCommandEventArgs e)
        {
            if ((_TrimSelection & _TrimY) > 0)
            {
                _TrimSelection = (_TrimSelection & _TrimX) > 0 ? _TrimX : (byte)0;
            }
            else
                _TrimSelection = (_TrimX + _TrimY);
        }

        private static void TrimAngleSUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = ((_TrimSelection & _TrimSpin) > 0);
        }
        /// <summary>
        /// Spin is exclusive: turning it on sets exactly 8 and drops X and Y, and turning it off
        /// clears every bit.
        /// </summary>
        private static void TrimAngleSExecute(object sender, ExecuteCommandEventArgs e)
        {
            if ((_TrimSelection & _TrimSpin) > 0)
            {
                _TrimSelection = 0;
            }
            else
                 _TrimSelection = _TrimSpin;
        }

        /// <summary>
        /// Builds the right-hand menu for this activation. The process selector, the search and
        /// direction buttons, the tool angle buttons, the trim buttons and the two action buttons
        /// appear in the menu in the order they are added here.
        /// </summary>
        void AddRightAttachedPane(VrSession session)
        {
            Station stn = Station.ActiveStation;
            RsTask task = stn.ActiveTask;
            _pane = VrTools.GetInterfaceMenuPane(session, SpectatorData.DemoModeActive);

            // Templates come from the process path list document of the active task; their names
            // feed both the selector and the per-frame template loading in Update.
            PpPathProcessCollection PathProcessCollection = ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(stn, AppSettings.GetPathProcessListDocName(task));
            _pane.Items.Add(new VrMenuHeader("Selected Process"));
            List<string> AllNames = PathProcessCollection.GetAllNamesAsList(true);
            List<string> AllDisplayNames = new List<string>();
            for (int i = 0; i < AllNames.Count; i++)
            {
                PpPathProcessTemplate PathProcess = PathProcessCollection.GetProcessPath(AllNames[i]);
                // The display text is the template name followed by its tool angle string, so the
                // selector shows the angles while the names stay the lookup keys.
                AllDisplayNames.Add($"{AllNames[i]} {PathProcess.GetToolAngleDisplayString()}");
            }
            // The first name becomes the initial selection, so the collection must hold at least
            // one template.
            VrDataList.ProcessTemplateSelector.Init(AllNames, AllNames[0], AllDisplayNames);
            List<string> shortNames = VrDataList.ProcessTemplateSelector.DisplayNames;
            // The callback maps the chosen display string back to an index with IndexOf on the
            // same shortNames list that was handed to the selector.
            _pane.Items.Add(new VrMenuSelector(VrDataList.ProcessTemplateSelector.GetSelectedtDisplayName(), shortNames, (s) => { VrDataList.ProcessTemplateSelector.NamesListIndex = shortNames.IndexOf(s); }));
            AppSettings.ActivePathProcess = VrDataList.ProcessTemplateSelector.GetSelectedtName();
            // Setting Updated makes the next Update load this template and copy its orientation
            // parameters into the static flags.
            VrDataList.ProcessTemplateSelector.Updated = true;

            _pane.Items.Add(new VrMenuHeader("Search Side/ Direction"));
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2SearchLeft"));
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2SearchRight"));
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2ReverseDirection"));

            _pane.Items.Add(new VrMenuHeader("Set Tool Angle"));
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2SetToolOrientToTmpl"));
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2SetToolOrientToCenter"));
            _pane.Items.Add(new VrMenuNewLine());
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2AlignAllRCS_Frames"));
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2KeepToolSpinInWorld"));


            _pane.Items.Add(new VrMenuHeader("Tune Angle"));
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP_TrimAngleX", null, true));
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP_TrimAngleY", null, true));
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP_TrimAngleS", null, true));

            _pane.Items.Add(new VrMenuNewLine());
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2SelectInstModeActivePr"));

            // Each action button reads its enabled state and dispatches its click through closures
            // over a fixed index into _ActionButtonEnabled; ExecuteOptionButton branches on that
            // index.
            int buttonIndex = 0;
            _pane.Items.Add(new VrMenuButton(
                "Reset",
                () => _ActionButtonEnabled[buttonIndex],
                () => ExecuteOptionButton(buttonIndex)));

            int buttonIndex1 = 1;
            _pane.Items.Add(new VrMenuNewLine());
            _pane.Items.Add(new VrMenuButton(
                "Create Process",
                () => _ActionButtonEnabled[buttonIndex1],
                () => ExecuteOptionButton(buttonIndex1)));

            // Both action buttons start disabled; picking a wire enables Reset, and generating
            // process points also enables Create Process.
            _selectedActionButton = -1;
            _ActionButtonEnabled[_ActionButton_Reset] = false;
            _ActionButtonEnabled[_ActionButton_CreateWeld] = false;

            session.UserInterface.ShowTip(_Tip_SelectWire, _pane);
            _Tip_Last = _Tip_SelectWire;
        }
        /// <summary>
        /// Keeps the local name and the application-wide active process name in step.
        /// </summary>
        void SetProcessName(string ProcessName)
        {
            _SelectedProcessName = ProcessName;
            AppSettings.ActivePathProcess = _SelectedProcessName;
        }
        private static void SelectInstModeActivePrUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = _SelectInstModeActive;
        }
        private static void SelectInstModeActivePrExec(object sender, ExecuteCommandEventArgs e)
        {
            _SelectInstModeActive = !_SelectInstModeActive;
        }
        private static void ReverseDirectionUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            // Direction and search side can only be changed while the mode is picking wires, not
            // instructions.
            e.Enabled = !_SelectInstModeActive;
            e.Checked = _ReversePath;
        }

        private static void ReverseDirectionExec(object sender, ExecuteCommandEventArgs e)
        {
            _ReversePath = !_ReversePath;
        }
        private static void SetToolOrientUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            // These orientation choices are locked once process points exist, since they only
            // decide how the preview orientation is built.
            e.Enabled = !_SelectInstModeActive && !_ProcessPointsGenerated;
            e.Checked = _SetToolOrientToTmpl;
        }
        private static void SetToolOrientExec(object sender, ExecuteCommandEventArgs e)
        {
            // Template and center orientation exclude each other when switched on, but both may be
            // off, in which case the current tool orientation is kept.
            _SetToolOrientToTmpl = !_SetToolOrientToTmpl;
            if (_SetToolOrientToTmpl) _SetToolOrientToCenter = false;
        }
        private static void SetToolOrientToCenterUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = !_SelectInstModeActive && !_ProcessPointsGenerated;
            e.Checked = _SetToolOrientToCenter;
        }
        private static void SetToolOrientToCenterExec(object sender, ExecuteCommandEventArgs e)
        {
            _SetToolOrientToCenter = !_SetToolOrientToCenter;
            if (_SetToolOrientToCenter) _SetToolOrientToTmpl = false;
        }

        private static void AlignAllRCS_FramesUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = !_SelectInstModeActive && !_ProcessPointsGenerated;
            e.Checked = _AlignAllRCS_Frames;
        }
        private static void AlignAllRCS_FramesExec(object sender, ExecuteCommandEventArgs e)
        {
            _AlignAllRCS_Frames = !_AlignAllRCS_Frames;
        }

        private static void KeepToolSpinInWorldUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = !_SelectInstModeActive;
            e.Checked = _KeepToolSpinInWorld;
        }
        private static void KeepToolSpinInWorldExec(object sender, ExecuteCommandEventArgs e)
        {
            _KeepToolSpinInWorld = !_KeepToolSpinInWorld;
        }
        private static void SearchRightUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = !_SelectInstModeActive;
            e.Checked = _SelectedSearchSide == -1;
        }
        private static void SearchRightExecute(object sender, ExecuteCommandEventArgs e)
        {
            _SelectedSearchSide = -1;
        }
        private static void SearchLeftUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = !_SelectInstModeActive;
            e.Checked = _SelectedSearchSide == 1;
        }
        private static void SearchLeftExecute(object sender, ExecuteCommandEventArgs e)
        {
            _SelectedSearchSide = 1;
        }
        /// <summary>
        /// Restricts picking to visible wires at edge level; once a wire is chosen, IsSelectedWire
        /// narrows the filter to that wire alone.
        /// </summary>
        void SetSelectionModeToCurve()
        {
            _picker.SelectionModes = SelectionModes.Edge;
            _picker.Filter = new Func<PickData, bool>((pd) =>
            {
                return pd.selectedObject is Wire && ((Wire)pd.selectedObject).Visible && IsSelectedWire((Wire)pd.selectedObject);
            });
        }

        /// <summary>
        /// With no current wire every wire passes; otherwise wires are matched by UniqueId, and an
        /// exception while reading the ids counts as no match.
        /// </summary>
        bool IsSelectedWire(Wire w)
        {
            if (_CurrentWire == null) return true;
            try
            {
                if (w.UniqueId == _CurrentWire.UniqueId) return true;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// In this mode only visible move instructions can be picked.
        /// </summary>
        void SetSelectionModeToInstruction()
        {
            _picker.SelectionModes = SelectionModes.Paths;
            _picker.Filter = new Func<PickData, bool>((pd) =>
            {
                RsMoveInstruction moveInstruction = pd.selectedObject as RsMoveInstruction;
                return moveInstruction != null && moveInstruction.Visible;
            });
        }
        /// <summary>
        /// Called every frame and declared async void, so each await returns control to the caller.
        /// Before every await the method sets _BlockUpdate, which stays true until the awaited move
        /// finishes and the finally block runs. Frames arriving in between take the early return
        /// below.
        /// </summary>
        public override async void Update(VrUpdateArgs args)
        {
            SpectatorData.UpdateAvatar(args);
            bool triggerPressedRightRaw = args.Right.IsPressed(VrHandControllerButton.PrimaryTrigger);
            // While a wire is being worked on, or while a move is awaited, the controller input is
            // consumed here so nothing else reacts to it.
            if (_BlockJogMode || _BlockUpdate)
            {
                args.Handled = true;
            }
            // During an awaited move, a new trigger press cancels that move through the shared
            // token source.
            if (_BlockUpdate || !_ModeActive)
            {
                if (args.PrimaryTriggerDownEvent)
                {
                    _Cts.Cancel();
                }
                return;
            }
            // True only on frames where the pointer snaps onto the current wire; it gates the
            // preview rebuild, the path moves, the start of wand reorientation and the reset
            // button.
            bool TouchedIntoPreveiw = false;
            try
            {
                // The info button toggles both text boxes; on other frames they hide themselves
                // once their display time has passed.
                if (VrTools.InfoButtonClicked(args))
                {
                    if (_SelectedInstructionTextBox.IsShown())
                    {
                        _SelectedInstructionTextBox.Clear();
                        _SelectedWorkObjectTextBox.Clear();
                    }
                    else
                    {
                        _SelectedInstructionTextBox.ShowSelectedInstruction(true, true);
                        _SelectedWorkObjectTextBox.ShowActiveWorkObject(true);
                    }
                }
                else
                {
                    _SelectedInstructionTextBox.ClearAfterDelay();
                    _SelectedWorkObjectTextBox.ClearAfterDelay();
                }
                _TempInfoObject.ClearAfterDelay();
                _TempIndicatorTool.ClearAfterDelay();

                // A change of instruction-selection mode is handled on its own frame: the picker
                // and tip are switched, and the rest of the work starts on the next call.
                if (_SelectInstModeActive != _SelectInstModeActiveLast)
                {
                    _SelectInstModeActiveLast = _SelectInstModeActive;
                    if (_SelectInstModeActive)
                    {
                        SetSelectionModeToInstruction();
                        args.Right.Controller.Session.UserInterface.ShowTip(_Tip_SelectInstruction, _pane);
                    }
                    else
                    {
                        SetSelectionModeToCurve();
                        args.Right.Controller.Session.UserInterface.ShowTip(_Tip_Last, _pane);
                    }
                    return;
                }
                // Wire picking is installed again on every frame in wire mode, so the filter
                // always follows the current _CurrentWire.
                if (!_SelectInstModeActive) SetSelectionModeToCurve();
                // A change of trim selection replaces the scroll selector: a trim-angle selector
                // when any bit is set, otherwise the animation speed selector.
                if (_TrimSelection != _TrimSelectionLast)
                {
                    _TrimSelectionLast = _TrimSelection;
                    if (_selector != null) { _selector.Dispose(); _selector = null; }
                    if (_TrimSelection > 0)
                    {
                        SetWandToAlngleTrim(Session.RightController,
                          (_TrimSelection & _TrimX) > 0,
                          (_TrimSelection & _TrimY) > 0,
                          (_TrimSelection & _TrimSpin) > 0);
                    }
                    else
                        VrTools.ShowAnimationSpeedScrollSelector(Session.RightController, ref _selector, _AnimationSpeed);
                }
                // Scroll input only adjusts the animation speed while no trim is active.
                if (_selector != null && _TrimSelection == 0 && _selector.Update(args))
                {
                    VrTools.UpdateAnimationSpeedSetting(_selector, ref _AnimationSpeed);
                }
                // A new template choice overrides the static orientation flags with the template's
                // own settings. Align All is forced on whenever center orientation is on.
                if (VrDataList.ProcessTemplateSelector.Updated)
                {
                    VrDataList.ProcessTemplateSelector.Updated = false;
                    _SelectedProcessName = VrDataList.ProcessTemplateSelector.GetSelectedtName();
                    _SelectedPpProcess = ArcHelperFunctions.GetPathProcessTemplate(Station.ActiveStation, _SelectedProcessName);
                    _SetToolOrientToCenter = _SelectedPpProcess.Parameters.SetAll_RCS_Z_To_Center;
                    _AlignAllRCS_Frames = _SelectedPpProcess.Parameters.SetAll_RCS_Z_Normal | _SetToolOrientToCenter;
                    _KeepToolSpinInWorld = _SelectedPpProcess.Parameters.Tool_X_FixedInWorld;
                    AppSettings.ActivePathProcess = _SelectedProcessName;
                }
                // Wire-picking branch; the else branch near the end of the try block handles
                // instruction picking.
                if (!_SelectInstModeActiveLast)
                {
                    // A full reset runs on request or when the search side, template orientation,
                    // center orientation or direction changed since the last frame.
                    if (_ResetSelection || _SelectedSearchSide != _SelectedSearchSideLast || _SetToolOrientToTmpl != _SetToolOrientToTmplLast ||
                        _SetToolOrientToCenter != _SetToolOrientToCenterLast || _ReversePath != _ReversePathLast)
                    {
                        _ResetSelection = false;
                        _SetToolOrientToTmplLast = _SetToolOrientToTmpl;
                        _SetToolOrientToCenterLast = _SetToolOrientToCenter;
                        // Reversing the path flips the search side, e.g. Left (1) becomes Right
                        // (-1), so the process stays on the same physical side.
                        if (_ReversePath != _ReversePathLast)
                        {
                            _SelectedSearchSide *= -1;
                        }
                        _ReversePathLast = _ReversePath;
                        // A changed search side is stored on the wire's part under undo, so
                        // picking that wire again restores it.
                        if (_CurrentWire != null && _SelectedSearchSide != _SelectedSearchSideLast)
                        {
                            Part wirePart = _CurrentWire.GetInternalParentOfType<Part>();
                            if (_SelectedSearchSide != PpWireExtension.GetBasePlateSearchSide(wirePart))
                            {
                                ArcHelperFunctions.WithUndo("Set Wire BasePlateSearchSide", () => { PpWireExtension.SetBasePlateSearchSide(wirePart, _SelectedSearchSide); });
                            }
                        }
                        // Drops the path, indicators and current wire so the user starts again
                        // from wire picking, then shows the markup and the segment indicator from
                        // the selected instruction.
                        _BlockJogMode = false;
                        _ProcessPointsGenerated = false;
                        _ActiveProcessPath.Clear();
                        _TempInfoObject.Clear();
                        _TempIndicatorTool.Clear();
                        _ActionButtonEnabled[_ActionButton_Reset] = false;
                        _ActionButtonEnabled[_ActionButton_CreateWeld] = false;
                        _CurrentWire = null;
                        _CurrentWireParentUniqueId = string.Empty;
                        SetSelectionModeToCurve();
                        _TempWireList.ShowMarkup(_ActiveMarkup, false);
                        _NewSegmentIndicator.ShowPathSegmentToNewProcessPath(_SelectedInstruction, _ActiveProcessPath);
                        if (_selector != null) { _selector.Dispose(); _selector = null; }
                        if (_TrimSelection > 0)
                        {
                            SetWandToAlngleTrim(Session.RightController,
                             (_TrimSelection & _TrimX) > 0,
                             (_TrimSelection & _TrimY) > 0,
                             (_TrimSelection & _TrimSpin) > 0);
                        }
                        else
                            VrTools.ShowAnimationSpeedScrollSelector(Session.RightController, ref _selector, _AnimationSpeed);
                        args.Right.Controller.Session.UserInterface.ShowTip(_Tip_SelectWire, _pane);
                        _Tip_Last = _Tip_SelectWire;
                    }
                    // Recorded after the reset check so a side change triggers exactly one reset.
                    _SelectedSearchSideLast = _SelectedSearchSide;

                    Wire picked = null;
                    if (_CurrentWire != null)
                    {
                        // With a wire already chosen there are three cases: a controller touch
                        // with no points generated and no raw trigger keeps the wire without
                        // snapping, a snap onto the same wire sets a new preview position, and
                        // otherwise the pick preview is cleared.
                        Vector3 location = new Vector3();
                        if (VrTools.VrHandControllerTouched(args) && !_ActiveProcessPath.ProcessPointsGenerated(_CurrentWire) && !triggerPressedRightRaw)
                        {
                            picked = _CurrentWire;
                        }
                        else if (GetNewSnapPos(Session, out location, _CurrentWire))
                        {
                            _PresentSnapPos = location;
                            picked = _CurrentWire;
                            _pickedPos = Session.RightController.PointerTransform.Translation;
                            TouchedIntoPreveiw = true;
                        }
                        else
                        {
                            picked = _CurrentWire;
                            _pickPreview.Clear(Session);
                        }
                    }
                    else
                    {
                        // A new wire is only looked for while the trigger is up, so holding the
                        // trigger never switches wires.
                        if (picked == null && !args.IsPrimaryTriggerPressed)
                        {
                            picked = GetPickedCurve(Session, out _PresentSnapPos);
                        }
                        if (picked != _CurrentWire)
                        {
                            // Picking a wire builds a fresh process path section from the snap
                            // point, search side and direction, enables Reset and shows the
                            // move-to-position tip.
                            _CurrentWire = picked;
                            if (picked != null)
                            {
                                _BlockJogMode = true;
                                _pickedPos = Session.RightController.PointerTransform.Translation;
                                _ActiveProcessPath.Clear();
                                Part wirePart = _CurrentWire.GetInternalParentOfType<Part>();
                                double basePlateSearchSide = PpWireExtension.GetBasePlateSearchSide(wirePart);
                                // A nonzero side stored on the wire's part wins over the menu
                                // choice; Last is updated too, so this does not count as a user
                                // change and cause a reset.
                                if (basePlateSearchSide != 0 && basePlateSearchSide != _SelectedSearchSide)
                                {
                                    _SelectedSearchSide = basePlateSearchSide;
                                    _SelectedSearchSideLast = _SelectedSearchSide;
                                }
                                _ActiveProcessPath = new PpProcessPathSection(_CurrentWire, _PresentSnapPos, _SelectedSearchSide, _ReversePathLast);
                                if (_CurrentWire.Parent != null)
                                {
                                    _CurrentWireParentUniqueId = _CurrentWire.Parent.UniqueId;
                                }
                                _NewSegmentIndicator.ShowPathSegmentToNewProcessPath(_SelectedInstruction, _ActiveProcessPath);
                                // Setting the last snap position to the most negative coordinates
                                // makes its distance to any real snap point huge, so the first
                                // snap always rebuilds the preview.
                                _SnapPosLast = new Vector3(double.MinValue, double.MinValue, double.MinValue);
                                _MoveToParameterFirstTimeCount = 0;
                                _ActionButtonEnabled[_ActionButton_Reset] = true;
                                args.Right.Controller.Session.UserInterface.ShowTip(_Tip_MoveToPosition, _pane);
                                _Tip_Last = _Tip_MoveToPosition;
                            }
                            else
                            {
                                _ActiveProcessPath.Clear();
                                _TempInfoObject.Clear();
                            }
                        }
                    }
                    if (picked != null)
                    {
                        // The preview frame and tool indicator are recomputed only when the snap
                        // point has moved more than 0.01 from the last rebuild.
                        if (_ActiveProcessPath.InPreviewMode(_CurrentWire) && TouchedIntoPreveiw)
                        {
                            Vector3 temp = _SnapPosLast.Subtract(_PresentSnapPos);
                            if (temp.Length() > 0.01)
                            {
                                Vector3 pathVectorAtTestPoint = default(Vector3);
                                double parameter = 0.0;
                                // Returning here still runs the finally block, so _BlockUpdate is
                                // cleared and the next frame tries again.
                                if (!_ActiveProcessPath.GetPathVectorAtTestPoint(_PresentSnapPos, out pathVectorAtTestPoint, out parameter))
                                {
                                    return;
                                }
                                _SnapPosLast = _PresentSnapPos;
                                Vector3 referenceVectorToActivePosition = _pickedPos.Subtract(_PresentSnapPos);
                                // The pointer must be more than 0.001 from the snap point, because
                                // that vector selects the plate side for the normal; otherwise, or
                                // if the normal update fails, the frame is abandoned.
                                if (!(referenceVectorToActivePosition.Length() > 0.001) ||
                                    !_ActiveProcessPath.UpdateBasePlateNormal(_PresentSnapPos, referenceVectorToActivePosition, pathVectorAtTestPoint, _ExcluedPartList))
                                {
                                    return;
                                }
                                Station stn = Station.ActiveStation;
                                _ActiveReferenceFrame = _ActiveProcessPath.LastReferenceFrame;
                                _ToolIndicatorPosition = stn.ActiveTask.ActiveTool.Frame.GlobalMatrix;
                                _ToolInd_XV_InWorld = new Vector3(_ToolIndicatorPosition.x);
                                // Angles start from the current tool orientation measured in the
                                // new reference frame. Template mode replaces X and Y with the
                                // ProcVia template values. Center mode keeps the template Y and
                                // takes X from the path's center work angle.
                                _ActiveToolAngleXYS = _ToolIndicatorPosition.GetAngleXYS(_ActiveReferenceFrame);
                                if (_SetToolOrientToTmpl || _SetToolOrientToCenter)
                                {
                                    if (_SelectedPpProcess != null)
                                    { 
                                        PpInstructionTemplate TemplatePoint = _SelectedPpProcess.GetDefinition(PpInstructionType.ProcVia, false);
                                        // The template X angle is mirrored by the process side,
                                        // e.g. ProcessSide 1 gives xSign -1, so a template X of
                                        // 0.6 becomes -0.6.
                                        double xSign = _ActiveProcessPath.ProcessSide * -1;
                                        if (_SetToolOrientToTmpl)
                                        {
                                            _ActiveToolAngleXYS.y = TemplatePoint.ToolPosition.Orientation.y;
                                            _ActiveToolAngleXYS.x = (TemplatePoint.ToolPosition.Orientation.x) * xSign;
                                        }
                                        else
                                        {
                                            _ActiveToolAngleXYS.y = TemplatePoint.ToolPosition.Orientation.y;
                                            _ActiveToolAngleXYS.x = _ActiveProcessPath.GetCenterWorkAngle();
                                        }
                                    }
                                }
                                _TempWireList.Clear();
                                _BlockUpdate = true;
                                // The indicator is placed at the frame origin with the chosen
                                // angles and drawn as not yet tested; the short delay gives the
                                // graphics a chance to refresh before the next frame.
                                _ToolIndicatorPosition = _ActiveReferenceFrame.GetProcessTargetFrame(new Vector3(), _ActiveToolAngleXYS);
                                _TempIndicatorTool.Show(_ToolIndicatorPosition, ReachabilityState.NotTested, _ActiveProcessPath.ToString(), false);
                                GraphicControl.ActiveGraphicControl.Update();
                                await Task.Delay(10);
                            }
                        }
                        // Handles the frames with the trigger up: trim steps from the touchpad or
                        // stick, generation of points after a trigger release, and display of the
                        // resulting angles.
                        if (!args.IsPrimaryTriggerPressed && !triggerPressedRightRaw)
                        {
                            if (args.Right.AnalogEvent != 0 && _TrimSelection > 0)
                            {
                                bool validAnalogEvent = true;
                                // On a Windows Motion Controller only touches with a squared
                                // distance of at least 0.5 from the touchpad center count, so
                                // light touches near the middle do nothing.
                                if (args.Right.ControllerType == VrHandControllerType.WindowsMotionController)
                                {
                                    Vector2? touchPosition = args.Right.RawState.GetPositionValue(VrHandControllerButton.Touchpad);
                                    validAnalogEvent = touchPosition.Value.SquareLength() >= 0.5;
                                }
                                if (validAnalogEvent)
                                {
                                    // One step is 1 degree for X and Y. For spin it is 5 degrees
                                    // once points exist and 22.5 degrees during preview. Analog
                                    // events 1 and 2 step backwards.
                                    double increment = Math.PI / 180;
                                    if ((_TrimSelection & _TrimSpin) > 0)
                                    {
                                        increment = _ActiveProcessPath.ProcessPointsGenerated(_CurrentWire) ? Math.PI / 36 : Math.PI / 8;
                                    }
                                    if (args.Right.AnalogEvent == 2 || args.Right.AnalogEvent == 1)
                                    {
                                        increment *= -1;
                                    }
                                    // Events 2 and 4 drive X or spin, and events 1 and 3 drive Y.
                                    // Spin is only stepped when the Y branch did not run.
                                    if ((_TrimSelection & _TrimX) > 0 && (args.Right.AnalogEvent == 2 || args.Right.AnalogEvent == 4))
                                    {
                                        _ActiveToolAngleXYS.x = IncrementAngle(_ActiveToolAngleXYS.x, increment, Math.PI);
                                    }
                                    if ((_TrimSelection & _TrimY) > 0 && (args.Right.AnalogEvent == 1 || args.Right.AnalogEvent == 3))
                                    {
                                        _ActiveToolAngleXYS.y = IncrementAngle(_ActiveToolAngleXYS.y, increment, Math.PI / 2);
                                    }
                                    else if ((_TrimSelection & _TrimSpin) > 0 && (args.Right.AnalogEvent == 2 || args.Right.AnalogEvent == 4))
                                    {
                                        _ActiveToolAngleXYS.z = IncrementAngle(_ActiveToolAngleXYS.z, increment, Math.PI);
                                    }
                                }
                                // After a trim step, once points exist the robot itself is moved
                                // to the new orientation and the result is kept; before that only
                                // the indicator is redrawn.
                                _ToolIndicatorPosition = _ActiveReferenceFrame.GetProcessTargetFrame(new Vector3(), _ActiveToolAngleXYS);
                                _ToolInd_XV_InWorld = new Vector3(_ToolIndicatorPosition.x);
                                _BlockUpdate = true;
                                if (_ActiveProcessPath.ProcessPointsGenerated(_CurrentWire))
                                {
                                    _TempIndicatorTool.Clear();
                                    _LastMoveResult = await MoveActiveMechanismToPosition(_ToolIndicatorPosition);
                                    _TriggerPressed = true;
                                }
                                else
                                {
                                    _TempIndicatorTool.Show(_ToolIndicatorPosition, ReachabilityState.NotTested, _ActiveProcessPath.ToString(), false);
                                    GraphicControl.ActiveGraphicControl.Update();
                                    await Task.Delay(10);
                                }
                            }
                            // After a trigger release during preview with a successful last move,
                            // process points are generated with the template limits. Without a
                            // template the defaults are 0.01 for corner distance and 0.8π for the
                            // segment angle. Inverse kinematics is then prepared for later path
                            // moves.
                            if (_TriggerPressed && _ActiveProcessPath.InPreviewMode(_CurrentWire) && _LastMoveResult)
                            {
                                Station stn = Station.ActiveStation;
                                double distanceToCorner = _SelectedPpProcess != null ? _SelectedPpProcess.Parameters.DistanceToCornerForInsertedPoints : 0.01;
                                double maxAngleBetweenLinearSegments = _SelectedPpProcess != null ? _SelectedPpProcess.Parameters.MaxAngleBetweenLinearSegments : Math.PI * 0.8;
                                _ActiveProcessPath.GenerateProcessPoints(maxAngleBetweenLinearSegments, distanceToCorner, 
                                    _AlignAllRCS_Frames, _SetToolOrientToCenter, _ExcluedPartList);
                                _ActiveProcessPath.InitInvKin(stn.ActiveTask.Mechanism);
                                _ActiveReferenceFrame = _ActiveProcessPath.LastReferenceFrame;
                                _ActionButtonEnabled[_ActionButton_Reset] = true;
                                _ActionButtonEnabled[_ActionButton_CreateWeld] = true;
                                _TempWireList.Clear();
                                {
                                    double param = 0;
                                    RsToolData toolData = null;
                                    // For a tool that is not held by the robot, tool0 is passed
                                    // along when the frame is looked up on the path.
                                    if (!stn.ActiveTask.ActiveTool.RobotHold)
                                    {
                                        toolData = stn.ActiveTask.FindDataDeclarationFromModuleScope("tool0") as RsToolData;
                                    }
                                    // The path parameter at the point the robot was moved to is
                                    // remembered; if no frame is found there, -1 marks it as
                                    // unknown.
                                    if (!(_ActiveProcessPath.ProcessPointsGenerated(_CurrentWire) 
                                        && (_ActiveProcessPath
                                        .GetReferenceFrameFromPath(_LastSnapPos, out _ActiveReferenceFrame, out param, toolData))))
                                    {
                                        _ParameterLast = -1;
                                    }
                                    else
                                        _ParameterLast = param;
                                }
                                _ProcessPointsGenerated = true;
                            }

                            if (_InitialOrientationStored || _TriggerPressed)
                            {
                                // Angles are stored in radians and shown in whole degrees, e.g.
                                // 0.5236 rad is displayed as 30.
                                double xAngle = _ActiveToolAngleXYS.x * (180 / Math.PI);
                                double yAngle = _ActiveToolAngleXYS.y * (180 / Math.PI);
                                double sAngle = _ActiveToolAngleXYS.z * (180 / Math.PI);
                                _ActiveReferenceFrame = _ActiveProcessPath.LastReferenceFrame;
                                _TempInfoObject.Show(_ActiveReferenceFrame,
                                    _ActiveProcessPath.SeamName,
                                    $"X {xAngle.ToString("0")} Y {yAngle.ToString("0")} s {sAngle.ToString("0")}", true);
                                // A failed move leaves the indicator showing the unreachable
                                // target; the flag is then set back so the warning is shown only
                                // once.
                                if (!_LastMoveResult)
                                {
                                    _TempIndicatorTool.Show(_ToolIndicatorPosition, ReachabilityState.NotReachable, "Unreachable Position", true);
                                }
                                _LastMoveResult = true;
                            }

                            // Release handling is done, so the edge flags are cleared for the next
                            // press.
                            _TriggerPressed = false;
                            _InitialOrientationStored = false;
                        }

                        if (args.IsPrimaryTriggerPressed)
                        {
                            // Blocks further frames until the awaited work below completes and the
                            // finally block runs.
                            _BlockUpdate = true;
                            if (!_TriggerPressed)
                            {
                                _TriggerPressed = true;
                                _TempInfoObject.Clear();
                                _pickPreview.Clear(Session);
                                // On the first frame of a press with points generated, the robot
                                // is moved along the path to the pointed-at parameter, starting
                                // from the last parameter, at the configured animation speed.
                                if (_ActiveProcessPath.ProcessPointsGenerated(_CurrentWire) && TouchedIntoPreveiw)
                                {
                                    RsToolData indicatorToolData = null;
                                    if (!Station.ActiveStation.ActiveTask.ActiveTool.RobotHold)
                                    {
                                        indicatorToolData = Station.ActiveStation.ActiveTask.FindDataDeclarationFromModuleScope("tool0") as RsToolData;
                                    }
                                    double dParam = 0;
                                    if (_ActiveProcessPath.GetReferenceFrameFromPath(_PresentSnapPos, out _ActiveReferenceFrame, out dParam, indicatorToolData))
                                    {
                                        _Cts = new System.Threading.CancellationTokenSource();
                                        PpProcessPathSectionMoveResult moveResult =
                                            await MoveToHelper.MoveTaskMechanismToParameter(Station.ActiveStation.ActiveTask, _ActiveProcessPath, new Vector3(), 
                                                _ActiveToolAngleXYS, _ToolInd_XV_InWorld, dParam, _ParameterLast, _KeepToolSpinInWorld, _Cts.Token, _AnimationSpeed, true);
                                        _LastMoveResult = moveResult.Success;
                                        // A non-negative parameter means the move settled on the
                                        // path, so the angles, indicator and snap position are
                                        // taken from the result even when Success is false.
                                        if (moveResult.Parameter >= 0)
                                        {
                                            _ParameterLast = moveResult.Parameter;
                                            _ActiveToolAngleXYS = moveResult.ToolAngleXYS;
                                            _ToolIndicatorPosition = moveResult.ToolPosition;
                                            _PresentSnapPos = moveResult.ToolPosition.Translation;
                                        }
                                        // Deactivate may have run during the await, so nothing
                                        // further is touched once the mode is inactive.
                                        if (!_ModeActive) return;
                                        _ActionButtonEnabled[_ActionButton_Reset] = true;
                                        _ActionButtonEnabled[_ActionButton_CreateWeld] = true;
                                        // The search side that produced a reachable path move is
                                        // stored on the wire's part under undo if it differs from
                                        // the stored one.
                                        Part wirePart = _CurrentWire.GetInternalParentOfType<Part>();
                                        if (_CurrentWire != null && _SelectedSearchSide != PpWireExtension.GetBasePlateSearchSide(wirePart))
                                        {
                                            ArcHelperFunctions.WithUndo("Set Wire BasePlateSearchSide", new Action(() =>
                                            {
                                                PpWireExtension.SetBasePlateSearchSide(wirePart, _SelectedSearchSide);
                                            }));
                                        }
                                        // The first path move after a pick switches off any trim
                                        // selection, which brings back the animation speed
                                        // selector on the next frame.
                                        if (_MoveToParameterFirstTimeCount == 0)
                                        {
                                            _TrimSelection = 0;
                                        } 
                                        _MoveToParameterFirstTimeCount++;
                                    }
                                }
                                else
                                {
                                    // Before points exist, the first press moves the robot to the
                                    // previewed indicator pose. The snap point is saved first so
                                    // the later generation step can find the path parameter there.
                                    if (!_ActiveProcessPath.ProcessPointsGenerated(_CurrentWire))
                                    {
                                        _TempInfoObject.Clear();
                                        _TempIndicatorTool.Clear();
                                        Station stn = Station.ActiveStation;

                                        _LastSnapPos = _PresentSnapPos;
                                        await MoveActiveMechanismToPosition(_ToolIndicatorPosition);
                                        if (!_ModeActive) return;

                                        _ParameterLast = -1;
                                        args.Right.Controller.Session.UserInterface.ShowTip(_Tip_CreateInstruction, _pane);
                                        _Tip_Last = _Tip_CreateInstruction;
                                    }
                                }
                            }
                            else
                            {
                                // Holding the trigger with points generated keeps dragging the
                                // robot along the path, using a fixed speed value of 10 instead of
                                // _AnimationSpeed.
                                if (_ActiveProcessPath.ProcessPointsGenerated(_CurrentWire) && TouchedIntoPreveiw)
                                {
                                    RsToolData indicatorToolData = null;
                                    if (!Station.ActiveStation.ActiveTask.ActiveTool.RobotHold)
                                    {
                                        indicatorToolData = Station.ActiveStation.ActiveTask.FindDataDeclarationFromModuleScope("tool0") as RsToolData;
                                    }
                                    double dParam = 0;
                                    if (_ActiveProcessPath.GetReferenceFrameFromPath(_PresentSnapPos, out _ActiveReferenceFrame, out dParam, indicatorToolData))
                                    {
                                        _Cts = new System.Threading.CancellationTokenSource();
                                        PpProcessPathSectionMoveResult moveResult =
                                             await MoveToHelper.MoveTaskMechanismToParameter(Station.ActiveStation.ActiveTask, _ActiveProcessPath, new Vector3(), 
                                             _ActiveToolAngleXYS, _ToolInd_XV_InWorld, dParam, _ParameterLast, _KeepToolSpinInWorld, _Cts.Token, 10, true);
                                        if (moveResult.Parameter >= 0)
                                        {
                                            _LastMoveResult = moveResult.Success;
                                            _ParameterLast = moveResult.Parameter;
                                            _ActiveToolAngleXYS = moveResult.ToolAngleXYS;
                                            _ToolIndicatorPosition = moveResult.ToolPosition;
                                            _PresentSnapPos = moveResult.ToolPosition.Translation;
                                        }
                                        if (!_ModeActive) return;

                                    }
                                }
                            }
                        }
                        else
                        {
                            // This runs when the raw trigger reads pressed but the frame does not
                            // report a primary trigger press; it reorients the tool by following
                            // the wand.
                            if (triggerPressedRightRaw)
                            {
                                Station stn = Station.ActiveStation;
                                if (_InitialOrientationStored)
                                {
                                    _BlockUpdate = true;
                                    // Each frame the wand pose times the stored offset gives the
                                    // new orientation, which is applied at the unchanged tool
                                    // position and measured in the reference frame.
                                    Matrix4 tempWandPosition = new Matrix4(args.Right.Controller.PointerTransform.Translation, args.Right.Controller.PointerTransform.EulerZYX);
                                    tempWandPosition.CleanRigid();
                                    Matrix4 wandIndicatorPosition = tempWandPosition.Multiply(_IndicatorInWand);
                                    Vector3 referenceToolIndicatorAngleXYS = new Matrix4(_ToolIndicatorPosition.Translation, wandIndicatorPosition.EulerZYX).GetAngleXYS(_ActiveReferenceFrame);

                                    // With any trim bit set, the angles outside the selection keep
                                    // their current values, so e.g. with only Y set the wand
                                    // changes just the push/drag angle.
                                    if (((_TrimSelection & (_TrimX + _TrimY + _TrimSpin)) > 0))
                                    {
                                        if ((_TrimSelection & _TrimX) == 0) referenceToolIndicatorAngleXYS.x = _ActiveToolAngleXYS.x;
                                        if ((_TrimSelection & _TrimY) == 0) referenceToolIndicatorAngleXYS.y = _ActiveToolAngleXYS.y;
                                        if ((_TrimSelection & _TrimSpin) == 0) referenceToolIndicatorAngleXYS.z = _ActiveToolAngleXYS.z;
                                    }
                                    _ToolIndicatorPosition = _ActiveReferenceFrame.GetMatrixOffsetAngleXYS(new Vector3(), 
                                        new Vector3(referenceToolIndicatorAngleXYS.x, referenceToolIndicatorAngleXYS.y, referenceToolIndicatorAngleXYS.z));                                
                                    _LastMoveResult = await MoveActiveMechanismToPosition(_ToolIndicatorPosition);
                                    // Angles are re-read from the final matrix, so later frames
                                    // continue from the pose the robot was sent to.
                                    _ActiveToolAngleXYS = _ToolIndicatorPosition.GetAngleXYS(_ActiveReferenceFrame);
                                    _ToolInd_XV_InWorld = new Vector3(_ToolIndicatorPosition.x);
                                    if (!_ModeActive) return;
                                }
                                else if (TouchedIntoPreveiw)
                                {
                                    // The first raw-trigger frame while snapped records the tool
                                    // pose relative to the wand, and later frames move the tool
                                    // with the wand from there.
                                    _InitialOrientationStored = true;
                                    _TempInfoObject.Clear();
                                    _TempIndicatorTool.Clear();
                                    Matrix4 tempWandPosition = new Matrix4(args.Right.Controller.PointerTransform.Translation, args.Right.Controller.PointerTransform.EulerZYX);
                                    tempWandPosition.CleanRigid();
                                    _ToolIndicatorPosition = stn.ActiveTask.ActiveTool.Frame.GlobalMatrix;
                                    _IndicatorInWand = tempWandPosition.Inverse().Multiply(_ToolIndicatorPosition);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no wire picked, the pick preview is cleared.
                        _pickPreview.Clear(Session);
                    }
                }
                else
                {
                    if (_SelectInstModeActive)
                    {
                        // Picking continues while the trigger is up, or while a move instruction
                        // is already highlighted.
                        if (!args.IsPrimaryTriggerPressed || _CurrentMoveInstruction != null)
                        {
                            // Hovering a move instruction shows the new segment from it; with
                            // nothing hovered, the indicator falls back to the selected
                            // instruction.
                            RsMoveInstruction tempMoveInstruction = ArcHelperFunctions.GetPickedMoveInstruction(Session, _picker, _pickPreview);
                            if (tempMoveInstruction != _CurrentMoveInstruction)
                            {
                                _CurrentMoveInstruction = tempMoveInstruction;                               
                                if (_CurrentMoveInstruction != null)
                                {
                                    _NewSegmentIndicator.ShowPathSegmentToNewProcessPath(_CurrentMoveInstruction, _ActiveProcessPath);
                                }
                                
                            }

                            // Pulling the trigger on a hovered move instruction makes it the
                            // insertion point for the new process path and selects it under undo.
                            if (_CurrentMoveInstruction != null && args.IsPrimaryTriggerPressed)
                            {
                                _SelectedInstruction = _CurrentMoveInstruction;
                                ArcHelperFunctions.WithUndoAppend("Set Selected Instruction", new Action(() => { ArcHelperFunctions.SetAsSelectedObject(_CurrentMoveInstruction); }));
                            }
                            else if (_CurrentMoveInstruction == null) _NewSegmentIndicator.ShowPathSegmentToNewProcessPath(_SelectedInstruction, _ActiveProcessPath);
                        }
                    }
                }
                if (!_SelectInstModeActive)
                {
                    _CurrentMoveInstruction = null;
                }
                
            }
            catch { }
            finally
            {
                // The reset button is only checked when no move is awaited, the pointer is not on
                // the wire and no wand reorientation is running; on a Windows Motion Controller it
                // is also told whether a trim is active.
                if (!_BlockUpdate && !TouchedIntoPreveiw && !_InitialOrientationStored)
                {
                    bool validVrHandController = args.Right.ControllerType == VrHandControllerType.WindowsMotionController && _TrimSelection == 0;
                    if (VrTools.ResetButtonPressedEvent(args, validVrHandController))
                    {
                        _ResetSelection = true;
                    }
                }
                // Runs when the whole method ends, including after its awaits, which releases the
                // block set before a move.
                _BlockUpdate = false;


            }
        }
        /// <summary>
        /// Only one label is chosen, in the order X and Y, X, Y, spin; with no bit set the list
        /// stays empty and descriptionList[0] cannot be read, so callers only pass a nonzero
        /// selection.
        /// </summary>
        void SetWandToAlngleTrim(VrHandController wand, bool x, bool y, bool s)
        {
            if (_selector != null) { _selector.Dispose(); _selector = null; }
            List<string> descriptionList = new List<string>();
            if (x & y)
            {
                descriptionList.Add("X Y Work, Push/Drag");
            }
            else if (x)
            {
                descriptionList.Add("X Work Angle");
            }
            else if (y)
            {
                descriptionList.Add("Y Push/Drag Angle");
            }
            else if (s)
            {
                descriptionList.Add("Spin Angle");
            }
            _selector = new VrScrollSelector(wand, "Adjust Tool Angle", descriptionList, descriptionList[0]);

        }
        /// <summary>
        /// Shifts the angle by the step into the range from 0 to 2·MaxValue. It then wraps
        /// (MaxValue π) or clamps (any other MaxValue) and snaps to whole steps before shifting
        /// back. Example: 0.5 plus 1° gives 3.659, which is 210 steps, giving 0.5236. Example with
        /// wrap: 3.13 plus 1° exceeds 2π by 0.0059, which rounds to 0 steps, giving -π. For Y with
        /// MaxValue π/2 the result is clamped to ±π/2.
        /// </summary>
        double IncrementAngle(double Value, double Increment, double MaxValue)
        {
            double temp = Value + (Increment) + MaxValue;
            if (temp > (2 * MaxValue) && MaxValue == Math.PI)
            {
                temp -= (2 * MaxValue);
            }
            else if (temp > (2 * MaxValue))
            {
                temp = (2 * MaxValue);
            }
            if (temp < 0 && MaxValue == Math.PI)
            {
                temp += (2 * MaxValue);
            }
            else if (temp < 0)
            {
                temp = 0;
            }
            double numberOfIncrements = Math.Round(temp / Increment);
            double returnValue = Increment * numberOfIncrements - MaxValue;
            return returnValue;
        }

        /// <summary>
        /// Handles both menu buttons; _BlockUpdate stops Update from working on the path while
        /// instructions are being created.
        /// </summary>
        void ExecuteOptionButton(int buttonIndex)
        {
            _BlockUpdate = true;
            _selectedActionButton = buttonIndex;
            if (_selectedActionButton == _ActionButton_Reset)
            {
                _ResetSelection = true;
            }
            else if (_selectedActionButton == _ActionButton_CreateWeld)
            {
                // Without an active task or path the click is abandoned, and the selection and
                // block are cleared first.
                RsTask task = Station.ActiveStation?.ActiveTask;
                if (task == null) { _selectedActionButton = -1; _BlockUpdate = false; return; }
                RsPathProcedure path = GetActiveRsPathProcedure(task);
                if (path == null) { _selectedActionButton = -1; _BlockUpdate = false; return; }
                try
                {
                    string UndoLabel = "Create: " + _ActiveProcessPath.SeamName;
                    // Nothing is created until points have been generated; a click before that
                    // only refreshes the indicator and the text boxes.
                    if (_ActiveProcessPath.ProcessPointsGenerated())
                    {
                        // The ProcVia template offset and the current tool angles are written to
                        // every process point before the start and end points get their own
                        // values.
                        Vector3 toolOffset = _SelectedPpProcess.GetDefinition(PpInstructionType.ProcVia, false).ToolPosition.Offset;
                        _ActiveProcessPath.ProcessPoints.SetTargetToolPosition(toolOffset, _ActiveToolAngleXYS, _ToolInd_XV_InWorld, _KeepToolSpinInWorld);
                        // Start and end points mirror their template X angle to match the chosen X
                        // angle and their Y offset to match the ProcVia offset side. Example: an X
                        // angle of -0.7 gives xSign -1, so a start orientation X of 0.6 becomes
                        // -0.6.
                        double xSign = _ActiveToolAngleXYS.x < 0 ? -1 : 1;
                        double extendedSign = toolOffset.y < 0 ? -1 : 1;
                        // Separate start and end points are only set up when the template inserts
                        // points more than 0.001 from the start or end.
                        if (_SelectedPpProcess.Parameters.DistanceFromStartForInsertedPoint > 0.001)
                        {
                            ToolPosition toolPosition = _SelectedPpProcess.GetDefinition(PpInstructionType.ProcStart, false).ToolPosition;
                            Vector3 startToolOffset = new Vector3(toolPosition.Offset.x, toolPosition.Offset.y * extendedSign, toolPosition.Offset.z);
                            Vector3 startToolOffsetAngle =
                                new Vector3(toolPosition.Orientation.x * xSign, toolPosition.Orientation.y, _ActiveToolAngleXYS.z);
                            _ActiveProcessPath.ProcessPoints.SetStartTargetToolPosition(startToolOffset, startToolOffsetAngle, _ToolInd_XV_InWorld, _KeepToolSpinInWorld);
                        }
                        if (_SelectedPpProcess.Parameters.DistanceToEndForInsertedPoint > 0.001)
                        {
                            ToolPosition toolPosition = _SelectedPpProcess.GetDefinition(PpInstructionType.ProcEnd, false).ToolPosition;
                            Vector3 endToolOffset = new Vector3(toolPosition.Offset.x, toolPosition.Offset.y * extendedSign, toolPosition.Offset.z);
                            Vector3 endToolOffsetAngle =
                                new Vector3(toolPosition.Orientation.x * xSign, toolPosition.Orientation.y, _ActiveToolAngleXYS.z);
                            _ActiveProcessPath.ProcessPoints.SetEndTargetToolPosition(endToolOffset, endToolOffsetAngle, _ToolInd_XV_InWorld, _KeepToolSpinInWorld);
                        }

                        RsMoveInstruction lastMvInstruction = null;
                        // The instructions are created after _SelectedInstruction under one undo
                        // label, and the last created move instruction is captured for the steps
                        // below.
                        _ActiveProcessPath.LastItem = true;
                        ArcHelperFunctions.WithUndo(UndoLabel, new Action(() => { lastMvInstruction = ArcHelperFunctions.CreateProcessPathAfter(
                            path, _SelectedInstruction, _ActiveProcessPath, _SelectedPpProcess, _elementNameServices);
                        }));
                        // The first inserted instruction sits right after the selected one, or at
                        // index 0 when nothing is selected, and gets the mechanism's current
                        // configuration so that it matches the pose the robot now has.
                        int mvFirtsAddedInstIndex = 0;
                        if (_SelectedInstruction != null)
                        {
                            mvFirtsAddedInstIndex = _SelectedInstruction.GetPathInstructionIndex() + 1;
                        }
                        RsMoveInstruction mvFirtsAddedInstruction = (RsMoveInstruction)path.Instructions[mvFirtsAddedInstIndex];
                        ConfigurationData referenceConfig = task.Mechanism.GetConfiguration();
                        ArcHelperFunctions.WithUndoAppend(UndoLabel, new Action(() => { MoveToHelper.SetToPointConfiguration(mvFirtsAddedInstruction, referenceConfig, ConfigurationStatus.Executed); }));

                        RsMoveInstruction processStartInst;
                        RsMoveInstruction processEndInst;
                        // The start and end of the process are searched between the first inserted
                        // instruction and the last one created, defaulting to the whole path.
                        int startIndex = 0;
                        int endIndex = path.Instructions.Count - 1;
                        if (_SelectedInstruction != null)
                        {
                            startIndex = _SelectedInstruction.GetPathInstructionIndex() + 1;
                        }
                        if (lastMvInstruction != null)
                        {
                            endIndex = lastMvInstruction.GetPathInstructionIndex();
                        }
                        ArcHelperFunctions.GetProcessStartEndInstruction(path, startIndex, endIndex, out processStartInst, out processEndInst);
                        // All follow-up steps append to the same undo step, so one undo removes
                        // the whole creation.
                        ArcHelperFunctions.WithUndoAppend(UndoLabel, new Action(() => { _ActiveProcessPath.AddMarkupDetailsToWirePart(processStartInst, processEndInst); }));
                        ArcHelperFunctions.WithUndoAppend(UndoLabel, new Action(() => { ArcHelperFunctions.SetAsSelectedObject(lastMvInstruction); }));
                        // The new last instruction becomes the insertion point for the next path,
                        // and _ResetSelection makes the next frame return to wire picking.
                        _ActiveProcessPath.Clear();
                        _SelectedInstruction = lastMvInstruction;
                        _ActionButtonEnabled[_ActionButton_Reset] = false;
                        _ActionButtonEnabled[_ActionButton_CreateWeld] = false;
                        _CurrentWire = null;
                        _CurrentWireParentUniqueId = string.Empty;
                        _TempIndicatorTool.Clear();
                        _ResetSelection = true;
                    }
                    _NewSegmentIndicator.ShowPathSegmentToNewProcessPath(_SelectedInstruction, _ActiveProcessPath);
                }
                catch (Exception ex)
                {
                    Helper.ErrorLog(ex);
                }
            }
            // Both text boxes are refreshed after either button, even when creation was skipped or
            // failed.
            _SelectedInstructionTextBox.ShowSelectedInstruction(true, true);
            _SelectedWorkObjectTextBox.ShowActiveWorkObject(true);
            _selectedActionButton = -1;
            _BlockUpdate = false;
        }
        /// <summary>
        /// Uses the active path procedure if it belongs to the task. Otherwise it creates one with
        /// a unique name starting with VrPath_ under undo, tied to the active work object's
        /// mechanical unit, and makes it active.
        /// </summary>
        RsPathProcedure GetActiveRsPathProcedure(RsTask task)
        {
            RsPathProcedure path = task?.ActivePathProcedure;
            if (path != null && !path.IsDescendant(task, excludeTargets: false))
            {
                path = null;
            }
            if (path == null)
            {
                string pathName = task.GetValidRapidName("VrPath_", String.Empty, 1);
                string mechUnitname = task.ActiveWorkObject.UserFrameMechanicalUnit;
                ArcHelperFunctions.WithUndo("Create Path " + pathName, () => { path = ArcHelperFunctions.CreateProcessPath(task, pathName, false, mechUnitname); });
                if (path != null)
                {
                    List<string> usedToolNames = new List<string>();
                    ArcHelperFunctions.WithUndoAppend("Create Path " + pathName, () => { ArcHelperFunctions.SetPathActive(path, out usedToolNames); });
                }
            }
            return path;
        }
        /// <summary>
        /// Converts the point into the body's local frame, finds the closest vertex there and maps
        /// it back; with no face or no vertex the input point is returned.
        /// </summary>
        Vector3 FindClosestVertexOnFace(Face face, Vector3 GlobalPosition, out Vertex foundVertex)
        {
            foundVertex = null;
            if (face == null) return GlobalPosition;

            Body body = face.Body;
            Matrix4 globalMatrix = body.Transform.GlobalMatrix;
            Matrix4 gmInverted = globalMatrix.Inverse();
            Vector3 localPosition = gmInverted.MultiplyPoint(GlobalPosition);
            foundVertex = face.FindClosestVertex(localPosition);
            Vector3 global = GlobalPosition;
            if (foundVertex != null)
            {
                global = body.Transform.GlobalMatrix.MultiplyPoint(foundVertex.Position);
            }
            return global;
        }
        /// <summary>
        /// Negates the x, y and z components and keeps w unchanged.
        /// </summary>
        static Vector4 Reverse(Vector4 v)
        {
            return new Vector4(-v.x, -v.y, -v.z, v.w);
        }
        /// <summary>
        /// Succeeds only when the nearest pick is the same wire object as PresentWire; only then is
        /// the pick preview refreshed and the snap point returned.
        /// </summary>
        bool GetNewSnapPos(VrSession session, out Vector3 SnapPos, Wire PresentWire)
        {
            bool result = false;
            SnapPos = new Vector3();
            PickData picked = _picker.PickNearest(session);
            var pickData = picked.selectedObject;
            if (picked.pickedFaceOrWire != null)
            {
                Wire w = picked.selectedObject as Wire;
                if (PresentWire == w )
                {
                    _pickPreview.Update(session, picked);
                    SnapPos = picked.snapPos;
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns whatever wire the picker's filter allowed, or null; the snap point stays at the
        /// origin when nothing was picked.
        /// </summary>
        Wire GetPickedCurve(VrSession session, out Vector3 SnapPos)
        {
            SnapPos = new Vector3();
            PickData picked = _picker.PickNearest(session);
            if (picked.pickedFaceOrWire != null)
            {
                _pickPreview.Update(session, picked);
                SnapPos = picked.snapPos;
            }
            return picked.selectedObject as Wire;
        }

        /// <summary>
        /// Faces on parts in the excluded list are treated as no pick.
        /// </summary>
        Face GetPickedFace(VrSession session, out Vector3 SnapPos)
        {
            SnapPos = new Vector3();
            PickData picked = _picker.PickNearest(session);
            if (picked.pickedFaceOrWire != null)
            {
                _pickPreview.Update(session, picked);
                SnapPos = picked.snapPos;
            }
            Face face = picked.selectedObject as Face;
            if (face != null)
            {
                Part part = face.GetInternalParentOfType<Part>();
                if (part != null && _ExcluedPartList.Contains(part.UniqueId)) return null;
            }
            return face;
        }
        /// <summary>
        /// Returns the snap point of the nearest pick, whatever it is, and updates the pick
        /// preview.
        /// </summary>
        Vector3 GetPickedSurfacePosition(VrSession session)
        {
            PickData picked = _picker.PickNearest(session);
            _pickPreview.Update(session, picked);
            return picked.snapPos;
        }
        /// <summary>
        /// Builds a rigid matrix from the right pointer's position and ZYX Euler angles.
        /// </summary>
        Matrix4 GetPointerPosition(VrSession session)
        {
            var tpos = new Matrix4(
                session.RightController.PointerTransform.Translation,
                session.RightController.PointerTransform.EulerZYX);
            tpos.CleanRigid();
            return tpos;
        }
        /// <summary>
        /// Refreshes _SelectedInstruction from the current selection. Without one only linear
        /// movement is allowed when the reference configuration and external axes are chosen, and
        /// the move result says whether the robot reached the pose.
        /// </summary>
        async Task<bool> MoveActiveMechanismToPosition(Matrix4 NewPos)
        {
            RsTask task = Station.ActiveStation?.ActiveTask;
            if (task == null) return false;
            _SelectedInstruction = GetSelectedInstruction();

            bool hasSelectedInstruction = (_SelectedInstruction != null);
            bool linearMovementOnly = !(hasSelectedInstruction);

            ExternalAxisValues extAxes = new ExternalAxisValues();
            ConfigurationData referenceConfig = MoveToHelper.GetReferenceConfiguration(task, _SelectedInstruction, linearMovementOnly, false, out extAxes);
            return await MoveToHelper.TryMoveTaskRobotToPosition(task, NewPos, referenceConfig, true, true, extAxes, false);
        }
        /// <summary>
        /// Only a single selected move or action instruction counts, matched by its type display
        /// name.
        /// </summary>
        RsInstruction GetSelectedInstruction()
        {
            ProjectObject projectObject = Selection.SelectedObjects.SingleSelectedObject as ProjectObject;
            if (projectObject != null)
            {
                if (projectObject.TypeDisplayName == "RsMoveInstruction" || projectObject.TypeDisplayName == "RsActionInstruction")
                {
                    return (RsInstruction)projectObject;
                }
            }
            return null;
        }
        /// <summary>
        /// Moves the robot to NewPos, or only to its orientation or position. It first tries direct
        /// inverse kinematics, then the configurations found for a temporary target, and after that
        /// a gantry shift followed by a second configuration search. Any joint solution found is
        /// animated, and the result reports whether that animation ran.
        /// </summary>
        async Task<bool> MoveActiveMechanismToPositionXX(Station Stn, Matrix4 NewPos, bool OrientOnly, bool PositionOnly)
        {
            bool result = false;
            try
            {
                RsTask task = Stn.ActiveTask;
                Mechanism mech = task.Mechanism;

                double[] jvStart = mech.GetJointValues();

                Matrix4 toPosition = task.ActiveTool.Frame.GlobalMatrix;
                if (OrientOnly)
                {
                    toPosition.EulerZYX = NewPos.EulerZYX;
                }
                else if (PositionOnly)
                {
                    toPosition.Translation = NewPos.Translation;
                }
                else
                {
                    toPosition = NewPos;
                }

                // The target is expressed in the mechanism's base frame because reachability and
                // inverse kinematics are computed relative to it.
                Matrix4 mpos, UF;
                mpos = mech.Transform.GlobalMatrix;
                UF = mpos.Inverse();
                mpos = UF.Multiply(toPosition);
                bool canReach = await mech.CanReachAsync(mpos, task.ActiveTool.Frame.Matrix);

                double[] jvTo = null;
                if (canReach)
                {
                    mpos = mech.Transform.GlobalMatrix;
                    UF = mpos.Inverse();
                    mpos = UF.Multiply(toPosition);
                    jvTo = await mech.CalculateInverseKinematicsAsync(mpos, task.ActiveTool.Frame.Matrix, false);
                }

                // Without a direct solution a temporary target is added under undo so that all
                // configurations for the pose can be listed, and it is removed again under undo
                // afterwards.
                if (jvTo == null)
                {
                    RsTarget targetTest = null;
                    ArcHelperFunctions.WithUndo("Add TestTarget", () =>
                    {
                        targetTest = AddTestTarget(task, toPosition);
                    });

                    ConfigurationData[] alternatives = await mech.GetAllConfigurationsAsync(targetTest, task.ActiveTool, true);
                    if (alternatives != null && alternatives.Length > 0)
                    {
                        // Candidates are ranked against the current configuration and the selected
                        // move instruction's configuration, and the first entry of the resulting
                        // list is taken.
                        ConfigurationData refConfigData = GetConfigurationFromActiveMoveInstruction(mech);
                        PpConfigurationSelectionTools NewConfigDatas = new PpConfigurationSelectionTools(alternatives, mech.GetConfiguration(), refConfigData, "NoTarget", true);
                        NewConfigDatas.GetSolutionList();
                        jvTo = NewConfigDatas.ConfigurationDatas[0].ConfigurationData.GetJointValues();
                    }


                    Mechanism gantry = null;
                    if (jvTo == null && RobotMovedByGantry(mech, out gantry))
                    {
                        // Each translational gantry joint is shifted by the world offset between
                        // the current tool position and the target along the world axis it
                        // follows, within its limits.
                        Vector3 toVector = NewPos.Translation;
                        Vector3 startVector = Stn.ActiveTask.ActiveTool.Frame.GlobalMatrix.Translation;
                        Vector3 difference = toVector.Subtract(startVector);

                        JointType[] Joints = gantry.GetJointTypes();
                        double[] jvGantryStart = gantry.GetJointValues();
                        double[] jvGantryTo = gantry.GetJointValues();
                        double[] jLower, jUpper;
                        gantry.GetJointLimits(jvGantryTo, out jLower, out jUpper);

                        for (int i = 0; i < Joints.Length; i++)
                        {
                            if (Joints[i] == JointType.Translational)
                            {
                                Matrix4 temp = gantry.Transform.GlobalMatrix;
                                Matrix4 Axis = temp.Multiply(gantry.GetJointTransform(i));
                                Axis.Clean();
                                Vector3 jointDirectionInGlobalCoordinate = new Vector3(Axis.z);
                                jvGantryTo[i] = GetUpdatedJointValue(jointDirectionInGlobalCoordinate, jvGantryStart[i], jLower[i], jUpper[i], difference);
                            }
                        }
                        // The animation duration is the largest joint change divided by π, divided
                        // by 4 and multiplied by 1.2, e.g. a largest change of 0.5 gives about
                        // 0.048 s.
                        double maxDiffFirstMove = jvGantryStart.Zip(jvGantryTo, (i, t) => Math.Abs(t - i)).Max() / Math.PI / 4d * 1.2;
                        try
                        {
                            await ApiServices.Graphics.Animation.Animate((t) =>
                            {
                                double[] interpolate1 = DRAVEVIOInternal.ElementCommands.VR.RobotAnimator.InterpolateArray(jvGantryStart, jvGantryTo, t);
                                gantry.SetJointValuesAsync(interpolate1).Wait();
                            },
                                durationSec: maxDiffFirstMove, "VR robot move");
                        }
                        catch (Exception ex)
                        {
                            ApplicationLogger.LogException(ex);
                            result = false;
                        }

                        // With the gantry moved, the configurations for the same temporary target
                        // are searched again.
                        alternatives = await mech.GetAllConfigurationsAsync(targetTest, task.ActiveTool, true);
                        if (alternatives != null && alternatives.Length > 0)
                        {
                            ConfigurationData refConfigData = GetConfigurationFromActiveMoveInstruction(mech);
                            PpConfigurationSelectionTools NewConfigDatas = new PpConfigurationSelectionTools(alternatives, mech.GetConfiguration(), refConfigData, "NoTarget", true);
                            NewConfigDatas.GetSolutionList();
                            jvTo = NewConfigDatas.ConfigurationDatas[0].ConfigurationData.GetJointValues();
                        }
                    }

                    ArcHelperFunctions.WithUndo("Remove TestTarget", () =>
                    {
                        RemoveTestTarget(task, targetTest);
                    });
                }

                if (jvTo != null)
                {
                    // Same duration rule, e.g. a largest joint change of π/2 animates in 0.15 s;
                    // result is set to false if the animation throws.
                    double maxDiff = jvStart.Zip(jvTo, (i, t) => Math.Abs(t - i)).Max() / Math.PI / 4 * 1.2;
                    result = true;
                    try
                    {
                        await ApiServices.Graphics.Animation.Animate((t) =>
                        {
                            double[] interpolate = DRAVEVIOInternal.ElementCommands.VR.RobotAnimator.InterpolateArray(jvStart, jvTo, t);
                            mech.SetJointValuesAsync(interpolate).Wait();
                        },
                          durationSec: maxDiff, "VR robot move");
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogException(ex);
                        result = false;
                    }
                }
            }
            catch (Exception error)
            {
                Logger.AddMessage(new LogMessage("MoveActiveMechanismToPosition Error " + error.Message));

            }
            return result;
        }
        /// <summary>
        /// Falls back to the mechanism's current configuration unless the single selected object is
        /// a move instruction with a robtarget, whose configuration is then used.
        /// </summary>
        ConfigurationData GetConfigurationFromActiveMoveInstruction(Mechanism Mech)
        {
            ConfigurationData configData = Mech.GetConfiguration();
            ProjectObject projectObject = Selection.SelectedObjects.SingleSelectedObject as ProjectObject;
            if (projectObject != null && projectObject.TypeDisplayName == "RsMoveInstruction")
            {
                RsMoveInstruction rsMoveInstruction = (RsMoveInstruction)projectObject;
                if (rsMoveInstruction.HasToRobTarget())
                {
                    configData = rsMoveInstruction.GetToTarget().RobTarget.ConfigurationData;
                }
            }
            return configData;
        }
        /// <summary>
        /// When the axis lies along the world X, Y or Z axis (either sense, within 0.1 rad), the
        /// matching component of the translation is added and the result is clamped to the joint
        /// limits. Example: axis (1,0,0), value 0.5 and translation x 0.4 with limits from 0 to 0.8
        /// give 0.9, which is clamped to 0.8.
        /// </summary>
        double GetUpdatedJointValue(Vector3 AxisDirection, double PresentValue, double Min, double Max, Vector3 Translation)
        {
            double returnValue = PresentValue;
            if (AxisDirection.Angle(new Vector3(1, 0, 0)) < 0.1 | AxisDirection.Angle(new Vector3(-1, 0, 0)) < 0.1)
            {
                returnValue = PresentValue + Translation.x;
            }            
            else if (AxisDirection.Angle(new Vector3(0, 1, 0)) < 0.1 | AxisDirection.Angle(new Vector3(0, -1, 0)) < 0.1)
            {
                returnValue = PresentValue + Translation.y;
            }
            else if (AxisDirection.Angle(new Vector3(0, 0, 1)) < 0.1 | AxisDirection.Angle(new Vector3(0, 0, -1)) < 0.1)
            {
                returnValue = PresentValue + Translation.z;
            }
            if (returnValue > Max)
            {
                returnValue = Max;
            }
            else if (returnValue < Min)
            {
                returnValue = Min;
            }
            return returnValue;
        }

        bool RobotMovedByGantry(Mechanism mechanism, out Mechanism Gantry)
        {
            Gantry = GetGantryMechanism(mechanism);

            return Gantry != null;
        }
        /// <summary>
        /// Walks up the attachment chain and returns the first parent mechanism of type
        /// ClosedKinematicSystem, or null when the chain ends first.
        /// </summary>
        Mechanism GetGantryMechanism(Mechanism mechanism)
        {
            Attachment attach = mechanism.FindAttachmentRecursiveUpwards();
            if (attach == null)
            {
                return null;
            }
            Mechanism parentMech = attach.AttachmentParent.GetInternalParentOfType<Mechanism>();
            if (parentMech == null)
            {
                return null;
            }
            if (parentMech.MechanismType == MechanismType.ClosedKinematicSystem)
            {
                return parentMech;
            }
            return GetGantryMechanism(parentMech);
        }

        /// <summary>
        /// Adds a uniquely named robtarget to the task data and a target for it in wobj0 placed at
        /// the test pose; RemoveTestTarget deletes both.
        /// </summary>
        RsTarget AddTestTarget(RsTask Task, Matrix4 TestPosition)
        {
            RsRobTarget rr = new RsRobTarget();
            rr.Name = Task.GetValidRapidName("pVrTest", "_");
            Task.DataDeclarations.Add(rr);
            // A Target is also needed
            RsTarget Target = new RsTarget(Task.FindDataDeclarationFromModuleScope("wobj0") as RsWorkObject, rr);
            Target.Transform.GlobalMatrix = TestPosition;
            Task.Targets.Add(Target);
            return Target;
        }

        /// <summary>
        /// The target is removed before its robtarget declaration, the reverse of the order in
        /// which they were added.
        /// </summary>
        void RemoveTestTarget(RsTask Task, RsTarget targetTest)
        {
            RsRobTarget refData = targetTest.RobTarget;
            Task.Targets.Remove(targetTest);
            Task.DataDeclarations.Remove(refData);
        }
    }
}
