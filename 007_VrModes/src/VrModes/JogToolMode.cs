/*
 * Provides a VR interaction mode for jogging either the task's robot or one of its active external
 * mechanisms. The jog tool is drawn at the right controller, and the mode also picks move
 * instructions so the robot can drive to them or write the current pose back into them. Each
 * frame, Update records trigger edges and handles hovering, highlighting and selecting move
 * instructions. It rebuilds the jog tool whenever the chosen mechanism or a static mode flag
 * changes, and turns a controller drag on a jog frame into an animated joint or Cartesian move.
 * Static command-bar toggles hold mode state shared by all instances, and _BlockUpdate keeps
 * frames that arrive during an awaited move from doing more work. Activate must run before Update,
 * because it creates the pane and sets _ModeActive.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes.Tools;
using static DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes.Tools.VrDataList;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIOInternal.ElementCommands.VR;
using QualeLia.AdditionalTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using RobotStudio.API.Internal;
using RobotStudio.Services.Graphics;
using RobotStudio.Services.Graphics.VR;
using RobotStudio.API;
using System.Threading;
using Action = System.Action;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    public class JogToolMode : VrUpdateHandler
    {
        #region Properties
        /// <summary>
        /// Indexed by the VrJogToolButton values (0 is Move Home, 1 is ModPos); each pane button's
        /// enabled callback reads its own slot.
        /// </summary>
        bool[] _ActionButtonEnabled = new bool[2];
        /// <summary>
        /// Holds the index of the pane action that is running, and -1 when none is running.
        /// </summary>
        int _selectedActionButton = 0;
        /// <summary>
        /// The move instruction under the pointer, whose target is shown highlighted; it is
        /// separate from _SelectedMoveInstruction, which changes only on a trigger press.
        /// </summary>
        private RsMoveInstruction _currentMoveInstruction;
        private RsMoveInstruction _SelectedMoveInstruction;
        /// <summary>
        /// Armed when an instruction is selected while tracking is on; Update performs the move
        /// only after the trigger is released.
        /// </summary>
        private bool _MoveToSelectedInstruction = false;
        /// <summary>
        /// The hovered target's frame size before SetHighlight enlarged it, kept so ResetHighlight
        /// can restore it.
        /// </summary>
        private double _OrgFrameSize;
        VrPicker _picker = new VrPicker();
        VrPickPreview _pickPreview = new VrPickPreview();
        // Indicator Arrow
        private VrScrollSelector _selector;
        /// <summary>
        /// A frame countdown for the ModPos indicator. It is redrawn when the count reaches zero
        /// and then reset to 20, so a redraw happens every 21st frame.
        /// </summary>
        private int _PositionArrowUpdateCount;
        /// <summary>
        /// True while an awaited move or pane action runs; in that state Update only clears the
        /// indicator and returns.
        /// </summary>
        bool _BlockUpdate = false;
        bool _ModeActive = false;
        /// <summary>
        /// Together with _PrimaryTriggerPressed, detects the trigger release: it is set on the
        /// pressed-to-released transition and consumed at the end of Update.
        /// </summary>
        bool _PrimaryTriggerUpDetected = false;
        bool _PrimaryTriggerPressed = false;
        // Jogging 
        Matrix4 _InitialTcpPosition;
        /// <summary>
        /// The inverse-kinematics solver for the task's robot, built with the track mechanism when
        /// there is one; it is null when the task mechanism is not a robot.
        /// </summary>
        CKT_KinSolver _ActiveKinSolver;
        Mechanism _ActiveMechanism;
        RsWorkObject _ActiveWorkObject;
        RsToolData _ActiveTool;
        // Drag Mode 
        CancellationTokenSource _Cts = new CancellationTokenSource();
        /// <summary>
        /// The reference frame whose axes the Cartesian jog tool translates and rotates along; it
        /// comes from GetUcs.
        /// </summary>
        Matrix4 _JogFrameMatrix = Matrix4.Identity;
        TempSegmentArrows _NewSegmentIndicator = new TempSegmentArrows();
        VrJogTool _JogTool = new VrJogTool();
        VrMenuPane _pane;
        VrMenuPane _ConfigPane;
        const double PaneWidth = 0.2;
        const double PaneHeight = 0.2;
        /// <summary>
        /// Set by the joint-change handler, and also after the configuration pane is first shown;
        /// on trigger release it causes the configuration list to be refreshed.
        /// </summary>
        bool _MechanismHasBeenMoved = false;
        // For Mode Change
        bool _JointJogModeActive = false;
        bool _SelectConfigModeActive = false;
        bool _FineTuneModeActive = false;
        /// <summary>
        /// Set to the initial-configuration index each time ShowRobotConfigurationPane loads
        /// configurations.
        /// </summary>
        int _selectedConfiguration = 1;
        bool[] _availableConfigurations = new bool[9];
        /// <summary>
        /// Replaced on every configuration query; Update resolves the configuration chosen in the
        /// selector through its ConfigurationDatas list.
        /// </summary>
        PpConfigurationSelectionTools _ConfigurationDatas = new PpConfigurationSelectionTools();
        // Header Selector
        Matrix4 _ViveControllerPosition = Matrix4.Identity;
        #endregion

        #region Public section
        /// <summary>
        /// Sets the picker to return only targets, and its filter accepts only move instructions
        /// that are visible.
        /// </summary>
        public JogToolMode()
        {
            _picker.SelectionModes = SelectionModes.Target;
            _picker.Filter = (PickData pd) =>
            {
                RsMoveInstruction mi = pd.selectedObject as RsMoveInstruction;
                return mi != null && mi.Visible;
            };
        }
        #endregion
        #region VrModeHelp
        /// <summary>
        /// The tip shown next to the main pane when the mode activates.
        /// </summary>
        readonly string _Tip_JogToolControl =
              "Mechanism JogTool \r\n" +
              "Press reset to move the JogTool";
        #endregion
        #region Main entering methods
        /// <summary>
        /// Static, so these flags survive deactivation and are shared with the static command
        /// handlers that toggle them.
        /// </summary>
        static bool _RobotTrackingOn = true;
        static bool _FineTuneMode = false;
        static bool _JointJogMode = false;
        static bool _SelectConfigMode = false;

        /// <summary>
        /// Registers the four toggle commands once per type. AddRightAttachedPane refers to them by
        /// the same ids, and each UpdateCommandUI handler shows its flag as the checked state.
        /// </summary>
        static JogToolMode()
        {
            CommandBarButton btnToggleRobot = new CommandBarButton("VrAWPP2RobotTrackingToggle");
            btnToggleRobot.Caption = "Follows";
            btnToggleRobot.ExecuteCommand += new ExecuteCommandEventHandler(ToggleRobot);
            btnToggleRobot.UpdateCommandUI += ToggleRobotUpdate;
            UIEnvironment.CommandBarControls.Add(btnToggleRobot);

            CommandBarButton btnFineTune = new CommandBarButton("VrAWPP2JogFineTune");
            btnFineTune.Caption = "Fine Tune";
            btnFineTune.ExecuteCommand += new ExecuteCommandEventHandler(ToggleFineTune);
            btnFineTune.UpdateCommandUI += ToggleFineTuneUpdate;
            UIEnvironment.CommandBarControls.Add(btnFineTune);

            CommandBarButton btnJointJog = new CommandBarButton("VrAWPP2JointJog");
            btnJointJog.Caption = "Joint Jog Mode";
            btnJointJog.ExecuteCommand += new ExecuteCommandEventHandler(ToggleJointJog);
            btnJointJog.UpdateCommandUI += JointJogUpdate;
            UIEnvironment.CommandBarControls.Add(btnJointJog);

            CommandBarButton btnSelectConfig = new CommandBarButton("VrAWPP2SelectConfig");
            btnSelectConfig.Caption = "Show Configurations";
            btnSelectConfig.ExecuteCommand += new ExecuteCommandEventHandler(SelectConfigExec);
            btnSelectConfig.UpdateCommandUI += SelectConfigUpdate;
            UIEnvironment.CommandBarControls.Add(btnSelectConfig);
        }

        /// <summary>
        /// Prepares a fresh session of the mode: it creates a new jog tool, builds the pane, clears
        /// trigger state, and preselects the task's initial move instruction.
        /// </summary>
        public override void Activate()
        {
            VrSession session = Session;
            _JogTool = new VrJogTool();
            _PrimaryTriggerUpDetected = false;
            _PrimaryTriggerPressed = false;
            AddRightAttachedPane(session);
            if (_selector != null)
            {
                _selector.Dispose();
                _selector = null;
            }

            bool synced;
            RsTask task = Station.ActiveStation.ActiveTask;
            _currentMoveInstruction = null;
            RsInstruction initialInstruction = VrTools.GetInitialInstruction(task, out synced);
            // Only an instruction whose type display name is exactly "RsMoveInstruction" becomes
            // the current move instruction; other instruction kinds leave it null.
            if (initialInstruction != null && initialInstruction.TypeDisplayName == "RsMoveInstruction")
            {
                _currentMoveInstruction = (RsMoveInstruction)initialInstruction;
            }
            // When VrTools reports the initial instruction as not synced, it is made the selected
            // object inside an appended undo step.
            if (_currentMoveInstruction != null && !synced)
            {
                ArcHelperFunctions.WithUndoAppend("Set Selected Instruction",
                    () =>
                    {
                        ArcHelperFunctions.SetAsSelectedObject(_currentMoveInstruction);
                    });
            }
            _MoveToSelectedInstruction = false;
            _NewSegmentIndicator = new TempSegmentArrows(); // Needed after deactivation
            _BlockUpdate = false;
            _ModeActive = true;
            VrFreeHandCoordinateSystem HandCoordSystem = VrFreehandMove.CoordinateSystem;

            if (_pane != null)
            {
                this.Session.UserInterface.ShowTip(_Tip_JogToolControl, _pane, false);
            }
        }

        /// <summary>
        /// Tears down the mode in a set order. It cancels a pending move first, then removes the
        /// panes, restores the highlight, and unsubscribes from joint changes so the handler cannot
        /// fire after deactivation. Any exception ends the teardown silently at the step where it
        /// occurred.
        /// </summary>
        public override void Deactivate()
        {
            try
            {
                // The token is only cancelled when an update is blocked, because only then can a
                // move-to-instruction await be pending on it.
                if (_BlockUpdate) { _Cts.Cancel(); };
                VrSession session = Session;
                session.UserInterface.HideTip();
                _ModeActive = false;
                session.UserInterface.Panes.Remove(_pane);
                _pane = null;
                RemoveConfigPane(session);
                _pickPreview.Clear(session);
                ResetHighlight(_currentMoveInstruction, _OrgFrameSize);
                _currentMoveInstruction = null;
                _SelectedMoveInstruction = null;
                _MoveToSelectedInstruction = false;
                _NewSegmentIndicator?.Clear();
                _NewSegmentIndicator?.Dispose();
                _NewSegmentIndicator = null;
                if (_selector != null)
                {
                    _selector.Dispose();
                    _selector = null;
                }
                // The jog tool object is kept and only cleared here; Activate replaces it with a
                // new instance.
                _JogTool.ClearAll();
                if (_ActiveMechanism != null)
                {
                    _ActiveMechanism.JointValuesChanged -= _ActiveMechanism_JointValuesChanged;
                }
                _ActiveMechanism = null;
                _ActiveTool = null;
                _ActiveKinSolver = null;
                _PrimaryTriggerUpDetected = false;
                _PrimaryTriggerPressed = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs every frame as async void, so a frame that awaits an animation returns to its
        /// caller early. Frames that arrive meanwhile see _BlockUpdate and skip the main logic
        /// until the pending frame finishes and clears the flag.
        /// </summary>
        async public override void Update(VrUpdateArgs args)
        {
            // The spectator avatar is updated before the busy check, so it keeps moving during
            // blocked frames.
            SpectatorData.UpdateAvatar(args);

            VrSession session = Session;
            // Turns the level signal into edge detection: a frame that is not pressed, after a
            // pressed frame, records one release for the end of Update to consume.
            if (args.IsPrimaryTriggerPressed)
            {
                _PrimaryTriggerPressed = true;
            }
            if (_PrimaryTriggerPressed && !args.IsPrimaryTriggerPressed)
            {
                _PrimaryTriggerPressed = false;
                _PrimaryTriggerUpDetected = true;
            }

            VrHandController RightController = session.RightController;
            // Check if we are busy.
            if (_BlockUpdate || !_ModeActive)
            {
                // While busy, the indicator is cleared and its counter reset, so no arrow stays
                // drawn during an animation.
                UpdateModPosIndicatorArrow(args, true);
                return;
            }
            try
            {
                // Find move instruction hovering over.
                RsMoveInstruction mx;
                // While the controller is touching and an instruction is already current, that
                // instruction is kept without re-picking, so the pick cannot jump to a neighbour
                // during contact.
                if ((_currentMoveInstruction != null) && VrTools.VrHandControllerTouched(args))
                {
                    mx = _currentMoveInstruction;
                }
                else
                {
                    mx = ArcHelperFunctions.GetPickedMoveInstruction(session, _picker, _pickPreview);
                }
                // Handle move instruction "highlighting".
                if (mx != _currentMoveInstruction)
                {
                    ResetHighlight(_currentMoveInstruction, _OrgFrameSize);
                    _currentMoveInstruction = mx;
                    if (_currentMoveInstruction != null)
                    {
                        SetHighlight(_currentMoveInstruction, out _OrgFrameSize);
                    }
                }
                // Handle move instruction "highlighting" and grabbing.
                if(_currentMoveInstruction != null && args.PrimaryTriggerDownEvent)
                {
                    ResetHighlight(_currentMoveInstruction, _OrgFrameSize);
                    ArcHelperFunctions.WithUndo("Set Selected Instruction",
                        () =>
                        {
                            ArcHelperFunctions.SetAsSelectedObject(_currentMoveInstruction);
                        }
                    );
                    if(_currentMoveInstruction.HasToRobTarget())
                    {
                        RsTarget target = _currentMoveInstruction.GetToTarget();
                        target.GetInternalParentOfType<Station>().UCS = target.ReferenceFrame;
                    }
                    _SelectedMoveInstruction = _currentMoveInstruction;
                    _ActionButtonEnabled[(uint)VrJogToolButton.ModPos] = true;
                    _MoveToSelectedInstruction = _RobotTrackingOn;
                    UpdateModPosIndicatorArrow(args, false);
                }
                else if( _currentMoveInstruction == null)
                {
                    _pickPreview.Clear(Session);
                }
                // Runs every frame while not busy; while the trigger is held it clears the
                // indicator and restarts the countdown, otherwise it counts down to the next
                // redraw.
                UpdateModPosIndicatorArrow(args, false);

                // The armed move starts only after the trigger is released, and it uses a new
                // cancellation source so Deactivate can stop it.
                if (_MoveToSelectedInstruction && !args.IsPrimaryTriggerPressed)
                {
                    _MoveToSelectedInstruction = false;
                    _BlockUpdate = true;
                    _Cts = new CancellationTokenSource();
                    SegmentMoveResult result = await MoveToHelper.MoveToInstruction(_SelectedMoveInstruction, _Cts.Token,
                                    5, true, false, 0, true);
                }
                // Configuration Select
                if (ConfigurationSelector.Updated)
                {
                    ConfigurationSelector.Updated = false;
                    if (_ConfigurationDatas.ConfigurationDatas.Count > 0)
                    {
                        ConfigurationData conf = _ConfigurationDatas.GetConfigurationDataByConfigurationDataString(ConfigurationSelector.GetSelectedtName());
                        double[] jv = conf.GetJointValues();
                        if (jv != null)
                        {
                            _BlockUpdate = true;
                            await AnimateRobotJointMove(_ActiveMechanism, jv, _JogTool);
                            _JogTool.SetAxesValues(_ActiveMechanism);
                            Logger.AddMessage("New Config: " + ConfigurationSelector.GetSelectedtName(), LogMessageSeverity.Information);
                        }
                    }
                }
                // A rebuild happens when VrTools reports an external tool-location change, when
                // the mechanism selector changed, before the first build, or when any static mode
                // flag differs from its instance copy.
                bool bMechanicTypeChanged = VrTools.UpdateExternalToolLocationEvent(args);
                if (bMechanicTypeChanged || MechanismSelector.Updated ||
                    _ActiveMechanism == null || _JointJogModeActive != _JointJogMode ||
                        _SelectConfigModeActive != _SelectConfigMode || _FineTuneModeActive != _FineTuneMode)
                {
                    // The non-short-circuit | evaluates both operands; the anchor is re-captured
                    // only on the first build or on a reported change.
                    if (_ViveControllerPosition.Equals(Matrix4.Identity) | bMechanicTypeChanged)
                    {
                        _ViveControllerPosition = RightController.PointerTransform;
                    }
                    // The old tool and configuration pane are cleared and the flags synced before
                    // rebuilding, so the next frame does not trigger another rebuild.
                    _JogTool.ClearAll();
                    RemoveConfigPane(session);
                    MechanismSelector.Updated = false;
                    _JointJogModeActive = _JointJogMode;
                    _SelectConfigModeActive = _SelectConfigMode;
                    _FineTuneModeActive = _FineTuneMode;
                    RsTask task = Station.ActiveStation.ActiveTask;
                    _MechanismHasBeenMoved = false;

                    // Unsubscribes from the previous mechanism before replacing it, so the handler
                    // is never attached twice or left on an old mechanism.
                    if (_ActiveMechanism != null)
                    {
                        _ActiveMechanism.JointValuesChanged -= _ActiveMechanism_JointValuesChanged;
                    }
                    // Matches by name prefix; the task mechanism is checked first, and a null
                    // result makes Update return without building a tool.
                    _ActiveMechanism = GetMechanismByName(task, MechanismSelector.GetSelectedtName());
                    if (_ActiveMechanism != null)
                    {
                        // The tool, work object and solver depend on the task's own mechanism, not
                        // on the selection. This lets an external-axis drag keep the robot's tool
                        // on its recorded pose through the robot's kinematics.
                        if (task.Mechanism.MechanismType == MechanismType.Robot)
                        {
                            _ActiveWorkObject = task.ActiveWorkObject;
                            // A robot-held active tool is used directly; otherwise tool0 is looked
                            // up in module scope and cast, which gives null if the declaration is
                            // not tool data.
                            if (task.ActiveTool.RobotHold)
                            {
                                _ActiveTool = task.ActiveTool;
                            }
                            else
                            {
                                RsDataDeclaration tooldec = task.FindDataDeclarationFromModuleScope("tool0", string.Empty);
                                _ActiveTool = tooldec as RsToolData;
                            }
                            Matrix4 Offset = new Matrix4();
                            // GetTrackAndOffset returns a track mechanism when the robot rides on
                            // one; the solver then includes the track joints in its inverse
                            // kinematics.
                            Mechanism TrackMechanism = task.Mechanism.GetTrackAndOffset(ref Offset);
                            if (TrackMechanism != null)
                            {
                                _ActiveKinSolver = new CKT_KinSolver(task.Mechanism, TrackMechanism);
                            }
                            else
                            {
                                _ActiveKinSolver = new CKT_KinSolver(task.Mechanism);
                            }
                        }
                        else
                        {
                            _ActiveKinSolver = null;
                        }
                        // The robot jog UI is built only when the selected mechanism is the task's
                        // own robot; any other selection takes the external-mechanism branch.
                        if (_ActiveMechanism.MechanismType == MechanismType.Robot && task.Mechanism.Equals(_ActiveMechanism))
                        {
                            // Joint jog and configuration selection both use the per-joint robot
                            // jog; fine tune sets TranslateLength to 3 before the tool is built,
                            // and the mode then follows joint changes through the event.
                            if (_JointJogMode || _SelectConfigModeActive)
                            {
                                _BlockUpdate = true;
                                if (_FineTuneModeActive)
                                {
                                    _JogTool.TranslateLength = 3;
                                }
                                _JogTool.AddRobotJointJog(_ActiveMechanism, _ViveControllerPosition);
                                _JogTool.SetAxesValues(_ActiveMechanism);
                                _ActiveMechanism.JointValuesChanged += _ActiveMechanism_JointValuesChanged;
                                if (_SelectConfigModeActive)
                                {
                                    // The configuration pane is placed where the jog tool reports
                                    // its pane location, and the moved flag is set so the first
                                    // trigger release refreshes the list.
                                    await ShowRobotConfigurationPane(_ActiveMechanism, session, _JogTool.PaneLocation(PaneWidth, PaneHeight));
                                    _MechanismHasBeenMoved = true;
                                }
                            }
                            else
                            {
                                // For Cartesian jogging, the jog frame is built from the pointer
                                // pose, or from the selected robtarget's global pose when there is
                                // one; GetUcs uses that matrix only in the Object coordinate
                                // system.
                                Matrix4 PointerFrame = Session.RightController.PointerTransform;
                                // Check if near selected target
                                if (_SelectedMoveInstruction != null && _SelectedMoveInstruction.HasToRobTarget())
                                {
                                    RsTarget to_Target = _SelectedMoveInstruction.GetToTarget();
                                    PointerFrame = to_Target.Transform.GlobalMatrix;
                                }
                                _JogFrameMatrix = GetUcs(PointerFrame);
                                _JogTool.AddRobotCartesianJog(_ViveControllerPosition, _JogFrameMatrix);
                            }
                        }
                        else
                        {
                            JointType[] JointTypes = _ActiveMechanism.GetJointTypes();
                            double[] jointValuesPresent = _ActiveMechanism.GetJointValues();
                            var activeJoints = _ActiveMechanism.GetActiveJoints();
                            _ActiveMechanism.GetJointLimits(jointValuesPresent, out double[] MechanismJointMin, out double[] MechanismJointMax);
                            RsMechanicalUnit actMechUnit = GetMechanicalUnitByMechanismName(task, MechanismSelector.GetSelectedtName());
                            var actJoints = actMechUnit.GetActiveJoints();
                            // A rail track whose first joint is revolute gets a single axis; its
                            // index is the unit's first active joint value minus one.
                            if (JointTypes[0] == JointType.Revolute && actMechUnit.MechanicalUnitType == MechanicalUnitType.RailTrack)
                            {
                                int prisIndex = actJoints[0] - 1;

                                // In joint jog mode the rail gets a joint slider bounded by that
                                // joint's limits; otherwise it gets a rotational jog about the
                                // base frame's z axis.
                                if (_JointJogMode)
                                {
                                    if (_FineTuneModeActive)
                                    {
                                        _JogTool.TranslateLength = 3;
                                    }
                                    _JogTool.AddJointAxisJog(_ViveControllerPosition, prisIndex, 1,
                                             false,
                                            actMechUnit.Name + "Joint Jog",
                                            MechanismJointMin[prisIndex], MechanismJointMax[prisIndex],
                                            JointType.Revolute);
                                }
                                else
                                {
                                    Transform baseFrame = actMechUnit.BaseFrame;
                                    Vector3 axisDir = new Vector3(baseFrame.GlobalMatrix.z);
                                    _JogTool.AddRotationalAxisJog(_ViveControllerPosition,
                                        axisDir, prisIndex, false,
                                        0, actMechUnit.Name + "Joint Jog");
                                }
                            }
                            else
                            {
                                // Each joint gets one jog element: a joint slider in joint jog
                                // mode, a ring for a revolute joint, and a linear arrow along the
                                // joint frame's z axis for other types.
                                for (int i = 0; i < JointTypes.Length; i++)
                                {
                                    if (_JointJogMode)
                                    {
                                        if (_FineTuneModeActive)
                                        {
                                            _JogTool.TranslateLength = 3;
                                        }
                                        _JogTool.AddJointAxisJog(_ViveControllerPosition, i, JointTypes.Length,
                                                false,
                                                actMechUnit.Name + "Joint Jog Axis " + (i + 1).ToString(),
                                                MechanismJointMin[i], MechanismJointMax[i],
                                                JointTypes[i]);
                                    }
                                    else if (JointTypes[i] == JointType.Revolute)
                                    {
                                        Matrix4 transformation = _ActiveMechanism.Transform.GlobalMatrix;
                                        Matrix4 mat = transformation.Multiply(_ActiveMechanism.GetJointTransform(i));
                                        mat.Clean();
                                        Vector3 axisDir = new Vector3(mat.z);
                                        // The radius moves 0.03 further from zero for each axis,
                                        // so the rings nest. For example, with a ReorientRadius of
                                        // 0.1 and a ReorientLength of 0.05 the base is -0.15,
                                        // which gives -0.15, -0.18 and -0.21 for axes 0, 1 and 2.
                                        double radius = (-_JogTool.ReorientRadius - _JogTool.ReorientLength > 0) ?
                                            -_JogTool.ReorientRadius - _JogTool.ReorientLength + (i * 0.03) : -_JogTool.ReorientRadius - _JogTool.ReorientLength - (i * 0.03);
                                        _JogTool.AddRotationalAxisJog(_ViveControllerPosition,
                                            axisDir, i, false, radius,
                                            actMechUnit.Name + "Joint Jog Axis " + (i + 1).ToString());
                                    }
                                    else
                                    {
                                        switch (actMechUnit.MechanicalUnitType)
                                        {
                                            default:
                                                Matrix4 transformation = _ActiveMechanism.Transform.GlobalMatrix;
                                                Matrix4 mat = transformation.Multiply(_ActiveMechanism.GetJointTransform(i));
                                                mat.Clean();
                                                Vector3 axisDir = new Vector3(mat.z);
                                                _JogTool.AddLinearAxisJog(_ViveControllerPosition, 
                                                    axisDir, i, false,
                                                    actMechUnit.Name + "Joint Jog Axis " + (i + 1).ToString());
                                                break;
                                        }
                                    }
                                }
                            }
                            // In joint jog mode, each joint change updates the displayed axis
                            // values through the event handler.
                            if (_JointJogMode)
                            {
                                _JogTool.SetAxesValues(_ActiveMechanism);
                                _ActiveMechanism.JointValuesChanged += _ActiveMechanism_JointValuesChanged;
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                // Check RightController pickData
                else if (_JogTool.Initialized)
                {
                    if ( !_JogTool.InMechanismMoveMode)
                    {
                        int JogIndex;
                        Vector3 SelectedPos;
                        bool IsAxisIndicator;
                        // Returns the frame nearest the pointer, or a negative value if none; it
                        // also reports the hit point and whether the axis indicator, rather than
                        // the axis body, was hit.
                        JogIndex = _JogTool.GetActiveJogToolFrameIndex(session.RightController.PointerTransform.Translation, out SelectedPos, _JointJogMode || _SelectConfigModeActive, out IsAxisIndicator);

                        if (JogIndex >= 0)
                        {
                            VrJogToolFrame JogFrame = _JogTool.GetToolFrame(JogIndex);
                            if (JogFrame.JointJog && IsAxisIndicator)
                            {
                                // The joint value is in radians and is shown as whole degrees; for
                                // example, 1.5708 becomes "(90) " followed by the frame
                                // description.
                                double JointValue = JogFrame.JointValue * 180 / System.Math.PI;
                                _JogTool.AddTextBox(SelectedPos, "(" + JointValue.ToString("0") + ") " + JogFrame.Description);
                            }
                            else if (JogFrame.JointJog)
                            {
                                double JointPosition = JogFrame.GetJointJogJointValue(session.RightController.PointerTransform.Translation, true);
                                _JogTool.AddTextBox(SelectedPos, "(" + JointPosition.ToString("0") + ") " + JogFrame.Description);
                            }
                            else
                            {
                                _JogTool.AddTextBox(SelectedPos, JogFrame.Description);
                            }
                            if (!_SelectConfigModeActive)
                            {
                                RightController.HapticFeedback(1);
                            }
                            // Configuration-select mode shows labels but never grabs a frame; a
                            // press activates the frame at the pointer and records the starting
                            // TCP pose.
                            if (args.IsPrimaryTriggerPressed && !_SelectConfigModeActive)
                            {
                                _JogTool.SetActivateToolFrame(JogIndex, session.RightController.PointerTransform.Translation);
                                RsTask task = Station.ActiveStation.ActiveTask;
                                _JogTool.ActiveJogToolFrame.AxisIndicatorPositionSelected = IsAxisIndicator;
                                if (_JogTool.ActiveJogToolFrame.IsRobot)
                                {
                                    _InitialTcpPosition = _ActiveTool.Frame.GlobalMatrix;
                                }
                                else
                                {
                                    // For external axes, the TCP is stored relative to the work
                                    // object, so AnimateExternalAxisMove can rebuild its global
                                    // pose as the work object moves.
                                    _InitialTcpPosition = _ActiveWorkObject.ObjectFrame.GlobalMatrix.Inverse().Multiply(_ActiveTool.Frame.GlobalMatrix);
                                }
                            }
                        }
                        else
                        {
                            _JogTool.RemoveTextBox();
                        }
                    }
                    // DragToolMode
                    if (_JogTool.InMechanismMoveMode && _JogTool.ActiveJogToolFrame.IsRobot)
                    {
                        _BlockUpdate = true;
                        _JogTool.RemoveTextBox();
                        if (_JogTool.ActiveJogToolFrame.JointJog)
                        {
                            double jointJogPosition = _JogTool.ActiveJogToolFrame.GetJointJogPosition(session.RightController.PointerTransform.Translation);
                            double[] jointValues = _ActiveMechanism.GetJointValues();
                            _ActiveMechanism.GetJointLimits(jointValues, out double[] mechanismJointMin, out double[] mechanismJointMax);
                            // Maps the slider fraction linearly into the joint's limits; for
                            // example, a minimum of -3, a maximum of 3 and a position of 0.25 give
                            // (3 - -3) * 0.25 + -3 = -1.5.
                            jointValues[_JogTool.ActiveJogToolFrame.Index] = (mechanismJointMax[_JogTool.ActiveJogToolFrame.Index] - mechanismJointMin[_JogTool.ActiveJogToolFrame.Index]) * jointJogPosition + mechanismJointMin[_JogTool.ActiveJogToolFrame.Index];
                            // Dragging the axis indicator sets joints immediately so the robot
                            // follows the hand; dragging elsewhere animates to the value.
                            if (_JogTool.ActiveJogToolFrame.AxisIndicatorPositionSelected)
                            {
                                await _ActiveMechanism.SetJointValuesAsync(jointValues, false);
                            }
                            else
                            {
                                await AnimateRobotJointMove(_ActiveMechanism, jointValues, _JogTool);
                            }
                        }
                        else
                        {
                            Matrix4 newTcpPosition = new Matrix4();
                            // Fine tune scales controller motion to a tenth before it becomes a
                            // TCP offset or rotation.
                            double Multipier = 1.0f;
                            if (_FineTuneModeActive)
                            {
                                Multipier = 0.1;
                            }
                            if (_JogTool.ActiveJogToolFrame.JointType == JointType.Prismatic)
                            {
                                // The prismatic offset is applied to the pose recorded at grab
                                // time along the jog frame axis given by Index, so the offset
                                // counts from the start of the drag.
                                double distOffset = _JogTool.ActiveJogToolFrame.GetPrismaticOffset(session.RightController.PointerTransform.Translation, Multipier);
                                newTcpPosition = GetOffsetedPositionBasedOnIndex(_InitialTcpPosition, _JogFrameMatrix, distOffset, _JogTool.ActiveJogToolFrame.Index);
                            }
                            else
                            {
                                // The rotation is the change since the last sample and turns about
                                // the TCP's own axis for Index; for that reason the base pose is
                                // replaced with the result after each move.
                                double rotRad = _JogTool.ActiveJogToolFrame.GetRotationalChangeFromLast(session.RightController.PointerTransform.Translation, Multipier);
                                newTcpPosition = _InitialTcpPosition;
                                newTcpPosition.Rotate(newTcpPosition.Translation, GetVectorBasedOnIndex(newTcpPosition, _JogTool.ActiveJogToolFrame.Index), rotRad);
                            }
                            // Returns the tool frame after the attempt; if inverse kinematics
                            // fails, the robot stays where it is and the pose is returned
                            // unchanged.
                            Matrix4 finalTcpPosition = await AnimateRobotMove(_ActiveKinSolver, _ActiveTool, newTcpPosition);
                            if (_JogTool.ActiveJogToolFrame.JointType == JointType.Revolute)
                            {
                                _InitialTcpPosition = finalTcpPosition;
                            }
                        }
                    }
                    else if (_JogTool.InMechanismMoveMode)
                    {
                        _BlockUpdate = true;
                        _JogTool.RemoveTextBox();
                        if (_JogTool.ActiveJogToolFrame.JointJog)
                        {
                            double[] jointValues = _ActiveMechanism.GetJointValues();
                            // A joint slider gives an absolute joint value that replaces only the
                            // active joint before animating.
                            jointValues[_JogTool.ActiveJogToolFrame.Index] = _JogTool.ActiveJogToolFrame.GetJointJogJointValue(session.RightController.PointerTransform.Translation, false);
                            await AnimateRobotJointMove(_ActiveMechanism, jointValues, _JogTool);
                        }
                        else
                        {
                            double[] jointValues = _ActiveMechanism.GetJointValues();
                            double Multiplier = 1.0f;
                            if (_FineTuneModeActive)
                            {
                                Multiplier = 0.1;
                            }
                            // Builds an offset array that is zero except at the active joint,
                            // which gets the change since the last sample; AnimateExternalAxisMove
                            // adds it to the current joints.
                            for (int i = 0; i < jointValues.Length; i++)
                            {
                                if (i == _JogTool.ActiveJogToolFrame.Index)
                                {
                                    if (_JogTool.ActiveJogToolFrame.JointType == JointType.Revolute)
                                    {
                                        jointValues[i] = _JogTool.ActiveJogToolFrame.GetRotationalChangeFromLast(session.RightController.PointerTransform.Translation, Multiplier);
                                    }
                                    else
                                    {
                                        jointValues[i] = _JogTool.ActiveJogToolFrame.GetPrismaticChangeFromLast(session.RightController.PointerTransform.Translation, Multiplier);
                                    }
                                }
                                else
                                {
                                    jointValues[i] = 0;
                                }
                            }
                            await AnimateExternalAxisMove(_ActiveKinSolver, _ActiveTool, _ActiveMechanism, jointValues, _ActiveWorkObject, _InitialTcpPosition, _RobotTrackingOn);
                        }
                    }
                }
                // On release, the configuration list is refreshed in place if the robot moved
                // while selecting configurations, and the grabbed frame is let go.
                if (_PrimaryTriggerUpDetected)
                {
                    _PrimaryTriggerUpDetected = false;
                    if (_MechanismHasBeenMoved && _SelectConfigModeActive && _ActiveMechanism.MechanismType == MechanismType.Robot)
                    {
                        await ShowRobotConfigurationPane(_ActiveMechanism, null, new Matrix4());
                    }
                    if (_JogTool.InMechanismMoveMode)
                    {
                        _JogTool.ResetActivateToolFrame();
                    }
                    _MechanismHasBeenMoved = false;
                }
            }
            catch (Exception ex)
            {
                Logger.AddMessage(new LogMessage("Update Error " + ex.Message));
            }
            // Runs after the try block, including after logged exceptions, so the mode accepts
            // input again once this frame's awaits finish.
            _BlockUpdate = false;
        }
        #endregion
        #region Helper Functions


        /// <summary>
        /// Returns the frame of the current freehand coordinate system. The Object case uses the
        /// given matrix; missing station, task, work object or tool falls back to Identity; an
        /// unknown value throws, which Update's catch logs.
        /// </summary>
        private static Matrix4 GetUcs(Matrix4 objMat)
        {
            switch (VrFreehandMove.CoordinateSystem)
            {
                case VrFreeHandCoordinateSystem.Root:
                {
                    return Matrix4.Identity;
                }
                case VrFreeHandCoordinateSystem.Object:
                {
                    return objMat;
                }
                case VrFreeHandCoordinateSystem.WorkObject:
                {
                    return Station.ActiveStation?.ActiveTask?.ActiveWorkObject?.ObjectFrame.GlobalMatrix ?? Matrix4.Identity;
                }
                case VrFreeHandCoordinateSystem.Tool:
                {
                    return Station.ActiveStation?.ActiveTask?.ActiveTool?.Frame.GlobalMatrix ?? Matrix4.Identity;
                }
                case VrFreeHandCoordinateSystem.Station:
                {      
                    return Station.ActiveStation?.UCS.GlobalMatrix ?? Matrix4.Identity;      
                }
                default: throw new InvalidOperationException();
            }
        } 
        #endregion

        #region Previewing methods 
        /// <summary>
        /// Records the target's frame size and enlarges it by half (0.1 becomes 0.15) before
        /// highlighting. Instructions without a robtarget use their joint target, and a null
        /// instruction reports size 0.
        /// </summary>
        private void SetHighlight(RsMoveInstruction MoveInstruction, out double FrameSize)
        {
            FrameSize = 0;
            if (MoveInstruction == null) return;
            if (MoveInstruction.HasToRobTarget())
            {
                RsTarget target = MoveInstruction.GetToTarget();
                FrameSize = target.FrameSize;
                target.FrameSize = FrameSize * 1.5;
                target.Highlight();
            }
            else
            {
                RsJointTarget target = MoveInstruction.GetToJointTarget();
                FrameSize = target.FrameSize;
                target.FrameSize = FrameSize * 1.5;
                target.Highlight();
            }
        }
        /// <summary>
        /// Restores the size the caller stored from SetHighlight, so callers must pass the value
        /// that SetHighlight produced for this same instruction.
        /// </summary>
        private void ResetHighlight(RsMoveInstruction MoveInstruction, double OrgFrameSize)
        {
            if (MoveInstruction == null) return;
            if (MoveInstruction.HasToRobTarget())
            {
                RsTarget target = MoveInstruction.GetToTarget();
                target.FrameSize = OrgFrameSize;
                target.ResetHighlight();
            }
            else
            {
                RsJointTarget target = MoveInstruction.GetToJointTarget();
                target.FrameSize = OrgFrameSize;
                target.ResetHighlight();
            }
        }
        #endregion

        #region Pane GUI and Actions Handling 
        /// <summary>
        /// Builds the main pane: the mechanism selector, the four command toggles, and the Move
        /// Home and ModPos buttons. The selector's default entry exists because the name list
        /// always starts with the task mechanism.
        /// </summary>
        void AddRightAttachedPane(VrSession session)
        {
            _pane = VrTools.GetInterfaceMenuPane(session, SpectatorData.DemoModeActive, 0.18, 0.35);
            RsTask task = session.Station.ActiveTask;
            _pane.Items.Add(new VrMenuHeader("Mechanism"));
            List<string> Mechanisms = GetAllActiveMechanismsNames(task);
            MechanismSelector.Init(Mechanisms, Mechanisms[0]);
            List<string> l = MechanismSelector.DisplayNames;
            _pane.Items.Add(
                new VrMenuSelector(
                    MechanismSelector.GetSelectedtDisplayName(), l,
                    (s) =>
                    {
                        // Sets the selector index from the chosen entry's position in the display
                        // list; Update reads the Updated flag on the next frame and rebuilds.
                        MechanismSelector.NamesListIndex = l.IndexOf(s);
                    }));
            _pane.Items.Add(new VrMenuNewLine());
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2JointJog"));
            _pane.Items.Add(new VrMenuNewLine());
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2SelectConfig"));
            _pane.Items.Add(new VrMenuNewLine());
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2RobotTrackingToggle"));
            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2JogFineTune"));
            _pane.Items.Add(new VrMenuNewLine());

            string[] buttonTexts = { "Move Home", "ModPos" };
            for (int currButtonIndex = 0; currButtonIndex < buttonTexts.Length; currButtonIndex++)
            {
                // Copies the loop variable, because the loop counter is a single shared variable
                // and lambdas that captured it would all see its final value.
                int buttonIndex = currButtonIndex;
                _pane.Items.Add(
                    new VrMenuButton(
                        buttonTexts[buttonIndex],
                        () => { return _ActionButtonEnabled[buttonIndex]; },
                        () => { ExecuteOptionButton(buttonIndex); }));
            }
            // Move Home starts enabled; ModPos stays disabled until an instruction is selected.
            _ActionButtonEnabled[(uint)VrJogToolButton.MoveHome] = true;
            _ActionButtonEnabled[(uint)VrJogToolButton.ModPos] = false;
            _selectedActionButton = -1;
        }

        /// <summary>
        /// Runs a pane action with updates blocked. Move Home either jumps or animates the
        /// mechanism to its home joints. ModPos writes the present tool pose or joint values into
        /// the selected instruction's target.
        /// </summary>
        async Task ExecuteOptionButton(int buttonIndex)
        {
            try
            {
                _BlockUpdate = true;
                _selectedActionButton = buttonIndex;
                if (_ActiveMechanism != null && buttonIndex == (int)VrJogToolButton.MoveHome)
                {
                    _BlockUpdate = true;
                    double[] jvHome = _ActiveMechanism.GetHomePosition();
                    double[] jvPresent = _ActiveMechanism.GetJointValues();
                    // If every compared joint is within one degree of home, the joints are set
                    // directly instead of animated.
                    if (TestIfJumpHome(jvPresent, jvHome))
                    {
                        _ActiveMechanism.SetJointValues(jvHome, false);
                    }
                    else
                    {
                        await AnimateRobotJointMove(_ActiveMechanism, jvHome, _JogTool);
                    }
                    // After homing under a joint jog frame, the configuration list is refreshed in
                    // place when that pane exists on a multi-axis robot, and the axis display is
                    // updated.
                    if (_JogTool.ActiveJogToolFrame.JointJog)
                    {
                        if (_ActiveMechanism.MultiAxisRobot && _ConfigPane != null)
                        {
                            await ShowRobotConfigurationPane(_ActiveMechanism, null, new Matrix4());
                        }
                        _JogTool.SetAxesValues(_ActiveMechanism);
                    }
                }
                else if (_SelectedMoveInstruction != null && buttonIndex == (int)VrJogToolButton.ModPos)
                {
                    _NewSegmentIndicator?.Clear();
                    Matrix4 toolFrame = _SelectedMoveInstruction.GetInternalParentOfType<RsTask>().ActiveTool.Frame.GlobalMatrix;
                    if (_SelectedMoveInstruction.HasToRobTarget())
                    {
                        Matrix4 targetPos = _SelectedMoveInstruction.GetToTarget().Transform.GlobalMatrix;
                        Vector3 deltaPos = toolFrame.Translation;
                        deltaPos = deltaPos.Subtract(targetPos.Translation);
                        // If the tool is within 0.002 of the target, the target keeps its position
                        // and only orientation and external axes are updated; a 0.001 gap keeps
                        // the translation, while a 0.01 gap moves it to the tool.
                        if (deltaPos.Length() <= 0.002)
                        {
                            ModPosSelectedTarget("ModPos", _SelectedMoveInstruction, false, true, true);
                        }
                        else
                        {
                            ModPosSelectedTarget("ModPos", _SelectedMoveInstruction, true, true, true);
                        }
                    }
                    else
                    {
                        ModPosSelectedJointTarget("ModPos", _SelectedMoveInstruction, true);
                    }
                }
                _selectedActionButton = -1;
                _BlockUpdate = false;
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
                _BlockUpdate = false;
            }
        }

        /// <summary>
        /// Builds the new target pose from the active tool's global frame, optionally keeping the
        /// target's translation or ZYX Euler orientation. It applies that pose with unchanged
        /// configuration status in one undo step and returns false if anything throws.
        /// </summary>
        bool ModPosSelectedTarget(string Undotext, RsMoveInstruction mi, bool UpdatePos, bool UpdateOrient, bool UpdateExtAxes)
        {
            bool ModPosOK = false;
            try
            {
                RsTask task = mi.GetInternalParentOfType<RsTask>();
                RsTarget to_Target = mi.GetToTarget();
                Matrix4 newLocation = task.ActiveTool.Frame.GlobalMatrix;
                if (!UpdatePos)
                {
                    newLocation.Translation = to_Target.Transform.GlobalMatrix.Translation;
                }
                if (!UpdateOrient)
                {
                    newLocation.EulerZYX = to_Target.Transform.GlobalMatrix.EulerZYX;
                }
                ExternalAxisValues extAx = to_Target.RobTarget.GetExternalAxes(false);
                if (UpdateExtAxes)
                {
                    // External axes are taken from the task's present values instead of the
                    // target's stored ones when requested.
                    extAx = MoveToHelper.GetPresentExternalAxes(task, false);
                }
                ArcHelperFunctions.WithUndo(Undotext + " " + to_Target.Name,
                    () =>
                    {
                        MoveInstructionToFrame(mi, newLocation, extAx, ConfigurationStatus.NoChange);
                    }
                );
                ModPosOK = true;
            }
            catch { };
            return ModPosOK;
        }
        /// <summary>
        /// Clears the indicator while the trigger is held or when asked, and otherwise redraws it
        /// every 21st frame. It shows the selected instruction's new point at the tool, or at the
        /// flange for joint targets, and enables ModPos only while a selection exists.
        /// </summary>
        void UpdateModPosIndicatorArrow(VrUpdateArgs args, bool Clear)
        {
            if (args.IsPrimaryTriggerPressed | Clear)
            {
                _NewSegmentIndicator?.Clear();
                _PositionArrowUpdateCount = 0;
                return;
            }
            if (_PositionArrowUpdateCount <= 0)
            {
                if (_SelectedMoveInstruction == null)
                {
                    _ActionButtonEnabled[(uint)VrJogToolButton.ModPos] = false;
                    _PositionArrowUpdateCount = 20;
                    return;
                }
                _ActionButtonEnabled[(uint)VrJogToolButton.ModPos] = true;
                RsTask task = _SelectedMoveInstruction.GetInternalParentOfType<RsTask>();
                Vector3 toolPos = task.ActiveTool.Frame.GlobalMatrix.Translation;
                if (!_SelectedMoveInstruction.HasToRobTarget())
                {
                    toolPos = task.Mechanism.GetFlange(0).GlobalMatrix.Translation;
                }
                _NewSegmentIndicator?.ShowNewPoint(_SelectedMoveInstruction, toolPos);
                _PositionArrowUpdateCount = 20;
            }
            else
            {
                _PositionArrowUpdateCount--;
            }
            return;
        }

        /// <summary>
        /// Stores the task mechanism's present joint values and the external axes in the joint
        /// target inside one undo step, and returns false if anything throws.
        /// </summary>
        bool ModPosSelectedJointTarget(string Undotext, RsMoveInstruction mi, bool UpdateExtAxes)
        {
            bool ModPosOK = false;
            try
            {
                RsTask task = mi.GetInternalParentOfType<RsTask>();
                RsJointTarget jt = mi.GetToJointTarget();
                RobotAxisValues robAxValues = new RobotAxisValues(task.Mechanism.GetJointValues());
                ExternalAxisValues extAx = jt.GetExternalAxes(false);
                if (UpdateExtAxes)
                {
                    extAx = MoveToHelper.GetPresentExternalAxes(task, false);
                }
                ArcHelperFunctions.WithUndo(Undotext + jt.Name,
                    () =>
                    {
                        UpdateRsJointTarget(jt, task.Mechanism, robAxValues, extAx);
                    }
                );
                ModPosOK = true;
            }
            catch { };
            return ModPosOK;
        }
        /// <summary>
        /// Writes the robot axes and then the external axes; a null target is ignored.
        /// </summary>
        static void UpdateRsJointTarget(RsJointTarget jt, Mechanism Mech, RobotAxisValues robAxValues, ExternalAxisValues ExtAx)
        {
            if (jt == null) return;
            jt.SetRobotAxes(robAxValues, Mech, true);
            jt.SetExternalAxes(ExtAx, false);
        }
        private static void UpdateRsJointTarget(RsJointTarget jt, Mechanism Mech, RobotAxisValues robAxValues)
        {
            if (jt == null) return;
            jt.SetRobotAxes(robAxValues, Mech, true);
        }
        static void MoveInstructionToFrame(RsMoveInstruction instruction, Matrix4 frame)
        {
            if (instruction == null) return;
            RsTarget target = instruction.GetToTarget();
            target.Transform.GlobalMatrix = frame;
        }
        static void MoveInstructionToFrame(RsMoveInstruction instruction, Matrix4 frame, ConfigurationStatus ConfigStatus)
        {
            if (instruction == null) return;
            RsTarget target = instruction.GetToTarget();
            target.Transform.GlobalMatrix = frame;
            target.RobTarget.ConfigurationStatus = ConfigStatus;
        }

        /// <summary>
        /// Sets the target's global pose, configuration status and external axes, in that order; a
        /// null instruction is ignored.
        /// </summary>
        static void MoveInstructionToFrame(RsMoveInstruction instruction, Matrix4 frame, ExternalAxisValues ExtAx, ConfigurationStatus ConfigStatus)
        {
            if (instruction == null) return;
            RsTarget target = instruction.GetToTarget();
            target.Transform.GlobalMatrix = frame;
            target.RobTarget.ConfigurationStatus = ConfigStatus;
            target.RobTarget.SetExternalAxes(ExtAx, false);
        }

        /// <summary>
        /// Decides whether homing can skip animation. Mechanisms with fewer than six joints always
        /// animate. Otherwise indices 0 through Length-2 are compared against one degree (about
        /// 0.01745 rad), so a difference of 0.01 passes and 0.02 fails.
        /// </summary>
        bool TestIfJumpHome(double[] jvPresent, double[] jvHome)
        {
            if (jvPresent.Length < 6) return false;
            for (int i = 0; i < jvPresent.Length - 1; i++)
            {
                if (System.Math.Abs(jvPresent[i] - jvHome[i]) > System.Math.PI / 180)
                {
                    return false;
                }
            }
            return true;
        }
        static void ToggleRobotUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = _RobotTrackingOn;
        }
        /// <summary>
        /// Flips whether the robot follows: it controls the move after selecting an instruction and
        /// the TCP tracking during external-axis drags.
        /// </summary>
        static void ToggleRobot(object sender, ExecuteCommandEventArgs e)
        {
            _RobotTrackingOn = !_RobotTrackingOn;
        }

        static void ToggleFineTuneUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = _FineTuneMode;
        }
        static void ToggleFineTune(object sender, ExecuteCommandEventArgs e)
        {
            _FineTuneMode = !_FineTuneMode;
        }

        static void JointJogUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = _JointJogMode;
        }
        /// <summary>
        /// Turning joint jog on or off always switches configuration selection off and robot
        /// tracking off; Update notices the flag change and rebuilds.
        /// </summary>
        static void ToggleJointJog(object sender, ExecuteCommandEventArgs e)
        {
            _JointJogMode = !_JointJogMode;
            if (_SelectConfigMode)
            {
                _SelectConfigMode = false;
            }
            _RobotTrackingOn = false;
        }
        /// <summary>
        /// Configuration selection and joint jog exclude each other, and tracking is switched off
        /// in both cases.
        /// </summary>
        static void SelectConfigExec(object sender, ExecuteCommandEventArgs e)
        {
            _SelectConfigMode = !_SelectConfigMode;
            if (_JointJogMode)
            {
                _JointJogMode = false;
            }
            _RobotTrackingOn = false;
        }
        static void SelectConfigUpdate(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = _SelectConfigMode;
        }
        /// <summary>
        /// Lists the task mechanism first and then every active unit that has a mechanism; the pane
        /// selector and GetMechanismByName use these names.
        /// </summary>
        List<string> GetAllActiveMechanismsNames(RsTask task)
        {
            List<string> l = new List<string>();
            l.Add(task.Mechanism.Name);
            foreach (var item in task.GetMechanicalUnitsOfMode(MechanicalUnitActivationMode.Active))
            {
                Mechanism Mech = item.Mechanism;
                if (Mech != null)
                {
                    l.Add(Mech.Name);
                }
            }
            return l;
        }
        /// <summary>
        /// Returns the first mechanism whose name starts with the selection, checking the task
        /// mechanism first; it returns null when nothing matches.
        /// </summary>
        Mechanism GetMechanismByName(RsTask task, string MechanismNameSelection)
        {
            if (task.Mechanism.Name.StartsWith(MechanismNameSelection))
            {
                return task.Mechanism;
            }
            foreach (var item in task.GetMechanicalUnitsOfMode(MechanicalUnitActivationMode.Active))
            {
                Mechanism Mech = item.Mechanism;
                if (Mech != null)
                {
                    if (Mech.Name.StartsWith(MechanismNameSelection))
                    {
                        return Mech;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Searches only active mechanical units for a mechanism name prefix and returns null when
        /// nothing matches; the external-mechanism branch of Update dereferences the result.
        /// </summary>
        RsMechanicalUnit GetMechanicalUnitByMechanismName(RsTask task, string MechanismNameSelection)
        {
            foreach (var item in task.GetMechanicalUnitsOfMode(MechanicalUnitActivationMode.Active))
            {
                Mechanism Mech = item.Mechanism;
                if (Mech != null)
                {
                    if (Mech.Name.StartsWith(MechanismNameSelection))
                    {
                        return item;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Adds offsets to the mechanism's current joints; when the offset array is shorter, the
        /// extra joints keep their values. During each animation step it sets the interpolated
        /// joints and, if tracking, solves the robot onto the work-object-relative TCP.
        /// </summary>
        async Task<Matrix4> AnimateExternalAxisMove(CKT_KinSolver KinSolver, RsToolData Tool, Mechanism Mech,
            double[] ExternalAxisOffset, RsWorkObject ActiveWorkObject, Matrix4 TcpPositionInActiveWObj, bool RobotTrackingOn)
        {
            double[] jvStart = Mech.GetJointValues();
            double[] jvTo = Mech.GetJointValues();
            for (int i = 0; i < jvTo.Length; i++)
            {
                if (i < ExternalAxisOffset.Length)
                {
                    jvTo[i] = jvTo[i] + ExternalAxisOffset[i];
                }
            }
            // The duration is the largest joint change divided by 3π; a 0.3π change gives 0.1.
            double animateTime = jvStart.Zip(jvTo, (i, t) => System.Math.Abs(t - i)).Max() / (3 * System.Math.PI);
            await ApiServices.Graphics.Animation.Animate(t =>
                {
                    Mech.SetJointValuesAsync(InterpolateArray(jvStart, jvTo, t), false).Wait();
                    if (RobotTrackingOn)
                    {
                        CKT_KinResult KinRes = null;
                        try
                        {
                            Matrix4 trackedPos = ActiveWorkObject.ObjectFrame.GlobalMatrix.Multiply(TcpPositionInActiveWObj);
                            // Uses the current robot joints, plus the track joints when there is a
                            // track, as the starting point. A solver exception leaves the result
                            // null and the robot unchanged for that step.
                            if (KinSolver.ParentMechanismTrack != null)
                            {
                                KinRes = KinSolver.KinInverseAsync(Tool,
                                    KinSolver.ParentMechanismRobot.GetJointValues(),
                                    KinSolver.ParentMechanismTrack.GetJointValues(), trackedPos).Result;
                            }
                            else
                            {
                                KinRes = KinSolver.KinInverseAsync(Tool,
                                    KinSolver.ParentMechanismRobot.GetJointValues(),
                                    trackedPos).Result;
                            }
                        }
                        catch
                        {

                        }
                        if (KinRes != null)
                        {
                            if (!KinRes.OutsideLimits && MoveToHelper.IsValidJointArray(KinRes.Joints))
                            {
                                KinSolver.ParentMechanismRobot.SetJointValuesAsync(KinRes.Joints, false).Wait();
                            }
                        }
                    }
                }, animateTime, "VR ExtAxes Move");
            // Returns the tool's global frame after the animation, which reflects any tracking
            // moves.
            return Tool.Frame.GlobalMatrix;
        }
        /// <summary>
        /// Rebuilds the configuration pane with a header, the first nine configuration strings, and
        /// the initial configuration if it is missing, so there are at most ten entries; the
        /// selector starts on the initial configuration.
        /// </summary>
        void AddSolutionsToPane()
        {
            RemoveConfigPaneItems();
            _ConfigPane.Items.Add(new VrMenuHeader("Cfx Cf1 Cf4 (Ax5) Cf6"));
            List<string> solList = new List<string>();
            for (int i = 0; i < 9; i++)
            {
                if (i >= _ConfigurationDatas.ConfigurationDatas.Count) break;
                solList.Add(_ConfigurationDatas.ConfigurationDatas[i].ToString());
            }
            PpConfigurationSolution sol = _ConfigurationDatas.InitialConfig();
            if (!solList.Contains(sol.ToString()))
            {
                solList.Add(sol.ToString());
            }
            ConfigurationSelector.Init(solList, sol.ToString());

            List<string> l = ConfigurationSelector.DisplayNames;
            _ConfigPane.Items.Add(
                new VrMenuSelector(
                    ConfigurationSelector.GetSelectedtDisplayName(), l,
                    (s) =>
                    {
                        ConfigurationSelector.NamesListIndex = l.IndexOf(s);
                    }));
        }
        /// <summary>
        /// Queries every configuration of the mechanism and, if any exist, rebuilds the selection
        /// data from the current configuration. A session creates a new pane at the given location;
        /// a null session refreshes the existing pane's items. It always returns true.
        /// </summary>
        async Task<bool> ShowRobotConfigurationPane(Mechanism Mech, VrSession session, Matrix4 PaneLocation)
        {
            ConfigurationData[] configs = await Mech.GetAllConfigurationsAsync(true);
            if (configs != null && configs.Length > 0)
            {
                _ConfigurationDatas = new PpConfigurationSelectionTools(configs,
                    Mech.GetConfiguration(), Mech.GetConfiguration(), "NoTarget", false);
                _ConfigurationDatas.GetSolutionList();
                _selectedConfiguration = _ConfigurationDatas.IndexInitialConfig;
                // Create Pane
                if (session != null)
                {
                    _ConfigPane = new VrMenuPane(null, PaneWidth, PaneHeight);
                    _ConfigPane.Matrix = PaneLocation;
                    session.UserInterface.Panes.Add(_ConfigPane);
                }
                AddSolutionsToPane();
            }
            return true;
        }

        /// <summary>
        /// Animates to the given joints, refreshes the jog tool's axis values, and reports whether
        /// the animation completed without exception.
        /// </summary>
        async Task<bool> MoveToConfiguration(Mechanism Mech, double[] jv)
        {
            bool Done = await AnimateRobotJointMove(Mech, jv, _JogTool);
            _JogTool.SetAxesValues(Mech);
            return Done;
        }

        /// <summary>
        /// Clears and detaches the configuration pane and drops the reference; nothing happens when
        /// no pane exists.
        /// </summary>
        void RemoveConfigPane(VrSession session)
        {
            if (_ConfigPane != null)
            {
                RemoveConfigPaneItems();
                session.UserInterface.Panes.Remove(_ConfigPane);
                _ConfigPane = null;
            }
        }

        void RemoveConfigPaneItems()
        {
            if (_ConfigPane != null)
            {
                // Removes items from the last index down, so the removals never shift the indices
                // still to be visited.
                for (int i = _ConfigPane.Items.Count - 1; i >= 0; i--)
                {
                    _ConfigPane.Items.Remove(_ConfigPane.Items[i]);
                }
            }
        }

        bool AvailableConfigurations(int confOctal)
        {
            return true;
        }
 

        /// <summary>
        /// Keeps the jog tool's axis display in step with the mechanism and records the movement
        /// for the configuration refresh on trigger release.
        /// </summary>
        void _ActiveMechanism_JointValuesChanged(object sender, EventArgs e)
        {
            if (_ActiveMechanism == null) return;
            _JogTool.SetAxesValues(_ActiveMechanism);
            _MechanismHasBeenMoved = true;
        }

        /// <summary>
        /// Walks up the attachment chain until it finds a gantry robot mechanism, and returns null
        /// as soon as an attachment or parent mechanism is missing.
        /// </summary>
        Mechanism GetGantryMechanism(Mechanism mechanism)
        {
            Attachment att = mechanism.FindAttachmentRecursiveUpwards();
            if (att == null) return null;
            Mechanism AttParentMech = att.AttachmentParent.GetInternalParentOfType<Mechanism>();
            if (AttParentMech == null) return null;
            if (AttParentMech.MechanismType == MechanismType.GantryRobot)
            {
                return AttParentMech;
            }
            return GetGantryMechanism(AttParentMech);
        }

        /// <summary>
        /// Returns the frame's x, y or z axis for index 0, 1 or 2, and the zero vector for any
        /// other index.
        /// </summary>
        Vector3 GetVectorBasedOnIndex(Matrix4 ReferenceFrame, int Index)
        {
            Vector3 Axis = new Vector3();
            switch (Index)
            {
                case 0:
                    {
                        Axis = new Vector3(ReferenceFrame.x);
                        break;
                    }
                case 1:
                    {
                        Axis = new Vector3(ReferenceFrame.y);
                        break;
                    }
                case 2:
                    {
                        Axis = new Vector3(ReferenceFrame.z);
                        break;
                    }
            }
            return Axis;
        }
        /// <summary>
        /// Applies the offset along one axis of the reference frame by converting to relative
        /// coordinates and back. With an identity reference, an initial point (1,0,0), index 1 and
        /// offset 0.05, the result is (1,0.05,0); other indices return the initial pose.
        /// </summary>
        Matrix4 GetOffsetedPositionBasedOnIndex(Matrix4 InitialPosition, Matrix4 ReferenceFrame,
            double Offset, int Index)
        {
            Matrix4 relPosition = ReferenceFrame.Inverse().Multiply(InitialPosition);
            switch (Index)
            {
                case 0:
                    {
                        relPosition.Translation = new Vector3(relPosition.Translation.x + Offset,
                           relPosition.Translation.y,
                           relPosition.Translation.z);
                        break;
                    }
                case 1:
                    {
                        relPosition.Translation = new Vector3(relPosition.Translation.x,
                           relPosition.Translation.y + Offset,
                           relPosition.Translation.z);
                        break;
                    }
                case 2:
                    {
                        relPosition.Translation = new Vector3(relPosition.Translation.x,
                           relPosition.Translation.y,
                           relPosition.Translation.z + Offset);
                        break;
                    }
            }
            return ReferenceFrame.Multiply(relPosition);
        }

        /// <summary>
        /// Solves inverse kinematics for the target from the robot's current joints, and the track
        /// joints when present, then animates there only if the solution is within limits and
        /// valid. The duration is the largest joint change divided by 3π, and solver exceptions are
        /// swallowed.
        /// </summary>
        async Task<Matrix4> AnimateRobotMove(CKT_KinSolver KinSolver, RsToolData Tool, Matrix4 ToLocation)
        {
            CKT_KinResult KinRes = null;
            try
            {
                if (KinSolver.ParentMechanismTrack != null)
                {
                    KinRes = KinSolver.KinInverseAsync(Tool,
                        KinSolver.ParentMechanismRobot.GetJointValues(),
                        KinSolver.ParentMechanismTrack.GetJointValues(), ToLocation).Result;
                }
                else
                {
                    KinRes = KinSolver.KinInverseAsync(Tool,
                        KinSolver.ParentMechanismRobot.GetJointValues(),
                        ToLocation).Result;
                }
            }
            catch
            {

            }
            if (KinRes != null)
            {
                if (!KinRes.OutsideLimits && MoveToHelper.IsValidJointArray(KinRes.Joints))
                {
                    double[] initialJointValues = KinSolver.ParentMechanismRobot.GetJointValues();
                    double[] targetJointValues = KinRes.Joints;
                    double animateTime = initialJointValues.Zip(targetJointValues, (i, t) => System.Math.Abs(t - i)).Max() / (3 * System.Math.PI);
                    try
                    {
                        await ApiServices.Graphics.Animation.Animate(t =>
                        {
                            KinSolver.ParentMechanismRobot.SetJointValuesAsync(InterpolateArray(initialJointValues, targetJointValues, t), false).Wait();

                        }, animateTime, "VR robot move");
                    }
                    catch (Exception ex)
                    {
                        ApplicationLogger.LogException(ex);
                    }
                }
            }
            return Tool.Frame.GlobalMatrix;
        }
        /// <summary>
        /// Animates a joint move over the largest joint change divided by 2π, times 1.2; a change
        /// of π gives 0.6. It returns false if the animation throws.
        /// </summary>
        async Task<bool> AnimateRobotJointMove(Mechanism Mech, double[] jvTo, VrJogTool JogTool)
        {
            bool Done = true;
            double[] jvStart = Mech.GetJointValues();
            Mech.GetJointLimits(jvStart, out double[] jmin, out double[] jmax);

            double animateTime = jvStart.Zip(jvTo, (i, t) => System.Math.Abs(t - i)).Max() / (2 * System.Math.PI) * 1.2;
            try
            {
                await ApiServices.Graphics.Animation.Animate(t =>
                {
                    Mech.SetJointValuesAsync(RobotAnimator.InterpolateArray(jvStart, jvTo, t), false).Wait();

                }, animateTime, "VR robot move");
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
                Done = false;
            }

            return Done;
        }

        /// <summary>
        /// Blends each element linearly: t 0 gives the initial value and t 1 the target, so 0 to 2
        /// at t 0.25 gives 0.5. Arrays of different lengths throw.
        /// </summary>
        public static double[] InterpolateArray(double[] initialValues, double[] targetValues, double t)
        {
            if (initialValues.Length != targetValues.Length)
            {
                throw new ArgumentException("Non-matching array lengths.");
            }

            double[] result = new double[initialValues.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (1 - t) * initialValues[i] + t * targetValues[i];
            }

            return result;
        }
        /// <summary>
        /// The values index _ActionButtonEnabled and match the order of the pane's button texts.
        /// </summary>
        enum VrJogToolButton
        {
            MoveHome = 0,
            ModPos = 1,
        }
        /// <summary>
        /// Selects the hovered instruction directly, without the undo wrapper that the trigger path
        /// uses.
        /// </summary>
        void SelectCurrentInstruction()
        {
            ArcHelperFunctions.SetAsSelectedObject(_currentMoveInstruction);
        }
        #endregion

    }
}
