/*
 * Lets the user pick a linear Process Via or Process End move instruction in the active path,
 * slide the robot along the segment that ends at it, adjust the tool's orientation and Y/Z offset
 * relative to a frame on that segment, and insert a new linear Process Via instruction there.
 * Selection and task events lead to UpdateSelectedObject, which builds the animation segment
 * through CalculateSegmentAndUpdateSlider, places the segment frame _RCS with
 * GetRcsForSegmentPosition and fills the sliders from the robot's present tool pose. The slider
 * handlers then share _RCS, _PathSegmentArray and the blocking flags: segment moves re-animate the
 * robot, while orientation and offset moves go through UpdateMechanismPosition.
 * CreateProcessInstruction reads the same sliders and _RCS, so it depends on an earlier successful
 * selection. DeactivateControl runs on unload to drop the selection handler and the temporary
 * graphics.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIOInternal;
using DRAVEVIOInternal.ElementCommands;
using RobotStudio.API.Internal;
using static DRAVEVIO.Robotics.ProcessPac.ProcessPacHelper;

using RsCommon = DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Tools
{
    /// <summary>
    /// Interaction logic for ucInsertProcessInst.xaml
    /// </summary>
    public partial class ucInsertProcessInst : UserControl
    {
        /// <summary>
        /// Frames drawn in the 3D view for the current segment position; cleared before every
        /// redraw and on deactivation.
        /// </summary>
        readonly List<TemporaryGraphic> _TempGraphicList = new List<TemporaryGraphic>();
        /// <summary>
        /// Indicator shown in red at a tool pose the robot could not reach, and cleared after a
        /// successful move or a new selection; null after DeactivateControl.
        /// </summary>
        IndicatorTool _TempToolIndicator;
        Matrix4 _ToolIndicatorPosition = Matrix4.Identity;
        /// <summary>
        /// Frame on the segment at the slider position; the orientation and offset sliders are
        /// relative to it, and new targets use it as their reference frame.
        /// </summary>
        Matrix4 _RCS = Matrix4.Identity;
        /// <summary>
        /// Set while the robot is animated along the segment, so slider changes during the await
        /// only record _SliderPosition instead of starting another animation.
        /// </summary>
        bool _BlockUpdate;
        /// <summary>
        /// Set while the orientation sliders are written from code so their ValueChanged handler
        /// does not move the robot.
        /// </summary>
        bool _BlockOrientSliders;
        /// <summary>
        /// Same guard as _BlockOrientSliders, for the offset sliders.
        /// </summary>
        bool _BlockOffsetSliders;
        /// <summary>
        /// True while UpdateMechanismPosition awaits a move; slider changes that arrive then are
        /// dropped, not queued.
        /// </summary>
        bool _MoveToRunning;
        RsTask _ActiveTask;
        RsMoveInstruction _SelectedInstruction;
        /// <summary>
        /// Animated segment from the prior move instruction to _SelectedInstruction; null means
        /// there is no valid selection, and the segment slider handler then does nothing.
        /// </summary>
        AnimationPathSegment _PathSegmentArray;
        /// <summary>
        /// Slider position as a fraction 0..1 of the valid part of the segment, not of the whole
        /// segment.
        /// </summary>
        double _SliderPosition;
        CancellationTokenSource _Cts = new CancellationTokenSource();

        /// <summary>
        /// Template for the inserted instruction, filled from the selected Via instruction's
        /// arguments or from the path process chosen in m_Process.
        /// </summary>
        PpInstructionTemplate _ActiveInstructionTemplate = new PpInstructionTemplate();

        public delegate void CreateButtonEnableEventHandler(object r, bool Enable);
        /// <summary>
        /// Raised with true once a valid segment is set up and with false from DisableControls, so
        /// the host can enable or disable its create button.
        /// </summary>
        public event CreateButtonEnableEventHandler CreateButtonEnable;

        public ucInsertProcessInst()
        {
            InitializeComponent();

            // The indicator and the task hooks below need a station, so construction fails without
            // one.
            Station activeStn = Station.ActiveStation;
            //Possible exception
            if (activeStn == null) throw new NullReferenceException("Station.ActiveStation is null");

            _TempToolIndicator = new IndicatorTool(activeStn, "ArcTempIndicator", AppSettings.IndicatorSize);

            _ActiveTask = activeStn.ActiveTask;
            // Not awaited; the current selection is evaluated at once and any error is logged
            // inside.
            UpdateSelectedObject();

            // The path-procedure handler is attached only later, when the active task changes, in
            // stn_ActiveTaskChanged.
            activeStn.ActiveTaskChanged += stn_ActiveTaskChanged;
            Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
            Unloaded += UcInsertProcessInst_Unloaded;
        }

        private void UcInsertProcessInst_Unloaded(object sender, RoutedEventArgs e)
        {
            DeactivateControl();
        }

        /// <summary>
        /// Undoes the hooks set by the constructor and the handlers; public so the host can call it
        /// as well as the Unloaded event.
        /// </summary>
        public void DeactivateControl()
        {
            ClearTempGraphicList();

            _TempToolIndicator?.Dispose();
            _TempToolIndicator = null;

            UIEnvironment.HideNotificationArea();

            _SelectedInstruction = null;
            _PathSegmentArray = null;

            Selection.SelectedObjects.ObjectAdded -= SelectedObjects_ObjectAdded;


            if (_ActiveTask != null)
            {
                _ActiveTask.ActivePathProcedureChanged -= _ActiveTask_ActivePathProcedureChanged;
                _ActiveTask.GetInternalParentOfType<Station>().ActiveTaskChanged -= stn_ActiveTaskChanged;
            }
            _ActiveTask = null;
        }

        public void ClearTempGraphicList()
        {
            try
            {
                // If a Delete throws, the Clear is skipped, so the remaining entries stay in the
                // list and are tried again on the next call.
                foreach (TemporaryGraphic tmpGraphic in _TempGraphicList) tmpGraphic.Delete();
                _TempGraphicList.Clear();
            }
            catch { }
        }

        /// <summary>
        /// Host window size: the XAML minimum sizes scaled by the DPI factor, with a fixed 40 added
        /// to the width.
        /// </summary>
        public double InitialFormWidth => 40 + MinWidth * AppSettings.DpiScaleFactor();
        public double InitialFormHeight => MinHeight * AppSettings.DpiScaleFactor();

        /// <summary>
        /// Only closes the panel through CloseRightTWControl, the same as m_Close_Click.
        /// </summary>
        private void m_Create_Click(object sender, RoutedEventArgs e)
        {
            UIManager.Instance.CloseRightTWControl();
        }

        private void m_Close_Click(object sender, RoutedEventArgs e)
        {
            UIManager.Instance.CloseRightTWControl();
        }

        /// <summary>
        /// Turns the slider percent into a robot pose on the segment: animates the robot there,
        /// then recomputes _RCS, redraws the frame and reads the tool's orientation and offset
        /// against it.
        /// </summary>
        private async void m_SegmentPosition_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Stored before the _BlockUpdate check, so an animation loop that is already
                // running picks up the newest value.
                _SliderPosition = m_SegmentPosition.Value / 100;
                if (_SliderPosition > 1) _SliderPosition = 1;

                if (_BlockUpdate || _PathSegmentArray == null) return;

                ClearTempGraphicList();

                m_txtSegmentPosition.Text = m_SegmentPosition.Value.ToString("0.0");

                if (_PathSegmentArray != null)
                {
                    _BlockUpdate = true;
                    // The loop repeats while the user keeps dragging during the await: the slider
                    // at 30 moved to 45 mid-animation runs a second pass to 0.45, and the loop
                    // stops once a pass ends with no change.
                    double prevPosition = -1;
                    //Update position if value is changed during update
                    while (prevPosition != _SliderPosition)
                    {
                        prevPosition = _SliderPosition;

                        var Animate = new PpLinearCircSegmentAnimation(_PathSegmentArray.GetJointSegmentPresentToSelected(_SliderPosition), _SamplingTimeFactor, false);

                        await Animate.RunWithGraphicUpdate();
                    }

                    // _RCS must come from the same start/end pair used to build _PathSegmentArray:
                    // the prior move instruction and the selected one.
                    RsMoveInstruction mvStart = _SelectedInstruction.GetPriorMoveInstruction();

                    double DistFrmStart = 0;
                    _RCS = GetRcsForSegmentPosition(mvStart, _SelectedInstruction, _SliderPosition, out DistFrmStart);

                    //Use this to calculate "Target Frame"
                    TemporaryGraphicCollection tempgraphicColl = ProcessPacHelper.GetTemporaryGraphicCollection();
                    _TempGraphicList.Add(tempgraphicColl.DrawFrame(_RCS, 0.010, 5));

                    //Use this to position indicator
                    _ToolIndicatorPosition = _ActiveTask.ActiveTool.Frame.GlobalMatrix;

                    // Angles come back in radians; UpdateOrientSliders converts them to degrees.
                    var xys = _ToolIndicatorPosition.GetAngleXYS(_RCS);
                    UpdateOrientSliders(xys);

                    // Tool point in _RCS coordinates; X runs along the segment from the slider
                    // point, so only Y and Z feed the offset sliders.
                    var offset = _RCS.Inverse().MultiplyPoint(_ToolIndicatorPosition.Translation);
                    UpdateOffsetSliders(offset);

                    // Distances are in meters and shown in millimeters: 0.08 m into a 0.2 m
                    // segment reads "Dist 80 Total 200".
                    m_lbSegmentPosition.Content = $"% Dist {(DistFrmStart * 1000):0} Total {(_PathSegmentArray.SegmentLength * 1000):0} (mm)";
                }

                // Released only by the call that set it; reentrant calls returned earlier without
                // touching the flag.
                _BlockUpdate = false;
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, $"Exception occurred: {ex.Message}\n {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Moves the path-procedure subscription from the old task to the new one and rebuilds the
        /// form from scratch.
        /// </summary>
        private void stn_ActiveTaskChanged(object sender, ProjectObjectPropertyChangedEventArgs e)
        {
            DisableControls();

            if (_ActiveTask != null) _ActiveTask.ActivePathProcedureChanged -= _ActiveTask_ActivePathProcedureChanged;

            // NewValue is the newly active task and may be null, in which case no handler is
            // attached.
            _ActiveTask = (RsTask)e.NewValue;

            if (_ActiveTask != null) _ActiveTask.ActivePathProcedureChanged += _ActiveTask_ActivePathProcedureChanged;

            UpdateSelectedObject(true);
        }

        private void _ActiveTask_ActivePathProcedureChanged(object sender, ProjectObjectPropertyChangedEventArgs e)
        {
            DisableControls();
            UpdateSelectedObject(true);
        }

        /// <summary>
        /// Runs without ForceUpdate, so picking again on the already selected instruction only
        /// moves the slider.
        /// </summary>
        private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {
            UpdateSelectedObject();
        }

        /// <summary>
        /// Central refresh, reached from the constructor, the selection and task events and after
        /// an insertion; it either sets up a segment and enables the form or leaves it disabled.
        /// </summary>
        private async Task UpdateSelectedObject(bool ForceUpdate = false)
        {
            try
            {
                ClearTempGraphicList();

                _TempToolIndicator.Clear();

                // If selected object is a move instruction
                if (Selection.SelectedObjects.SingleSelectedObject is ProjectObject o && o.TypeDisplayName == "RsMoveInstruction")
                {
                    // Reached only for a single selected object whose TypeDisplayName is
                    // "RsMoveInstruction"; other selections just clear the graphics and the
                    // indicator and leave the controls as they are.
                    bool disableForm = true;
                    RsMoveInstruction mvCurrent = (RsMoveInstruction)o;

                    //Same instruction selected, avoid refresh
                    if (!ForceUpdate && _PathSegmentArray != null && _SelectedInstruction != null && mvCurrent.Equals(_SelectedInstruction))
                    {
                        //Calculate slider position project on this instruction

                        RsMoveInstruction mvSegmentStart = _SelectedInstruction.GetPriorMoveInstruction();
                        // Same instruction picked again with a segment already built: project the
                        // picked point onto the segment and only move the slider; setting
                        // m_SegmentPosition.Value raises its ValueChanged handler, which animates
                        // the robot.
                        Vector3 SelectedPoint = GraphicControl.ActiveGraphicControl.Picker.MarkerPosition;

                        var SliderPosition = GetSelectedSegmentPosition(mvSegmentStart, _SelectedInstruction, SelectedPoint);

                        if (SliderPosition >= 0)
                        {
                            // Converts a fraction of the whole segment into a fraction of its
                            // valid part: 0.4 with ValidSegmentRange 0.8 gives 0.5 (slider 50),
                            // and anything at or past 0.8 gives 1.
                            if (SliderPosition >= _PathSegmentArray.ValidSegmentRange) SliderPosition = 1;
                            else SliderPosition /= _PathSegmentArray.ValidSegmentRange;

                            m_SegmentPosition.Value = SliderPosition * 100;
                            m_txtSegmentPosition.Text = m_SegmentPosition.Value.ToString("0.0");

                            // A picked point off the segment skips this return and falls through
                            // to a full rebuild.
                            return;
                        }

                    }

                    // The instruction must belong both to the active task and to its active path
                    // procedure.
                    if (_ActiveTask.IsChild(mvCurrent) && _ActiveTask.ActivePathProcedure.IsChild(mvCurrent))
                    {
                        _SelectedInstruction = mvCurrent;
                        m_SelectedObject.Content = _ActiveTask.ActivePathProcedure.DisplayName + " : " + _SelectedInstruction.ToString();

                        PpInstructionType Type = _SelectedInstruction.GetInstructionType();

                        // Only Process Via or Process End instructions with linear motion get a
                        // segment; anything else leaves disableForm true.
                        if (Type == PpInstructionType.ProcVia || Type == PpInstructionType.ProcEnd)
                        {
                            if (_SelectedInstruction.GetMotionType() == MotionType.Linear)
                            {
                                RsMoveInstruction mvSegmentStart = _SelectedInstruction.GetPriorMoveInstruction();
                                Vector3 SelectedPoint = GraphicControl.ActiveGraphicControl.Picker.MarkerPosition;

                                // Start position: the picked marker point if it lies on the
                                // segment, else the robot's present tool point, else 1 (the
                                // segment end).
                                _SliderPosition = 1;
                                var SliderPosition = GetSelectedSegmentPosition(mvSegmentStart, _SelectedInstruction, SelectedPoint);
                                if (SliderPosition >= 0)
                                {
                                    _SliderPosition = SliderPosition;
                                }
                                else
                                {
                                    // The second try uses the present tool point with
                                    // MinSegmentPosition -0.5/1000, so a point up to 0.5 mm before
                                    // the start still counts and is clamped to 0.
                                    SliderPosition = GetSelectedSegmentPosition(mvSegmentStart, _SelectedInstruction,
                                          _ActiveTask.ActiveTool.Frame.GlobalMatrix.Translation, -0.5 / 1000);

                                    if (SliderPosition >= 0) _SliderPosition = SliderPosition;

                                }
                                //Get path segment and move Robot/Travel axis to segment selected by slider position
                                if (await CalculateSegmentAndUpdateSlider(_SliderPosition))
                                {
                                    disableForm = false;

                                    // Read back because CalculateSegmentAndUpdateSlider rescaled
                                    // the value to the valid range.
                                    _SliderPosition = m_SegmentPosition.Value / 100;

                                    double DistFrmStart = 0;
                                    _RCS = GetRcsForSegmentPosition(mvSegmentStart, _SelectedInstruction, _SliderPosition, out DistFrmStart);

                                    TemporaryGraphicCollection tempgraphicColl = ProcessPacHelper.GetTemporaryGraphicCollection();
                                    _TempGraphicList.Add(tempgraphicColl.DrawFrame(_RCS, 0.010, 5));

                                    _ToolIndicatorPosition = _ActiveTask.ActiveTool.Frame.GlobalMatrix;

                                    var xys = _ToolIndicatorPosition.GetAngleXYS(_RCS);
                                    UpdateOrientSliders(xys);

                                    var offset = _RCS.Inverse().MultiplyPoint(_ToolIndicatorPosition.Translation);
                                    UpdateOffsetSliders(offset);

                                    CreateButtonEnable?.Invoke(this, true);
                                    UpdateActiveInstructionTemplate(_SelectedInstruction);
                                    m_lbSegmentPosition.Content = $"% Dist {(DistFrmStart * 1000):0} Total {(_PathSegmentArray.SegmentLength * 1000):0} (mm)";

                                    UIEnvironment.ShowNotificationArea(null, "Use slider to move robot along segment, Modify orient and offset, Create new instruction", null, "InsertProcessInst");

                                    // A partly valid segment still enables the form and only logs
                                    // a warning: ValidSegmentRange 0.75 logs "Only 75 %".
                                    if (!_PathSegmentArray.SegmentComplete)
                                    {
                                        var segLenPerc = _PathSegmentArray.ValidSegmentRange * 100;
                                        Helper.LogWarning($"Only {segLenPerc:0} % of the segment is valid");
                                    }

                                }
                            }
                        }
                    }

                    // Any failed condition above (not in the active path, wrong instruction type,
                    // not linear, no segment built) resets the form.
                    if (disableForm) DisableControls();
                }
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, $"Exception occurred: {ex.Message}\n {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Clearing _PathSegmentArray stops slider updates until a new valid selection is made.
        /// </summary>
        private void DisableControls()
        {
            _PathSegmentArray = null;
            m_SelectedObject.Content = "";
            m_lbSegmentPosition.Content = "";

            m_grOrientXYS.IsEnabled = false;
            m_grOffsetYZ.IsEnabled = false;
            m_SegmentPosition.IsEnabled = false;

            //disable slider/create buttons
            m_SegmentPosition.IsEnabled = false;

            CreateButtonEnable?.Invoke(this, false);
            UIEnvironment.ShowNotificationArea(null, "Select Process Via or End instruction in the active path", null, "InsertProcessInst");
        }

        /// <summary>
        /// Returns where SelectedPosition lies along the StartInstr to ToInstr line as a fraction
        /// 0..1, or -1 when it is off the line, outside the segment, or an exception occurs.
        /// </summary>
        private double GetSelectedSegmentPosition(RsMoveInstruction StartInstr, RsMoveInstruction ToInstr, Vector3 SelectedPosition, double MinSegmentPosition = 0)
        {
            double SegmentPosition = -1;
            try
            {
                RsTarget mvStartFrr = StartInstr.GetToTarget();
                RsTarget mvToTarget = ToInstr.GetToTarget();

                Vector3 paintStartFrr = mvStartFrr.Transform.GlobalMatrix.Translation;
                Vector3 projVelocity = mvToTarget.Transform.GlobalMatrix.Translation.Subtract(paintStartFrr);
                Vector3 ToolZ = new Vector3(mvToTarget.ReferenceFrame.Matrix.z);

                // Origin at the start target, X toward the end target and Z toward the end
                // target's reference Z, so the Y and Z of a projected point measure its distance
                // from the line.
                Matrix4 rcsW = Matrix4.FromTwoPointXZ(paintStartFrr, paintStartFrr.Add(projVelocity), paintStartFrr.Add(ToolZ));
                Vector3 rcsPuntoW = rcsW.Inverse().MultiplyPoint(SelectedPosition);

                // The point must lie within 1 mm of the line in both Y and Z.
                if (System.Math.Abs(rcsPuntoW.y) < 0.001 && System.Math.Abs(rcsPuntoW.z) < 0.001)
                {
                    Vector3 target = rcsW.Inverse().MultiplyPoint(mvToTarget.Transform.GlobalMatrix.Translation);
                    // Accepts x in (MinSegmentPosition, end]: with the end at x 0.2, a point at
                    // 0.05 gives 0.25. With the default of 0, the start point itself is rejected.
                    if (rcsPuntoW.x > MinSegmentPosition && rcsPuntoW.x <= target.x)
                    {
                        // Only reachable with a negative MinSegmentPosition; points just before
                        // the start map to 0.
                        if (rcsPuntoW.x < 0) rcsPuntoW.x = 0;
                        SegmentPosition = (rcsPuntoW.x / target.x);
                    }
                }
            }
            catch { }

            return SegmentPosition;
        }

        //Given position between start and stop instruction (0: <= SegmentPosition <= 1:) gives "RCS" in world coordinates
        private Matrix4 GetRcsForSegmentPosition(RsMoveInstruction StartInstr, RsMoveInstruction ToInstr, double SegmentPosition, out double DistToSegmentPosition)
        {
            // SegmentPosition is a fraction of the valid range and the result reads
            // _PathSegmentArray, so the segment must already be built; the returned frame is
            // shifted along its own X to the slider point.
            DistToSegmentPosition = 0;
            Matrix4 retRCS = Matrix4.Identity;
            try
            {
                RsTarget target1 = StartInstr.GetToTarget();
                RsTarget target2 = ToInstr.GetToTarget();

                Vector3 paintStartFrame = target1.ReferenceFrame.GlobalMatrix.Translation;
                Vector3 projVelocity = target2.ReferenceFrame.GlobalMatrix.Translation.Subtract(paintStartFrame);

                Vector3 direccionVelo = projVelocity;
                RsMoveInstruction priorMvTarget = StartInstr;
                // If the start and end coincide (under 0.0001 apart) there is no direction, so
                // this walks back through earlier move instructions until one gives a direction or
                // none remain.
                while (direccionVelo.Length() < 0.0001)
                {
                    priorMvTarget = priorMvTarget.GetPriorMoveInstruction();
                    if (priorMvTarget == null) break;
                    Vector3 translation = priorMvTarget.GetToTarget().ReferenceFrame.GlobalMatrix.Translation;
                    direccionVelo = target2.ReferenceFrame.GlobalMatrix.Translation.Subtract(translation);
                }

                Vector3 ToolZ = new Vector3(target2.ReferenceFrame.GlobalMatrix.z);

                Matrix4 rcs = Matrix4.FromTwoPointXZ(paintStartFrame, paintStartFrame.Add(direccionVelo), paintStartFrame.Add(ToolZ));

                // The distance scales by both the slider fraction and the valid range: length 0.2,
                // position 0.5 and range 0.8 give 0.08. The start-to-end length is used even when
                // the direction came from an earlier instruction.
                DistToSegmentPosition = projVelocity.Length() * SegmentPosition * _PathSegmentArray.ValidSegmentRange;
                rcs.TranslateLocal(DistToSegmentPosition, 0, 0);

                retRCS = rcs;
            }
            catch (Exception e)
            {
                throw e;
            }

            return retRCS;
        }

        const int _SamplingTimeFactor = 6;

        /// <summary>
        /// Builds _PathSegmentArray from the prior move instruction to _SelectedInstruction,
        /// animates the robot to SegmentPosition (a fraction of the whole segment) and sets the
        /// slider; returns true only when a segment was built.
        /// </summary>
        private async Task<bool> CalculateSegmentAndUpdateSlider(double SegmentPosition = 1)
        {
            bool UpdateArrayComplete = false;
            // Cleared first, so a failure leaves no stale segment for the slider handler.
            _PathSegmentArray = null;

            if (_SelectedInstruction == null || _SelectedInstruction.TypeDisplayName != "RsMoveInstruction") return false;

            // Blocks the slider handler, because writing m_SegmentPosition.Value below raises it
            // while the robot is already being placed here.
            _BlockUpdate = true;

            RsMoveInstruction InstrEnd = _SelectedInstruction;
            RsMoveInstruction InstrBegin = _SelectedInstruction.GetPriorMoveInstruction();

            // The first move in a path has no prior move instruction, so nothing is built and
            // false is returned.
            if (InstrBegin != null)
            {
                // Joint and linear/circular moves use separate segment builders; multi-axis robots
                // get their own linear variant with different sampling arguments.
                if (InstrEnd.GetMotionType() == MotionType.Joint)
                {
                    _PathSegmentArray = await DRAVEVIO.Robotics.ProcessPac.MathHelper.GetAnimationJointPathSegment(InstrEnd, InstrBegin);
                }
                else
                {
                    if(_ActiveTask.Mechanism.MultiAxisRobot)
                    {
                        _PathSegmentArray = await DRAVEVIO.Robotics.ProcessPac.MathHelper.GetAnimationLinCircPathSegmentMultiAxesRobot(InstrEnd, InstrBegin, default(ConfigurationData), false, 5, 5);
                    }
                    else
                    {
                        _PathSegmentArray = await DRAVEVIO.Robotics.ProcessPac.MathHelper.GetAnimationLinCircPathSegment(InstrEnd, InstrBegin, default(ConfigurationData), false, 1, 0.1);
                    }
                }

                // Enabled even when no segment was returned.
                m_SegmentPosition.IsEnabled = true;

                if (_PathSegmentArray != null)
                {
                    // Same rescaling as in UpdateSelectedObject: 1.0 with range 0.8 gives 1, and
                    // 0.4 gives 0.5.
                    if (SegmentPosition >= _PathSegmentArray.ValidSegmentRange) SegmentPosition = 1;
                    else SegmentPosition = SegmentPosition / _PathSegmentArray.ValidSegmentRange;

                    var Animate = new PpLinearCircSegmentAnimation(_PathSegmentArray.GetJointSegmentPresentToSelected(SegmentPosition), _SamplingTimeFactor, false);

                    await Animate.RunWithGraphicUpdate();

                    m_SegmentPosition.Value = (100 * SegmentPosition);
                    m_txtSegmentPosition.Text = m_SegmentPosition.Value.ToString("0.0");
                    UpdateArrayComplete = true;
                }
            }

            _BlockUpdate = false;

            return UpdateArrayComplete;
        }

        /// <summary>
        /// Writes the orientation angles (radians in, degrees shown) with the block flag set, so no
        /// robot move is triggered.
        /// </summary>
        private void UpdateOrientSliders(Vector3 xys)
        {
            _BlockOrientSliders = true;

            m_grOrientXYS.IsEnabled = true;

            m_OrientX.Value = Globals.RadToDeg(xys.x);
            m_OrientY.Value = Globals.RadToDeg(xys.y);
            m_OrientS.Value = Globals.RadToDeg(xys.z);


            _BlockOrientSliders = false;
        }

        /// <summary>
        /// Shared by the three orientation sliders; rebuilds the whole tool pose from all orient
        /// and offset sliders, turning the offsets from millimeters into meters.
        /// </summary>
        private async void m_Orient_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_BlockOrientSliders) return;
            if (_MoveToRunning) return;

            Vector3 OrientXYS = new Vector3(Globals.DegToRad(m_OrientX.Value), Globals.DegToRad(m_OrientY.Value), Globals.DegToRad(m_OrientS.Value));
            // The X offset is always 0; the position along the segment comes from _RCS itself.
            Vector3 Offset = new Vector3(0, m_OffsetY.Value / 1000, m_OffsetZ.Value / 1000);
            await UpdateMechanismPosition(Offset, OrientXYS);
        }



        /// <summary>
        /// Turns an offset and orientation relative to _RCS into a tool frame and tries to move the
        /// robot there, marking the pose with a red indicator on failure. Exceptions are swallowed
        /// and reported as false.
        /// </summary>
        private async Task<bool> UpdateMechanismPosition(Vector3 Offset, Vector3 OrientXYS)
        {
            //Try to Move to "proper" position.
            bool MvSuccessfull = false;
            _MoveToRunning = true;
            try
            {
                _ToolIndicatorPosition = _RCS.GetProcessTargetFrame(Offset, OrientXYS);

                MvSuccessfull = await MoveToHelper.TryMoveRobotToLocation(_ActiveTask, _ToolIndicatorPosition);

                if (MvSuccessfull) _TempToolIndicator.Clear();
                else _TempToolIndicator.Show(_ToolIndicatorPosition, System.Drawing.Color.Red, "", false);

            }
            catch { }

            // Reset outside the try, so a thrown error does not leave later slider moves blocked.
            _MoveToRunning = false;
            return MvSuccessfull;
        }


        /// <summary>
        /// Offsets arrive in meters and are shown in millimeters: 0.0025 becomes 2.5.
        /// </summary>
        private void UpdateOffsetSliders(DRAVEVIO.Robotics.Math.Vector3 offset)
        {
            _BlockOffsetSliders = true;

            m_grOffsetYZ.IsEnabled = true;

            m_OffsetY.Value = offset.y * 1000;
            m_OffsetZ.Value = offset.z * 1000;

            _BlockOffsetSliders = false;
        }

        private async void m_Offset_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_BlockOffsetSliders) return;
            if (_MoveToRunning) return;

            Vector3 OrientXYS = new Vector3(Globals.DegToRad(m_OrientX.Value), Globals.DegToRad(m_OrientY.Value), Globals.DegToRad(m_OrientS.Value));
            Vector3 Offset = new Vector3(0, m_OffsetY.Value / 1000, m_OffsetZ.Value / 1000);
            await UpdateMechanismPosition(Offset, OrientXYS);
        }

        /// <summary>
        /// Builds the new target from the present slider values and _RCS, so a successful selection
        /// must come first; the insertion is one undo step, and then the form is rebuilt for the
        /// same selection.
        /// </summary>
        public void CreateProcessInstruction()
        {
            Vector3 OrientXYS = new Vector3(Globals.DegToRad(m_OrientX.Value), Globals.DegToRad(m_OrientY.Value), Globals.DegToRad(m_OrientS.Value));
            Vector3 Offset = new Vector3(0, m_OffsetY.Value / 1000, m_OffsetZ.Value / 1000);

            Matrix4 mToolPosition = _RCS.GetProcessTargetFrame(Offset, OrientXYS);

            RsMoveInstruction instBefore = _SelectedInstruction.GetPriorMoveInstruction();

            // External axis values are taken from the mechanism's present state.
            ExternalAxisValues extAx = MoveToHelper.GetPresentExternalAxes(_ActiveTask, true);

            // Create new RsProcess via/end instruction
            RsMoveInstruction mvNew = null;
            void action()
            {
                mvNew = AddLinProcViaInstruction(_ActiveTask.ActivePathProcedure,
                  mToolPosition, _RCS, extAx, _ActiveTask.ActiveWorkObject, _ActiveTask.ActiveTool.Name, _ActiveInstructionTemplate, PpInstructionType.ProcVia, instBefore);
            }
            ArcHelperFunctions.WithUndo("Inserted Process Inst", action);

            // Not awaited; ForceUpdate makes it rebuild the segment instead of only moving the
            // slider.
            _ = UpdateSelectedObject(true);
        }

        /// <summary>
        /// Creates a linear move with the template's definition and template names, adds it to the
        /// path with InstBefore as the reference instruction, and sets which arguments are enabled
        /// from the template.
        /// </summary>
        private static RsMoveInstruction AddLinProcViaInstruction(RsPathProcedure Path, Matrix4 TargetFrame, Matrix4 RCS, ExternalAxisValues ExtAx, RsWorkObject WObj, string ToolName,
            PpInstructionTemplate NewInstDef, PpInstructionType InstructionType, RsInstruction InstBefore, string DefaultTargetName = "")
        {
            RsTask task = Path.Parent as RsTask;

            RsTarget Target = CreateRsTarget(task, TargetFrame, RCS, ExtAx, WObj, PpInstructionType.ProcVia, DefaultTargetName);
            // Configuration is read from the mechanism as it stands, which is the pose reached by
            // the last successful move.
            Target.RobTarget.ConfigurationData = task.Mechanism.GetConfiguration();

            RsMoveInstruction mv = new RsMoveInstruction(task, NewInstDef.DefinitionName, NewInstDef.TemplateName, 
                MotionType.Linear, WObj.Name, Target.Name, ToolName);

            // With no reference instruction, the move is appended to the end of the path.
            if (InstBefore == null) Path.Instructions.Add(mv);
            else Path.Instructions.Add(mv, InstBefore);

            RsInstructionArgument WObjArg = mv.GetWObjArgument();
            RsInstructionArgument ToolArg = mv.GetToolArgument();
            RsInstructionArgument MoveArg = mv.GetToPointArgument();

            // Arguments named in the template are enabled with the template's values; the target,
            // work object and tool arguments stay enabled; every other argument is disabled.
            foreach (RsInstructionArgument arg in mv.InstructionArguments)
            {
                PpInstructionArgument argDef = NewInstDef.GetArgumentByName(arg.Name);
                if (argDef != null)
                {
                    arg.Enabled = true;
                    arg.Value = argDef.Value;
                }
                else if (arg.Name == MoveArg.Name || arg.Name == WObjArg.Name || arg.Name == ToolArg.Name) arg.Enabled = true;
                else arg.Enabled = false;
            }

            return mv;
        }

        /// <summary>
        /// The target's reference frame becomes RCS and its transform becomes the tool frame; when
        /// ObjectName is empty, the task generates a free name prefixed "p".
        /// </summary>
        private static RsTarget CreateRsTarget(RsTask task, Matrix4 Frame, Matrix4 RCS, ExternalAxisValues extAx, RsWorkObject wobj, PpInstructionType InstructionType, string ObjectName = "")
        {

            RsRobTarget robtarg = new RsRobTarget();
            string TName = ObjectName.Length > 0 ? ObjectName : task.GetValidRapidName("p", "_", 10);
            RsTarget target = ElementCommandServices.CreateTarget(wobj, robtarg, TName);
            target.ReferenceFrame.GlobalMatrix = RCS;
            target.Transform.GlobalMatrix = Frame;
            target.SetInstructionType(InstructionType);

            target.RobTarget.SetExternalAxes(extAx, false);
            target.Visible = true;
            return target;
        }

        /// <summary>
        /// Fills _ActiveInstructionTemplate and the process list from the selected instruction; for
        /// a Process End that follows a Process Via, the Via supplies the arguments.
        /// </summary>
        private void UpdateActiveInstructionTemplate(RsMoveInstruction MoveInstr)
        {
            m_Process.Items.Clear();

            RsMoveInstruction priorMvTarget = MoveInstr.GetPriorMoveInstruction();

            RsMoveInstruction mv = MoveInstr.GetInstructionType() == PpInstructionType.ProcEnd &&
                        priorMvTarget.GetInstructionType() == PpInstructionType.ProcVia ? priorMvTarget : MoveInstr;

            // Via source: copy its enabled arguments, make its process definition and template
            // active, and lock the process list.
            if (mv.GetInstructionType() == PpInstructionType.ProcVia)
            {
                RsProcessTemplate template = mv.GetProcessTemplate();
                RsProcessDefinition procDef = (RsProcessDefinition)template.Parent;
                procDef.ActiveProcessTemplate = template;

                RsInstructionTemplate tmpl = template.GetTemplate(MotionType.Linear);
                RsInstructionDescription tmplDesc = _ActiveTask.InstructionDescriptions[tmpl.Name];
                _ActiveInstructionTemplate = new PpInstructionTemplate(PpInstructionType.ProcVia, procDef.Name, template.Name, MotionType.Linear);

                for (int ii = 0; ii < mv.InstructionArguments.Count; ++ii)
                {
                    RsInstructionArgument arg = mv.InstructionArguments[ii];
                    if (IncludeArgument(tmplDesc, arg))
                    {
                        _ActiveInstructionTemplate.EnabledInstructionArguments.Add(new PpInstructionArgument(arg.Name, arg.Value));
                    }
                }

                // Appended to the current undo step; it also sets the task's active tool and work
                // object to those of the instruction.
                void action()
                {
                    SetActiveInstruction(_ActiveTask, procDef, mv.GetToolData(), mv.GetWorkObject());
                }
                ArcHelperFunctions.WithUndoAppend("SetActiveInstruction", action, true);

                //Do not change active process definition. Affects snapshot. 
                m_Process.IsEnabled = false;
                return;
            }

            // Reached for a Process End not preceded by a Process Via: the list offers path
            // processes whose End definition matches this instruction's process definition and
            // template.
            m_grProcess.Visibility = Visibility.Visible;
            m_Process.IsEnabled = true;

            PpPathProcessCollection Collection = ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(_ActiveTask.GetInternalParentOfType<Station>(), AppSettings.GetPathProcessListDocName(_ActiveTask));

            RsProcessTemplate processMov = mv.GetProcessTemplate();
            RsProcessDefinition procdefMov = (RsProcessDefinition)processMov.Parent;

            foreach (PpPathProcessTemplate PsPath in Collection.Templates)
            {
                PpInstructionTemplate insttemp = PsPath.GetDefinition(PpInstructionType.ProcEnd, true);

                if (insttemp.DefinitionName == procdefMov.Name && insttemp.TemplateName == processMov.Name)
                {
                    PpInstructionTemplate instTempVia = PsPath.GetDefinition(PpInstructionType.ProcVia, true);
                    m_Process.Items.Add(PsPath.Name);
                }
            }




            // After Items.Clear the selected index is -1, so setting 0 raises
            // m_Process_SelectionChanged, which sets the template and the active process.
            if (m_Process.Items.Count > 0) m_Process.SelectedIndex = 0;
        }


        private void SetActiveInstruction(RsTask task, RsProcessDefinition ProcessDefinition, RsToolData ToolData, RsWorkObject WorkObject)
        {
            task.ActiveProcessDefinition = ProcessDefinition;
            task.ActiveTool = ToolData;
            task.ActiveWorkObject = WorkObject;
        }

        /// <summary>
        /// Items.Clear in UpdateActiveInstructionTemplate can raise this with an empty list, hence
        /// the early return.
        /// </summary>
        private void m_Process_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_Process.Items.Count == 0) return;

            PpPathProcessCollection Collection = ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(_ActiveTask.GetInternalParentOfType<Station>(), AppSettings.GetPathProcessListDocName(_ActiveTask));

            string name = (string)m_Process.SelectedItem;
            PpPathProcessTemplate PsPath = Collection.GetProcessPath(name);
            // The Via definition of the chosen path process becomes the template for the new
            // instruction.
            _ActiveInstructionTemplate = PsPath.GetDefinition(PpInstructionType.ProcVia, true);

            RsProcessDefinition procDef = _ActiveTask.GetRsProcessDefinition(_ActiveInstructionTemplate.DefinitionName);
            foreach (RsProcessTemplate template in procDef.ProcessTemplates)
            {

                // If no template name matches, the definition's active template stays unchanged.
                if (template.Name == _ActiveInstructionTemplate.TemplateName) //Same Template?
                {
                    procDef.ActiveProcessTemplate = template;
                    break;
                }
            }


            void action()
            {
                SetActiveInstruction(_ActiveTask, procDef, _SelectedInstruction.GetToolData(), _SelectedInstruction.GetWorkObject());
            }
            ArcHelperFunctions.WithUndoAppend("SetActiveInstruction", action, true);
        }


        /// <summary>
        /// Keeps only enabled arguments and skips those whose parameter type is robtarget,
        /// workobject or tooldata (any case), because AddLinProcViaInstruction sets the target,
        /// work object and tool itself. Arguments not found in the description are kept.
        /// </summary>
        private bool IncludeArgument(RsInstructionDescription instDesc, RsInstructionArgument arg)
        {
            if (!arg.Enabled) return false;

            foreach (var pg in instDesc.InstructionParameterGroups)
            {
                foreach (RsInstructionParameter para in ((RsInstructionParameterGroup)pg).InstructionParameters)
                {
                    if (arg.Name == para.Name)
                    {
                        if (para.DataType.ToLower() == "robtarget") return false;
                        if (para.DataType.ToLower() == "workobject") return false;
                        if (para.DataType.ToLower() == "tooldata") return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Queued on the dispatcher so SelectAll runs after the focus handling has finished.
        /// </summary>
        private async void SelectAll_OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            await (System.Windows.Application.Current.Dispatcher.InvokeAsync((sender as System.Windows.Controls.TextBox).SelectAll));
        }

        /// <summary>
        /// Return applies the typed percent if it parses and lies within the slider's range;
        /// otherwise the text reverts to the slider value.
        /// </summary>
        private void m_txtSegmentPosition_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            if (e.Key == System.Windows.Input.Key.Return)
            {
                double SegmentPercent = 0;
                if (double.TryParse(m_txtSegmentPosition.Text, out SegmentPercent) &&
                    SegmentPercent >= m_SegmentPosition.Minimum && SegmentPercent <= m_SegmentPosition.Maximum)
                {
                    m_SegmentPosition.Value = SegmentPercent;
                }
                else m_txtSegmentPosition.Text = m_SegmentPosition.Value.ToString("0.0");
            }
        }

        /// <summary>
        /// Lets the user type a percent while the slider has focus: digits and separators go into
        /// the text box, and Return applies the value as in m_txtSegmentPosition_KeyDown.
        /// </summary>
        private void m_SegmentPosition_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            int numberKeyNumber = 0;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                double SegmentPercent = 0;
                if (double.TryParse(m_txtSegmentPosition.Text, out SegmentPercent) &&
                    SegmentPercent >= m_SegmentPosition.Minimum  && SegmentPercent <= m_SegmentPosition.Maximum)
                {
                    m_SegmentPosition.Value = SegmentPercent;
                }
                else m_txtSegmentPosition.Text = m_SegmentPosition.Value.ToString("0.0");
            } else if (boolNumberKeyPressed(e.Key, out numberKeyNumber))
            {
                // The first digit replaces the displayed value and later digits append: "50.0",
                // then 7, then 5 gives "75", and Return then sets 75.
                if (m_txtSegmentPosition.Text == m_SegmentPosition.Value.ToString("0.0"))
                    m_txtSegmentPosition.Text = (numberKeyNumber).ToString();
                else m_txtSegmentPosition.Text = m_txtSegmentPosition.Text + (numberKeyNumber).ToString();
            } else if (e.Key == System.Windows.Input.Key.Decimal) {
                m_txtSegmentPosition.Text = m_txtSegmentPosition.Text + ".";
             } else if (e.Key == System.Windows.Input.Key.OemComma) {
                m_txtSegmentPosition.Text = m_txtSegmentPosition.Text + ",";
            } else if (e.Key == System.Windows.Input.Key.OemPeriod)
            {
                m_txtSegmentPosition.Text = m_txtSegmentPosition.Text + ".";
            } else
            {
                // Any other key is only logged at debug level.
                DRAVEVIO.Robotics.RobotStudioArc.Common.Helper.OutputLogDebug(LogMessageSeverity.Information, e.Key.ToString());
            }
        }

        /// <summary>
        /// D0..D9 and NumPad0..NumPad9 are consecutive key values, so subtraction gives the digit:
        /// D7 minus D0 is 7.
        /// </summary>
        private bool boolNumberKeyPressed(System.Windows.Input.Key key, out int NumberKey)
        {
            NumberKey = 0;

            if (key >= System.Windows.Input.Key.D0 && key <= System.Windows.Input.Key.D9)
            {
                NumberKey = key - System.Windows.Input.Key.D0;
                return true;
            }
            else if (key >= System.Windows.Input.Key.NumPad0 && key <= System.Windows.Input.Key.NumPad9)
            {
                NumberKey = key - System.Windows.Input.Key.NumPad0;
                return true;
            }

            return false;
        }
        private void m_SegmentSlider_GotFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
