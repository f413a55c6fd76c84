/*
 * Runs a VR interaction mode for creating searches. The user points the right controller at a part
 * surface, previews a search with arrows and a tool indicator, drives the task robot to the search
 * position, adjusts the clearance or the tool angle, and then inserts a search instruction into
 * the active path. Activate builds the menu pane and resets state, and Deactivate disposes
 * graphics and the pane. Update runs every frame as a state machine driven by flags such as
 * _RobotAtSearchPosition, _BlockJogMode and _OrientAdjustStarted. The menu's Create Inst button
 * calls ExecuteOptionButton, which writes the instructions under one undo step name and requests a
 * reset for the next frame. Static flags toggled by command bar buttons are compared on each
 * Update with per-instance copies to detect changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DRAVEVIO.Robotics.RobotStudioArc.Common;
using RobotStudio;
using RobotStudio.API;
using RobotStudio.API.Internal;
using RobotStudio.Services.Graphics;
using RobotStudio.Services.Graphics.VR;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIOInternal.ElementCommands;
using DRAVEVIOInternal.ElementCommands.VR;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    /// <summary>
    /// Frame handler for the search creation mode; _BlockUpdate stops frames from being processed
    /// while an awaited robot move or an instruction creation is in progress.
    /// </summary>
    internal class CreateSearchMode : VrUpdateHandler
    {
        /// <summary>
        /// Task captured in Activate and used for moves, tool data and templates until Deactivate
        /// sets it to null.
        /// </summary>
        private RsTask _ActiveTask;

        /// <summary>
        /// Set while a search preview is locked on a face, while the robot is moving and after a
        /// tool-angle adjustment ends. Update marks controller input as handled while it is set,
        /// and it selects between the trigger branches once the robot is at the search position.
        /// </summary>
        private bool _BlockJogMode = false;
        /// <summary>
        /// Scroll selector shown on the right controller once the robot reaches the search
        /// position; it is disposed and nulled on reset and in Deactivate.
        /// </summary>
        private VrScrollSelector _selector;
        private Face _CurrentFace;
        private RsInstruction _SelectedInstruction;
        private RsMoveInstruction _CurrentMoveInstruction;
        private Mechanism _ActiveMechanism;
        private bool _BlockUpdate;
        /// <summary>
        /// Result of the first move to the search position; while true, no new face is picked and
        /// the selector and tool-angle branches run.
        /// </summary>
        private bool _RobotAtSearchPosition;
        /// <summary>
        /// Target TCP frame the robot is moved to; it starts as the picked tool pose and is
        /// recomputed when the clearance or the tool angle changes.
        /// </summary>
        private Matrix4 _ToolIndicatorPosition;
        private readonly List<TemporaryGraphic> _TempGraphicList = new List<TemporaryGraphic>();
        private TempSearchArrows _TempSearchGraphic = new TempSearchArrows();
        private IndicatorTool _TempIndicatorTool;
        /// <summary>
        /// Search start point: the indicator position moved along the reference frame's x axis by
        /// the search length divided by 1000.
        /// </summary>
        private Vector3 _ActiveSearchStart;
        /// <summary>
        /// Tool x axis captured together with the reference frame and reused whenever the target is
        /// recomputed from that frame.
        /// </summary>
        private Vector3 _ActiveTool_X;
        /// <summary>
        /// True between the trigger press that starts a manual tool-angle adjustment and its
        /// release; during that time joint changes are observed through
        /// Mechanism_JointValuesChanged.
        /// </summary>
        private bool _OrientAdjustStarted;
        /// <summary>
        /// Set by the joint-change handler; on trigger release it decides whether the robot is sent
        /// back with a new orientation.
        /// </summary>
        private bool _JointValuesChanged;

        /// <summary>
        /// Surface point and normal filled by Face.GetNormalToSurface; they are kept after the
        /// preview so a tool-angle change can rebuild the reference frame at the same point.
        /// </summary>
        private Vector3 _HitPoint;
        private Vector3 _HitPointNormal;
        /// <summary>
        /// Requests a move to _ToolIndicatorPosition that runs once the trigger is up and
        /// _LoopCounter has run down.
        /// </summary>
        private bool _MoveRobotToNewOrientation;
        /// <summary>
        /// Robot configuration and external axis values taken from the selected instruction and
        /// used as the reference for the moves in Update.
        /// </summary>
        private ConfigurationData _ReferenceConfig;
        private ExternalAxisValues _ExtAxSI;

        private VrPicker _picker = new VrPicker();
        private VrPickPreview _pickPreview = new VrPickPreview();
        private PpConfigurationSelectionTools _ConfigurationDatas = new PpConfigurationSelectionTools();
        /// <summary>
        /// Replaced in Activate; Update calls ClearAfterDelay on these each processed frame.
        /// </summary>
        private TempInformationObject _TempInfoObject = new TempInformationObject();
        private TempInformationObject _SelectedInstructionTextBox = new TempInformationObject(10000);
        private TempInformationObject _SelectedWorkObjectTextBox = new TempInformationObject(10000);

        /// <summary>
        /// Frame at the hit point whose x axis is the search direction; its translation and x axis
        /// feed the search arrows and the search start.
        /// </summary>
        Matrix4 _ActiveReferenceFrame = Matrix4.Identity;
        /// <summary>
        /// Search length as chosen in the menu; it is divided by 1000 when used as scene geometry,
        /// so the default 30 becomes 0.03.
        /// </summary>
        double _ActiveSearchLength = 30;
        /// <summary>
        /// UniqueIds of parts whose faces GetPickedFace ignores; filled in Activate and cleared in
        /// Deactivate.
        /// </summary>
        private List<string> _ExcluedPartList = new List<string>();

        private bool _ModeActive;
        private VrMenuPane _pane;

        /// <summary>
        /// Static flags are toggled by static command handlers; the non-static *Last fields hold
        /// the value seen by the previous Update, so each change is acted on once.
        /// </summary>
        private static bool _SelectInstModeActive;
        private static bool _LinMoveChecked;
        private bool _LinMoveCheckedLast;
        private static bool _TemplateIncludesLinear;
        /// <summary>
        /// Starts true so the first Update after Activate, which sets _SelectInstModeActive to
        /// false, sees a change and applies surface picking and its tip.
        /// </summary>
        private bool _SelectInstModeActiveLast = true;
        private static bool _SnapVertex;
        private bool _SnapVertexLast;
        private static bool _SetNormal;
        private static bool _AutoSpin;
        private static bool _InsertBefore;
        private bool _InsertBeforeLast;

        /// <summary>
        /// Enable states of the Reset and Create Inst menu buttons, indexed by the two constants
        /// below; the buttons read them through lambdas, so changing an entry takes effect without
        /// rebuilding the pane.
        /// </summary>
        private bool[] _ActionButtonEnabled = new bool[2];
        /// <summary>
        /// -1 means no action button is being executed.
        /// </summary>
        private int _selectedActionButton = -1;
        private int _ActionButton_CreateInst = 1;
        private int _ActionButton_Reset = 0;

        /// <summary>
        /// Candidate search templates found in AddRightAttachedPane; their ToString values are the
        /// display names used by the template selector and by
        /// GetSearchInstructionTemplateByDisplayName.
        /// </summary>
        private List<PpSearchInstructionTemplate> _SearchInstructionTemplates = new System.Collections.Generic.List<PpSearchInstructionTemplate>();
        private ProcessPacToolGeometryProperties _toolGeometryProperties = new ProcessPacToolGeometryProperties();
        /// <summary>
        /// Choices offered by the search distance selector; Activate fills it with 10 to 70 in
        /// steps of 5.
        /// </summary>
        private List<string> _SearchDistance = new List<string>();

        /// <summary>
        /// Requests a full reset at the next Update; set by Activate, by the reset button and after
        /// an action button runs.
        /// </summary>
        private bool _ResetSelection = false;
        /// <summary>
        /// Frames left before a pending orientation move may run; it is decremented in Update's
        /// finally block and clamped at zero.
        /// </summary>
        private int _LoopCounter = 0;
        private static ElementNameServices _elementNameServices;
        /// <summary>
        /// Value copied into _LoopCounter after a pending move runs: 5 after a manual tool-angle
        /// change, 0 after a clearance change.
        /// </summary>
        private int _UpdateDelay = 0;

        private string _Tip_InvalidTask = "Control can only be used for tasks with a TCP robot that has a Search instruction template defined";
        private string _Tip_SelectSearchPoint = "Select search hit position";
        private string _Tip_MoveToPosition = "Press trigger to move the robot to the selected position \r\nReset to Clear";
        private string _Tip_CreateInstruction = "Create instruction or \r\nAdjust tool angle \r\nReset to Clear";
        private string _Tip_AdjustingOrient = "Release trigger at new orientation and the robot moves back";
        private string _Tip_SelectInstruction = "Select instruction before or after the search";
        private string _Tip_NotReachable = "Position not reachable \r\nAdjust position";

        /// <summary>
        /// Sets the picker to face selection with the current static snap flag and records that
        /// flag, so the first Update does not apply it again.
        /// </summary>
        public CreateSearchMode()
        {
            SetSelectionModeToSurface(_SnapVertex);
            _SnapVertexLast = _SnapVertex;
            _ModeActive = false;
        }

        /// <summary>
        /// Prepares the mode only when a station, an active task and a right controller exist;
        /// otherwise it returns early and leaves _ModeActive unchanged, which is false after
        /// construction or Deactivate. The Search_1D process definition decides between the full
        /// menu and the missing-template pane.
        /// </summary>
        public override void Activate()
        {
            Station station = Station.ActiveStation;
            if (station == null)
                return;
            _ActiveTask = station?.ActiveTask;
            if (_ActiveTask == null)
                return;
            VrSession session = Session;
            if (session.RightController == null)
                return;

            _BlockJogMode = false;

            // Fixed distance choices as strings for the menu selector, 10 to 70 in steps of 5.
            _SearchDistance = new List<string> { "10", "15", "20", "25", "30", "35", "40", "45", "50", "55", "60", "65", "70"};

            _ResetSelection = false;
            if (_ActiveTask.ProcessDefinitions["Search_1D"] != null)
            {
                // Full setup runs only for robot mechanisms. The tool geometry is read first
                // because AddRightAttachedPane uses its GasCupSearchActive flag to choose the
                // default template.
                if (_ActiveTask.Mechanism != null && _ActiveTask.Mechanism.MechanismType == MechanismType.Robot)
                {
                    _toolGeometryProperties = _ActiveTask.ActiveTool.GetGeometryProperties();
                    _ActiveMechanism = DRAVEVIO.Robotics.RobotStudio.Stations.Station.ActiveStation?.ActiveTask?.Mechanism;
                    _TempSearchGraphic = new TempSearchArrows();
                    // Fills _SearchInstructionTemplates and builds the pane; it also disables both
                    // action buttons, and the lines further down re-enable Create Inst.
                    AddRightAttachedPane(session, _ActiveTask);

                    _TempInfoObject = new TempInformationObject(5000, 0.05);
                    _SelectedInstructionTextBox = new TempInformationObject(10000);
                    _SelectedWorkObjectTextBox = new TempInformationObject(10000);
                    _CurrentFace = null;
                    _CurrentMoveInstruction = null;
                    _picker = new VrPicker();
                    _pickPreview = new VrPickPreview();
                    // A fresh indicator tool is created for each activation and disposed in
                    // Deactivate.
                    _TempIndicatorTool = new IndicatorTool(station, "ArcTempIndicator", AppSettings.IndicatorSize, true);
                    _ExcluedPartList = Helper.GetExcludedPartList(station);

                    bool valid = false;
                    // When the returned instruction comes back with valid set to false, it is made
                    // the selected object inside an appended undo step.
                    _SelectedInstruction = Tools.VrTools.GetInitialInstruction(_ActiveTask, out valid);
                    if (_SelectedInstruction != null && !valid)
                    {
                        ArcHelperFunctions.WithUndoAppend("Set Selected Instruction", () => ArcHelperFunctions.SetAsSelectedObject(_SelectedInstruction));
                    }

                    // Default insert side: after an Approach move instruction and before any other
                    // move instruction. The *Last copy is synced so Update does not treat this as
                    // a change.
                    if (_SelectedInstruction != null && _SelectedInstruction.TypeDisplayName == "RsMoveInstruction")
                    {
                        _InsertBefore = ((RsMoveInstruction)_SelectedInstruction).GetInstructionType() != PpInstructionType.Approach;
                        _InsertBeforeLast = _InsertBefore;
                    }

                    // These assignments run after AddRightAttachedPane has cleared both flags; the
                    // reset requested below clears them again through ClearTempGraphics on the
                    // first Update.
                    _ActionButtonEnabled[_ActionButton_Reset] = false;
                    _ActionButtonEnabled[_ActionButton_CreateInst] = true;

                    _SelectInstModeActiveLast = true;
                    _SelectInstModeActive = false;
                    // With no usable templates, AddRightAttachedPane has shown the
                    // missing-template pane, so updates are blocked.
                    _BlockUpdate = _SearchInstructionTemplates.Count == 0;
                    _ModeActive = true;
                    // Makes the first Update clear graphics, show the surface tip and drop any
                    // selector.
                    _ResetSelection = true;
                }
            }
            else
            {
                // Definition missing: only a header and the invalid-task tip are shown.
                // _BlockUpdate stays true because Update returns before its finally block.
                NoSearchInstRightAttachedPane(session);
                _BlockUpdate = true;
                _ModeActive = true;
            }
        }

        /// <summary>
        /// Tears down inside one try block, so an exception at any step skips the remaining steps
        /// and is swallowed; _BlockUpdate is still cleared after the block.
        /// </summary>
        public override void Deactivate()
        {
            try
            {
                // Detaches the joint-change handler that is attached when a manual tool-angle
                // adjustment starts.
                _ActiveTask.Mechanism.JointValuesChanged -= new EventHandler(this.Mechanism_JointValuesChanged);
                if (_selector != null)
                {
                    _selector.Dispose();
                    _selector = null;
                }
                VrSession session = Session;
                session.UserInterface.HideTip();
                _ModeActive = false;

                _TempSearchGraphic?.Dispose();
                _TempSearchGraphic = null;
                _ActiveMechanism = null;
                _BlockJogMode = false;

                _TempInfoObject?.Dispose();
                _TempInfoObject = null;

                _SelectedInstructionTextBox?.Dispose();
                _SelectedInstructionTextBox = null;

                _SelectedWorkObjectTextBox?.Dispose();
                _SelectedWorkObjectTextBox = null;

                ClearTempGraphics(false);

                // delete indicatortool
                _TempIndicatorTool?.Dispose();
                _TempIndicatorTool = null;

                RemoveRightAttachedPaneItems();
                // The pane is removed from the session after its items and then set to null, so a
                // later PopulateRightAttachedPane builds a new one.
                session.UserInterface.Panes.Remove(_pane);
                _pane = null;

                _pickPreview?.Clear(session);
                _picker = null;
                _pickPreview = null;
                _ActiveTask = null;
                _CurrentFace = null;
                _CurrentMoveInstruction = null;
                _SelectedInstruction = null;
                // Clears the list in place; Activate replaces it with the list returned by
                // Helper.GetExcludedPartList.
                _ExcluedPartList.Clear();
            }
            catch { }

            // Cleared outside the try block so a failed teardown does not leave updates blocked
            // for the next activation.
            _BlockUpdate = false;
        }


        /// <summary>
        /// Called every frame. It handles menu changes first, then either instruction picking or
        /// the surface workflow, and checks the reset button in finally. The method is async void,
        /// so a frame that awaits a robot move keeps _BlockUpdate true until the move finishes.
        /// Later frames return at the early exit without reaching finally, so _LoopCounter is not
        /// decremented and reset presses are not read meanwhile.
        /// </summary>
        public async override void Update(VrUpdateArgs args)
        {
            // The avatar is updated even when the mode is blocked or inactive.
            SpectatorData.UpdateAvatar(args);

            // Marks the controller input as handled while the preview is locked, updates are
            // blocked or instruction selection is on.
            if (_BlockJogMode || _BlockUpdate || _SelectInstModeActive)
            {
                args.Handled = true;
            }
            if (_BlockUpdate == true || _ModeActive == false)
            {
                return;
            }
            try
            {
                // The user has clicked on the info button
                if (Tools.VrTools.InfoButtonClicked(args))
                {
                    // The info button toggles both boxes together, using the instruction box as
                    // the state of the pair.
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
                    // Without a click, shown boxes are cleared once their own delay expires.
                    _SelectedInstructionTextBox.ClearAfterDelay();
                    _SelectedWorkObjectTextBox.ClearAfterDelay();
                }
                _TempInfoObject.ClearAfterDelay();
                _TempIndicatorTool.ClearAfterDelay();

                //=======================================================
                //====   Check if any instructions has been changed   ===
                //=======================================================

                if (Tools.VrDataList.VrSearchInstTemplateSelector.Updated || _LinMoveChecked != _LinMoveCheckedLast)
                {
                    // The else-if chain handles one menu change per frame; other selectors keep
                    // their Updated flag and are handled on later frames. A template change or a
                    // linear-move toggle resyncs the speed and result selectors from the new
                    // template and rebuilds the pane.
                    Tools.VrDataList.VrSearchInstTemplateSelector.Updated = false;
                    string SelectedSearchInst = Tools.VrDataList.VrSearchInstTemplateSelector.GetSelectedtName();
                    UpdateMoveTypeSetting(SelectedSearchInst);
                    PopulateRightAttachedPane(Session);
                    _LinMoveCheckedLast = _LinMoveChecked;
                }
                else if (Tools.VrDataList.SpeedDataSelector.Updated)
                {
                    // Speed and result changes are written back as arguments of the template
                    // currently chosen, looked up by its display name.
                    Tools.VrDataList.SpeedDataSelector.Updated = false;
                    PpSearchInstructionTemplate selectedTemplate = GetSearchInstructionTemplateByDisplayName(Tools.VrDataList.VrSearchInstTemplateSelector.GetSelectedtName());
                    ArcHelperFunctions.UpdateActiveTemplateArgument(DRAVEVIO.Robotics.RobotStudio.Stations.Station.ActiveStation.ActiveTask, selectedTemplate, "Speed", Tools.VrDataList.SpeedDataSelector.GetSelectedtName());
                }
                else if (Tools.VrDataList.VrPoseDataSelector.Updated)
                {
                    Tools.VrDataList.VrPoseDataSelector.Updated = false;
                    PpSearchInstructionTemplate selectedTemplate = GetSearchInstructionTemplateByDisplayName(Tools.VrDataList.VrSearchInstTemplateSelector.GetSelectedtName());
                    ArcHelperFunctions.UpdateActiveTemplateArgument(DRAVEVIO.Robotics.RobotStudio.Stations.Station.ActiveStation.ActiveTask, selectedTemplate, "Result", Tools.VrDataList.VrPoseDataSelector.GetSelectedtName());
                }
                else if (Tools.VrDataList.VrSearchDistanceSelector.Updated)
                {
                    Tools.VrDataList.VrSearchDistanceSelector.Updated = false;
                    // A new length is applied to an arrow preview that is already shown;
                    // ShowSearchVectors receives it divided by 1000, so 45 becomes 0.045.
                    _ActiveSearchLength = Tools.VrDataList.VrSearchDistanceSelector.GetSelectedSearchDistance();

                    if (_TempSearchGraphic.IsShown())
                    {
                        _TempSearchGraphic.ShowSearchVectors(_ActiveReferenceFrame.Translation,
                                                            new Vector3(_ActiveReferenceFrame.x),
                                                            _ActiveSearchLength / 1000, _ActiveReferenceFrame,
                                      _InsertBeforeLast, _SelectedInstruction);
                    }
                }
                if (_InsertBefore != _InsertBeforeLast)
                {
                    // The insert side was changed from the command button, so the arrows are
                    // redrawn; ShowSearchVectors receives both the side and the selected
                    // instruction.
                    _InsertBeforeLast = _InsertBefore;
                    RsTask activeTask = Station.ActiveStation.ActiveTask;
                    if (_TempSearchGraphic.IsShown())
                    {
                        _TempSearchGraphic.ShowSearchVectors(_ActiveReferenceFrame.Translation, new Vector3(_ActiveReferenceFrame.x),
                                                     _ActiveSearchLength / 1000, _ActiveReferenceFrame,
                                      _InsertBeforeLast, _SelectedInstruction);
                    }
                }


                //=======================================================
                //===============   Reset to first  =====================
                //=======================================================

                if (_ResetSelection)
                {
                    // Returns to surface picking with the robot-at-position state, any pending
                    // tool-angle adjustment and the selector dropped; ClearTempGraphics(false)
                    // also disables both action buttons.
                    _ResetSelection = false;
                    ClearTempGraphics(false);
                    _CurrentFace = null;
                    _BlockJogMode = false;
                    _RobotAtSearchPosition = false;
                    _OrientAdjustStarted = false;
                    _JointValuesChanged = false;

                    if (_selector != null)
                    {
                        _selector.Dispose();
                        _selector = null;
                    }
                    Session.UserInterface.ShowTip(_Tip_SelectSearchPoint, _pane);
                    _SelectInstModeActive = false;
                }

                //=======================================================
                //=======================================================

                if (_SelectInstModeActive != _SelectInstModeActiveLast)
                {
                    // Switching between instruction and surface picking drops the current face and
                    // unlocks the preview; returning to surface mode applies the snap setting
                    // again.
                    _SelectInstModeActiveLast = _SelectInstModeActive;
                    _CurrentFace = null;
                    _BlockJogMode = false;

                    if (_SelectInstModeActive)
                    {
                        Session.UserInterface.ShowTip(_Tip_SelectInstruction, _pane);
                        SetSelectionModeToInstruction(Session);
                    }
                    else
                    {
                        Session.UserInterface.ShowTip(_Tip_SelectSearchPoint, _pane);
                        SetSelectionModeToSurface(_SnapVertex);
                        _SnapVertexLast = _SnapVertex;
                    }
                }
                else if (_SnapVertex != _SnapVertexLast)
                {
                    // Snap was toggled while staying in surface mode, so only the picker's snap
                    // mode changes.
                    SetSelectionModeToSurface(_SnapVertex);
                    _SnapVertexLast = _SnapVertex;
                }

                if (_SelectInstModeActive)
                {
                    // In instruction mode the pointer picks move instructions; pressing the
                    // trigger while one is under the pointer makes it the selected instruction as
                    // a new undo step.
                    RsMoveInstruction Instruction = ArcHelperFunctions.GetPickedMoveInstruction(Session, _picker, _pickPreview);
                    if (Instruction != _CurrentMoveInstruction)
                    {
                        _CurrentMoveInstruction = Instruction;
                    }
                    if (_CurrentMoveInstruction != null && args.IsPrimaryTriggerPressed)
                    {
                        _SelectedInstruction = _CurrentMoveInstruction;
                        // Add to undo stack
                        ArcHelperFunctions.WithUndo("Set Selected Instruction", 
                            () => ArcHelperFunctions.SetAsSelectedObject(_CurrentMoveInstruction));

                        // Arrows that are already shown are redrawn because their drawing depends
                        // on the selected instruction.
                        if (_TempSearchGraphic.IsShown())
                        {
                            _TempSearchGraphic.ShowSearchVectors(_ActiveReferenceFrame.Translation, new Vector3(_ActiveReferenceFrame.x),
                                                                _ActiveSearchLength / 1000, _ActiveReferenceFrame,
                                                                _InsertBeforeLast, _SelectedInstruction);
                        }
                    }
                    _CurrentFace = null;
                }
                else
                {
                    // Surface workflow: while the robot is not at the search position, the face
                    // under the pointer is previewed, and a trigger press moves the robot there.
                    Matrix4 ActiveTool = Matrix4.Identity;
                    Station station = Station.ActiveStation;
                    Vector3 currentPickPos = new Vector3();

                    Face currentFace = null;
                    // Once the robot is at the search position, picking stops and the pointer is
                    // free for the selector and the tool-angle adjustment.
                    if (_RobotAtSearchPosition == false)
                    {
                        currentFace = GetPickedFace(Session, out currentPickPos);
                    }

                    if (currentFace != null)
                    {
                        // A target is built only when a surface normal is found at the snapped
                        // pick point.
                        if (currentFace.GetNormalToSurface(currentPickPos, ref _HitPoint, ref _HitPointNormal))
                        {
                            Matrix4 TargetFrame = Matrix4.Identity;

                            // The preview starts from the tool's current global pose placed at the
                            // hit point.
                            Matrix4 ToolPosition = _ActiveTask.ActiveTool.Frame.GlobalMatrix;
                            ActiveTool = ToolPosition;
                            ActiveTool.Translation = _HitPoint;

                            PpSearchInstructionTemplate selectedTemplate =
                                        GetSearchInstructionTemplateByDisplayName(Tools.VrDataList.VrSearchInstTemplateSelector.GetSelectedtName());

                            // The template's gas-cup setting is copied into the tool geometry that
                            // is used to compute targets and later written to the tool.
                            _toolGeometryProperties.GasCupSearchActive = selectedTemplate.IsGasCupSearch;
                            // Reference frame at the hit point, built from the hit point, a point
                            // along the surface normal and a point along the tool's negative z
                            // axis; its x axis is later used as the search direction.
                            TargetFrame = Matrix4.FromTwoPointXZ(_HitPoint, _HitPoint.Add(_HitPointNormal),
                                               _HitPoint.Add(new Vector3(ToolPosition.z.Multiply(-1))));

                            // For Grove searches the target pose is derived from the reference
                            // frame, the tool geometry and the tool x axis, instead of keeping the
                            // current orientation at the hit point.
                            if (selectedTemplate.SearchType == PpSearchType.Grove)
                            {
                                ActiveTool = SearchHelper.GetGetInitialTargetFrame(TargetFrame,
                                            _toolGeometryProperties,
                                            new Vector3(ToolPosition.x));
                            }

                            // Create  search instruction

                            if (_SelectedInstruction != null)
                            {
                                // A target is previewed only when there is an instruction to
                                // insert against. These values are refreshed every frame the
                                // pointer stays on a valid face, so a trigger press uses the pose
                                // from that frame.
                                _BlockJogMode = true;
                                // Update variables that are not updated through the templateArguments
                                _ActiveTool_X = new Vector3(ToolPosition.x);
                                _ActiveReferenceFrame = TargetFrame;
                                _ToolIndicatorPosition = ActiveTool;
                                _ActiveSearchLength = Tools.VrDataList.VrSearchDistanceSelector.GetSelectedSearchDistance();
                                // The search length is rotated from the frame's x axis into world
                                // coordinates and added to the target; with 30 the start lies 0.03
                                // from the target along that axis.
                                Vector3 DistVector = _ActiveReferenceFrame.MultiplyVector(new Vector3(_ActiveSearchLength / 1000, 0, 0));
                                _ActiveSearchStart = _ToolIndicatorPosition.Translation.Add(DistVector);

                                _TempSearchGraphic.ShowSearchVectors(_ActiveReferenceFrame.Translation, new Vector3(_ActiveReferenceFrame.x),
                                                                     _ActiveSearchLength / 1000, _ActiveReferenceFrame,
                                                                     _InsertBeforeLast, _SelectedInstruction);

                                _TempIndicatorTool.Show(ActiveTool, ReachabilityState.Attained, "", false);
                                // Configuration and external axes for the move come from the
                                // selected instruction and the insert side.
                                _ReferenceConfig = MoveToHelper.GetReferenceConfiguration(_SelectedInstruction, false, _InsertBeforeLast, out _ExtAxSI);
                                Session.UserInterface.ShowTip(_Tip_MoveToPosition, _pane);
                            }
                        }
                        if (currentFace != _CurrentFace)
                        {
                            _CurrentFace = currentFace;
                        }
                    }
                    else
                    {
                        // No valid face found here
                        if (_RobotAtSearchPosition == false)
                            _TempIndicatorTool.Clear();
                        _TempInfoObject.Clear();
                        _pickPreview.Clear(Session);

                        _CurrentFace = null;
                        if (_RobotAtSearchPosition == false)
                        {
                            // Leaving a locked preview restores the surface-selection tip once.
                            if (_BlockJogMode)
                            {
                                Session.UserInterface.ShowTip(_Tip_SelectSearchPoint, _pane);
                            }
                            _BlockJogMode = false;

                            _TempSearchGraphic.Clear();
                        }
                    }

                    // Trigger press on a face: _BlockUpdate stays true across the await, so later
                    // frames skip processing until the move completes.
                    if (_CurrentFace != null && args.PrimaryTriggerDownEvent)
                    {
                        _BlockJogMode = true;
                        _BlockUpdate = true;
                        bool retValue = await DRAVEVIO.Robotics.ProcessPac.MoveToHelper.TryMoveTaskRobotToPosition(_ActiveTask, _ToolIndicatorPosition,
                                                                                            _ReferenceConfig, true, true, _ExtAxSI);
                        // A failed move leaves the state as not at the search position, but the
                        // Reset button is enabled either way.
                        _RobotAtSearchPosition = retValue;

                        if (_RobotAtSearchPosition)
                        {
                            _ActionButtonEnabled[_ActionButton_CreateInst] = true;
                            _TempIndicatorTool.Clear();
                            // At the search position the clearance scroll selector appears on the
                            // right controller and Create Inst is enabled.
                            Tools.VrTools.ShowSearchClearDistScrollSelector(Session.RightController, ref this._selector, _toolGeometryProperties);
                        }
                        _ActionButtonEnabled[_ActionButton_Reset] = true;

                        if (_ModeActive == false)
                        {
                            return; //this can happen if you switch to something while the robot is moving in to position.
                        }
                    }

                    // After the robot has reached the search position, at most one of the
                    // following runs per frame once _LoopCounter is zero: a pending move, a
                    // clearance change, unlocking, or the start or end of a manual tool-angle
                    // adjustment.
                    if (_LoopCounter <= 0 && _RobotAtSearchPosition && _selector != null)
                    {
                        // A pending move runs only after the trigger is released, so a tool-angle
                        // adjustment is finished before the robot is driven back.
                        if (_MoveRobotToNewOrientation && !args.IsPrimaryTriggerPressed)
                        {
                            _MoveRobotToNewOrientation = false;
                            _TempIndicatorTool?.Clear();
                            _BlockUpdate = true;
                            bool retValue = await DRAVEVIO.Robotics.ProcessPac.MoveToHelper.TryMoveTaskRobotToPosition(_ActiveTask, _ToolIndicatorPosition,
                                                                                 _ReferenceConfig, true, true, _ExtAxSI);
                            if (retValue == false)
                            {
                                // Unreachable target: the indicator is shown as not attained at
                                // that pose, with the tip asking for an adjustment.
                                _TempIndicatorTool?.Show(_ToolIndicatorPosition, ReachabilityState.NotAttained, "", true);
                                Session.UserInterface.ShowTip(_Tip_NotReachable, _pane);
                            }
                            // The next pending move waits _UpdateDelay frames.
                            _LoopCounter = _UpdateDelay;
                        }                           
                        else if (_selector.Update(args) == true &&
                            Tools.VrTools.UpdateSearchClearDist(_selector, _toolGeometryProperties) == true)
                        {
                            // The clearance changed through the selector: the target is recomputed
                            // from the stored reference frame and the updated tool geometry, and a
                            // move is queued with no extra delay.
                            _ToolIndicatorPosition = SearchHelper.GetGetInitialTargetFrame(
                                                    _ActiveReferenceFrame,
                                                    _toolGeometryProperties,
                                                    _ActiveTool_X);

                            _MoveRobotToNewOrientation = true;
                            _UpdateDelay = 0;
                        }
                        else if (_BlockJogMode && !args.IsPrimaryTriggerPressed)
                        {
                            // Trigger released while locked: unlocking lets the next trigger press
                            // start a tool-angle adjustment, and the create-or-adjust tip is
                            // shown.
                            if (_BlockJogMode)
                            {
                                Session.UserInterface.ShowTip(_Tip_CreateInstruction, _pane);
                            }

                            _BlockJogMode = false;
                            _JointValuesChanged = false;
                        }
                        // Adjust tool angle
                        else if (!_BlockJogMode && args.PrimaryTriggerDownEvent)
                        {
                            // Starts a manual tool-angle adjustment; the handler sets
                            // _JointValuesChanged on the first joint change.
                            _OrientAdjustStarted = true;
                            _ActiveTask.Mechanism.JointValuesChanged += new EventHandler(this.Mechanism_JointValuesChanged);
                        }
                        else if (_OrientAdjustStarted && !args.IsPrimaryTriggerPressed)
                        {
                            // Trigger released after adjusting: the handler is detached. If joints
                            // moved, the reference frame is rebuilt at the same hit point from the
                            // tool's new z axis, and a move back to the recomputed target is
                            // queued after 10 frames, with a 5-frame delay for later moves.
                            _OrientAdjustStarted = false;
                            _BlockJogMode = true;
                            _ActiveTask.Mechanism.JointValuesChanged -= new EventHandler(this.Mechanism_JointValuesChanged);
                            if (_JointValuesChanged)
                            {
                                _MoveRobotToNewOrientation = true;
                                _UpdateDelay = 5;
                                _LoopCounter = 10;
                                Matrix4 ToolPosition = _ActiveTask.ActiveTool.Frame.GlobalMatrix;

                                _ActiveReferenceFrame = Matrix4.FromTwoPointXZ(_HitPoint, _HitPoint.Add(_HitPointNormal),
                                                        _HitPoint.Add(new Vector3(ToolPosition.z.Multiply(-1))));

                                _ActiveTool_X = new Vector3(ToolPosition.x);

                                _ToolIndicatorPosition = SearchHelper.GetGetInitialTargetFrame(_ActiveReferenceFrame,
                                                                                            _toolGeometryProperties,
                                                                                            _ActiveTool_X);
                            }
                        }
                    }
                    // The hovered instruction is cleared, so instruction mode starts with no pick.
                    _CurrentMoveInstruction = null;
                }
            }
            catch { }
            finally
            {
                // Receives the primary back button event if left menu tab not active
                bool rightControllerPrimaryMenuButtonPressed = true;
                // Reset is accepted only when nothing was awaited in this frame; a frame that
                // awaited a move reaches this point with _BlockUpdate still true.
                if (!_BlockUpdate && Tools.VrTools.ResetButtonPressedEvent(args, rightControllerPrimaryMenuButtonPressed))
                {
                    _ResetSelection = true;
                }
                // Clearing here ends the block set during an awaited move; the counter steps down
                // once per completed frame and never goes below zero.
                _BlockUpdate = false;
                _LoopCounter--;
                if (_LoopCounter < 0)
                    _LoopCounter = 0;
            }
        }

        /// <summary>
        /// Raised by the mechanism while the user adjusts the tool angle; only the first change
        /// shows the tip and sets the flag.
        /// </summary>
        private void Mechanism_JointValuesChanged(object sender, EventArgs e)
        {
            if (_JointValuesChanged == false)
            {
                Session.UserInterface.ShowTip(_Tip_AdjustingOrient, _pane);
                _JointValuesChanged = true;
            }
        }
        /// <summary>
        /// Removes preview graphics; with false it also clears the indicator and info box and
        /// disables both action buttons. Any exception ends the clearing early and is swallowed.
        /// </summary>
        private void ClearTempGraphics(bool OnlySearchFrme)
        {
            try
            {
                if (!OnlySearchFrme)
                {
                    _TempIndicatorTool?.Clear();
                    _TempInfoObject?.Clear();
                    _ActionButtonEnabled[_ActionButton_Reset] = false;
                    _ActionButtonEnabled[_ActionButton_CreateInst] = false;
                }
                _TempSearchGraphic?.Clear();
                if (_TempGraphicList != null)
                {
                    // Temporary graphics are deleted before the list is emptied.
                    foreach (TemporaryGraphic item in this._TempGraphicList)
                    {
                        item.Delete();
                    }
                    this._TempGraphicList.Clear();
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs for both action buttons. Reset (index 0) only does the shared cleanup at the end,
        /// while Create Inst (index 1) first writes the search and its PDisp instructions under one
        /// undo step name. Every exit clears _BlockUpdate, and the shared cleanup requests a reset
        /// so the next Update returns to surface picking.
        /// </summary>
        private void ExecuteOptionButton(int buttonIndex)
        {
            this._BlockUpdate = true;
            _selectedActionButton = buttonIndex;

            if(_selectedActionButton == _ActionButton_CreateInst)
            {
                RsTask ActiveTask = Station.ActiveStation?.ActiveTask;
                if (ActiveTask == null)
                {
                    this._BlockUpdate = false;
                    return;
                }

                // A missing path, or one outside the task, is replaced by a new path; a null
                // result aborts creation.
                RsPathProcedure path = GetActiveRsPathProcedure(ActiveTask);
                if (path == null)
                {
                    this._BlockUpdate = false;
                    return;
                }

                // Insertion anchor: the selected instruction or the one before it, depending on
                // the insert side.
                RsInstruction instructionBefore = GetInstructionBefore(_SelectedInstruction, _InsertBeforeLast);
                if (instructionBefore == null)
                {
                    this._BlockUpdate = false;
                    return;
                }

                PpSearchInstructionTemplate searchTemplate 
                    = GetSearchInstructionTemplateByDisplayName(Tools.VrDataList.VrSearchInstTemplateSelector.GetSelectedtName());

                // WithUndo below opens a step with this name, and the later edits pass the same
                // name to WithUndoAppend.
                string undoStepName = SearchHelper.GetDefaultSearchName(instructionBefore);
                string prePdispValue = string.Empty;
                // The previous search instruction found from the anchor decides the PDisp
                // handling: when there is none, a PDispOff is inserted first; when there is one,
                // its result variable is carried into the new search.
                RsMoveInstruction lastSearchInst = SearchHelper.GetLastSearchInstruction(instructionBefore);
                // The tool geometry, including values changed through the selector and the gas-cup
                // flag, is written to the tool first.
                ArcHelperFunctions.WithUndo(undoStepName, () => _ActiveTask.ActiveTool.SetGeometryProperties(_toolGeometryProperties));
                prePdispValue = string.Empty;

                bool pDispOffInstructionAdded = false;
                if (lastSearchInst == null)
                {
                    pDispOffInstructionAdded = true;
                    RsActionInstruction pDispOffInstruction = SearchHelper.CreatePDispOffInstruction(_ActiveTask);
                    if (pDispOffInstruction != null)
                    {
                        ArcHelperFunctions.WithUndoAppend(undoStepName,
                            () => path.Instructions.Add(pDispOffInstruction, instructionBefore));

                        // The new search is then placed against the PDispOff instead of the
                        // original anchor.
                        instructionBefore = pDispOffInstruction;
                    }
                }
                else
                {
                    ArcHelperFunctions.WithUndoAppend(undoStepName,
                        () =>lastSearchInst.SetInstructionArgument("Switch", "NotOff", true, "")); // because the user may have forgotten to set Switch=NotOff

                    // The previous search's Result argument becomes prePdispValue; without it, the
                    // pose currently chosen in the menu is used.
                    RsInstructionArgument activePdispArg = lastSearchInst.InstructionArguments["Result"];
                    if (activePdispArg != null)
                    {
                        prePdispValue = activePdispArg.Value;
                    }
                    else
                    {
                        prePdispValue = Tools.VrDataList.VrPoseDataSelector.GetSelectedtName();
                    }
                }

                // The chosen distance is stored as the process template's default search length.
                double searchDist = Tools.VrDataList.VrSearchDistanceSelector.GetSelectedSearchDistance();
                RsProcessTemplate procTemplate = _ActiveTask.GetRsProcessTemplate(searchTemplate.DefinitionName, searchTemplate.TemplateName);

                if (procTemplate != null)
                {
                    ArcHelperFunctions.WithUndoAppend(undoStepName,
                        () => procTemplate.SetDefaultSearchLength(searchDist));
                }

                RsMoveInstruction searchInstr = null;
                // External axes are read from the present robot state, not from the selected
                // instruction.
                ExternalAxisValues extAx = DRAVEVIO.Robotics.ProcessPac.MoveToHelper.GetPresentExternalAxes(_ActiveTask);
                // searchInstr is assigned inside the lambda and is used below only after this
                // call.
                ArcHelperFunctions.WithUndoAppend(undoStepName,
                    () => searchInstr = ArcHelperFunctions.AddSearchInstruction(path, _ToolIndicatorPosition,
                                            _ActiveReferenceFrame, _ActiveSearchStart, extAx,
                                            _ActiveTask.ActiveWorkObject, _ActiveTask.ActiveTool.Name,
                                            searchTemplate, instructionBefore, false, undoStepName, prePdispValue, 
                                            _toolGeometryProperties, _elementNameServices));

                // Create PDispOn 
                RsActionInstruction pDispSetInstruction = SearchHelper.CreatePDispSetInstruction(_ActiveTask, Tools.VrDataList.VrPoseDataSelector.GetSelectedtName());
                // A PDispSet with the menu's pose follows the new search when a PDispOff was
                // added, or when DeleteNextPDispSetInstruction reports true for the new search.
                if (pDispSetInstruction != null && pDispOffInstructionAdded)
                {
                    ArcHelperFunctions.WithUndoAppend(undoStepName,
                        () => path.Instructions.Add(pDispSetInstruction, searchInstr));
                }
                else if (pDispSetInstruction != null && SearchHelper.DeleteNextPDispSetInstruction(searchInstr, undoStepName))
                {
                    ArcHelperFunctions.WithUndoAppend(undoStepName,
                        () => path.Instructions.Add(pDispSetInstruction, searchInstr));
                }
                ArcHelperFunctions.WithUndoAppend(undoStepName,
                    () => ArcHelperFunctions.SetAsSelectedObject(searchInstr));

                List<string> usedToolNames = new List<string>();
                ArcHelperFunctions.WithUndoAppend(undoStepName,
                    () => ArcHelperFunctions.SetPathActive(path, out usedToolNames));

                // Later searches are inserted relative to the one just created; after a new
                // PDispOff, the insert side switches to after.
                _SelectedInstruction = searchInstr;
                if (pDispOffInstructionAdded)
                    _InsertBefore = false;
            }

            // Shared cleanup for both buttons: shows the now-selected instruction and work object,
            // clears previews and requests a reset.
            _SelectedInstructionTextBox.ShowSelectedInstruction(true, true);
            _SelectedWorkObjectTextBox.ShowActiveWorkObject(true);
            _selectedActionButton = -1;
            _TempSearchGraphic.Clear();
            ClearTempGraphics(false);
            _ResetSelection = true;
            this._BlockUpdate = false;
        }

        /// <summary>
        /// Returns the anchor passed to path insertion. Example: with instructions A then B and B
        /// selected, insert-before gives A and the other side gives B; if B has no prior
        /// instruction, insert-before also gives B. A null selection gives null.
        /// </summary>
        private RsInstruction GetInstructionBefore(RsInstruction SelectedInstruction, bool InsertBefore)
        {
            if (SelectedInstruction == null)
            {
                return null;
            }

            RsInstruction InstructionBefore = SelectedInstruction;
            if (InsertBefore)
            {
                RsInstruction priorInstruction = SelectedInstruction.GetPriorInstruction();
                if (priorInstruction != null)
                {
                    InstructionBefore = priorInstruction;
                }

            }
            return InstructionBefore;
        }

        /// <summary>
        /// Returns the task's active path procedure, or creates one from the prefix "VrPath_"
        /// through GetValidRapidName. Creation and activation share one undo name, and the new path
        /// is bound to the mechanical unit of the active work object's user frame.
        /// </summary>
        private RsPathProcedure GetActiveRsPathProcedure(RsTask task)
        {
            RsPathProcedure path = task?.ActivePathProcedure;
            // If path is null or it does not belong to the active task, a new one is added
            if (path != null && !ApiExtensionMethods.IsDescendant(path, task, false))
            {
                path = null;
            }
            if (path == null)
            {
                string pathName = task.GetValidRapidName("VrPath_", "", 1);
                // Set the group name to whitch sync unit the path belongs
                string mechUnitname = task.ActiveWorkObject.UserFrameMechanicalUnit;
                ArcHelperFunctions.WithUndo("Create Path " + pathName, () =>
                {
                    path = ArcHelperFunctions.CreateProcessPath(task, pathName, false, mechUnitname);
                });
                if (path != null)
                {
                    List<string> usedToolNames = new List<string>();
                    // Set the Path active
                    ArcHelperFunctions.WithUndoAppend("Create Path " + pathName, () => ArcHelperFunctions.SetPathActive(path, out usedToolNames));
                }
            }
            return path;
        }

        /// <summary>
        /// Picks the nearest object under the right pointer. SnapPos is the snapped position, or
        /// the zero vector when no face or wire is hit. The face is returned only when the picked
        /// object is a Face and its owning part, if there is one, is not excluded; faces without a
        /// parent part are accepted.
        /// </summary>
        private Face GetPickedFace(VrSession session, out Vector3 SnapPos)
        {
            SnapPos = new Vector3();

            PickData pickRes = _picker.PickNearest(session);
            if (pickRes.pickedFaceOrWire != null)
            {
                _pickPreview.Update(session, pickRes);
                SnapPos = pickRes.snapPos;
            }

            Face hitSurface = pickRes.selectedObject as Face;
            if (hitSurface == null)
                return null;

            Part partBeneath = hitSurface.GetInternalParentOfType<Part>();

            if (partBeneath != null && _ExcluedPartList.Contains(partBeneath.UniqueId))
            {
                return null;
            }
            else
            {
                return hitSurface;
            }
        }

        /// <summary>
        /// Rebuilds the right pointer pose from its translation and ZYX Euler angles, then calls
        /// CleanRigid on the result.
        /// </summary>
        private Matrix4 GetPointerPosition(VrSession session)
        {
            Matrix4 ret;
            ret = new Matrix4(session.RightController.PointerTransform.Translation, 
                                session.RightController.PointerTransform.EulerZYX);
            ret.CleanRigid();
            return ret;
        }

        /// <summary>
        /// Syncs the speed and result selectors with the linear instruction template of the named
        /// search template; called on a template change and during pane setup.
        /// </summary>
        private void UpdateMoveTypeSetting(string SelectedAirInstTemplate)
        {
            PpSearchInstructionTemplate selectedTemplate = GetSearchInstructionTemplateByDisplayName(SelectedAirInstTemplate);
            RsProcessTemplate procTemplate = _ActiveTask.GetRsProcessTemplate(selectedTemplate.DefinitionName,
                                                                        selectedTemplate.TemplateName);
            // The linear motion template carries the Speed and Result arguments read below.
            RsInstructionTemplate MoveInstTemplate = _ActiveTask.GetRsInstructionTemplateAnyMotionType(procTemplate, MotionType.Linear);
 
            RsInstructionArgument arg = MoveInstTemplate.InstructionArguments["Speed"];
            if (arg != null)
            {
                Tools.VrDataList.SpeedDataSelector.SetListIndexByName(arg.Value);
            }
            RsInstructionArgument arg1 = MoveInstTemplate.InstructionArguments["Result"];
            if (arg1 != null)
            {
                if (Tools.VrDataList.VrPoseDataSelector.SetListIndexByName(arg1.Value) == false)
                {
                    // Since local variables set by the user are not included in list of available variables
                    // when the user reopen the part library (mystation.pax) the result value will not be present in the list
                    // then that value shall be set.
                    ArcHelperFunctions.UpdateActiveTemplateArgument(_ActiveTask, selectedTemplate, "Result", Tools.VrDataList.VrPoseDataSelector.GetSelectedtName());
                }
            }                
        }

        /// <summary>
        /// Awaits MoveToHelper.TryMoveTaskRobotToPosition with the robot's present external axes
        /// and returns its result.
        /// </summary>
        private async Task<bool> MoveActiveTaskMechanismToPosition(RsTask task, Matrix4 ToolPosition, ConfigurationData ReferenceConfig)
        {
            return await MoveToHelper.TryMoveTaskRobotToPosition(task, ToolPosition, ReferenceConfig, false, true, MoveToHelper.GetPresentExternalAxes(task));
        }

        /// <summary>
        /// Moves the active mechanism so the tool frame reaches NewPos, or only its orientation
        /// (OrientOnly) or only its position (PositionOnly); OrientOnly wins if both are set. It
        /// tries direct inverse kinematics, then the first ranked configuration of a temporary
        /// target, then, for a robot on a gantry, shifting the gantry's linear joints. Joint
        /// changes are animated and errors are logged.
        /// </summary>
        private async Task<bool> MoveActiveMechanismToPosition(Station Stn, Matrix4 NewPos, bool OrientOnly, bool PositionOnly)
        {
            bool retValue = false;
            try
            {
                RsTask task = Stn.ActiveTask;
                Mechanism mech = task.Mechanism;
                double[] jvStart = mech.GetJointValues();
                // Starts from the current tool pose, so OrientOnly and PositionOnly keep the other
                // part unchanged.
                Matrix4 toPosition = task.ActiveTool.Frame.GlobalMatrix;

                if (OrientOnly)
                    toPosition.EulerZYX = NewPos.EulerZYX;
                else if (PositionOnly)
                    toPosition.Translation = NewPos.Translation;
                else
                    toPosition = NewPos;

                Matrix4 robPos;
                // Target tool pose in the mechanism base frame: the inverse of the base's global
                // transform times the world pose.
                robPos = mech.Transform.GlobalMatrix.Inverse();
                robPos = robPos.Multiply(toPosition);

                bool CanReach = await mech.CanReachAsync(robPos, task.ActiveTool.Frame.Matrix); // Can be false on True result on singularity the result also depends on if IK enable is on or off
                double[] jvTo = null;

                if (CanReach)
                {
                    robPos = mech.Transform.GlobalMatrix.Inverse();
                    robPos = robPos.Multiply(toPosition);

                    jvTo = await mech.CalculateInverseKinematicsAsync(robPos, task.ActiveTool.Frame.Matrix, false);
                }

                // Not reachable by direct inverse kinematics: configurations are queried for a
                // temporary robtarget that is added under its own undo step and removed
                // afterwards.
                if (jvTo == null)// NotAttained
                {
                    RsTarget targetTest = null;
                    ArcHelperFunctions.WithUndo("Add TestTarget", () => targetTest = AddTestTarget(task, toPosition));

                    ConfigurationData[] TestConfig
                        = await mech.GetAllConfigurationsAsync(targetTest, task.ActiveTool, true); // For gas cup search with Delta P and Delta R is the rotation same for all configurations available
                    if (TestConfig != null && TestConfig.Length > 0)
                    {
                        // Solutions are ranked against the configuration of a selected move
                        // instruction, if any, and the first one is used.
                        ConfigurationData refConfig = GetConfigurationFromActiveMoveInstruction(mech);
                        PpConfigurationSelectionTools configurationDatas = new PpConfigurationSelectionTools(TestConfig, mech.GetConfiguration(), refConfig, "NoTarget", true);
                        configurationDatas.GetSolutionList();
                        jvTo = configurationDatas.ConfigurationDatas[0].ConfigurationData.GetJointValues();
                    }

                    // Check if robot is placed on a gantry mechanism
                    DRAVEVIO.Robotics.RobotStudio.Stations.Mechanism Gantry = null;
                    // Still no solution and the robot sits on a gantry: dV is the offset from the
                    // current tool tip to the requested position. Each linear gantry joint gets a
                    // new value from GetUpdatedJointValue, given the joint's z axis in world
                    // coordinates, its start value, its limits and dV.
                    if (jvTo == null && RobotMovedByGantry(mech, out Gantry))
                    {
                        Vector3 V_RobotBase = NewPos.Translation;
                        Vector3 V_ToolTip = Stn.ActiveTask.ActiveTool.Frame.GlobalMatrix.Translation;
                        Vector3 dV = V_RobotBase.Subtract(V_ToolTip);

                        JointType[] jointTypesGantry = Gantry.GetJointTypes();
                        double[] jvGantryStart = Gantry.GetJointValues();
                        double[] jvGantryTo = Gantry.GetJointValues();
                        Gantry.GetJointLimits(jvGantryTo, out double[] minLimits, out double[] maxLimits);
                        for (int i = 0; i < jointTypesGantry.Length; ++i)
                        {
                            if (jointTypesGantry[i] == JointType.Linear)
                            {
                                Matrix4 JtPos = Gantry.Transform.GlobalMatrix.Multiply(Gantry.GetJointTransform(i));
                                JtPos.Clean();
                                Vector3 vAxis = new Vector3(JtPos.z);
                                jvGantryTo[i] = MoveToHelper.GetUpdatedJointValue(vAxis, jvGantryStart[i], minLimits[i], maxLimits[i], dV);
                            }
                        }

                        // Animation length from the largest joint change: max delta / π / 4 × 1.2,
                        // so a largest change of π/2 gives 0.15.
                        double rtTemp = jvGantryStart.Zip(jvGantryTo, (i, t) => System.Math.Abs(t - i)).Max() / System.Math.PI / 4 * 1.2;
                        try
                        {
                            await ApiServices.Graphics.Animation.Animate(t => { Gantry.SetJointValuesAsync(RobotAnimator.InterpolateArray(jvGantryStart, jvGantryTo, t)).Wait(); }, rtTemp, "VR robot move");
                        }
                        catch (Exception ex)
                        {
                            DRAVEVIO.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
                            retValue = false;
                        }
                        return retValue;
                    }

                    ArcHelperFunctions.WithUndo("Remove TestTarget", () => RemoveTestTarget(task, targetTest));
                }

                if (jvTo != null) // Attained or At Singularity
                {
                    // Same duration rule; a largest change of π gives 0.3. After the animation the
                    // final joint values are set once more, and that call's result is returned.
                    double rt = jvStart.Zip(jvTo, (i, t) => System.Math.Abs(t - i)).Max() / System.Math.PI / 4 * 1.2;

                    retValue = true;
                    try
                    {
                        await ApiServices.Graphics.Animation.Animate(t => {mech.SetJointValuesAsync(RobotAnimator.InterpolateArray(jvStart, jvTo, t)).Wait(); }, rt, "VR robot move");
                        retValue = await mech.SetJointValuesAsync(jvTo, false);
                    }
                    catch (Exception ex)
                    {
                        DRAVEVIO.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
                        retValue = false;
                    }
                    return retValue;
                }

            }
            catch (Exception ex)
            {
                Logger.AddMessage(new LogMessage("MoveActiveMechanismToPosition Error " + ex.Message));
            }
            return retValue;
        }

        /// <summary>
        /// Reference configuration for ranking solutions: the mechanism's current configuration,
        /// replaced by the to-target's configuration when the single selected object is a move
        /// instruction with a robtarget.
        /// </summary>
        private ConfigurationData GetConfigurationFromActiveMoveInstruction(Mechanism Mech)
        {
            ConfigurationData retValue = Mech.GetConfiguration();

            if (Selection.SelectedObjects.SingleSelectedObject is DRAVEVIO.Robotics.RobotStudio.ProjectObject selected)
            {
                if (selected.TypeDisplayName == "RsMoveInstruction")
                {
                    RsMoveInstruction instr = (RsMoveInstruction)selected;
                    if (instr.HasToRobTarget())
                    {
                        retValue = instr.GetToTarget().RobTarget.ConfigurationData;
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// True when GetGantryMechanism finds a gantry, which is returned through Gantry.
        /// </summary>
        private Boolean RobotMovedByGantry(Mechanism mechanism, out Mechanism Gantry)
        {
            Gantry = GetGantryMechanism(mechanism);
            return Gantry != null;
        }

        /// <summary>
        /// Climbs the attachment chain. The mechanism owning the attachment parent is returned if
        /// its type is GanttryRobot; otherwise the search repeats from that mechanism. The result
        /// is null when a level has no attachment or no owning mechanism.
        /// </summary>
        private Mechanism GetGantryMechanism(Mechanism mechanism)
        {   // Find if robot is connected to a gantry mechanism
            Attachment attachment = mechanism.FindAttachmentRecursiveUpwards();
            if (attachment == null)
            {
                return null;
            }
            Mechanism ParentMech = attachment.AttachmentParent.GetInternalParentOfType<Mechanism>();
            if (ParentMech == null)
            {
                return null;
            }
            if (ParentMech.MechanismType == MechanismType.GanttryRobot)
            {
                return ParentMech;
            }
            return GetGantryMechanism(ParentMech);
        }

        /// <summary>
        /// Uses the same reach logic as MoveActiveMechanismToPosition, without the gantry step and
        /// with the current configuration as reference. The returned JointMoveArray holds the start
        /// and requested tool poses and is marked complete only after the animation has run;
        /// otherwise it comes back without SetMoveComplete.
        /// </summary>
        private async Task<JointMoveArray> MoveActiveMechanism(Matrix4 NewPos, bool OrientOnly, bool PositionOnly)
        {
            JointMoveArray retValue = new JointMoveArray();
            try
            {
                Station Stn = Station.ActiveStation;
                RsTask task = Stn.ActiveTask;
                Mechanism mech = task.Mechanism;
                double[] jvStart = mech.GetJointValues();
                Matrix4 toPosition = task.ActiveTool.Frame.GlobalMatrix;

                if (OrientOnly)
                    toPosition.EulerZYX = NewPos.EulerZYX;
                else if (PositionOnly)
                    toPosition.Translation = NewPos.Translation;
                else
                    toPosition = NewPos;

                Matrix4 robPos;
                robPos = mech.Transform.GlobalMatrix.Inverse();
                robPos = robPos.Multiply(toPosition);

                // Start and requested tool poses are recorded before any motion.
                retValue = new JointMoveArray(task.ActiveTool.Frame.GlobalMatrix, toPosition);

                bool CanReach = await mech.CanReachAsync(robPos, task.ActiveTool.Frame.Matrix); 
                // Can be false or True result on singularity the result also depends on if IK enable is on or off
                double[] jvTo = null;

                if (CanReach)
                {
                    robPos = mech.Transform.GlobalMatrix.Inverse();
                    robPos = robPos.Multiply(toPosition);

                    jvTo = await mech.CalculateInverseKinematicsAsync(robPos, task.ActiveTool.Frame.Matrix, false);
                }

                if (jvTo == null)// NotAttained
                {
                    RsTarget targetTest = null;
                    ArcHelperFunctions.WithUndo("Add TestTarget", () => targetTest = AddTestTarget(task, toPosition));

                    ConfigurationData[] TestConfig 
                        = await mech.GetAllConfigurationsAsync(targetTest, task.ActiveTool, true);
                    if (TestConfig != null && TestConfig.Length > 0) 
                    {
                        // OK for search with Delta P-Delta R
                        PpConfigurationSelectionTools configurationDatas = new PpConfigurationSelectionTools(TestConfig, mech.GetConfiguration(), mech.GetConfiguration(), "NoTarget", true);
                        configurationDatas.GetSolutionList();
                        jvTo = configurationDatas.ConfigurationDatas[0].ConfigurationData.GetJointValues();
                    }

                    ArcHelperFunctions.WithUndo("Remove TestTarget", () => RemoveTestTarget(task, targetTest));
                }

                if (jvTo != null) // Attained or At Singularity
                {
                    double rt = jvStart.Zip(jvTo, (i, t) => System.Math.Abs(t - i)).Max() / System.Math.PI / 4;

                    // The animation uses a fixed length of 0.5 here.
                    await ApiServices.Graphics.Animation.Animate(t => { mech.SetJointValuesAsync(RobotAnimator.InterpolateArray(jvStart, jvTo, t)).Wait(); }, 0.5, "VR robot move");
                    retValue.SetMoveComplete();
                }
            }
            catch (Exception ex)
            {
                Logger.AddMessage(new LogMessage("MoveActiveMechanism Error " + ex.Message));
            }
            return retValue;
        }

        /// <summary>
        /// Linear blend per element: (1 − t)·start + t·target. Example: start 0, target 4 and t
        /// 0.25 give 1. Arrays of different lengths throw ArgumentException.
        /// </summary>
        private static double[] InterpolateArray(double[] initialValues, double[] targetValues, double t)
        {
            if (initialValues.Length != targetValues.Length)
            {
                throw new ArgumentException("Non-matching array lengths.");
            }
            double[] interpolateValue = new double[initialValues.Length];
            for (int i = 0; i < interpolateValue.Length; ++i)
            {
                interpolateValue[i] = (1 - t) * initialValues[i] + (t * targetValues[i]);
            }
            return interpolateValue;
        }

        /// <summary>
        /// Declares a new robtarget named from the prefix "pVrTest", wraps it in a target on work
        /// object wobj0 and places it at TestPosition in world coordinates; RemoveTestTarget
        /// reverses both additions.
        /// </summary>
        private RsTarget AddTestTarget(RsTask Task, Matrix4 TestPosition)
        {
            RsRobTarget Rt = new RsRobTarget();
            Rt.Name = Task.GetValidRapidName("pVrTest", "_", 10);
            Task.DataDeclarations.Add(Rt);
            RsTarget targetTest = new RsTarget((RsWorkObject)Task.FindDataDeclarationFromModuleScope("wobj0", ""), Rt);
            targetTest.Transform.GlobalMatrix = TestPosition;
            Task.Targets.Add(targetTest);
            return targetTest;
        }

        /// <summary>
        /// Removes the target first, then its robtarget declaration.
        /// </summary>
        private void RemoveTestTarget(RsTask Task, RsTarget targetTest)
        {
            RsRobTarget robTarget = targetTest.RobTarget;
            Task.Targets.Remove(targetTest);
            Task.DataDeclarations.Remove(robTarget);
        }

        #region Menu
        /// <summary>
        /// Collects search templates, initialises the selectors and fills the pane. Process
        /// definitions whose name contains "Ext" are skipped, and only process templates with a
        /// linear template and no joint or circular one are used. Each is asked for two variants,
        /// with the flag true and false, and a variant is kept when its ViaPointArgName is not
        /// empty.
        /// </summary>
        private void AddRightAttachedPane(VrSession session, RsTask Task)
        {
            int DefaultTypeIndex = 0;
            bool TcpIsGasCupTool =_toolGeometryProperties.GasCupSearchActive;

            RsProcessDefinitionCollection ProcDefinitions = Task.ProcessDefinitions;
            int GasCupSearchType = -1;

            _SearchInstructionTemplates.Clear();
            foreach (var processDefinition in ProcDefinitions)
            {
                if (!processDefinition.Name.Contains("Ext")) //"Ext_Int_Search1D 
                {
                    foreach (var processTemplate in processDefinition.ProcessTemplates)
                    {
                        RsInstructionTemplate moveInstruction = processTemplate.GetTemplate(MotionType.Joint);
                        RsInstructionTemplate moveLInstruction = processTemplate.GetTemplate(MotionType.Linear);
                        RsInstructionTemplate moveCInstruction = processTemplate.GetTemplate(MotionType.Circular);
                        if (moveLInstruction != null && moveInstruction == null && moveCInstruction == null)
                        {
                            PpSearchInstructionTemplate retVal
                                = SearchHelper.GetSearchMoveInstruction(Task, moveLInstruction, true);

                            if (retVal != null && retVal.ViaPointArgName.Length > 0)
                            {
                                // Default choice: the first true-flag variant when the tool's
                                // GasCupSearchActive is false, or the first false-flag variant
                                // when it is true. Example: entries [A true, A false] give index 0
                                // for a normal tool and 1 for a gas-cup tool.
                                if (!TcpIsGasCupTool && GasCupSearchType == -1)
                                {
                                    GasCupSearchType = _SearchInstructionTemplates.Count;
                                }
                                _SearchInstructionTemplates.Add(retVal);
                            }

                            retVal = SearchHelper.GetSearchMoveInstruction(Task, moveLInstruction, false);

                            if (retVal != null && retVal.ViaPointArgName.Length > 0)
                            {
                                if (TcpIsGasCupTool && GasCupSearchType == -1)
                                {
                                    GasCupSearchType = _SearchInstructionTemplates.Count;
                                }
                                _SearchInstructionTemplates.Add(retVal);
                            }
                        }
                    }
                }
            }
            // No candidates: the missing-template pane is shown instead, and Activate then blocks
            // updates.
            if (_SearchInstructionTemplates.Count == 0)
            {
                NoSearchInstRightAttachedPane(session);
                return;
            }
            // No variant matched the tool type, so the first entry becomes the default.
            if (_SearchInstructionTemplates.Count > 0 && GasCupSearchType == -1)
            {
                DefaultTypeIndex = 0;
            }
            else{
                DefaultTypeIndex = GasCupSearchType;
            }
            List<string> searchInstTemplNames = new List<string>();
            foreach (var search in _SearchInstructionTemplates)
            {
                searchInstTemplNames.Add(search.ToString());
            }

            Tools.VrDataList.VrSearchInstTemplateSelector.Init(searchInstTemplNames, searchInstTemplNames[DefaultTypeIndex]);
            PpSearchInstructionTemplate selectedTemplate = 
                    GetSearchInstructionTemplateByDisplayName(Tools.VrDataList.VrSearchInstTemplateSelector.GetSelectedtName());
            RsProcessTemplate procTemplate = _ActiveTask.GetRsProcessTemplate(selectedTemplate.DefinitionName, selectedTemplate.TemplateName);
            if (procTemplate != null)
            {
                // The current search length comes from the template, with 30 passed as the
                // fallback.
                _ActiveSearchLength = procTemplate.GetDefaultSearchLength(30);
            }

            List<string> speedDataNames = ConvertToStringList(Task.GetAllDataNamesByDataType("speeddata", true, true));
            // The first speeddata name is the initial choice.
            Tools.VrDataList.SpeedDataSelector.Init(speedDataNames, speedDataNames[0]);

            List<string> poseDataNames = ConvertToStringList(Task.GetAllDataNamesByDataType("pose", true, true));
            // "peSearchResult" is dropped only when other pose names exist, so the list keeps at
            // least one entry for the default.
            if (poseDataNames.Count > 1 && poseDataNames.Contains("peSearchResult"))
                poseDataNames.Remove("peSearchResult");
            Tools.VrDataList.VrPoseDataSelector.Init(poseDataNames, poseDataNames[0]);
 
            string SelectedSearchInst = Tools.VrDataList.VrSearchInstTemplateSelector.GetSelectedtName();

            // The selectors are synced to the chosen template before the pane reads their display
            // names.
            UpdateMoveTypeSetting(SelectedSearchInst);

            PopulateRightAttachedPane(session);
        }

        /// <summary>
        /// Copies the array into a new list in the same order.
        /// </summary>
        private List<string> ConvertToStringList(string[] StringArray)
        {
            List<string> TheList = new List<string>();

            for (int i = 0; i < StringArray.Length; i++)
            {
                TheList.Add(StringArray[i]);
            }
            return TheList;
        }

        /// <summary>
        /// Fallback pane attached to the left controller and placed beside the selected tab pane,
        /// shifted along its x axis by the tab width plus 0.005; it shows only a header and the
        /// invalid-task tip.
        /// </summary>
        private void NoSearchInstRightAttachedPane(VrSession session)
        {
            _pane = new VrMenuPane(session.LeftController, 0.18, 0.35);
            VrTabMenuPane tabMenuPane = Session.UserInterface.TabPane.SelectedPane;  // the search pane
            _pane.Matrix = tabMenuPane.Matrix *  new Matrix4(new Vector3((tabMenuPane.Width + 0.005), 0, 0));
            session.UserInterface.Panes.Add((VrPane)_pane);

            _pane.Items.Add(new VrMenuHeader("Missing Search Inst"));
            Session.UserInterface.ShowTip(_Tip_InvalidTask, _pane);
        }

        /// <summary>
        /// Rebuilds the pane contents from the data-list selectors. Each menu selector writes the
        /// chosen index back by looking up its string in the display-name list captured at build
        /// time.
        /// </summary>
        private void PopulateRightAttachedPane(VrSession session)
        {
            if (_pane == null)
            {
                // The first build creates the pane through GetInterfaceMenuPane with the demo-mode
                // flag; later rebuilds reuse it after removing its items.
                _pane = Tools.VrTools.GetInterfaceMenuPane(session, SpectatorData.DemoModeActive, 0.18, 0.35);
            }
            else
            {
                Tools.VrTools.RemoveMenuPaneItems(_pane);
            }

            // Search type
            _pane.Items.Add(new VrMenuHeader("Search Type"));

            List<string> searchInstTemplNames = Tools.VrDataList.VrSearchInstTemplateSelector.DisplayNames;
            _pane.Items.Add(new VrMenuSelector(Tools.VrDataList.VrSearchInstTemplateSelector.GetSelectedtDisplayName(), searchInstTemplNames, delegate (string s)
            {
                Tools.VrDataList.VrSearchInstTemplateSelector.NamesListIndex = searchInstTemplNames.IndexOf(s);
            }));

            // Speed and Pos Result
            _pane.Items.Add(new VrMenuHeader("Speed  Result Var"));
            List<string> SpeedDataDisplayNames = Tools.VrDataList.SpeedDataSelector.DisplayNames;
             _pane.Items.Add(new VrMenuSelector(Tools.VrDataList.SpeedDataSelector.GetSelectedtDisplayName(),
                                                SpeedDataDisplayNames, s => Tools.VrDataList.SpeedDataSelector.NamesListIndex = SpeedDataDisplayNames.IndexOf(s)));
            // Pose data
            List<string> PoseDataDisplayNames = Tools.VrDataList.VrPoseDataSelector.DisplayNames;
            _pane.Items.Add(new VrMenuSelector(Tools.VrDataList.VrPoseDataSelector.GetSelectedtDisplayName(),
                                                PoseDataDisplayNames, s => Tools.VrDataList.VrPoseDataSelector.NamesListIndex = PoseDataDisplayNames.IndexOf(s)));
            //Search Distance
            _pane.Items.Add(new VrMenuHeader("Search Distance"));
            // The distance selector is initialised again on each rebuild with the current length
            // formatted without decimals, so 30.0 becomes "30".
            Tools.VrDataList.VrSearchDistanceSelector.Init(_SearchDistance, _ActiveSearchLength.ToString("0"));
            List<string> SearchDistDisplayNames = Tools.VrDataList.VrSearchDistanceSelector.DisplayNames;
            _pane.Items.Add(new VrMenuSelector(Tools.VrDataList.VrSearchDistanceSelector.GetSelectedtDisplayName(), SearchDistDisplayNames, s => Tools.VrDataList.VrSearchDistanceSelector.NamesListIndex = SearchDistDisplayNames.IndexOf(s)));

            // Buttons horiontal Line
            _pane.Items.Add(new VrMenuHeader("Select/ Create"));
            // Command buttons bound by ID to the commands registered in the static constructor:
            // instruction selection and insert-before.
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2SelectInstModeActiveSearch"));
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2InsertBeforeSearch"));
            _pane.Items.Add(new VrMenuNewLine());

            // The enable state is read through the lambda from _ActionButtonEnabled.
            _pane.Items.Add(new VrMenuButton("Reset",
                    () => { return _ActionButtonEnabled[_ActionButton_Reset]; }, () => ExecuteOptionButton(_ActionButton_Reset)));

            _pane.Items.Add(new VrMenuButton("Create Inst",
                    () => { return _ActionButtonEnabled[_ActionButton_CreateInst]; }, () => ExecuteOptionButton(_ActionButton_CreateInst)));

            // Both action buttons start disabled after each rebuild; the surface workflow enables
            // them.
            _ActionButtonEnabled[_ActionButton_Reset] = false;
            _ActionButtonEnabled[_ActionButton_CreateInst] = false;

            _selectedActionButton = -1;
        }

        private void RemoveRightAttachedPaneItems()
        {
            if (_pane != null)
            {
                // Items are removed from the end so the remaining indexes stay valid.
                for (int i = _pane.Items.Count - 1; i >= 0; i--)
                {
                    _pane.Items.Remove(_pane.Items[i]);
                }
            }
        }

        /// <summary>
        /// Linear lookup by ToString; the first match wins and an unknown name gives null.
        /// </summary>
        private PpSearchInstructionTemplate GetSearchInstructionTemplateByDisplayName(string DisplayName)
        {
            PpSearchInstructionTemplate RetValue = null;
            for (int i = 0; i < _SearchInstructionTemplates.Count; i++)
            {
                if (DisplayName == _SearchInstructionTemplates[i].ToString())
                {
                    RetValue = _SearchInstructionTemplates[i];
                    break;
                }
            }
            return RetValue;
        }

        /// <summary>
        /// Keeps the button enabled and shows the static selection-mode flag as its checked state.
        /// </summary>
        private static void SelectInstModeActiveArUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = _SelectInstModeActive;
        }

        /// <summary>
        /// Toggles instruction selection; Update sees the change on its next frame through
        /// _SelectInstModeActiveLast.
        /// </summary>
        private static void SelectInstModeActiveArExecute(object sender, ExecuteCommandEventArgs e) => _SelectInstModeActive = !_SelectInstModeActive;

        /// <summary>
        /// Enabled only when _TemplateIncludesLinear is set; the checked state mirrors
        /// _LinMoveChecked, and the joint variant shows the opposite.
        /// </summary>
        private static void AddLinearMoveUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = _TemplateIncludesLinear;
            e.Checked = _LinMoveChecked;
        }

        private static void AddJointMoveUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = !_LinMoveChecked;
        }
        /// <summary>
        /// Update picks up the toggle by comparing it with _LinMoveCheckedLast, then rebuilds the
        /// pane.
        /// </summary>
        private static void AddMoveExecute(object sender, ExecuteCommandEventArgs e) => _LinMoveChecked = !_LinMoveChecked;

        /// <summary>
        /// Runs once for the type. It creates the shared name service passed to
        /// AddSearchInstruction and registers the two command bar buttons that
        /// PopulateRightAttachedPane places in the pane by ID.
        /// </summary>
        static CreateSearchMode()
        {
            _elementNameServices = new ElementNameServices();

            CommandBarButton selectInstructionMode = new CommandBarButton("VrAWPP2SelectInstModeActiveSearch");
            selectInstructionMode.Caption = "Select Inst";
            selectInstructionMode.ExecuteCommand += new ExecuteCommandEventHandler(SelectInstModeActiveArExecute);
            selectInstructionMode.UpdateCommandUI += new UpdateCommandUIEventHandler(SelectInstModeActiveArUpdate);
            UIEnvironment.CommandBarControls.Add(selectInstructionMode);

            CommandBarButton InsertBeforeMode = new CommandBarButton("VrAWPP2InsertBeforeSearch");
            InsertBeforeMode.Caption = "Before";
            InsertBeforeMode.ExecuteCommand += new ExecuteCommandEventHandler(InsertBeforeExecute);
            InsertBeforeMode.UpdateCommandUI += new UpdateCommandUIEventHandler(InsertBeforeUpdate);
            UIEnvironment.CommandBarControls.Add(InsertBeforeMode);
        }

        /// <summary>
        /// The snap, normal and auto-spin commands are enabled only outside instruction selection;
        /// each execute handler flips its static flag.
        /// </summary>
        private static void SnapVertexUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = _SelectInstModeActive == false;
            e.Checked = _SnapVertex;
        }
        private static void SnapVertexExecute(object sender, ExecuteCommandEventArgs e) => _SnapVertex = !_SnapVertex;

        private static void SetNormalUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = _SelectInstModeActive == false;
            e.Checked = _SetNormal;
        }
        private static void SetNormalExecute(object sender, ExecuteCommandEventArgs e) => _SetNormal = !_SetNormal;

        private static void SetAutoSpinUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = _SelectInstModeActive == false;
            e.Checked = _AutoSpin;
        }

        private static void SetAutoSpinExecute(object sender, ExecuteCommandEventArgs e) => _AutoSpin = !_AutoSpin;

        /// <summary>
        /// Insert-side toggle; Update detects the change through _InsertBeforeLast and redraws the
        /// arrows.
        /// </summary>
        private static void InsertBeforeUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = _InsertBefore;
        }
        private static void InsertBeforeExecute(object sender, ExecuteCommandEventArgs e) => _InsertBefore = !_InsertBefore;

        /// <summary>
        /// Face picking with edge snapping when SnapModeOn is true; the filter accepts only visible
        /// faces.
        /// </summary>
        private void SetSelectionModeToSurface(bool SnapModeOn)
        {
            _picker.SelectionModes = SelectionModes.Face;
            if (SnapModeOn)
            {
                _picker.SnapMode = SnapMode.Edge;
            }
            else
            {
                _picker.SnapMode = SnapMode.None;
            }
            
            _picker.Filter = delegate (PickData pd)
            {
                return pd.selectedObject is Face surface && surface.Visible;
            };
        }

        /// <summary>
        /// Instruction picking; the filter accepts only visible move instructions.
        /// </summary>
        private void SetSelectionModeToInstruction(VrSession session)
        {
            _picker.SelectionModes = SelectionModes.Instruction;
            _picker.Filter = delegate (PickData pd)
            {
                return pd.selectedObject is RsMoveInstruction instruction && instruction.Visible;
            };
        }
        #endregion
    }
}
