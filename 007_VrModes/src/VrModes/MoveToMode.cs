/*
 * Runs a VR interaction mode in which the user points the right controller at visible move
 * instructions of a robot path and animates the robot to them. From there the user can switch an
 * instruction's motion type, pick an arm configuration, or rewrite its target from the robot's
 * present pose. Activate builds the button pane, indicator and mechanism subscription, Deactivate
 * tears them down and cancels any running move, and Update handles controller input in between.
 * Long awaited actions set _BlockUpdate, so while one runs Update returns early after checking the
 * trigger for a cancel through _Cts, and _MoveToMode carries the outcome of a button-started move
 * to the next Update. Four static flags, flipped by command bar buttons registered once in the
 * static constructor, are shared by every instance and steer the config pane, jog mode, axis-5
 * priority and validation.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes.Tools;
using DRAVEVIOInternal.ElementCommands.VR;
using RobotStudio.API.Internal;
using RobotStudio.Services.Graphics;
using RobotStudio.Services.Graphics.VR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VrTools = DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes.Tools.VrTools;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    internal class MoveToMode : VrUpdateHandler
    {
        /// <summary>
        /// Restricted in the constructor to visible move instructions; the pick helpers called from
        /// Update draw into _pickPreview, which is cleared whenever a selection change, move or
        /// reset changes what is highlighted.
        /// </summary>
        private VrPicker _picker = new VrPicker();
        private VrPickPreview _pickPreview = new VrPickPreview();
        /// <summary>
        /// The three instruction fields have separate roles: _currentMoveInstruction is the one
        /// picked under the hand or last reached by a button move, _SelectedMoveInstruction is what
        /// the pane buttons act on, and _MoveToInstruction is the one last sent to the robot, which
        /// ModPos and jog mode edit.
        /// </summary>
        private RsMoveInstruction _currentMoveInstruction;
        private RsMoveInstruction _SelectedMoveInstruction;
        private RsMoveInstruction _MoveToInstruction;

        /// <summary>
        /// Baseline for jog mode: the target's global matrix at the last robot jump. Update
        /// compares the live matrix against it and jumps again once the translation has drifted 1
        /// mm or more.
        /// </summary>
        private Matrix4 _SelectedTargetGlobalMatrixLast = Matrix4.Identity;
        private VrScrollSelector _selector;
        private Vector3 _pickedPos;
        private const double _stickyDist = 0.1;
        /// <summary>
        /// True once a move to the selected instruction has completed; it enables the Same, Next
        /// and Next J buttons, lets Update offer the following instruction near the hand, and gates
        /// listing configurations.
        /// </summary>
        private bool _RobotAtTarget;
        private PpConfigurationSelectionTools _ConfigurationDatas = new PpConfigurationSelectionTools();
        private IndicatorTool _TempIndicatorTool;

        /// <summary>
        /// Set while an awaited move, jump or configuration change runs; Update then returns early
        /// apart from a trigger press, which cancels through _Cts. ExecuteOptionButton and Update
        /// each clear it in their finally blocks.
        /// </summary>
        private bool _BlockUpdate;
        private bool _TouchPadPressed;
        private bool _ModeActive;

        private VrMenuPane _ConfigPane;
        private const double PaneWidth = 0.2;
        private const double PaneHeight = 0.2;
        private Mechanism _ActiveMechanism;
        private VrMenuPane _pane;
        private int _selectedActionButton;
        private string _PresentConfig = "";
        private string _NewConfig = "";
        private bool _ResetSelection;
        private bool _SelectConfigModeActive;
        /// <summary>
        /// Static toggles are shared by every MoveToMode instance and flipped by the command bar
        /// buttons registered in the static constructor; the pane buttons only reference those
        /// commands by id.
        /// </summary>
        private static bool _SelectConfigMode;
        private static bool _EnableJogMode;
        /// <summary>
        /// Value seen on the previous Update; a mismatch with _EnableJogMode is treated as the
        /// moment jog mode was switched, and both are then brought back in line.
        /// </summary>
        private bool _EnableJogModeLast;
        private static bool _PrioritizeAxis5;
        private bool _PrioritizeAxis5Last;
        private static bool _ValidateAllConfigurations;
        private bool _ValidateAllConfigurationsLast;
        /// <summary>
        /// Replaced by a new source before each move, so a trigger press or Deactivate cancels just
        /// the move currently in flight.
        /// </summary>
        CancellationTokenSource _Cts = new CancellationTokenSource();
        /// <summary>
        /// Phase of a move begun from a pane button: Started when it begins, ConfigRemoved once
        /// Update has cleared the config pane during the move, Complete or Failed after it ends
        /// (both at least 3, which Update settles as leftovers), and None afterwards or after a
        /// trigger cancel.
        /// </summary>
        private int _MoveToMode;
        private const int _MoveToModeNone = 0;
        private const int _MoveToModeStarted = 1;
        private const int _MoveToModeConfigRemoved = 2;
        private const int _MoveToModeComplete = 3;
        private const int _MoveToModeFailed = 4;

        private int _selectedConfiguration = 1;
        /// <summary>
        /// Enabled flags for configuration buttons; the nine slots match the nine-button cap in
        /// AddSolutionsToPane(RsJointTarget), and AddSingleSolutionsToPane uses slot 0.
        /// </summary>
        private bool[] _availableConfigurations = new bool[9];
        /// <summary>
        /// Builds the joint jog display at the controller pose and supplies the matrix where the
        /// config pane is placed.
        /// </summary>
        private VrJogTool _ConfigurationSelector = new VrJogTool();
        private Matrix4 _ViveControllerPosition = Matrix4.Identity;
        /// <summary>
        /// Member order must match the caption order in AddRightAttachedPane and the seven slots of
        /// _ActionButtonEnabled, because each member's int value is used both as the button index
        /// and as the flag index.
        /// </summary>
        private enum VrMovoToButton
        {
            ConvertToJ, ConvertToL, ConvertToC, MoveSameInst, MoveNextInst, MoveNextJ, ModPos
        }

        private bool[] _ActionButtonEnabled = new bool[7];
        private TempSegmentArrows _NewSegmentIndicator = new TempSegmentArrows();
        private const string _ConfigurationHeader = "Cfx Cf1 : Cf4 (Ax5) Cf6";
        /// <summary>
        /// Animation speed step that AnimateJumpToJointValuesAsync reads as 1 (slowest) to 10
        /// (fastest); Activate replaces the default of 5 with the host option.
        /// </summary>
        private int _SpeedSetting = 5;

        private string _Tip_MoveToMode = "Select instruction, press trigger to go";

        /// <summary>
        /// Restricts picking to toolpath geometry and accepts a hit only when it is a visible
        /// RsMoveInstruction, so hidden paths and other objects are not previewed or selected.
        /// </summary>
        public MoveToMode()
        {
            _picker.SelectionModes = SelectionModes.None | SelectionModes.Toolpath;
            _picker.Filter = pd =>
            {
                RsMoveInstruction visibleRsMove = pd.selectedObject as RsMoveInstruction;
                return visibleRsMove != null && visibleRsMove.Visible;
            };
        }

        /// <summary>
        /// Registers four command bar buttons once for the type. Their Exec handlers flip the
        /// static flags and their Update handlers report the enabled and checked state; the pane
        /// items in AddRightAttachedPane and AddSolutionsToPane refer to them by the same id
        /// strings, so the ids must match.
        /// </summary>
        static MoveToMode()
        {
            CommandBarButton configMenuCommand = new CommandBarButton("VrAWPP2ShowConfigMenu");
            configMenuCommand.Caption = "Show Configurations";
            configMenuCommand.ExecuteCommand += new ExecuteCommandEventHandler(VrAWPP2ShowConfigMenu_Exec);
            configMenuCommand.UpdateCommandUI += new UpdateCommandUIEventHandler(VrAWPP2ShowConfigMenu_Update);
            UIEnvironment.CommandBarControls.Add(configMenuCommand);

            CommandBarButton jObjDisableCommand = new CommandBarButton("VrAWPP2EnableJogMode");
            jObjDisableCommand.Caption = "Enable Jog";
            jObjDisableCommand.ExecuteCommand += new ExecuteCommandEventHandler(VrAWPP2EnableJogMode_Exec);
            jObjDisableCommand.UpdateCommandUI += new UpdateCommandUIEventHandler(VrAWPP2EnableJogMode_Update);
            UIEnvironment.CommandBarControls.Add(jObjDisableCommand);

            CommandBarButton PrioritizeAxis5 = new CommandBarButton("VrAWPP2_MoveTo_PrioritizeAxis5");
            PrioritizeAxis5.Caption = "Prioritize Axis 5";
            PrioritizeAxis5.ExecuteCommand += new ExecuteCommandEventHandler(VrAWPP2_MoveTo_PrioritizeAxis5_Exec);
            PrioritizeAxis5.UpdateCommandUI += new UpdateCommandUIEventHandler(VrAWPP2_MoveTo_PrioritizeAxis5_Update);
            UIEnvironment.CommandBarControls.Add(PrioritizeAxis5);

            CommandBarButton ValidateConfigurations = new CommandBarButton("VrAWPP2_MoveTo_ValidateAllConfigurations");
            ValidateConfigurations.Caption = "Validate All";
            ValidateConfigurations.ExecuteCommand += new ExecuteCommandEventHandler(VrAWPP2_MoveTo_ValidateAllConfigurations_Exec);
            ValidateConfigurations.UpdateCommandUI += new UpdateCommandUIEventHandler(VrAWPP2_MoveTo_ValidateAllConfigurations_Update);
            UIEnvironment.CommandBarControls.Add(ValidateConfigurations);
        }
    
        public override void Activate()
        {
            // get optionsvalues for animation speed
            double animationSpeed = 0;
            // The option may hold a fractional value; the cast on the next line truncates it, so
            // for example 5.7 becomes speed step 5.
            Options.TryGetValue("RobotStudio", "Mechanism.JumpToAnimationSpeed", out animationSpeed);
            _SpeedSetting = (int)animationSpeed;

            // add menu pane
            var session = Session;
            // The pane must exist before the tip at the end of this method, which is anchored to
            // _pane.
            AddRightAttachedPane(session);

            // create "temp" indicator tool
            Station activeStation = Station.ActiveStation;
            // A fresh indicator for each activation; Deactivate disposes it, and uses elsewhere go
            // through ?. in case it is already gone.
            _TempIndicatorTool = new IndicatorTool(activeStation, "ArcTempIndicator", AppSettings.IndicatorSize);
            var rc = session.RightController;
            _ConfigurationSelector = new VrJogTool();

            // May be null when no station, task or mechanism is active; Update retries the lookup
            // and subscription when the config pane is toggled.
            _ActiveMechanism = Station.ActiveStation?.ActiveTask?.Mechanism;

            if (_ActiveMechanism != null)
                _ActiveMechanism.JointValuesChanged += _ActiveMechanism_JointValuesChanged;

            _NewSegmentIndicator = new TempSegmentArrows();

            // Cleared so that a mode deactivated mid-move does not start out blocked or with a
            // pending reset.
            _ModeActive = true;
            _BlockUpdate = false;
            _ResetSelection = false;

            if(_pane != null)
                Session.UserInterface.ShowTip(_Tip_MoveToMode, _pane, false);
        }

        public override void Deactivate()
        {
            try
            {
                // Cleared first so the awaiting move paths in Update and ExecuteOptionButton, once
                // their move returns, see that the mode is gone and stop.
                _ModeActive = false;
                var session = Session;
                session.UserInterface.HideTip();
                _pickPreview.Clear(session);
                _NewSegmentIndicator.Clear();
                // Activate creates a new indicator, so dropping the reference here is enough after
                // disposal.
                _NewSegmentIndicator.Dispose();
                _NewSegmentIndicator = null;

                // Only a running move holds a token worth cancelling; the cancelled move then
                // returns to its awaiting caller, which exits on _ModeActive.
                if (_BlockUpdate)
                {
                    _Cts.Cancel();
                }
                _BlockUpdate = false;
                _ConfigurationSelector.ClearAll();
                _TempIndicatorTool?.Dispose();
                _TempIndicatorTool = null;
                if (_selector != null)
                {
                    _selector.Dispose();
                    _selector = null;
                }
                RemoveConfigPane(session);
                session.UserInterface.Panes.Remove(_pane);
                _pane = null;

                // Matches the += done in Activate or Update, so a deactivated mode stops reacting
                // to joint changes.
                if (_ActiveMechanism != null)
                    _ActiveMechanism.JointValuesChanged -= _ActiveMechanism_JointValuesChanged;
                _ActiveMechanism = null;

                _currentMoveInstruction = null;
                _SelectedMoveInstruction = null;
                _MoveToInstruction = null;
                
            }
            catch { }

        }

        private void AddRightAttachedPane(VrSession session)
        {
            _pane = VrTools.GetInterfaceMenuPane(session, SpectatorData.DemoModeActive, 0.18, 0.24);

            _pane.Items.Add(new VrMenuCommandButton("VrAWPP2ShowConfigMenu"));

            _pane.Items.Add(new VrMenuHeader("Change Motion Type"));
            string[] buttonCaptions = { "->J", "->L", "->C", "Same", "Next", "Next J", "ModPos" };
            // Headers are inserted before index 3 and before the last index: i = 3 adds "Move To"
            // ahead of "Same", and i = 6 adds "Modify Target" and the jog toggle ahead of
            // "ModPos".
            for (int i = 0; i < buttonCaptions.Length; i++)
            {
                if (i == (int)VrMovoToButton.MoveSameInst)
                {
                    _pane.Items.Add(new VrMenuHeader("Move To"));
                } else if (i == buttonCaptions.Length-1)
                {
                    _pane.Items.Add(new VrMenuHeader("Modify Target"));
                    _pane.Items.Add(new VrMenuCommandButton("VrAWPP2EnableJogMode"));
                }
                // A per-iteration copy is needed because a for loop variable is shared by all
                // iterations, so lambdas capturing i would all see 7 once the loop ends.
                int buttonIndex = i;
                // The enabled state is read from _ActionButtonEnabled whenever the button is
                // drawn, so the EnableDisable methods only have to update the array.
                _pane.Items.Add(new VrMenuButton(buttonCaptions[buttonIndex], enabledIfFunc: () => _ActionButtonEnabled[buttonIndex], clickAction: () =>
                {
                    ExecuteOptionButton(buttonIndex);
                }));
            }
            _selectedActionButton = -1;
        }

        /// <summary>
        /// Enables at most one motion-type conversion: a joint move to a robtarget may become
        /// linear, and a linear move that is not a process path may become joint, while ConvertToC
        /// stays off. Either is allowed only when the robot is at the target or an instruction is
        /// under the hand; with no selection or with jog mode on, all three are off.
        /// </summary>
        private void EnableDisableActionButtons(RsMoveInstruction CurrentInstruction, RsMoveInstruction SelectedInstruction, bool AtRobtarget)
        {
            if (SelectedInstruction != null && !_EnableJogMode)
            {_ActionButtonEnabled[(int)VrMovoToButton.ConvertToJ] = false;_ActionButtonEnabled[(int)VrMovoToButton.ConvertToL] = false;_ActionButtonEnabled[(int)VrMovoToButton.ConvertToC] = false;
                
                bool OkForActions = AtRobtarget || CurrentInstruction != null;
            MotionType selectedMotionType = SelectedInstruction.GetMotionType();
                if (selectedMotionType == MotionType.Joint && SelectedInstruction.HasToRobTarget())
                {
                    _ActionButtonEnabled[(int)VrMovoToButton.ConvertToL] = OkForActions;
                    return;
                }

                if (selectedMotionType == MotionType.Linear && !SelectedInstruction.IsProcessPath())
                {
                    _ActionButtonEnabled[(int)VrMovoToButton.ConvertToJ] = OkForActions;
                    return;
                }
                return;
                
            }
            _ActionButtonEnabled[(int)VrMovoToButton.ConvertToJ] = false;//Change Motion type
            _ActionButtonEnabled[(int)VrMovoToButton.ConvertToL] = false;
            _ActionButtonEnabled[(int)VrMovoToButton.ConvertToC] = false;
           
        }

        /// <summary>
        /// The move-to buttons follow AtRobtarget: they stay off until a move to the selected
        /// instruction has completed, and are off in jog mode or when nothing is selected.
        /// </summary>
        private void EnableDisableMoveButtons(RsMoveInstruction SelectedInstruction, bool AtRobtarget)
        {

            if(SelectedInstruction != null && !_EnableJogMode)
            {
                _ActionButtonEnabled[(int)VrMovoToButton.MoveSameInst] = AtRobtarget; 
                _ActionButtonEnabled[(int)VrMovoToButton.MoveNextInst] = AtRobtarget;
                _ActionButtonEnabled[(int)VrMovoToButton.MoveNextJ] = AtRobtarget;
            }
            else
            {
                _ActionButtonEnabled[(int)VrMovoToButton.MoveSameInst] = false; 
                _ActionButtonEnabled[(int)VrMovoToButton.MoveNextInst] = false;
                _ActionButtonEnabled[(int)VrMovoToButton.MoveNextJ] = false;
            }
        }

        /// <summary>
        /// The config menu is disabled in jog mode, and turning jog on also clears config mode, so
        /// the joint-jog config pane and target dragging are not active together.
        /// </summary>
        private static void VrAWPP2ShowConfigMenu_Update(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = !_EnableJogMode;
            e.Checked = _SelectConfigMode;
        }

        private static void VrAWPP2ShowConfigMenu_Exec(object sender, ExecuteCommandEventArgs e)
        {
            _SelectConfigMode = !_SelectConfigMode;
        }

        private static void VrAWPP2EnableJogMode_Update(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = _EnableJogMode;
        }

        private static void VrAWPP2EnableJogMode_Exec(object sender, ExecuteCommandEventArgs e)
        {
            _EnableJogMode = !_EnableJogMode;
            if (_EnableJogMode == true)
            {
                _SelectConfigMode = false;
            }
        }

        private static void VrAWPP2_MoveTo_PrioritizeAxis5_Update(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = _PrioritizeAxis5;
        }

        private static void VrAWPP2_MoveTo_PrioritizeAxis5_Exec(object sender, ExecuteCommandEventArgs e)
        {
            _PrioritizeAxis5 = !_PrioritizeAxis5;
        }

        private static void VrAWPP2_MoveTo_ValidateAllConfigurations_Update(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
            e.Checked = _ValidateAllConfigurations;
        }

        private static void VrAWPP2_MoveTo_ValidateAllConfigurations_Exec(object sender, ExecuteCommandEventArgs e)
        {
            _ValidateAllConfigurations = !_ValidateAllConfigurations;
        }

        /// <summary>
        /// Carries out one pane button. _BlockUpdate is raised for the whole call so Update ignores
        /// picks while moves are awaited; the finally block clears it and _selectedActionButton on
        /// every exit, including early returns and logged exceptions.
        /// </summary>
        private async Task ExecuteOptionButton(int buttonIndex)
        {
            try
            {
                _BlockUpdate = true;

                _selectedActionButton = buttonIndex;

                string circPoint = "";
                // Conversions run inside one undo step, turn their own button off, and set
                // _ResetSelection so the next Update drops the selection, hides the previews and
                // leaves jog mode.
                if (_SelectedMoveInstruction != null && _SelectedMoveInstruction.GetMotionType() == MotionType.Linear && buttonIndex == (int)VrMovoToButton.ConvertToJ)
                {
                    ArcHelperFunctions.WithUndo($"MotionType-> J: {_SelectedMoveInstruction.GetToTarget().Name}", () =>
                    {
                        circPoint = ArcHelperFunctions.ChangeMotionType(_SelectedMoveInstruction, MotionType.Joint);
                    });

                    _ActionButtonEnabled[buttonIndex] = false;
                    _ResetSelection = true;
                    return;
                }

                if (_SelectedMoveInstruction != null && _SelectedMoveInstruction.GetMotionType() == MotionType.Joint && buttonIndex == (int)VrMovoToButton.ConvertToL)
                {
                    ArcHelperFunctions.WithUndo($"MotionType-> L: {_SelectedMoveInstruction.GetToTarget().Name}", () =>
                    {
                        circPoint = ArcHelperFunctions.ChangeMotionType(_SelectedMoveInstruction, MotionType.Linear);
                    });

                    _ActionButtonEnabled[buttonIndex] = false;
                    _ResetSelection = true;
                    return;
                }

                if (_SelectedMoveInstruction != null && (buttonIndex == (int)VrMovoToButton.MoveSameInst || buttonIndex == (int)VrMovoToButton.MoveNextInst))
                {
                    // Same replays the selected instruction and Next advances to the one after it;
                    // when there is no next instruction nothing moves, and the finally block
                    // unblocks Update.
                    _MoveToMode = _MoveToModeStarted;
                    _RobotAtTarget = false;
                    RsMoveInstruction mi = buttonIndex == (int)VrMovoToButton.MoveSameInst ? _SelectedMoveInstruction : _SelectedMoveInstruction.GetNextMoveInstruction();

                    if (mi == null) return;//next null

                    _SelectedMoveInstruction = mi;
                    _MoveToInstruction = _SelectedMoveInstruction;

                    // A new token source per move, so a trigger press in Update cancels exactly
                    // this move.
                    _Cts = new CancellationTokenSource();
                    SegmentMoveResult segResult =
                    await VrExecuteMoveTo(_SelectedMoveInstruction, _Cts.Token, _SpeedSetting, false);

                    // Deactivate may have run while the move was awaited; in that case nothing
                    // else is touched.
                    if (_ModeActive)
                    {
                        ArcHelperFunctions.WithUndo("Set Selected Instruction", () =>
                        {
                            ArcHelperFunctions.SetAsSelectedObject(_MoveToInstruction);
                        });

                        RsTask task = _MoveToInstruction.GetInternalParentOfType<RsTask>();
                        RsWorkObject wObj = _MoveToInstruction.GetWorkObject();
                        // The active work object is switched only when its name differs, which
                        // avoids an undo entry when the right one is already active.
                        if (wObj != null && task.ActiveWorkObject.Name != wObj.Name)
                        {
                            ArcHelperFunctions.WithUndo($"Set ActiveWorkObject {wObj.Name}", () =>
                            {
                                task.ActiveWorkObject = wObj;
                            });
                        }

                        // A completed move leaves _RobotAtTarget true and the phase Complete, so
                        // the next Update rebuilds the config pane for this instruction if config
                        // mode is on.
                        _RobotAtTarget = segResult.Complete;
                        
                        if (segResult.Complete)
                        {
                            //OK done! now pass on to --> if (_RobotAtTarget). Done on update tic.
                            _currentMoveInstruction = _SelectedMoveInstruction;
                            _MoveToMode = _MoveToModeComplete;
                        }
                        else
                        {
                            // On failure the target is marked: a cancelled robtarget move shows as
                            // unreachable, any other robtarget failure shows the target in its
                            // configuration colour, and joint targets get a joint marker; the
                            // phase becomes Failed so Update settles it.
                            if (_MoveToInstruction.HasToRobTarget())
                            {
                                //Here we need to find desired or present config.
                                if (segResult.Canceled)
                                {
                                    _TempIndicatorTool?.Show(_MoveToInstruction.GetToTarget().Transform.GlobalMatrix, 
                                                            ReachabilityState.Unreachable, 
                                                            _MoveToInstruction.GetVrInformationString("Move Canceled"), 
                                                            true);
                                }
                                else
                                {
                                    _TempIndicatorTool?.Show(_MoveToInstruction.GetToTarget(), 
                                                            _MoveToInstruction.GetToRobTargetConfigurationColor(), 
                                                            _MoveToInstruction.GetVrInformationString("Move Failed"), 
                                                            true);
                                }
                            }
                            else
                            {
                                RsJointTarget jt = _MoveToInstruction.GetToJointTarget();
                                _TempIndicatorTool?.ShowJointTarget(jt.GetGlobalMatrix(), _MoveToInstruction.GetVrInformationString(""), true);
                            }
                            _MoveToMode = _MoveToModeFailed;
                        }
                        return;
                    }
                    return;

                }
                //Move to all segments
                if (_SelectedMoveInstruction != null &&  buttonIndex == (int)VrMovoToButton.MoveNextJ)
                {
                    // Walks forward through the path one segment at a time. Joint segments carry
                    // on unless cancelled, even when they fail, while linear or circular segments
                    // carry on only when they complete. Example: J ok, L ok, L fails stops on the
                    // second L with a Failed result, and reaching the end of the path stops with
                    // the last segment's result.
                    bool loop = false;

                    SegmentMoveResult currentSegmentResult = new SegmentMoveResult();
                    bool LastSegmentSucceeded = false;

                    _RobotAtTarget = false;
                    _MoveToMode = _MoveToModeStarted;
                    do
                    {
                        RsMoveInstruction nextMi = _SelectedMoveInstruction.GetNextMoveInstruction();
                        LastSegmentSucceeded = false;

                        if (nextMi == null)
                        {
                            loop = false;
                            break;
                        }

                        _SelectedMoveInstruction = nextMi;
                        _MoveToInstruction = _SelectedMoveInstruction;
                        _Cts = new CancellationTokenSource();
                        currentSegmentResult = 
                            await VrExecuteMoveTo(_SelectedMoveInstruction, _Cts.Token, _SpeedSetting, false);

                        // Deactivated during the move: leave at once.
                        if (!_ModeActive)
                        {
                            if (loop)
                                _BlockUpdate = false;

                            return;
                        }

                        LastSegmentSucceeded = currentSegmentResult.Complete;
                        if (_SelectedMoveInstruction.GetMotionType() == MotionType.Joint && !currentSegmentResult.Canceled)
                            loop = true;

                        else if (LastSegmentSucceeded)// for L,C point to point
                            loop = true;
                        else
                            loop = false;
                        

                    } while (loop);

                    ArcHelperFunctions.WithUndo("Set Selected Instruction", () =>
                    {
                        ArcHelperFunctions.SetAsSelectedObject(_MoveToInstruction);
                    });
                    
                    RsTask task = _MoveToInstruction.GetInternalParentOfType<RsTask>();
                    RsWorkObject wObj = _MoveToInstruction.GetWorkObject();
                    if (wObj != null && task.ActiveWorkObject.Name != wObj.Name)
                    {
                        ArcHelperFunctions.WithUndo($"Set ActiveWorkObject {wObj.Name}", () =>
                        {
                            task.ActiveWorkObject = wObj;
                        });
                    }

                    // The outcome of the last attempted segment decides the final state and the
                    // marker, just as for Same and Next.
                    if (currentSegmentResult.Complete)
                    {
                        _RobotAtTarget = true;
                        _currentMoveInstruction = _SelectedMoveInstruction;
                        _MoveToMode = _MoveToModeComplete;
                    }
                    else
                    {
                        _MoveToMode = _MoveToModeFailed;
                        if (_MoveToInstruction.HasToRobTarget())
                        {
                            if (currentSegmentResult.Canceled)
                            {
                                _TempIndicatorTool?.Show(_MoveToInstruction.GetToTarget().Transform.GlobalMatrix, 
                                                        ReachabilityState.Unreachable, 
                                                       _MoveToInstruction.GetVrInformationString("Move Canceled"), 
                                                        true);
                            }
                            else
                            {
                                _TempIndicatorTool?.Show(_MoveToInstruction.GetToTarget(), 
                                                        _MoveToInstruction.GetToRobTargetConfigurationColor(), 
                                                        _MoveToInstruction.GetVrInformationString("Move Failed"), 
                                                        true);
                            }
                        }
                        else
                        {
                            RsJointTarget jt = _MoveToInstruction.GetToJointTarget();
                            _TempIndicatorTool?.ShowJointTarget(jt.GetGlobalMatrix(), 
                                                                _MoveToInstruction.GetVrInformationString(""), 
                                                                true);
                        }
                    }

                    return;
                }
                //Mod pos
                if (_MoveToInstruction != null && buttonIndex == (int)VrMovoToButton.ModPos)
                {
                    _NewSegmentIndicator.Clear();
                    RsTask task = _MoveToInstruction.GetInternalParentOfType<RsTask>();
                    var tool = task.ActiveTool;
                   Matrix4 ToolAtNew = tool.Frame.GlobalMatrix;

                    if (_MoveToInstruction.HasToRobTarget())
                    {
                        var RsTarget = _MoveToInstruction.GetToTarget().Transform.GlobalMatrix;

                        // Distances are in metres, so 0.002 is 2 mm. A tool 1.5 mm from the target
                        // keeps the stored position and takes only the tool's orientation, while
                        // one 3 mm away replaces both.
                        var Distance = ToolAtNew.Translation;
                        Distance = Distance.Subtract(RsTarget.Translation);
                        if (Distance.Length() <= 0.002)//within 2 mm only the orientation is updated
                        {
                            ModPosSelectedTarget("ModPos", _MoveToInstruction, false, true, true);
                        }
                        else
                        {
                            ModPosSelectedTarget("ModPos", _MoveToInstruction, true, true, true);
                        }
                    }
                    else
                    {
                        // Joint targets take the mechanism's present joint values and external
                        // axes instead.
                        ModPosSelectedJointTarget("ModPos", _MoveToInstruction, true);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.AddMessage(new LogMessage("ExecuteOptionButton Error " + ex.Message));
            }
            finally
            {
                _selectedActionButton = -1;
                _BlockUpdate = false;
            }
        }
       
        /// <summary>
        /// Steps run in order: blocked-state handling, leftovers of a button move, a requested
        /// reset, the jog-mode switch and target drift, the speed selector, the config pane,
        /// picking, a configuration chosen in the selector, a selection change, a trigger-started
        /// move, and button enabling. Several early returns skip the later steps for that call.
        /// </summary>
        public override async void Update(VrUpdateArgs args)
        {
            SpectatorData.UpdateAvatar(args);
            // Input is left unhandled only in jog mode with no move running.
            if (_EnableJogMode == false || _BlockUpdate == true)
                args.Handled = true; // stop Rs take control of the viveController

            var session = Session;
            var rc = session.RightController;

            _TempIndicatorTool?.ClearAfterDelay();

            // While blocked, a trigger press cancels the running move. Otherwise, the first call
            // after a button move starts clears the config pane items once and advances the phase
            // to ConfigRemoved, so this is not repeated.
            if (_BlockUpdate)
            {
                if (args.PrimaryTriggerDownEvent)
                {
                    _Cts.Cancel();
                    _MoveToMode = _MoveToModeNone;
                }
                else if(_MoveToMode == _MoveToModeStarted)
                {
                    if (_SelectConfigModeActive)
                        RemoveConfigPaneItems();

                    _MoveToMode = _MoveToModeConfigRemoved;
                }

                return;
            }

            // Settles a button move that has ended: with a pane present, it is rebuilt for the
            // selected instruction if config mode is on and emptied if not; either way the phase
            // returns to None.
            if(_MoveToMode >= _MoveToModeComplete)//leftovers from last selection
            {
                if (_ConfigPane != null)
                {
    
                    if (_SelectConfigMode)
                    {
                        await ShowRobotConfigurationPane(session, _SelectedMoveInstruction, PaneWidth, PaneHeight, _ConfigurationSelector.PaneLocation(PaneWidth, PaneHeight));
                    }
                    else
                        RemoveConfigPaneItems();
                }
                _MoveToMode = _MoveToModeNone;
            }

            // Reset requested by a motion-type conversion: forget the selection and the at-target
            // state, clear the previews, the host's selection and the config pane, and leave jog
            // mode.
            if (_ResetSelection)
            {
                _ResetSelection = false;
                _RobotAtTarget = false;
                _pickPreview.Clear(session);
                _TempIndicatorTool?.Clear();
                _currentMoveInstruction = null;
                _SelectedMoveInstruction = null;
                Selection.SelectedObjects.Clear();
                _MoveToMode = _MoveToModeNone;
                if (_ConfigPane != null)
                {
                    RemoveConfigPaneItems();
                }
                _EnableJogMode = false;//return to select instruction mode
            }

            // Reacts once to each jog-mode switch. Turning it on with a moved-to instruction shows
            // the ModPos arrow and records the target's matrix as the drift baseline. Turning it
            // off, or on with no such instruction, hides the arrow and disables ModPos, and the
            // call ends there.
            if (_EnableJogMode != _EnableJogModeLast)
            {
                _EnableJogModeLast = _EnableJogMode;
                if (_EnableJogMode == true && _MoveToInstruction != null)
                {
                    UpdateModPosArrow();

                    if (_MoveToInstruction.HasToRobTarget())
                        _SelectedTargetGlobalMatrixLast = _MoveToInstruction.GetToTarget().Transform.GlobalMatrix;
                }
                else //turning off
                {
                    _NewSegmentIndicator.Clear();
                    _ActionButtonEnabled[(int)VrMovoToButton.ModPos] = false;
                }
                return;
            }

            // Jumps the robot whenever the target has drifted at least 1 mm from the baseline. The
            // baseline advances only on a jump, so small moves add up: two drags of 0.6 mm trigger
            // a jump at 1.2 mm.
            if (_EnableJogMode == true && _MoveToInstruction != null && _MoveToInstruction.HasToRobTarget())
            {
                var sfe = _MoveToInstruction.GetToTarget().Transform.GlobalMatrix;
                var dist = sfe.Translation;
                var distLast = _SelectedTargetGlobalMatrixLast.Translation;
                dist = dist.Subtract(distLast); // distance moved 1 mm? move robot to the new position

                if (dist.Length() >= 0.001)
                {
                    _pickPreview.Clear(session);
                    _TempIndicatorTool?.Clear();
                    _NewSegmentIndicator?.Clear();
                    _BlockUpdate = true;
                    // The baseline is updated even when the target is unreachable, so the same
                    // pose is not retried on every call; the unreachable marker is shown at the
                    // target's matrix.
                    var jumpResult = await _MoveToInstruction.GetToTarget().JumpToRobotOnlyAsync(_MoveToInstruction.GetToolData(), false, ConfigurationMode.KeepToolDataCfgAndSwitchConfiguration);

                    if(jumpResult == JumpResult.TargetUnreachable)
                        _TempIndicatorTool?.Show(sfe, ReachabilityState.Unreachable,"", false);

                    _SelectedTargetGlobalMatrixLast = sfe;
                    _BlockUpdate = false;
                    return;
                }
            }

            // The speed selector is created on demand here, after the trigger path disposed it for
            // a move.
            if (_selector == null)
            {
                VrTools.ShowAnimationSpeedScrollSelector(session.RightController, ref _selector, _SpeedSetting);
            }

            if (_selector != null)
            {
                // Returns true when the user changed the value, which is then copied into
                // _SpeedSetting for later moves.
                bool add = _selector.Update(args);
                if (add)
                {
                    VrTools.UpdateAnimationSpeedSetting(_selector, ref _SpeedSetting);
                }
            }

            try
            {
       
                // && binds tighter than ||, so the pane is rebuilt when config mode was toggled,
                // or when the helper reports an external tool location event while config mode is
                // on.
                if (_SelectConfigModeActive != _SelectConfigMode || VrTools.UpdateExternalToolLocationEvent(args) && _SelectConfigMode == true)
                {
                    _SelectConfigModeActive = _SelectConfigMode;

                    // Retries the mechanism lookup that Activate may have failed, subscribing once
                    // a mechanism exists.
                    if (_ActiveMechanism == null)
                    {
                        _ActiveMechanism = Station.ActiveStation?.ActiveTask?.Mechanism;

                        if (_ActiveMechanism != null)
                            _ActiveMechanism.JointValuesChanged += _ActiveMechanism_JointValuesChanged;
                    }

                    _ConfigurationSelector?.ClearAll();

                    // The config pane is kept only for a serial robot with config mode on;
                    // otherwise it is removed entirely.
                    if (_ActiveMechanism == null || !_SelectConfigModeActive || _ActiveMechanism.MechanismType != MechanismType.SerialRobot)
                    {
                        RemoveConfigPane(session);
                    }
                    else
                    {
                        // The joint jog display and the pane are anchored at the right
                        // controller's present pointer pose.
                        _ViveControllerPosition = rc.PointerTransform;

                        _ConfigurationSelector.AddRobotJointJog(_ActiveMechanism, _ViveControllerPosition);
                        _ConfigurationSelector.SetAxesValues(_ActiveMechanism);

                        if (_ConfigPane == null)
                        {
                            _ConfigPane = new VrMenuPane(null, PaneWidth, PaneHeight);
                            session.UserInterface.Panes.Add(_ConfigPane);
                        }
                        _ConfigPane.Matrix = _ConfigurationSelector.PaneLocation(PaneWidth, PaneHeight);

                        // Configurations are listed only when the robot has reached the selected
                        // instruction.
                        if (_RobotAtTarget && _SelectedMoveInstruction != null)
                        {
                            await ShowRobotConfigurationPane(session, _SelectedMoveInstruction, PaneWidth, PaneHeight, _ConfigurationSelector.PaneLocation(PaneWidth, PaneHeight));
                        }

                    }
                }

         
                // Chooses the instruction under the hand. After reaching a target, the helper may
                // offer the following instruction near the hand; touching the hand controller
                // keeps the current one; failing both, the nearest visible instruction is picked,
                // which may be null.
                RsMoveInstruction ItemAtHand = null;
                //search next move from vrpick last move
                if (_currentMoveInstruction != null)
                {
                    RsMoveInstruction nextMiInst = null;
                    if (_RobotAtTarget && ArcHelperFunctions.GetNextMoveInstruction(session, _picker, _pickPreview, _currentMoveInstruction, out nextMiInst))
                    {
                        ItemAtHand = nextMiInst;
                        _pickedPos = rc.PointerTransform.Translation;
                    }
                    else if (VrTools.VrHandControllerTouched(args))
                    {
                        ItemAtHand = _currentMoveInstruction;
                    }
                }
                if (ItemAtHand == null)
                    ItemAtHand = ArcHelperFunctions.GetPickedMoveInstruction(session, _picker, _pickPreview); 


                // A configuration chosen in the selector built by AddSolutionsToPane. Its name is
                // looked up in _ConfigurationDatas, and if it has joint values and an instruction
                // is selected, the target gets that configuration and the robot animates to it at
                // the current speed.
                if (VrDataList.ConfigurationSelector.Updated)
                {
                    VrDataList.ConfigurationSelector.Updated = false;
                    var NewConfiguration = _ConfigurationDatas.GetConfigurationDataByConfigurationDataString(VrDataList.ConfigurationSelector.GetSelectedtName());
                    if (NewConfiguration.GetJointValues() != null)
                    {
                        if (_SelectedMoveInstruction != null)//NewConfiguration by scrollSelector only, then to robot!
                        {
                            _BlockUpdate = true;
                            await SetConfiguration(_SelectedMoveInstruction, NewConfiguration, _SpeedSetting);
                            Logger.AddMessage("New Config: "+VrDataList.ConfigurationSelector.GetSelectedtName(), LogMessageSeverity.Debug);
                        }
                    
                    }
                }

                //no change of pick selection as long as jog mode on  = EnableJogMode
                if (ItemAtHand != _currentMoveInstruction && _EnableJogMode == false)
                {
                    _currentMoveInstruction = ItemAtHand;//last found at hand

                    RsJointTarget jt;
                    if (_currentMoveInstruction != null)
                    {
                        _RobotAtTarget = false;
                        _SelectedMoveInstruction = _currentMoveInstruction;
                        if (_ConfigPane != null)
                        {
                            RemoveConfigPaneItems();
                        }
                        _pickedPos = rc.PointerTransform.Translation;
                        _BlockUpdate = true;
                        if (_SelectedMoveInstruction.HasToRobTarget())
                        {
                            _TempIndicatorTool?.Show(_currentMoveInstruction.GetToTarget(), _currentMoveInstruction.GetToRobTargetConfigurationColor(), _currentMoveInstruction.GetVrInformationString(""), false);

                        }
                        else
                        {
                            jt = ItemAtHand.GetToJointTarget();
                            _TempIndicatorTool?.ShowJointTarget(jt.GetGlobalMatrix(), _currentMoveInstruction.GetVrInformationString(""), false);

                        }

                    }
                    else
                    {
                        _pickPreview.Clear(session);
                        _TempIndicatorTool?.Clear();
                    }

                }
                //No Jog Mode
                if (_currentMoveInstruction != null && _selector != null && !_EnableJogMode &&
                    args.PrimaryTriggerDownEvent)  //move
                {
                    _MoveToInstruction = _currentMoveInstruction;

                    if (_selector != null)
                    {
                        _selector.Dispose();
                        _selector = null;
                    }
                    _pickPreview.Clear(session);
                    _TempIndicatorTool?.Clear();
                    RemoveConfigPaneItems();

                    ArcHelperFunctions.WithUndo("Set Selected Instruction", () =>
                    {
                        ArcHelperFunctions.SetAsSelectedObject(_MoveToInstruction);
                    });

                    RsTask task = _MoveToInstruction.GetInternalParentOfType<RsTask>();
                    RsWorkObject wObj = _MoveToInstruction.GetWorkObject();
                    if (wObj != null && task.ActiveWorkObject.Name != wObj.Name)
                    {
                        ArcHelperFunctions.WithUndo($"Set ActiveWorkObject {wObj.Name}", () =>
                        {
                            task.ActiveWorkObject = wObj;
                        });
                    }


                    _BlockUpdate = true;
                    _Cts = new CancellationTokenSource();
                    SegmentMoveResult segResult = 
                        await VrExecuteMoveTo(_MoveToInstruction, _Cts.Token, _SpeedSetting, true);

                    if (!_ModeActive)
                        return;

                    if (segResult.Complete)
                    {
                        _RobotAtTarget = true;
                        if (_SelectConfigModeActive)
                        {
                            _ConfigurationSelector.SetAxesValues(_ActiveMechanism);
                            // The pane's result becomes _RobotAtTarget; it is false only when the
                            // instruction is null.
                            _RobotAtTarget = await ShowRobotConfigurationPane(session, _MoveToInstruction, PaneWidth, PaneHeight, _ConfigurationSelector.PaneLocation(PaneWidth, PaneHeight));
                        }
                        if (!_ModeActive)
                            return; // if something went wrong during update
                    }
                    else
                    {
                        // Failure markers follow the same rules as the pane-button moves:
                        // cancelled or failed robtargets, or a joint marker for joint targets.
                        if (_MoveToInstruction.HasToRobTarget())
                        {
                            //Here we need to find desired or present config.
                            if (segResult.Canceled)
                            {
                                _TempIndicatorTool?.Show(_MoveToInstruction.GetToTarget().Transform.GlobalMatrix,
                                    ReachabilityState.Unreachable, _MoveToInstruction.GetVrInformationString("Move Canceled"), true);
                            }
                            else
                            {
                                _TempIndicatorTool?.Show(_MoveToInstruction.GetToTarget(),
                                    _MoveToInstruction.GetToRobTargetConfigurationColor(), _MoveToInstruction.GetVrInformationString("Move Failed"), true);
                            }
                        }
                        else
                        {
                            RsJointTarget jt = _MoveToInstruction.GetToJointTarget();
                            _TempIndicatorTool?.ShowJointTarget(jt.GetGlobalMatrix(), _MoveToInstruction.GetVrInformationString(""), true);

                        }
                    }
                   
                }

                // Recomputed only when an Update call reaches this point; early returns leave the
                // buttons as they were.
                EnableDisableMoveButtons(_SelectedMoveInstruction, _RobotAtTarget);
                EnableDisableActionButtons(_currentMoveInstruction, _SelectedMoveInstruction, _RobotAtTarget);

                ItemAtHand = null;
            }
            catch (Exception ex)
            {
                Logger.AddMessage(new LogMessage("Update Error " + ex.Message));
            }
            finally
            {
                _BlockUpdate = false;//fix for return after option button
            }
        }
        private void SetWandToSelectMoveToSpeed(VrHandController RightHandController, VrScrollSelector ScrollSelector, int PresentAnimationSpeed)
        {
            if(ScrollSelector != null)
            {
                ScrollSelector.Dispose();
                ScrollSelector = null;
            }
            List<string> animationSpeeds = new List<string> {"1", "2", "3", "4", "5", "6", "7", "8", "9", "10" };
            ScrollSelector = new VrScrollSelector(RightHandController, "Animation Speed", animationSpeeds, animationSpeeds[PresentAnimationSpeed - 1]);
        }

        /// <summary>
        /// Fills the config pane for an instruction and returns true, or false only for a null
        /// instruction. A joint move to a robtarget lists every configuration the mechanism returns
        /// for that instruction, other robtarget moves show the target's stored configuration
        /// alone, and joint targets list the mechanism-level solutions. When no solutions come
        /// back, the pane is positioned but its items are left as they were.
        /// </summary>
        private async Task<bool> ShowRobotConfigurationPane(VrSession session, RsMoveInstruction MoveInstruction, double Width, double Height, Matrix4 Location)
        {
            if (MoveInstruction == null) return false;

            RsTask Task = MoveInstruction.GetInternalParentOfType<RsTask>();
            
            if (_ConfigPane == null)
            {
                _ConfigPane = new VrMenuPane(null, Width, Height);
                session.UserInterface.Panes.Add(_ConfigPane);
            }

            _ConfigPane.Matrix = Location;

            Mechanism mech = Task.Mechanism;

            if(MoveInstruction.HasToRobTarget())
            {
                RsTarget target = MoveInstruction.GetToTarget();
                if (MoveInstruction.GetMotionType() == MotionType.Joint)
                {
                    var solutions = await mech.GetAllConfigurationsAsync(MoveInstruction, true);

                    if (solutions != null && solutions.Length > 0)
                    {
                        ConfigurationData presentConfig = MoveToHelper.GetReferenceConfiguration(MoveInstruction, false, true);

                        // Built from the solutions, the target's stored configuration, the
                        // reference configuration and the shared axis-5 flag; IndexInitialConfig
                        // then gives the entry to preselect.
                        _ConfigurationDatas = new PpConfigurationSelectionTools(solutions, target.RobTarget.ConfigurationData, presentConfig, target.Name, true, _PrioritizeAxis5);

                        RsMoveInstruction nextInstruction = MoveInstruction.GetNextMoveInstruction();

                        // With validation on and a linear or circular move next, reachability of
                        // those segments is checked against the candidates, and the resulting
                        // initial configuration is written to the targets in one undo step.
                        if (_ValidateAllConfigurations && nextInstruction != null)
                        {
                            var motionType = nextInstruction.GetMotionType();
                            if (motionType ==  MotionType.Linear ||
                                motionType == MotionType.Circular)
                            {
                                await MoveToHelper.CheckReachabilityForLinearCircSegments(MoveInstruction, _ConfigurationDatas);
                                var initialConfig = _ConfigurationDatas.InitialConfig();
                                ArcHelperFunctions.WithUndo(
                                    $"Updated segment configuration: {MoveInstruction.GetToTarget().Name}", () =>
                                    {
                                        MoveToHelper.UpdateTargetConfigurations(initialConfig);
                                    });
                            }
                        }

                        _selectedConfiguration = _ConfigurationDatas.IndexInitialConfig;

                        AddSolutionsToPane();
                    }
                }
                else
                {
                    _selectedConfiguration = 0;
                    AddSingleSolutionsToPane(target);
                }
            }
            else
            {
                RsJointTarget jt = MoveInstruction.GetToJointTarget();
                var solutions = await mech.GetAllConfigurationsAsync(true);
                if (solutions != null && solutions.Length > 0)
                {
                    ConfigurationData presentConfig = MoveToHelper.GetReferenceConfiguration(MoveInstruction, false, true);
                    _ConfigurationDatas = new PpConfigurationSelectionTools(solutions, mech.GetConfiguration(), presentConfig, jt.Name, true, _PrioritizeAxis5);
                    _ConfigurationDatas.GetSolutionList();

                    _selectedConfiguration = _ConfigurationDatas.IndexInitialConfig;

                    AddSolutionsToPane(jt);
                }
            }
            return true;
        }

        private void AddSingleSolutionsToPane(RsTarget Target)
        {
            RemoveConfigPaneItems();
            _ConfigPane.Items.Add(new VrMenuHeader(_ConfigurationHeader));
            PpConfigurationSolution cd = new PpConfigurationSolution(Target.RobTarget.ConfigurationData);
            int caption = 0;
            _availableConfigurations[caption] = true;
            _ConfigPane.Items.Add(new VrMenuButton(caption.ToString() + " " + cd.MenuLabel(),
                enabledIfFunc: () => _availableConfigurations[caption],
                clickAction: () =>
                {
                    SetConfigurationSingle(Target, caption);
                }));
        }

        /// <summary>
        /// Lists the names of at most the first 20 configurations, plus the initial one if it is
        /// not among them, so up to 21 entries. Example: with 25 solutions and the initial one in
        /// 23rd place, the first 20 names plus that one are shown. The selector callback sets
        /// NamesListIndex from the chosen display name, and Update later checks the selector's
        /// Updated flag.
        /// </summary>
        private void AddSolutionsToPane()
        {
            RemoveConfigPaneItems();
            _ConfigPane.Items.Add(new VrMenuHeader(_ConfigurationHeader));
            List<string> _ConfNames = new List<string>();

            for (int i = 0; i < 20; i++)
            {
                if (i < _ConfigurationDatas.ConfigurationDatas.Count)
                    _ConfNames.Add(_ConfigurationDatas.ConfigurationDatas[i].ToString());
                else
                    break;
            }
            PpConfigurationSolution initial = _ConfigurationDatas.InitialConfig();

            if (!_ConfNames.Contains(initial.ToString()))
                _ConfNames.Add(initial.ToString());

            VrDataList.ConfigurationSelector.Init(_ConfNames, initial.ToString());
            var _displayNames = VrDataList.ConfigurationSelector.DisplayNames;
            _ConfigPane.Items.Add(new VrMenuSelector(VrDataList.ConfigurationSelector.GetSelectedtDisplayName(), _displayNames, s => VrDataList.ConfigurationSelector.NamesListIndex = _displayNames.IndexOf(s)));

            // The axis-5 and validate toggles are read when this list is built, so they apply to
            // the next rebuild.
            _ConfigPane.Items.Add(new VrMenuNewLine());
            _ConfigPane.Items.Add(new VrMenuCommandButton("VrAWPP2_MoveTo_PrioritizeAxis5"));
            _ConfigPane.Items.Add(new VrMenuNewLine());
            _ConfigPane.Items.Add(new VrMenuCommandButton("VrAWPP2_MoveTo_ValidateAllConfigurations"));

        }
        /// <summary>
        /// Adds up to nine buttons, one per available solution, matching the nine slots of
        /// _availableConfigurations; caption is copied so each click passes its own index.
        /// </summary>
        private void AddSolutionsToPane(RsJointTarget jointTarget)
        {
            RemoveConfigPaneItems();

            _ConfigPane.Items.Add(new VrMenuHeader(_ConfigurationHeader));
            for (int i = 0; i < 9; i++)
            {
                if (i < _ConfigurationDatas.ConfigurationDatas.Count)
                {
                    PpConfigurationSolution cd = _ConfigurationDatas.ConfigurationDatas[i];
                    int caption = i;
                    _availableConfigurations[i] = true;
                    _ConfigPane.Items.Add(new VrMenuButton(caption.ToString() + " " + cd.MenuLabel(), enabledIfFunc: () => _availableConfigurations[caption], clickAction: () =>
                    {
                        SetConfiguration(jointTarget, caption);
                    }));
                }
            }

        }

        private void SetConfigurationSingle(RsTarget target, int confOctal)
        {

        }

        /// <summary>
        /// Writes the new configuration into the instruction's target, as configuration data for a
        /// robtarget or as joint values for a joint target, in one undo step. It then animates the
        /// task's mechanism to those joint values, and the result comes from
        /// AnimateJumpToJointValuesAsync.
        /// </summary>
        private async Task<bool> SetConfiguration(RsMoveInstruction MvInstr, ConfigurationData NewConfiguration, double AnimationSpeedSetting)
        {

            RsTask task = MvInstr.GetInternalParentOfType<RsTask>();

            RsRobTarget rt;
            if (MvInstr.HasToRobTarget())
            {
                rt = MvInstr.GetToRobTarget();
                ArcHelperFunctions.WithUndo($"Change Config {rt.Name}",()=>
                {
                    rt.ConfigurationData = NewConfiguration;
                });

            }
            else
            {
                RsJointTarget jt = MvInstr.GetToJointTarget();
                var robAxValues = new RobotAxisValues(NewConfiguration.GetJointValues());
                ArcHelperFunctions.WithUndo($"Change Config {jt.Name}", () =>
                {
                    jt.SetRobotAxes(robAxValues, true);
                });
            }

            return await AnimateJumpToJointValuesAsync(task.Mechanism, NewConfiguration.GetJointValues(), AnimationSpeedSetting);
        }

        private async Task JumpFireAndForget(RsTarget target)
        {
            try
            {
                await VrHelper.AnimateJumpAsync(target);
            }
            catch (Exception e )
            {
                ApplicationLogger.LogException(e);
            }
        }
        /// <summary>
        /// Stores the chosen index and writes that solution's joint values into the joint target
        /// under undo; the robot itself is not moved.
        /// </summary>
        private void SetConfiguration(RsJointTarget jointTarget, int confOctal)
        {
            _selectedConfiguration = confOctal;

            PpConfigurationSolution vrConfig = _ConfigurationDatas.ConfigurationDatas[_selectedConfiguration];
            var robAxValues = new RobotAxisValues(vrConfig.ConfigurationData.GetJointValues());

            ArcHelperFunctions.WithUndo($"Change Config {jointTarget.Name}", () =>
            {
                jointTarget.SetRobotAxes(robAxValues, true);
            });


        }

        /// <summary>
        /// Animates the mechanism from its present joint values to targetValues with the mechanism
        /// highlighted, and returns true even when an exception was logged.
        /// </summary>
        public static async Task<bool> AnimateJumpToJointValuesAsync(Mechanism Mech, double[] targetValues, double AnimationSpeedSetting)
        {
            double[] initialValues;

            try
            {
                // Speed 1 gives (1 - 0) * 5 + 0.5 = 5.5, speed 10 gives (1 - 1) * 5 + 0.5 = 0.5,
                // and speed 5 gives (1 - 4/9) * 5 + 0.5 ≈ 3.28, so higher steps animate faster.
                double duration = (1 - (AnimationSpeedSetting - 1) / 9) * 5 + 0.5;

                initialValues = Mech.GetJointValues();
                Mech.Highlight(true, Mech.Color);

                // Each animation step interpolates between the start and target values by t and
                // waits for the joint update to finish before the step returns.
                await global::RobotStudio.API.Internal.ApiServices.Graphics.Animation.Animate(t => Mech.SetJointValuesAsync(RobotAnimator.InterpolateArray(initialValues, targetValues, t), false).Wait(), duration, "VR robot move");

                Mech.Highlight(false, Mech.Color);

            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e);
            }
            return true;
        }
        /// <summary>
        /// Nulling _ConfigPane makes the next show create and add a new pane.
        /// </summary>
        private void RemoveConfigPane(VrSession session)
        {
            if (_ConfigPane != null)
            {
                RemoveConfigPaneItems();
                session.UserInterface.Panes.Remove(_ConfigPane);
                _ConfigPane = null;
            }
        }

        private void RemoveConfigPaneItems()
        {
            if (_ConfigPane != null)
            {
                // Removed from the end so the remaining indices stay valid while the list shrinks.
                for (int i = _ConfigPane.Items.Count - 1; i >= 0; i--)
                {
                    _ConfigPane.Items.Remove(_ConfigPane.Items[i]);
                }
            }
        }

        private Vector3 GetPickedPosition(VrSession session)
        {
            PickData pickData = _picker.PickNearest(session);
            _pickPreview.Update(session, pickData);
            return pickData.snapPos;//snap position
        }

        /// <summary>
        /// Moves to one instruction through MoveToHelper and logs a cancellation. After a complete
        /// move, it writes the configuration actually reached into the instruction's target, as one
        /// undo step, only when the helper reports that it differs.
        /// </summary>
        private async Task<SegmentMoveResult> VrExecuteMoveTo(RsMoveInstruction inst, CancellationToken token, int SpeedSetting, bool FirstInstruction)
        {
            SegmentMoveResult segResult = await MoveToHelper.MoveToInstruction(inst, token, SpeedSetting, FirstInstruction);

            if (token.IsCancellationRequested)
                Helper.OutputLog(LogMessageSeverity.Information, "MoveTo cancelled: " + inst.DisplayName);
            else
            if (segResult.Complete)
            {
                if (inst.ConfigurationAndOrStatusNeedToBeUpdated(segResult.MoveToResultEnd.ConfigData, ConfigurationStatus.Unknown))
                {
                    //only update config if there is a change of config, if already there...skip.
                    ArcHelperFunctions.WithUndo($"Updated Configuration: {inst.GetToTarget().Name}", () =>
                    {
                        MoveToHelper.SetToPointConfiguration(inst, segResult.MoveToResultEnd.ConfigData, ConfigurationStatus.Unknown);
                    });
                }

            }
            return segResult;
        }

        /// <summary>
        /// Raised on every joint change, including during animations. Config mode takes precedence
        /// and refreshes the joint jog display; otherwise jog mode refreshes the ModPos arrow.
        /// </summary>
        private void _ActiveMechanism_JointValuesChanged(object sender, EventArgs e)
        {
            if (_ActiveMechanism == null)
                return;
            if (_SelectConfigModeActive)
                _ConfigurationSelector.SetAxesValues(_ActiveMechanism);
            else
            if (_EnableJogMode)
            {
                UpdateModPosArrow();
            }

        }

        /// <summary>
        /// Draws the arrow from the edited instruction to where the robot now is, and enables
        /// ModPos while such an instruction exists. The instruction's tool is made active first,
        /// recorded with WithUndoAppend, so the position is read from that tool's frame; joint
        /// targets use the flange instead.
        /// </summary>
        private void UpdateModPosArrow()
        {
            if (_MoveToInstruction == null)
            {
                _ActionButtonEnabled[(int)VrMovoToButton.ModPos] = false;
                return;
            }
                
                _ActionButtonEnabled[(int)VrMovoToButton.ModPos] = true;

                RsTask task = _MoveToInstruction.GetInternalParentOfType<RsTask>();
                RsToolData toolData = _MoveToInstruction.GetToolData();
                if (toolData != null && !toolData.Equals(task.ActiveTool))
                {
                    ArcHelperFunctions.WithUndoAppend($"New Active Tool: {toolData.Name}", () =>
                    {
                        task.ActiveTool = toolData;

                    }, true);
                }


                var presentToolPos = task.ActiveTool.Frame.GlobalMatrix.Translation;
                if (!_MoveToInstruction.HasToRobTarget())
                    presentToolPos = task.Mechanism.GetFlange().GlobalMatrix.Translation;

                _NewSegmentIndicator.ShowNewPoint(_MoveToInstruction, presentToolPos);
                                  
        }

        /// <summary>
        /// Rebuilds the target from the active tool frame, restoring the stored position when
        /// UpdatePos is false and the stored orientation when UpdateOrient is false. Example:
        /// ModPos within 2 mm passes false then true, so the target keeps its position and takes
        /// the tool's orientation. The configuration status is set to Solution, and the method
        /// returns false if any step throws.
        /// </summary>
        private bool ModPosSelectedTarget(string Undotext, RsMoveInstruction mi, bool UpdatePos, bool UpdateOrient, bool UpdateExtAxes)
        {
            bool succeded = false;
            try
            {
                RsTask task = mi.GetInternalParentOfType<RsTask>();//rsrobottask
                RsTarget froT = mi.GetToTarget();

                Matrix4 newLocation = task.ActiveTool.Frame.GlobalMatrix;
                if (!UpdatePos)
                {
                    newLocation.Translation = froT.Transform.GlobalMatrix.Translation;
                }
                if (!UpdateOrient)
                {
                    newLocation.EulerZYX = froT.Transform.GlobalMatrix.EulerZYX;
                }
                
                var extAx = froT.RobTarget.GetExternalAxes();
                if (UpdateExtAxes)
                {
                    extAx = MoveToHelper.GetPresentExternalAxes(task);
                }

                ArcHelperFunctions.WithUndo($"{Undotext} {froT.Name}", () =>
                {
                    MoveInstructionToFrame(mi, newLocation, extAx, ConfigurationStatus.Solution);
                });

                succeded = true;
            }
            catch{ }

            return succeded;
        }

        /// <summary>
        /// Copies the mechanism's present joint values, and the present external axes when
        /// UpdateExtAxes is set, into the joint target in one undo step; returns false if any step
        /// throws.
        /// </summary>
        private bool ModPosSelectedJointTarget(string Undotext, RsMoveInstruction mi, bool UpdateExtAxes)
        {
            bool succeded = false;
            try
            {
                RsTask task = mi.GetInternalParentOfType<RsTask>();//rsrobottask
                RsJointTarget jt = mi.GetToJointTarget();
                var robAxValues = new RobotAxisValues(task.Mechanism.GetJointValues());

                var extAx = jt.GetExternalAxes();
                if (UpdateExtAxes)
                {
                    extAx = MoveToHelper.GetPresentExternalAxes(task);
                }

                ArcHelperFunctions.WithUndo($"{Undotext}{jt.Name}", () =>
                {
                    UpdateRsJointTarget(jt, task.Mechanism, robAxValues, extAx);
                });

                succeded = true;
            }
            catch { }

            return succeded;
        }

        /// <summary>
        /// A null target is ignored; robot axes are set before external axes.
        /// </summary>
        private static void UpdateRsJointTarget(RsJointTarget jt, Mechanism Mech, RobotAxisValues robAxValues, ExternalAxisValues ExtAx)
        {
            if (jt == null)
                return;
            jt.SetRobotAxes(robAxValues,Mech, true);
            jt.SetExternalAxes(ExtAx);
        }
        private static void UpdateRsJointTarget(RsJointTarget jt, Mechanism Mech, RobotAxisValues robAxValues)
        {
            if (jt == null)
                return;
            jt.SetRobotAxes(robAxValues, Mech, true);
           
        }


        private static void MoveInstructionToFrame(RsMoveInstruction instruction, Matrix4 frame)
        {
            if (instruction == null)
                return;

            RsTarget targetPoint = instruction.GetToTarget();
            targetPoint.Transform.GlobalMatrix = frame;
        }

        private static void MoveInstructionToFrame(RsMoveInstruction instruction, Matrix4 frame, ConfigurationStatus ConfigStatus)
        {
            if (instruction == null)
                return;

            RsTarget targetPoint = instruction.GetToTarget();
            targetPoint.Transform.GlobalMatrix = frame;
            targetPoint.RobTarget.ConfigurationStatus = ConfigStatus;
        }
        /// <summary>
        /// Moves the target to frame, then sets its configuration status and external axes; a null
        /// instruction is ignored.
        /// </summary>
        private static void MoveInstructionToFrame(RsMoveInstruction instruction, Matrix4 frame, ExternalAxisValues ExtAx, ConfigurationStatus ConfigStatus)
        {
            if (instruction == null)
                return;

            RsTarget targetPoint = instruction.GetToTarget();
            targetPoint.Transform.GlobalMatrix = frame;
            targetPoint.RobTarget.ConfigurationStatus = ConfigStatus;
            targetPoint.RobTarget.SetExternalAxes(ExtAx);
        }

        private void SelectMoveToInstruction()
        {
            ArcHelperFunctions.SetAsSelectedObject(_MoveToInstruction);
        }

        private void ReselectMoveToInstruction()
        {
            ArcHelperFunctions.SetAsSelectedObject(_MoveToInstruction);
        }

        private void RestoreMoveToInstructionSelection()
        {
            ArcHelperFunctions.SetAsSelectedObject(_MoveToInstruction);
        }
    }
}
