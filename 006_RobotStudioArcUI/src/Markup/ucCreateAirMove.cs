using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;

using DRAVEVIO.Robotics.RobotStudioArc.Business;

using DRAVEVIO.Robotics.ProcessPac;

using RobotStudio.API.Internal;

using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Markup
{
	public class ucCreateAirMove : DRAVEVIO.Robotics.RobotStudioArc.Common.UCBase
	{
		#region Member Variables
		/// <summary>
		/// Arrows drawn by ShowArrowToNewInstruction between the indicator and neighboring targets;
		/// each redraw deletes the old ones first through ClearTempGraphicList.
		/// </summary>
		List<DRAVEVIO.Robotics.RobotStudio.Stations.Forms.TemporaryGraphic> _TempGraphicList = new List<TemporaryGraphic>();
		/// <summary>
		/// Marker showing _ToolIndicatorPosition; it is created only once a TCP-robot task is
		/// bound, and OnClose clears and drops it.
		/// </summary>
		DRAVEVIO.Robotics.RobotStudioArc.Common.IndicatorTool _TempToolIndicator;
		/// <summary>
		/// Instruction the user picked, or the path's last instruction by default; it anchors the
		/// arrows, the reference configuration and the segment slider.
		/// </summary>
		DRAVEVIO.Robotics.RobotStudio.Stations.RsInstruction _SelectedInstruction = null;
		/// <summary>
		/// Instruction passed to CreateNewInstructionAfter: the selected one for Insert After, or
		/// its prior move instruction for Insert Before, so "before X" is carried out as "after the
		/// move before X".
		/// </summary>
		DRAVEVIO.Robotics.RobotStudio.Stations.RsInstruction _InstructionBefore = null;
		DRAVEVIO.Robotics.RobotStudio.Stations.RsTask _ActiveTask = null;
		DRAVEVIO.Robotics.RobotStudio.Stations.RsPathProcedure _ActivePathProc;
		/// <summary>
		/// Re-entrancy guard set while the code changes combo boxes or check boxes or moves the
		/// robot, so their change handlers and JointValuesChanged return early instead of writing
		/// settings back or snapping the indicator to the TCP.
		/// </summary>
		bool _BlockUpdate = false;
		/// <summary>
		/// Separate guard for the position fields and orientation sliders, set while
		/// UpdateModifyPositionInterface writes them and while an edit moves the indicator.
		/// </summary>
		bool _BlockUpdateModifyPos = false;
		/// <summary>
		/// When true, joint-change events, segment scrolling and the slider's mouse-leave reset are
		/// ignored.
		/// </summary>
		bool _MoveToRunning = false;
		bool _ScrollMoved = false;
		/// <summary>
		/// Frame that the X/Y/Z fields and angle sliders are expressed in: identity for World, the
		/// work object frame, or a tool pose for Local.
		/// </summary>
		Matrix4 _ActiveReferenceFrame = Matrix4.Identity;
		/// <summary>
		/// True while Local is selected; UpdateModifyPositionInterface re-bases
		/// _ActiveReferenceFrame on the given pose only when a caller passes this flag.
		/// </summary>
		bool _UpdateLocalReference = false;
		/// <summary>
		/// World pose of the indicator and the target of m_MoveToCurve; ResetSelection puts it back
		/// on the current TCP.
		/// </summary>
		Matrix4 _ToolIndicatorPosition = Matrix4.Identity;
		SelectionType _selectionType;
		DRAVEVIO.Robotics.RobotStudio.Stations.Mechanism _TaskMechanism = null;
		/// <summary>
		/// Set by an external joint change; together with _MouseDown it lets a mouse release in the
		/// 3D view trigger one full reset after the robot was jogged.
		/// </summary>
		bool _MechanismMoved = false;
		bool _MouseDown = false;
		/// <summary>
		/// True only after a TCP-robot task has been wired; ActivateControl disables the form when
		/// false.
		/// </summary>
		bool _ValidTask = false;
		/// <summary>
		/// Candidate joint configurations for the present pose; item i of m_SelectConfig
		/// corresponds to ConfigurationDatas[i].
		/// </summary>
		PpConfigurationSelectionTools _ConfigurationDatas = new PpConfigurationSelectionTools();
		/// <summary>
		/// Precomputed motion along the segment next to the selected instruction, or null when
		/// there is no such segment; the segment slider samples it.
		/// </summary>
		AnimationPathSegment _PathSegmentArray = null;
		/// <summary>
		/// Segment slider position as a fraction from 0 to 1; a slider value of 625 gives 0.625.
		/// </summary>
		double _SliderPosition = 0;
		/// <summary>
		/// When true, m_MoveToCurve seeds the move with the robot's present configuration; when
		/// false, with the neighboring instruction's configuration from GetReferenceConfiguration.
		/// </summary>
		bool _UsePresentMechanismConfig = false;
		/// <summary>
		/// Static, so one instance is shared by every panel of this type.
		/// </summary>
		static DRAVEVIOInternal.ElementCommands.ElementNameServices _elementNameServices = new DRAVEVIOInternal.ElementCommands.ElementNameServices();
		/// <summary>
		/// Whether the last name in m_TargetName was for an absolute-joint template; a switch
		/// between the two kinds decides whether the name is regenerated.
		/// </summary>
		bool _LastIsAbsJointInstruction;
		/// <summary>
		/// Last joint-target name proposed or kept, restored when the user switches back to an
		/// absolute-joint template.
		/// </summary>
		string _JointTargetNameLast = string.Empty;

		/// <summary>
		/// Shown by DeactivateAllFormControls for a non-TCP task; the next three are the hints
		/// after picking a face, after a successful move and after a failed move.
		/// </summary>
		string _Notification_1_InvTask = "Control can only be used for tasks with a TCP robot";
		string _Notification_2 = "Try to move the robot to the selected position";
		string _Notification_3 = "Create instruction";
		string _Notification_3_NotReachable = "Position not reachable, adjust positionn";
		Random _Rnd = new Random();
		System.Threading.CancellationTokenSource _Cts = new System.Threading.CancellationTokenSource();

		/// <summary>
		/// Random.Next(1, 5) excludes the upper bound, so only cases 1 to 4 occur and the empty
		/// default is not reached with these bounds.
		/// </summary>
		string GetRandomNotificationText()
		{
			switch (_Rnd.Next(1, 5))
			{
				case 1:
					return "Create new instruction at present robot location";
				case 2:
					return "Click on surface for new position, then move robot there";
				case 3:
					return "Move indicator to a new position with the offset controls, then move robot there";
				case 4:
					return "Modify indicator angle with sliders, then move robot there";
				default:
					return "";
			}
		}
		#endregion

		#region Controls
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label m_SelectedInstruction;
		private System.Windows.Forms.Label m_lbInsertBeforeOrAfter;
		private System.Windows.Forms.GroupBox m_Settings;
		private System.Windows.Forms.ComboBox m_SelectedWorkObject;
		private System.Windows.Forms.Label m_lbWObj;
		private System.Windows.Forms.ComboBox m_ProcessList;
		private System.Windows.Forms.ComboBox m_SelectedTool;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button m_Close;
		private System.Windows.Forms.CheckBox m_SetNormal;
		private System.Windows.Forms.CheckBox m_SpinTowardsRobotBase;
		private System.Windows.Forms.Button m_MoveToCurve;
		private System.Windows.Forms.Button m_Clear;
		private System.Windows.Forms.CheckBox m_JointMove;
		private System.Windows.Forms.CheckBox m_LinMove;
		private System.Windows.Forms.Button m_AddAirInstruction;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox m_SelectConfig;
		private System.Windows.Forms.CheckBox m_InsertBefore;
		private System.Windows.Forms.HScrollBar m_ScrollLastSegment;
		private System.Windows.Forms.Label m_lbScrollLastSegment;
		private System.Windows.Forms.Label m_lbZone;
		private System.Windows.Forms.Label m_lbSpeed;
		private System.Windows.Forms.ComboBox m_Zone;
		private System.Windows.Forms.ComboBox m_Speed;
		private System.Windows.Forms.GroupBox m_grSetOrient;
		private System.Windows.Forms.HScrollBar m_Orient_z;
		private System.Windows.Forms.HScrollBar m_Orient_y;
		private System.Windows.Forms.HScrollBar m_Orient_x;
		private System.Windows.Forms.Label m_lbReferenceFrame;
		private System.Windows.Forms.ComboBox m_ReferenceFrame;
		private DRAVEVIO.Robotics.RobotStudio.Stations.Forms.NumericTextBox m_PositionZ;
		private DRAVEVIO.Robotics.RobotStudio.Stations.Forms.NumericTextBox m_PositionY;
		private DRAVEVIO.Robotics.RobotStudio.Stations.Forms.NumericTextBox m_PositionX;
		private System.Windows.Forms.GroupBox m_grMoveRobot;
		private System.Windows.Forms.CheckBox m_PrioritizeAxis5;
		private System.Windows.Forms.TextBox m_TargetName;
		private System.Windows.Forms.Label m_lbTargetName;
		#endregion



		/// <summary>
		/// Throws when there is no active station. ActiveTaskChanged is subscribed even for an
		/// unsuitable task so the panel can become usable after a task switch; everything else is
		/// wired only for a TCP robot, and _ValidTask is set last.
		/// </summary>
		public ucCreateAirMove(SelectionType type)
		{
			InitializeComponent();

			DRAVEVIO.Robotics.RobotStudio.Stations.Station station = DRAVEVIO.Robotics.RobotStudio.Stations.Station.ActiveStation;
			if (station == null)
				throw new NullReferenceException("Station.ActiveStation is null");

			// Active Task 
			_ActiveTask = station.ActiveTask;
			station.ActiveTaskChanged += new ProjectObjectPropertyChangedEventHandler(Stn_ActiveTaskChanged);
			_ValidTask = false;
			// Only MechanismType.TcpRobot is accepted; for any other kind the panel stays unwired
			// and ActivateControl disables it.
			if (_ActiveTask.Mechanism.MechanismType == MechanismType.TcpRobot)
			{
                _UsePresentMechanismConfig = false;
				_TempToolIndicator = new IndicatorTool(station, "ArcTempIndicator", AppSettings.IndicatorSize);
				// The indicator starts on the current TCP pose with untested reachability.
				_ToolIndicatorPosition = _ActiveTask.ActiveTool.Frame.GlobalMatrix;
				_TempToolIndicator.Show(_ToolIndicatorPosition, DRAVEVIO.Robotics.RobotStudio.Stations.ReachabilityState.Untested, "", false);

				_selectionType = type;

				// Each change of the station selection goes through UpdateSelectedObject.
				DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.ObjectAdded += new DRAVEVIO.Robotics.RobotStudio.SelectionEventHandler(SelectedObjects_ObjectAdded);

				// init Settings controls
				UpdateSettingsControls(_ActiveTask);

				// import selection
				UpdateSelectedObject(true);

				// Selecting World in the reference combo fires its change handler, which sets
				// _ActiveReferenceFrame to identity before ResetSelection fills the fields from
				// the TCP.
				InitReferenceFrameSelector();

				// Not awaited; the configuration search inside finishes later and then fills
				// m_SelectConfig.
				ResetSelection(true, true);


				// Both recorder handlers have empty bodies.
				DRAVEVIO.Robotics.ProcessPac.MoveToSegmentRecorder.SegmentComplete += new MoveToSegmentRecorder.MoveToSegmentRecorderEventHandler(MoveToSegmentRecorder_SegmentComplete);
				DRAVEVIO.Robotics.ProcessPac.MoveToSegmentRecorder.RecordingStarted += new MoveToSegmentRecorder.MoveToSegmentRecorderEventHandler(MoveToSegmentRecorder_RecordingStarted);

				// Mouse state in the 3D view pairs with JointValuesChanged to detect jogging with
				// the mouse.
				DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl.MouseDown += ActiveGraphicControl_MouseDown;
				DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl.MouseUp += ActiveGraphicControl_MouseUp;

				m_ScrollLastSegment.MouseLeave += M_ScrollLastSegment_MouseLeave;

				// Editing any position field recomputes the indicator pose from all fields and
				// sliders.
				m_PositionX.ValueChanged += M_PositionX_ValueChanged;
				m_PositionY.ValueChanged += M_PositionY_ValueChanged;
				m_PositionZ.ValueChanged += M_PositionZ_ValueChanged;

				_ActivePathProc = _ActiveTask?.ActivePathProcedure;

				base.ControlHeaderText = ResManager.GetString("TITLE_ADD_AIR_MOVE") + " (" + _ActiveTask.DisplayName + ")";
				_ActiveTask.ActivePathProcedureChanged += new ProjectObjectPropertyChangedEventHandler(_ActiveTask_ActivePathProcedureChanged);

				_TaskMechanism = _ActiveTask.Mechanism;
				// Joint movement not caused by this panel snaps the indicator back to the TCP.
				_TaskMechanism.JointValuesChanged += new EventHandler(_TaskMechanism_JointValuesChanged);

				_JointTargetNameLast = string.Empty;
				// Init = true forces a fresh name proposal.
				UpdateTargetNameTextBox(true);
				m_TargetName.MouseLeave += m_TargetName_MouseLeave;


				_ValidTask = true;
			}
		}

		/// <summary>
		/// Leaving the name box re-runs UpdateTargetNameTextBox with the typed text, which keeps it
		/// only if the task accepts it.
		/// </summary>
		private void m_TargetName_MouseLeave(object sender, EventArgs e)
		{
			UpdateTargetNameTextBox(false);
		}

		/// <summary>
		/// Proposes the target name for the next instruction according to the selected template.
		/// Joint names come from the naming manager for RsJointTarget and are remembered in
		/// _JointTargetNameLast, so switching to another template and back restores the same joint
		/// name while it is still accepted. Robtarget names come from the element name services and
		/// are based on the current text unless the kind of template just changed.
		/// </summary>
		private void UpdateTargetNameTextBox(bool Init = false)
        {
            string nameBefore = m_TargetName.Text;

            if (((ArcHelperFunctions.PpAirInstructionTemplate)m_ProcessList.SelectedItem).IsAbsJointInstruction)
            {
                // With no joint name remembered yet, treat this as a first proposal.
                if (_JointTargetNameLast == string.Empty)
                    Init = true;

                // Returning from a robtarget template: restore the remembered joint name if the
                // task still accepts it. If joint name A was shown, the user picks a linear
                // template and then comes back, A is shown again.
                if ((_JointTargetNameLast.Length > 0 && _LastIsAbsJointInstruction == false && _ActiveTask.IsValidRapidNameInTaskScope(_JointTargetNameLast)))
                {
                    m_TargetName.Text = _JointTargetNameLast;
                }
                else
                {
                    // A new unique name on init, when the typed name is not accepted, or right
                    // after a kind switch; otherwise the user's typed name is kept and remembered.
                    if (Init || _ActiveTask.IsValidRapidNameInTaskScope(nameBefore) == false || _LastIsAbsJointInstruction == false)
                        _JointTargetNameLast = DRAVEVIOInternal.StationLogic.NamingManager.GetUniqueNameForType(typeof(DRAVEVIO.Robotics.RobotStudio.Stations.RsJointTarget), _ActiveTask, true);
                    else if (_ActiveTask.IsValidRapidNameInTaskScope(nameBefore))
                        _JointTargetNameLast = nameBefore;

                    m_TargetName.Text = _JointTargetNameLast;
                }

                _LastIsAbsJointInstruction = true;
            }
            else
            {
                // On init or after a switch from a joint template, the robtarget name is not
                // derived from the joint name.
                if (Init || _LastIsAbsJointInstruction)
                    nameBefore = "";

                m_TargetName.Text = _elementNameServices.UpdateTargetName(nameBefore);

                // Fallback: derive again from an empty base when the result is not accepted for
                // the task.
                if (_ActiveTask.IsValidRapidNameInTaskScope(m_TargetName.Text) == false)
                {
                    m_TargetName.Text = _elementNameServices.UpdateTargetName("");
                }

                _LastIsAbsJointInstruction = false; 
            }
        }

        /// <summary>
        /// A panel built for a non-TCP task is disabled except for Close; otherwise a random hint
        /// is shown.
        /// </summary>
        public override void ActivateControl()
		{
			if (_ValidTask == false)
				DeactivateAllFormControls();
            else
            {
                UIEnvironment.ShowNotificationArea(null, GetRandomNotificationText(), null, "CreateAirMove");
			}

			base.ActivateControl();
		}

        /// <summary>
        /// Enables only direct children of the panel; controls inside the group boxes follow their
        /// box's Enabled state.
        /// </summary>
        private void ActivateAllFormControls()
		{
			foreach (object ctrl in base.Controls)
			{
				((Control)ctrl).Enabled = true;
			}
		}

        /// <summary>
        /// Leaves m_Close enabled, by name, so the panel can still be dismissed.
        /// </summary>
        private void DeactivateAllFormControls()
		{
			foreach (Control ctrl in base.Controls)
			{
				if (ctrl.Name != "m_Close")
					ctrl.Enabled = false;
			}

			m_SelectedInstruction.Text = "Not valid task";

            UIEnvironment.ShowNotificationArea(null, _Notification_1_InvTask, null, "CreateAirMove");
		}

		/// <summary>
		/// Deactivation performs the full teardown in OnClose.
		/// </summary>
		public override void DeactivateControl() { OnClose(); }

		/// <summary>
		/// Unsubscribes the station, task, mechanism, recorder, graphic-window and selection
		/// handlers. Removing with a newly built delegate works because delegates compare equal
		/// when target and method match. The station is reached through the task's parent before
		/// _ActiveTask is cleared.
		/// </summary>
		private void OnClose()
		{
			UIEnvironment.HideNotificationArea();

			if (_ActiveTask != null)
			{
				_ActiveTask.ActivePathProcedureChanged -= new ProjectObjectPropertyChangedEventHandler(_ActiveTask_ActivePathProcedureChanged);
				_ActiveTask.GetInternalParentOfType<Station>().ActiveTaskChanged -= new ProjectObjectPropertyChangedEventHandler(Stn_ActiveTaskChanged);
			}

			if (_TaskMechanism != null)
			{
				_TaskMechanism.JointValuesChanged -= new EventHandler(_TaskMechanism_JointValuesChanged);
			}
			_TaskMechanism = null;

			DRAVEVIO.Robotics.ProcessPac.MoveToSegmentRecorder.SegmentComplete -= new MoveToSegmentRecorder.MoveToSegmentRecorderEventHandler(MoveToSegmentRecorder_SegmentComplete);
			DRAVEVIO.Robotics.ProcessPac.MoveToSegmentRecorder.RecordingStarted -= new MoveToSegmentRecorder.MoveToSegmentRecorderEventHandler(MoveToSegmentRecorder_RecordingStarted);

			DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl.MouseDown -= ActiveGraphicControl_MouseDown;
			DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl.MouseUp -= ActiveGraphicControl_MouseUp;

			DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.ObjectAdded -= new DRAVEVIO.Robotics.RobotStudio.SelectionEventHandler(SelectedObjects_ObjectAdded);

			// Null-conditional because the indicator is never created when the constructor saw a
			// non-TCP task.
			_TempToolIndicator?.Clear();
            _TempToolIndicator = null;
			_ActivePathProc = null;
			_ActiveTask = null;

			ClearTempGraphicList();
		}
		

		private void m_Close_Click(object sender, EventArgs e)
		{
			UIManager.Instance.CloseRightTWControl();
		}

		#region RobotStudio Events

		/// <summary>
		/// Rebinds the panel to the new active task: drops the old task and mechanism subscriptions
		/// and re-enables the controls. If the new task has a TCP robot, it repeats the constructor
		/// setup; otherwise it disables the form again. The indicator and the graphic-window and
		/// field handlers are created here only when the constructor never created them, so they
		/// are not attached twice.
		/// </summary>
		private void Stn_ActiveTaskChanged(object sender, DRAVEVIO.Robotics.RobotStudio.ProjectObjectPropertyChangedEventArgs e)
		{
			// Re-enabled first because a previous task may have disabled them; the else branch
			// below disables them again.
			ActivateAllFormControls();

			// Removed here and re-added only for a valid task, so selection changes are ignored
			// while the task is unsuitable.
			DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.ObjectAdded -= new DRAVEVIO.Robotics.RobotStudio.SelectionEventHandler(SelectedObjects_ObjectAdded);

			var tempTask = Station.ActiveStation?.ActiveTask;
			if (_ActiveTask != null)
				_ActiveTask.ActivePathProcedureChanged -= new ProjectObjectPropertyChangedEventHandler(_ActiveTask_ActivePathProcedureChanged);
			_ActiveTask = null;

			if (_TaskMechanism != null)
			{
				_TaskMechanism.JointValuesChanged -= new EventHandler(_TaskMechanism_JointValuesChanged);
			}
			_TaskMechanism = null;

			// e.NewValue carries the new task; the null-conditionals below cope with a missing
			// task or mechanism.
			_ActiveTask = (RsTask)e.NewValue;
			_ValidTask = false;
			base.ControlHeaderText = ResManager.GetString("TITLE_ADD_AIR_MOVE") + " (" + _ActiveTask?.DisplayName + ")";

			if (_ActiveTask?.Mechanism?.MechanismType == MechanismType.TcpRobot)
			{
				// Null when the constructor started on a non-TCP task.
				if (_TempToolIndicator == null)
				{
					_TempToolIndicator = new IndicatorTool(Station.ActiveStation, "ArcTempIndicator", AppSettings.IndicatorSize);

					DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl.MouseDown += ActiveGraphicControl_MouseDown;
					DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl.MouseUp += ActiveGraphicControl_MouseUp;

					m_ScrollLastSegment.MouseLeave += M_ScrollLastSegment_MouseLeave;

					m_PositionX.ValueChanged += M_PositionX_ValueChanged;
					m_PositionY.ValueChanged += M_PositionY_ValueChanged;
					m_PositionZ.ValueChanged += M_PositionZ_ValueChanged;

					m_TargetName.MouseLeave += m_TargetName_MouseLeave;
				}

				_SelectedInstruction = null;
				DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.ObjectAdded += new DRAVEVIO.Robotics.RobotStudio.SelectionEventHandler(SelectedObjects_ObjectAdded);

				_ActivePathProc = _ActiveTask?.ActivePathProcedure;
				if (_ActivePathProc != null)
				{
					// The default insertion point is the path's last instruction, as in the
					// constructor.
					if(_ActivePathProc.Instructions.Count > 0)
					{
						_SelectedInstruction = _ActivePathProc.Instructions[_ActivePathProc.Instructions.Count - 1];
						m_SelectedInstruction.Text = _ActivePathProc.DisplayName + " : " + _SelectedInstruction.ToString();

						// m_InsertBefore keeps its state across task changes, so the insertion
						// point is recomputed from it.
						if (m_InsertBefore.Checked)
						{
							_InstructionBefore = _SelectedInstruction.GetPriorMoveInstruction();
						}
						else
						{
							_InstructionBefore = _SelectedInstruction;
						}
					}
					else
					{
						_SelectedInstruction = null;
						_InstructionBefore = null;
					}
				}

				_ActiveTask.ActivePathProcedureChanged += new ProjectObjectPropertyChangedEventHandler(_ActiveTask_ActivePathProcedureChanged);

				// init Settings controls
				UpdateSettingsControls(_ActiveTask);

				InitReferenceFrameSelector();

				ResetSelection(true, true);

				_TaskMechanism = _ActiveTask.Mechanism;
				_TaskMechanism.JointValuesChanged += new EventHandler(_TaskMechanism_JointValuesChanged);

				_ValidTask = true;
				UIEnvironment.ShowNotificationArea(null, GetRandomNotificationText(), null, "CreateAirMove");


			}
			else
			{
				DeactivateAllFormControls();
			}
		}

		/// <summary>
		/// Follows the active path: selects its last instruction, recomputes the insertion point
		/// and resets the indicator. A missing or empty path clears both instruction fields and
		/// leaves the indicator where it is.
		/// </summary>
		private void _ActiveTask_ActivePathProcedureChanged(object sender, ProjectObjectPropertyChangedEventArgs e)
		{
			_ActivePathProc = _ActiveTask.ActivePathProcedure;

			if (_ActivePathProc != null && _ActivePathProc.Instructions.Count > 0)
			{
				_SelectedInstruction = _ActivePathProc.Instructions[_ActivePathProc.Instructions.Count - 1];
				m_SelectedInstruction.Text = _ActivePathProc.DisplayName + " : " + _SelectedInstruction.ToString();

				if (m_InsertBefore.Checked)
				{
					_InstructionBefore = _SelectedInstruction.GetPriorMoveInstruction();
				}
				else
				{
					_InstructionBefore = _SelectedInstruction;
				}

				ResetSelection(true, true);
			}
			else
			{
				_SelectedInstruction = null;
				_InstructionBefore = null;
			}
		}

		#endregion


		#region  User Interface

		/// <summary>
		/// Awaits ResetSelection and then UpdateSegmentSliderData, so the configuration list is
		/// refreshed before the segment slider is rebuilt. The _BlockUpdate guard matters because
		/// UpdateSelectedObject toggles this box itself.
		/// </summary>
		private async void m_InsertBefore_CheckedChanged(object sender, EventArgs e)
		{
			if (_BlockUpdate)
				return;

			if (m_InsertBefore.Checked)
			{
				m_lbInsertBeforeOrAfter.Text = "Insert before";
			}
			else
			{
				m_lbInsertBeforeOrAfter.Text = "Insert After";
			}

			// Without a selected instruction, both branches leave _InstructionBefore null.
			if (m_InsertBefore.Checked && _SelectedInstruction != null)
			{
				_InstructionBefore = _SelectedInstruction.GetPriorMoveInstruction();
			}
			else
			{
				_InstructionBefore = _SelectedInstruction;
			}
			await ResetSelection(true, true);
			await UpdateSegmentSliderData();
		}

		/// <summary>
		/// Applies the chosen template: UpdateMoveTypeSetting syncs the Linear/Joint boxes and
		/// speed/zone, and the target name is re-proposed because joint templates use the other
		/// name kind. _BlockUpdate stops the check-box and combo handlers fired from inside from
		/// running.
		/// </summary>
		private void m_ProcessList_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_BlockUpdate)
				return;

			_BlockUpdate = true;

			ArcHelperFunctions.PpAirInstructionTemplate selProc = (ArcHelperFunctions.PpAirInstructionTemplate)m_ProcessList.SelectedItem;

			UpdateMoveTypeSetting(selProc.ActiveMotionType == DRAVEVIO.Robotics.RobotStudio.Stations.MotionType.Linear);
			UpdateTargetNameTextBox(false);

			_BlockUpdate = false;
		}

		/// <summary>
		/// Keeps Linear and Joint mutually exclusive; the guard stops the other box's handler from
		/// flipping this one back.
		/// </summary>
		private void m_JointMove_CheckedChanged(object sender, EventArgs e)
		{
			if (_BlockUpdate)
				return;

			_BlockUpdate = true;

			m_LinMove.Checked = !(m_JointMove.Checked);
			UpdateMoveTypeSetting(m_LinMove.Checked);

			_BlockUpdate = false;
		}

		private void m_LinMove_CheckedChanged(object sender, EventArgs e)
		{
			if (_BlockUpdate)
				return;

			_BlockUpdate = true;
			
			m_JointMove.Checked = !(m_LinMove.Checked);
			UpdateMoveTypeSetting(m_LinMove.Checked);

			_BlockUpdate = false;
		}

		/// <summary>
		/// The tool change is recorded as its own undo step.
		/// </summary>
		private void m_SelectedTool_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_BlockUpdate)
				return;
			ArcHelperFunctions.WithUndo("Set Active Tool", () => 
			{
				ArcHelperFunctions.SetActiveToolByName(_ActiveTask, m_SelectedTool.Text);
			});
		}

		/// <summary>
		/// An unknown work object name is ignored by SetActiveWorkObjectByName.
		/// </summary>
		private void m_SelectedWorkObject_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_BlockUpdate)
				return;
			ArcHelperFunctions.WithUndoAppend("SetActiveWorkObjectByName", () =>
			{
				SetActiveWorkObjectByName(m_SelectedWorkObject.Text);
			}, true);
		}

		/// <summary>
		/// Works on the active station's task rather than _ActiveTask; an unknown name returns
		/// without change, otherwise the work object becomes active and visible.
		/// </summary>
		private void SetActiveWorkObjectByName(string WorkObjectName)
		{
			RsTask task = Station.ActiveStation.ActiveTask;

			RsWorkObject wobj = task.GetWorkObjectByName(WorkObjectName);
			if (wobj == null)
				return;

			task.ActiveWorkObject = wobj;
			task.ActiveWorkObject.Visible = true;
		}

		/// <summary>
		/// Writes the chosen speed name into the selected template's "Speed" argument for the
		/// active task; skipped while the code itself sets the combo. M_Zone_SelectedIndexChanged
		/// does the same for "Zone".
		/// </summary>
		private void M_Speed_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_BlockUpdate)
				return;

			_BlockUpdate = true;

			ArcHelperFunctions.PpAirInstructionTemplate selProc = (ArcHelperFunctions.PpAirInstructionTemplate)m_ProcessList.SelectedItem;
			ArcHelperFunctions.UpdateActiveTemplateArgument(Station.ActiveStation.ActiveTask, selProc, "Speed", m_Speed.Text);

			_BlockUpdate = false;
		}

		private void M_Zone_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_BlockUpdate)
				return;

			_BlockUpdate = true;

			ArcHelperFunctions.PpAirInstructionTemplate selProc = (ArcHelperFunctions.PpAirInstructionTemplate)m_ProcessList.SelectedItem;
			ArcHelperFunctions.UpdateActiveTemplateArgument(Station.ActiveStation.ActiveTask, selProc, "Zone", m_Zone.Text);

			_BlockUpdate = false;
		}

		/// <summary>
		/// Fills all settings combos from the task under _BlockUpdate, so setting selections writes
		/// nothing back. The template index defaults to 0 when no template matches the active
		/// definition and template; if several match, the last wins. Tool and work object lists are
		/// sorted, and IndexOf gives -1 for a missing active name, which leaves that combo
		/// unselected.
		/// </summary>
		private void UpdateSettingsControls(DRAVEVIO.Robotics.RobotStudio.Stations.RsTask task)
		{
			_BlockUpdate = true;

			DRAVEVIO.Robotics.RobotStudio.Stations.RsProcessDefinition activeProcDef = task.ActiveProcessDefinition;
			DRAVEVIO.Robotics.RobotStudio.Stations.RsProcessTemplate activeProcTempl = task.ActiveProcessDefinition.ActiveProcessTemplate;
			DRAVEVIO.Robotics.RobotStudio.Stations.RsProcessDefinitionCollection allDefinitions = task.ProcessDefinitions;

			bool activeMotionTypeLin = false;

			int actuallySelectedProc = 0;

			m_ProcessList.Items.Clear();
			m_ProcessList.Items.AddRange(ArcHelperFunctions.GetAirInstructionTemplates(task).ToArray());

			for (int i = 0; i < m_ProcessList.Items.Count; i++ )
			{
				ArcHelperFunctions.PpAirInstructionTemplate templ = (ArcHelperFunctions.PpAirInstructionTemplate)m_ProcessList.Items[i];
				if (templ.DefinitionName == activeProcDef.Name && templ.TemplateName == activeProcTempl.Name)
				{
					activeMotionTypeLin = (task.ActiveProcessDefinition.ActiveProcessTemplate.ActiveMotionType == MotionType.Linear);
					actuallySelectedProc = i;
				}
			}
			m_ProcessList.SelectedIndex = actuallySelectedProc;

			m_Speed.Items.Clear();
			// Speed and zone lists must be filled before UpdateMoveTypeSetting picks the
			// template's values from them.
			m_Speed.Items.AddRange(task.GetAllDataNamesByDataType("speeddata", true, true));

			m_Zone.Items.Clear();
			m_Zone.Items.AddRange(task.GetAllDataNamesByDataType("zonedata", true, true));

			UpdateMoveTypeSetting(activeMotionTypeLin);


			List<string> allTools = task.GetAllToolNames();
			m_SelectedTool.Items.Clear();
			allTools.Sort();
			m_SelectedTool.Items.AddRange(allTools.ToArray());
			m_SelectedTool.SelectedIndex = allTools.IndexOf(task.ActiveTool.Name);

			List<string> allWobjs = task.GetAllWorkObjectNames();
			m_SelectedWorkObject.Items.Clear();
			allWobjs.Sort();
			m_SelectedWorkObject.Items.AddRange(allWobjs.ToArray());
			m_SelectedWorkObject.SelectedIndex = allWobjs.IndexOf(task.ActiveWorkObject.Name);

			_BlockUpdate = false;
		}

        /// <summary>
        /// Reports whether a named instruction takes a jointtarget. It returns true for a move
        /// instruction description with a parameter whose point type is Joint and whose data type
        /// is "jointtarget" in any letter case, and false for unknown names. The break after the
        /// inner loop stops the outer loop at the first hit.
        /// </summary>
        private bool IsAbsJointMoveInstruction(RsTask task, string MoveInstructionName)
        {
            if (task.InstructionDescriptions.Contains(MoveInstructionName) == false)
                return false;

            bool result = false;

            RsInstructionDescription instructionDescription = task.InstructionDescriptions[MoveInstructionName];

            if (instructionDescription.TypeDisplayName == "RsMoveInstructionDescription")
            {
                foreach (RsInstructionParameterGroup instructionParameterGroup in ((RsMoveInstructionDescription)instructionDescription).InstructionParameterGroups)
                {
                    foreach (RsInstructionParameter instructionParameter in instructionParameterGroup.InstructionParameters)
                    {
                        if (instructionParameter.PointType == RsPointType.Joint && instructionParameter.DataType.ToLower() == "jointtarget")
                        {
                            result = true;
                            break;
                        }
                    }
                    if (result)
                        break;
                }
            }
            return result;
        }

		/// <summary>
		/// Syncs motion type and speed/zone with the selected template; a template without a linear
		/// variant forces Joint and locks both boxes. The speed and zone combos show the template's
		/// argument values and fall back to the first item when the value is not listed; their
		/// handlers write back only when _BlockUpdate is false, and every caller sets it. Finally
		/// the definition, template and motion type are made active in one undo step.
		/// </summary>
		private void UpdateMoveTypeSetting(bool LinMoveChecked)
		{
			ArcHelperFunctions.PpAirInstructionTemplate selTempl = (ArcHelperFunctions.PpAirInstructionTemplate)m_ProcessList.SelectedItem;

            if (selTempl.IncludesLinear)
            {
                m_JointMove.Enabled = true;
                m_LinMove.Enabled = true;
                m_LinMove.Checked = LinMoveChecked;
                if (m_LinMove.Checked && selTempl.ActiveMotionType != MotionType.Linear)
                    selTempl.ActiveMotionType = DRAVEVIO.Robotics.RobotStudio.Stations.MotionType.Linear;
                else if (m_JointMove.Checked && selTempl.ActiveMotionType != MotionType.Joint)
                    selTempl.ActiveMotionType = DRAVEVIO.Robotics.RobotStudio.Stations.MotionType.Joint;
            }
            else
            {
                m_JointMove.Enabled = false;
                m_LinMove.Enabled = false;
                m_LinMove.Checked = false;
            }
			// Both branches end with exactly one of the two boxes checked.
			m_JointMove.Checked = !(m_LinMove.Checked);

			DRAVEVIO.Robotics.RobotStudio.Stations.RsProcessDefinition procDef = _ActiveTask.ProcessDefinitions[selTempl.DefinitionName];
			// An unknown definition name stops here, leaving speed, zone and the active definition
			// unchanged.
			if (procDef == null)
				return;

			var selMotionType = m_LinMove.Checked ? MotionType.Linear : MotionType.Joint;

			RsInstructionArgument spdArgument;
			spdArgument = ArcHelperFunctions.GetInstructionArgument(procDef, selTempl.TemplateName, selMotionType, "Speed");
			if (spdArgument != null)
			{
				if (m_Speed.Items.Contains(spdArgument.Value))
					m_Speed.SelectedItem = spdArgument.Value;
				else
					m_Speed.SelectedIndex = 0; //if not available set index to 0
			}
			RsInstructionArgument zoomArgument;
			zoomArgument = ArcHelperFunctions.GetInstructionArgument(procDef, selTempl.TemplateName, selMotionType, "Zone");
			if (zoomArgument != null)
			{                                                   
				if (m_Zone.Items.Contains(zoomArgument.Value))
					m_Zone.SelectedItem = zoomArgument.Value;
				else
					m_Zone.SelectedIndex = 0; //if not available set index to 0
			}
			ArcHelperFunctions.WithUndo("Set ActiveProcessDefinition", () =>
			{
				ArcHelperFunctions.SetToActiveProcessDefinition(procDef, selTempl.TemplateName, selMotionType);	
			});
		}


		/// <summary>
		/// Not awaited; every selection change re-evaluates the selected object.
		/// </summary>
		private void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
		{
			UpdateSelectedObject(false);
		}

		/// <summary>
		/// Interprets the single selected object by its type display name. The active path selects
		/// its last instruction (SelectLastInstIfPath) or its first with Insert Before. An action
		/// or move instruction inside the active path becomes the selected instruction. A face
		/// moves the indicator to the picked point without moving the robot. Objects outside the
		/// active path are ignored, and nothing happens without an active path procedure.
		/// </summary>
		private async Task UpdateSelectedObject(bool SelectLastInstIfPath)
		{
			if (_ActiveTask != null && _ActiveTask.ActivePathProcedure != null)
			{
				DRAVEVIO.Robotics.RobotStudio.ProjectObject selObject = DRAVEVIO.Robotics.RobotStudio.Selection.SelectedObjects.SingleSelectedObject as DRAVEVIO.Robotics.RobotStudio.ProjectObject;
				if (selObject != null && selObject.TypeDisplayName == "Path")
				{
					if (_ActiveTask.ActivePathProcedure.Equals(selObject))
					{
						_ActivePathProc = _ActiveTask.ActivePathProcedure;

                        // Blocks the m_InsertBefore handler while this branch sets that box
                        // itself.
                        _BlockUpdate = true;

						if (_ActivePathProc.Instructions.Count > 0)
						{
							if (SelectLastInstIfPath)
							{
								_SelectedInstruction = _ActivePathProc.Instructions[_ActivePathProc.Instructions.Count - 1];
								m_SelectedInstruction.Text = _ActivePathProc.DisplayName + " : " + _SelectedInstruction.ToString();

								if (m_InsertBefore.Checked)
								{
									_InstructionBefore = _SelectedInstruction.GetPriorMoveInstruction();
								}
								else
								{
									_InstructionBefore = _SelectedInstruction;
								}
							}
							else
							{
								// Selecting the path without asking for its last instruction
								// targets its start: the first instruction is selected, Insert
								// Before is checked, and nothing is left to insert after.
								_InstructionBefore = null;

								_SelectedInstruction = _ActivePathProc.Instructions[0];
								m_SelectedInstruction.Text = _ActivePathProc.DisplayName + " : " + _SelectedInstruction.ToString();
								m_InsertBefore.Checked = true;
							}
						}
						else
						{
							// For an empty path only its name is shown and insertion switches to
							// after.
							m_SelectedInstruction.Text = _ActivePathProc.Name;
							m_InsertBefore.Checked = false;
						}
						await ResetSelection(true, true);

						UIEnvironment.ShowNotificationArea(null, GetRandomNotificationText(), null, "CreateAirMove");
						_BlockUpdate = false;

						await UpdateSegmentSliderData();
					}
				}
				else
				{
					if (selObject != null && selObject.TypeDisplayName == "RsActionInstruction")
					{
						if (_ActiveTask.IsChild((RsInstruction)selObject) && _ActiveTask.ActivePathProcedure.IsChild((RsInstruction)selObject))
						{
							_ActivePathProc = _ActiveTask.ActivePathProcedure;
							_SelectedInstruction = (RsInstruction)selObject;
							m_SelectedInstruction.Text = _ActivePathProc.DisplayName + " : " + _SelectedInstruction.ToString();


							if (m_InsertBefore.Checked)
							{
								_InstructionBefore = _SelectedInstruction.GetPriorMoveInstruction();
							}
							else
							{
								_InstructionBefore = _SelectedInstruction;
							}

							await ResetSelection(true, true);

							UIEnvironment.ShowNotificationArea(null, GetRandomNotificationText(), null, "CreateAirMove");

							await UpdateSegmentSliderData();
						}
					}
					else
					{
						if (selObject != null && selObject.TypeDisplayName == "RsMoveInstruction")
						{
							if (_ActiveTask.IsChild((RsInstruction)selObject) && _ActiveTask.ActivePathProcedure.IsChild((RsInstruction)selObject))
							{
								_ActivePathProc = _ActiveTask.ActivePathProcedure;
								_SelectedInstruction = (RsInstruction)selObject;
								m_SelectedInstruction.Text = _ActivePathProc.DisplayName + " : " + _SelectedInstruction.ToString();

								if (m_InsertBefore.Checked)
								{
									_InstructionBefore = _SelectedInstruction.GetPriorMoveInstruction();
								}
								else
								{
									_InstructionBefore = _SelectedInstruction;
								}

								await ResetSelection(true, true);

								UIEnvironment.ShowNotificationArea(null, GetRandomNotificationText(), null, "CreateAirMove");

								await UpdateSegmentSliderData();
							}
						}
						else
						{
							if (selObject != null && selObject.TypeDisplayName == "Face")
							{
								DRAVEVIO.Robotics.RobotStudio.Stations.Face tmesh;

								tmesh = selObject as DRAVEVIO.Robotics.RobotStudio.Stations.Face;
								// The picker's marker gives the clicked point on the face; when
								// GetNormalToSurface returns false the click is ignored.
								Vector3 wpPosition = DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl.Picker.MarkerPosition;
								Vector3 theNormal;
								Vector3 theNormalY;

								if (tmesh.GetNormalToSurface(wpPosition, out theNormal, out theNormalY))
								{
									string partName = GetPartName(tmesh.GetInternalParentOfType<DRAVEVIO.Robotics.RobotStudio.Stations.Part>());

									Matrix4 posToolOnSurface = new Matrix4();

									Matrix4 mTcpCurrent = _ActiveTask.ActiveTool.Frame.GlobalMatrix;

									// With both options, the pose is built from the vector from
									// the picked point toward the robot base and the reversed
									// surface normal. With the normal only, it uses the current
									// TCP x axis and the reversed normal. With spin only, it uses
									// the base vector and the current TCP z axis. With neither,
									// the current TCP orientation is kept and moved to the picked
									// point.
									if (m_SetNormal.Checked && m_SpinTowardsRobotBase.Checked)
									{
										// Base translation minus picked point, so it points from
										// the point toward the base: a base at (0, 0, 0) and a
										// point at (1, 0.5, 0) give (-1, -0.5, 0).
										Vector3 baseToSelPos = _ActiveTask.Mechanism.Transform.GlobalMatrix.Translation.Subtract(wpPosition);

										if (m_SetNormal.Checked)
											posToolOnSurface = ArcHelperFunctions.CreateMatrixFrom_ZX_vect(wpPosition, baseToSelPos, theNormal.Multiply(-1));
										else
											posToolOnSurface = ArcHelperFunctions.CreateMatrixFrom_ZX_vect(wpPosition, baseToSelPos, new Vector3(mTcpCurrent.z));

									}
									else if (m_SetNormal.Checked)
									{
										posToolOnSurface = ArcHelperFunctions.CreateMatrixFrom_ZX_vect(wpPosition, new Vector3(mTcpCurrent.x), theNormal.Multiply(-1));
									}
									else if (m_SpinTowardsRobotBase.Checked)
									{
										Vector3 baseToSelPos = _ActiveTask.Mechanism.Transform.GlobalMatrix.Translation.Subtract(wpPosition);

										posToolOnSurface = ArcHelperFunctions.CreateMatrixFrom_ZX_vect(wpPosition, baseToSelPos, new Vector3(mTcpCurrent.z));
									}
									else
									{
										posToolOnSurface = mTcpCurrent;
										posToolOnSurface.Translation = wpPosition;
									}

									_ToolIndicatorPosition = posToolOnSurface;
									_TempToolIndicator.Show(_ToolIndicatorPosition, DRAVEVIO.Robotics.RobotStudio.Stations.ReachabilityState.Untested, partName, false);

									ShowArrowToNewInstruction(_ToolIndicatorPosition.Translation);

									// The robot is not at the new pose yet, so adding is disabled
									// and stale configurations are cleared until m_MoveToCurve
									// succeeds.
									m_AddAirInstruction.Enabled = false;
									ClearConfigurationList();

									UpdateModifyPositionInterface(_ToolIndicatorPosition, _UpdateLocalReference);


									UIEnvironment.ShowNotificationArea(null, _Notification_2, null, "CreateAirMove");
								}
							}
						}
					}
				}
			}
		}

		#endregion


		#region Update Infos

		/// <summary>
		/// Skipped during this panel's own moves. Otherwise the indicator follows the TCP on every
		/// joint change, with the configuration search left out to keep it cheap, and
		/// _MechanismMoved records that a full reset is owed.
		/// </summary>
		private void _TaskMechanism_JointValuesChanged(object sender, EventArgs e)
		{
			if (_BlockUpdate || _MoveToRunning)
				return;

			ResetSelection(false, false);
			_MechanismMoved = true;
		}

		private void ActiveGraphicControl_MouseDown(object sender, MouseEventArgs e)
		{
			_MouseDown = true;
		}
	
		/// <summary>
		/// When the robot moved while a mouse button was held in the 3D view, the release triggers
		/// one reset with configuration search; both flags are then cleared and a hint is shown on
		/// every release.
		/// </summary>
		private void ActiveGraphicControl_MouseUp(object sender, MouseEventArgs e)
		{
			if (_MechanismMoved && _MouseDown)
			{
				ResetSelection(false, true);
			}

			_MechanismMoved = false;
			_MouseDown = false;

			UIEnvironment.ShowNotificationArea(null, GetRandomNotificationText(), null, "CreateAirMove");
		}


		/// <summary>
		/// Draws arrows that show where the new point sits in the path. The reference is the
		/// selected instruction if it is a move instruction, otherwise its prior move instruction.
		/// The first arrow joins the reference target and the new position; a second joins the new
		/// position with the move before the reference (Insert Before) or after it (Insert After).
		/// Nothing is drawn without a selected instruction or reference, or when the new point lies
		/// within 0.001 of the reference target.
		/// </summary>
		private void ShowArrowToNewInstruction(Vector3 NewPosition)
		{
			ClearTempGraphicList();

			if (_SelectedInstruction == null)
				return;

			TemporaryGraphicCollection tmpGrCol = ProcessPacHelper.GetTemporaryGraphicCollection(false);

			Vector3 toPos = NewPosition;
			Vector3 frPos = NewPosition;

			RsMoveInstruction refInstr = null;

			if (_SelectedInstruction.TypeDisplayName == "RsMoveInstruction")
			{
				refInstr = (RsMoveInstruction)_SelectedInstruction;
			}
			else
			{
				refInstr = _SelectedInstruction.GetPriorMoveInstruction();
			}

			if (refInstr != null)
			{
				if (m_InsertBefore.Checked)
					frPos = GetGlobalTranslation(refInstr);
				else
					toPos = GetGlobalTranslation(refInstr);

				if ((toPos.Subtract(frPos).Length() > 0.001))
				{
					// 24 / 8 is integer division and evaluates to 3.
					_TempGraphicList.Add(tmpGrCol.DrawArrow(frPos, toPos, 0.016, 24 / 8, Color.Cyan));

					if (m_InsertBefore.Checked)
					{
						RsMoveInstruction preMvInstr = refInstr.GetPriorMoveInstruction();
						if (preMvInstr != null)
						{
							frPos = NewPosition;
							toPos = GetGlobalTranslation(preMvInstr);
							_TempGraphicList.Add(tmpGrCol.DrawArrow(frPos, toPos, 0.016, 24 / 8, Color.Cyan));
                        }
					}
					else
					{
						RsMoveInstruction nextInstr = refInstr.GetNextMoveInstruction();
						if (nextInstr != null)
						{
							toPos = NewPosition;
							frPos = GetGlobalTranslation(nextInstr);
							_TempGraphicList.Add(tmpGrCol.DrawArrow(frPos, toPos, 0.016, 24 / 8, Color.Cyan));
						}
					}
				}
			}
		}

		/// <summary>
		/// World position of a move instruction's target, whether it is a robtarget or a
		/// jointtarget.
		/// </summary>
		private Vector3 GetGlobalTranslation(RsMoveInstruction mvInst)
		{
			Matrix4 frameInRef;

			if (mvInst.HasToRobTarget())
			{
				frameInRef = mvInst.GetToTarget().Transform.GlobalMatrix;
			}
			else
			{
				frameInRef = mvInst.GetToJointTarget().GetGlobalMatrix();
			}
			return frameInRef.Translation;
		}


		#endregion


		#region  User Controlled Movements

		/// <summary>
		/// Snaps the indicator back to the TCP and clears _UsePresentMechanismConfig, so the next
		/// move seeds from the neighboring instruction's configuration again.
		/// </summary>
		private void m_Clear_Click(object sender, EventArgs e)
		{
            _UsePresentMechanismConfig = false;
			ResetSelection(true, true);

			UIEnvironment.ShowNotificationArea(null, GetRandomNotificationText(), null, "CreateAirMove");
		}

		/// <summary>
		/// Puts the indicator on the current TCP pose, refreshes the fields and arrows, and enables
		/// adding because the robot is already at the indicator. With UpdateConfiguration it
		/// searches all configurations and fills m_SelectConfig, or empties it when none exist;
		/// otherwise the list is cleared. SetSelectionMode switches the picker to faces, so a click
		/// in the view arrives as a Face selection.
		/// </summary>
		private async Task ResetSelection(bool SetSelectionMode, bool UpdateConfiguration)
		{
			// Dereferences _ActiveTask and _TempToolIndicator, so this runs only while a TCP task
			// is bound.
			_ToolIndicatorPosition = _ActiveTask.ActiveTool.Frame.GlobalMatrix;
			// Passes false so a Local reference frame keeps its current base while the fields are
			// refilled.
			UpdateModifyPositionInterface(_ToolIndicatorPosition, false);
			_TempToolIndicator.Show(_ToolIndicatorPosition, DRAVEVIO.Robotics.RobotStudio.Stations.ReachabilityState.Untested, "", false);

			ShowArrowToNewInstruction(_ToolIndicatorPosition.Translation);

			m_AddAirInstruction.Enabled = true;

			if (UpdateConfiguration)
			{
				if (await UpdateConfigurationDatas(_ActiveTask))
				{
					UpdateUpdateConfigurationList();
				}
				else
				{
					m_SelectConfig.Items.Clear();
				}
			}
			else
			{
				ClearConfigurationList();
			}

			if (SetSelectionMode)
			{
				DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl.Picker.SelectionMode = DRAVEVIO.Robotics.RobotStudio.Stations.Forms.SelectionModes.Face;
			}
		}
		

		/// <summary>
		/// Deletes the arrows; an exception from Delete is swallowed and then also skips clearing
		/// the list.
		/// </summary>
		public void ClearTempGraphicList()
		{
			try
			{
				foreach (TemporaryGraphic tempGraph in _TempGraphicList)
				{
					tempGraph.Delete();
				}
				_TempGraphicList.Clear();
			}
			catch
			{
				//pass
			}
		}

		/// <summary>
		/// Moves the robot to _ToolIndicatorPosition, seeded with the configuration and external
		/// axes from GetReferenceConfiguration. _BlockUpdate is held during the move so the
		/// resulting joint changes do not snap the indicator back. On success adding is enabled and
		/// the configuration list is rebuilt for the new pose. On failure the indicator is redrawn
		/// as not reachable and adding stays disabled.
		/// </summary>
		private async void m_MoveToCurve_Click(object sender, EventArgs e)
		{
			_BlockUpdate = true;

			// The indicator is hidden during the move and redrawn only on failure.
			_TempToolIndicator.Clear();

			bool robotMoved = await DRAVEVIO.Robotics.ProcessPac.MoveToHelper.TryMoveTaskRobotToPosition(_ActiveTask, _ToolIndicatorPosition, GetReferenceConfiguration(_UsePresentMechanismConfig, m_InsertBefore.Checked, out ExternalAxisValues externalAxesRobotStudio), true, m_PrioritizeAxis5.Checked, externalAxesRobotStudio, false);

			_BlockUpdate = false;

			if (robotMoved)
			{
                // Later moves start from the configuration just reached.
                _UsePresentMechanismConfig = true;

				m_AddAirInstruction.Enabled = true;

				if (await UpdateConfigurationDatas(_ActiveTask))
				{
					UpdateUpdateConfigurationList();
				}

				UIEnvironment.ShowNotificationArea(null, _Notification_3, null, "CreateAirMove");
			}
			else
			{
				_TempToolIndicator.Show(_ToolIndicatorPosition, DRAVEVIO.Robotics.RobotStudio.Stations.ReachabilityState.NotReachable, "", false);

				m_AddAirInstruction.Enabled = false;

				m_SelectConfig.Items.Clear();

				UIEnvironment.ShowNotificationArea(null, _Notification_3_NotReachable, null, "CreateAirMove");
			}

			UpdateModifyPositionInterface(_ToolIndicatorPosition, _UpdateLocalReference);
		}

		/// <summary>
		/// Animates the robot to the chosen configuration. The combo is disabled and _BlockUpdate
		/// set meanwhile, so another pick or the joint-change handler cannot interfere; an empty
		/// list or a selection made by code returns early.
		/// </summary>
		private async void m_SelectConfig_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_BlockUpdate || m_SelectConfig.Items.Count == 0)
				return;

			_BlockUpdate = true;

			m_SelectConfig.Enabled = false;

			double[] jointValue = _ConfigurationDatas.ConfigurationDatas[m_SelectConfig.SelectedIndex].ConfigurationData.GetJointValues();
			if ((_ActiveTask != null) && (jointValue != null))
			{
				await DRAVEVIO.Robotics.ProcessPac.MoveToHelper.AnimateRobotJointMoveRS(_ActiveTask.Mechanism, jointValue, 10, false);
			}

			m_SelectConfig.Enabled = true;

			_BlockUpdate = false;
		}

		/// <summary>
		/// Collects every configuration the mechanism can take at its present pose and wraps them
		/// with the current configuration and the preferred one from the neighboring instruction,
		/// ignoring the present configuration, so the tools can name an initial index. Returns
		/// false when none are found, leaving _ConfigurationDatas unchanged.
		/// </summary>
		private async Task<bool> UpdateConfigurationDatas(DRAVEVIO.Robotics.RobotStudio.Stations.RsTask task)
		{
			bool result = false;

			DRAVEVIO.Robotics.RobotStudio.Stations.ConfigurationData[] configs = await task.Mechanism.GetAllConfigurationsAsync(true);

			if ((configs != null) && (configs.Length > 0))
			{
				DRAVEVIO.Robotics.RobotStudio.Stations.ConfigurationData preferredConfiguration = GetReferenceConfiguration(false, m_InsertBefore.Checked, out ExternalAxisValues ExtAxSI);

				_ConfigurationDatas = new PpConfigurationSelectionTools(configs,
					task.Mechanism.GetConfiguration(),
					preferredConfiguration,
					"NoTarget", false, m_PrioritizeAxis5.Checked);

				result = true;
			}

			return result;
		}

		/// <summary>
		/// Fills m_SelectConfig from the solution list under _BlockUpdate, so selecting the initial
		/// index does not animate the robot.
		/// </summary>
		private void UpdateUpdateConfigurationList()
		{
			m_SelectConfig.Items.Clear();

			List<string> cfgList = _ConfigurationDatas.GetSolutionList();

			_BlockUpdate = true;
			m_SelectConfig.Items.AddRange(cfgList.ToArray());
			m_SelectConfig.SelectedIndex = _ConfigurationDatas.IndexInitialConfig;
			m_SelectConfig.Enabled = true;
			_BlockUpdate = false;
		}

		/// <summary>
		/// Returns the seed configuration, and external axis values through ExtAxSI. Without a
		/// selected instruction both are fresh defaults. Otherwise it starts from the mechanism's
		/// present configuration and the task's external axes and, unless UsePresentMechanismConfig
		/// is set, replaces them with the target of the neighboring move instruction. That is the
		/// prior move for Insert Before or for a non-move selection, else the selected move itself;
		/// a jointtarget's configuration is computed from its joint values.
		/// </summary>
		private DRAVEVIO.Robotics.RobotStudio.Stations.ConfigurationData GetReferenceConfiguration(bool UsePresentMechanismConfig, bool InsertBefore, out ExternalAxisValues ExtAxSI)
		{
			DRAVEVIO.Robotics.RobotStudio.Stations.ConfigurationData result = new DRAVEVIO.Robotics.RobotStudio.Stations.ConfigurationData();
			ExtAxSI = new ExternalAxisValues();

			if (_SelectedInstruction == null)
				return result;


			RsTask task = _SelectedInstruction.GetInternalParentOfType<RsTask>();
			result = task.Mechanism.GetConfiguration();
			double[] extAx = task.GetExternalAxisJointValues();
			ExternalAxisValues.SetAxisValues(ref ExtAxSI, extAx);


			if (UsePresentMechanismConfig == false && _SelectedInstruction != null)
			{
				RsMoveInstruction searchInstr = null;

				if (InsertBefore)
				{
					searchInstr = _SelectedInstruction.GetPriorMoveInstruction();
				}
				else if (_SelectedInstruction.TypeDisplayName == "RsMoveInstruction")
				{
					searchInstr = (RsMoveInstruction)_SelectedInstruction;
				}
				else
				{
					searchInstr = _SelectedInstruction.GetPriorMoveInstruction();
				}


				if (searchInstr != null)
				{
					if (searchInstr.HasToRobTarget())
					{
						ExtAxSI = searchInstr.GetToRobTarget().GetExternalAxes(true);

						result = searchInstr.GetToRobTarget().ConfigurationData;
					}
					else
					{
						ExtAxSI = searchInstr.GetToJointTarget().GetExternalAxes(true);

						double[] preJointPos = searchInstr.GetToJointTarget().GetJointValues(task.Mechanism, true);

						result = task.Mechanism.GetConfiguration(preJointPos);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Empties both the candidate list and the combo and disables the combo.
		/// </summary>
		private void ClearConfigurationList()
		{
			_ConfigurationDatas.Clear();
			m_SelectConfig.Items.Clear();
			m_SelectConfig.Enabled = false;
		}

		/// <summary>
		/// Creates the new move instruction in the active path from the selected template, motion
		/// type, speed, zone and target name, inserted after _InstructionBefore. The new
		/// instruction is selected in an appended step of the same undo entry. An invalid target
		/// name is rejected with a message before anything changes.
		/// </summary>
		private void m_AddAirInstruction_Click(object sender, EventArgs e)
		{
            ArcHelperFunctions.PpAirInstructionTemplate selTempl = (ArcHelperFunctions.PpAirInstructionTemplate)m_ProcessList.SelectedItem;
            RsTask task = Station.ActiveStation?.ActiveTask;
            if (task == null) return;
            RsPathProcedure path = task.ActivePathProcedure;
            if (path == null) return;



            string instrName = "Insert Instruction: " + path.Name;

            MotionType motionType = (m_LinMove.Checked) ? MotionType.Linear : MotionType.Joint;
            RsMoveInstruction mv = null; 
            string targetName = m_TargetName.Text;

            if (!task.IsValidRapidNameInTaskScope(targetName))
            {
                MessageBox.Show("Selected name is not valid \r\n Modify name", "Invalid name", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ArcHelperFunctions.WithUndo(instrName, () =>
            {
                mv = ArcHelperFunctions.CreateNewInstructionAfter(selTempl, motionType, path, _InstructionBefore, m_Speed.Text, m_Zone.Text, targetName);
            });

            ArcHelperFunctions.WithUndoAppend(instrName, () =>
            {
                ArcHelperFunctions.SetAsSelectedObject(mv);
            });

            // Init defaults to false, so the next robtarget name is derived from the name just
            // used.
            UpdateTargetNameTextBox();
        }

		/// <summary>
		/// Uses the part's name or, if it is empty, the first non-empty name among its parents in
		/// the order GetAllParents returns; the result is empty when every name is empty.
		/// </summary>
		private static string GetPartName(DRAVEVIO.Robotics.RobotStudio.Stations.Part part)
		{
			string partName = part.Name;
			if (partName.Length > 0)
				return partName;

			foreach (ProjectObject parObj in part.GetAllParents(false))
			{
				if (parObj.Name.Length > 0)
				{
					partName = parObj.Name;
					break;
				}
			}

			return partName;
		}
		#endregion



		#region Move robot along path segment from last instruction to the previous


		/// <summary>
		/// Prepares the slider that moves the robot along the segment next to the selected move
		/// instruction. With Insert Before the segment joins the prior move and the selected one
		/// and the slider starts at 1000; with Insert After it joins the selected and the next move
		/// and starts at 0. The motion type of the later instruction selects joint or
		/// linear/circular sampling, with a separate call for multi-axis robots. Returns false only
		/// when no move instruction is selected.
		/// </summary>
		private async Task<bool> UpdateSegmentSliderData()
		{
			_PathSegmentArray = null;

			if (_SelectedInstruction == null || _SelectedInstruction.TypeDisplayName != "RsMoveInstruction")
			{
				m_ScrollLastSegment.Enabled = false;
				return false;
			}


			RsMoveInstruction selMoveInstr = (RsMoveInstruction)_SelectedInstruction;
			RsMoveInstruction insertedNextInstruction = null;
			RsMoveInstruction insertedMoveInstruction = null;

			int adjustedScrollValue = 0;
			if (m_InsertBefore.Checked)
			{
				insertedNextInstruction = selMoveInstr.GetPriorMoveInstruction();
				insertedMoveInstruction = selMoveInstr;
				adjustedScrollValue = 1000;
			}
			else
			{
				insertedNextInstruction = selMoveInstr;
				insertedMoveInstruction = selMoveInstr.GetNextMoveInstruction();
			}

			_BlockUpdate = true;
			if (insertedNextInstruction != null && insertedMoveInstruction != null)
			{
				if (insertedMoveInstruction.GetMotionType() == DRAVEVIO.Robotics.RobotStudio.Stations.MotionType.Joint)
				{
					_PathSegmentArray = await DRAVEVIO.Robotics.ProcessPac.MathHelper.GetAnimationJointPathSegment(insertedMoveInstruction, insertedNextInstruction);
				}
				else
				{
					if (_ActiveTask.Mechanism.MultiAxisRobot)
					{
						_PathSegmentArray = await DRAVEVIO.Robotics.ProcessPac.MathHelper.GetAnimationLinCircPathSegmentMultiAxesRobot(insertedMoveInstruction, insertedNextInstruction, default(DRAVEVIO.Robotics.RobotStudio.Stations.ConfigurationData), false, 5d, 5d);
					}
					else
					{
						_PathSegmentArray = await DRAVEVIO.Robotics.ProcessPac.MathHelper.GetAnimationLinCircPathSegment(insertedMoveInstruction, insertedNextInstruction, default(DRAVEVIO.Robotics.RobotStudio.Stations.ConfigurationData), false, 1d, 0.1);
					}
				}

				// Set under _BlockUpdate; assigning Value does not raise Scroll.
				m_ScrollLastSegment.Value = adjustedScrollValue;
				m_ScrollLastSegment.Enabled = true;
			}
			else
			{
				m_lbScrollLastSegment.Text = "No valid segment";
				_PathSegmentArray = null;
				m_ScrollLastSegment.Enabled = false;
			}
			_BlockUpdate = false;

			// From here on, moves seed from the present configuration.
			_UsePresentMechanismConfig = true;

			return true;
		}

		/// <summary>
		/// The usable range is 0 to 1000 (Maximum 1249 minus LargeChange 250 plus 1). Page clicks
		/// snap to multiples of 250: from 100 a page click gives 350, and 350 / 250 = 1.4 rounds to
		/// 1, so the value becomes 250. The Delay(1) lets the assignment happen after the scrollbar
		/// applies e.NewValue. A value of 625 shows "62.5 %" and gives the fraction 0.625.
		/// </summary>
		private async void m_ScrollLastSegment_Scroll(object sender, ScrollEventArgs e)
		{
			if (_MoveToRunning || _PathSegmentArray == null)
            {
                return;
            }
			// The robot leaves the configured pose, so the indicator is hidden and the
			// configuration list is cleared.
			_TempToolIndicator.Clear();

			m_SelectConfig.Items.Clear();
			m_SelectConfig.Enabled = false;

			if (System.Math.Abs(e.NewValue - e.OldValue) == m_ScrollLastSegment.LargeChange)
			{
				double x = e.NewValue / (double)m_ScrollLastSegment.LargeChange;
				if (x != System.Math.Round(x))
				{
					int adjustedScrollValue = m_ScrollLastSegment.LargeChange * (int)System.Math.Round(x);
					await System.Threading.Tasks.Task.Delay(1);
					m_ScrollLastSegment.Value = adjustedScrollValue;
					return;
				}
			}

			double sliderPosition = m_ScrollLastSegment.Value / 10d;

			m_lbScrollLastSegment.Text = (m_InsertBefore.Checked) ? "To Segment: " + sliderPosition.ToString("0.0") + " %" :
																	"Next Segment: " + sliderPosition.ToString("0.0") + " %";

			_SliderPosition = m_ScrollLastSegment.Value / 1000d;

			if (_SliderPosition > 1)
				_SliderPosition = 1;

			// While an animation runs, later Scroll events stop here after storing
			// _SliderPosition; the loop below sees the new value and animates again, so the robot
			// ends at the last slider position without overlapping animations.
			if (_BlockUpdate)
				return;

			if (_PathSegmentArray != null)
			{
				_TempToolIndicator.Clear();
				_BlockUpdate = true;
				double currentPosition = -1;
				while (currentPosition != _SliderPosition)
				{
					currentPosition = _SliderPosition;
					PpLinearCircSegmentAnimation anim = new PpLinearCircSegmentAnimation(_PathSegmentArray.GetJointSegmentPresentToSelected(currentPosition), 6, false);
					await anim.RunWithGraphicUpdate();
					_ToolIndicatorPosition = _ActiveTask.ActiveTool.Frame.GlobalMatrix;
					UpdateModifyPositionInterface(_ToolIndicatorPosition, false);
					ShowArrowToNewInstruction(_ToolIndicatorPosition.Translation);
				}
			}

			_BlockUpdate = false;
		}

		/// <summary>
		/// Resets with configuration search when the pointer leaves the slider, provided
		/// _ScrollMoved is set and no update or move is in progress.
		/// </summary>
		private void M_ScrollLastSegment_MouseLeave(object sender, EventArgs e)
		{
			if (!_ScrollMoved || _BlockUpdate || _MoveToRunning)
				return;

			ResetSelection(false, true);
			_ScrollMoved = false;
		}

		private void MoveToSegmentRecorder_RecordingStarted()
		{
		}

		private void MoveToSegmentRecorder_SegmentComplete()
		{
		}


		/// <summary>
		/// Applies one segment step. Each mechanism step sets the joints of its task's mechanism,
		/// recording that task's TCP, or of the task's mechanical unit whose mechanism name
		/// matches; then the view is redrawn and the method yields. Errors are swallowed, and the
		/// result is the TCP from the last task-mechanism step, or a default Matrix4 when there was
		/// none.
		/// </summary>
		private async System.Threading.Tasks.Task<Matrix4> MoveMechanism(DRAVEVIO.Robotics.RobotStudio.Stations.RsIrc5Controller Irc5Controller, PathSegmentStep SegmentStep)
		{
			Matrix4 tcpEndPosition = new Matrix4();

			try
			{
				foreach (PathSegmentMechanismStep mechStep in SegmentStep.Step)
				{
					RsTask task;

					task = Irc5Controller.Tasks[mechStep.TaskName];

					if (mechStep.TaskMechanism)
					{
						task.Mechanism.SetJointValues(mechStep.AxesValues, false);
						tcpEndPosition = task.ActiveTool.Frame.GlobalMatrix;
					}
					else
					{
						RsMechanicalUnit[] mechUnits = RsIrc5Controller.FindMechanicalUnitsByTask(task);
						for (int i = 0; i < mechUnits.Length; i++)
						{
							if (mechUnits[i].Mechanism.Name == mechStep.MechanismName)
							{
								mechUnits[i].Mechanism.SetJointValues(mechStep.AxesValues, false);
								break;
							}
						}
					}
				}
				DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl.Update();
				await System.Threading.Tasks.Task.Delay(1);
			}
			catch
			{
				// pass;
			}

			return tcpEndPosition;
		}
		/// <summary>
		/// Linear search; null when no controller has that system id.
		/// </summary>
		private DRAVEVIO.Robotics.RobotStudio.Stations.RsIrc5Controller GetIrc5ControllerFromSystemId(string SystemId)
		{
			DRAVEVIO.Robotics.RobotStudio.Stations.Station myStation = DRAVEVIO.Robotics.RobotStudio.Stations.Station.ActiveStation;

			for (int i = 0; i < myStation.Irc5Controllers.Count; i++)
			{
				if (myStation.Irc5Controllers[i].SystemId == SystemId)
				{
					return myStation.Irc5Controllers[i];
				}
			}

			return null;
		}

		#endregion


		#region Modify TCP Position with Offset, Angle and referenceframe

		/// <summary>
		/// The item order matches the cases in m_ReferenceFrame_SelectedIndexChanged (0 World, 1
		/// Active WObj, 2 Local). Setting index 0 after Clear changes the index and so raises that
		/// handler.
		/// </summary>
		private void InitReferenceFrameSelector()
		{
			m_ReferenceFrame.Items.Clear();
			m_ReferenceFrame.Items.Add("World");
			m_ReferenceFrame.Items.Add("Active WObj");
			m_ReferenceFrame.Items.Add("Local");
			m_ReferenceFrame.SelectedIndex = 0;
		}

		/// <summary>
		/// The default case covers any other index, such as -1 for no selection. Local leaves
		/// _ActiveReferenceFrame unchanged here; UpdateModifyPositionInterface then re-bases it on
		/// the indicator pose, so all fields and sliders read 0 right after Local is chosen.
		/// </summary>
		private void m_ReferenceFrame_SelectedIndexChanged(object sender, EventArgs e)
		{
			int selectedReference = m_ReferenceFrame.SelectedIndex;

			switch (selectedReference)
			{
				case 0:
					_UpdateLocalReference = false;
					_ActiveReferenceFrame = Matrix4.Identity;
					break;
				case 1:
					_UpdateLocalReference = false;
					DRAVEVIO.Robotics.RobotStudio.Stations.RsWorkObject wobj = Station.ActiveStation?.ActiveTask?.ActiveWorkObject;
					if (wobj != null)
						_ActiveReferenceFrame = wobj.ObjectFrame.GlobalMatrix;
					else
						_ActiveReferenceFrame = Matrix4.Identity;
					break;
				case 2:
					_UpdateLocalReference = true;
					break;
				default:
					_UpdateLocalReference = false;
					_ActiveReferenceFrame = new Matrix4();
					break;
			}
			UpdateModifyPositionInterface(_ToolIndicatorPosition, _UpdateLocalReference);
		}

		/// <summary>
		/// Shows ToolPosition relative to _ActiveReferenceFrame: local = inverse(reference) × pose,
		/// split into a translation and ZYX Euler angles rounded to whole degrees. With World and
		/// an unrotated pose at (500, 0, 300), the fields read 500, 0, 300 and all sliders 0. The
		/// guard keeps the fields' ValueChanged handlers from rebuilding the pose from the rounded
		/// angles.
		/// </summary>
		private void UpdateModifyPositionInterface(Matrix4 ToolPosition, bool UpdateLocalReference)
		{
			_BlockUpdateModifyPos = true;
			if (UpdateLocalReference)
            {
                _ActiveReferenceFrame = ToolPosition;
            }

			Matrix4 mtxLocal = _ActiveReferenceFrame.Inverse().Multiply(ToolPosition);

			Vector3 orientADeg = GetOrientInDeg(mtxLocal.EulerZYX);

			// Whole degrees between -180 and 180, inside the bars' reachable range.
			m_Orient_x.Value = (int)orientADeg.x;
			m_Orient_y.Value = (int)orientADeg.y;
			m_Orient_z.Value = (int)orientADeg.z;
			SetOrientHeader(orientADeg);

			m_PositionX.Value = mtxLocal.Translation.x;
			m_PositionY.Value = mtxLocal.Translation.y;
			m_PositionZ.Value = mtxLocal.Translation.z;

			_BlockUpdateModifyPos = false;
		}

		private void SetOrientHeader(Vector3 OrientInDeg)
		{
			m_grSetOrient.Text = "Orient: " + OrientInDeg.x.ToString("0") + "," + OrientInDeg.y.ToString("0") + "," + OrientInDeg.z.ToString("0");
		}

		/// <summary>
		/// Rounds each angle to whole degrees: 0.7854 rad becomes 45.
		/// </summary>
		private Vector3 GetOrientInDeg(Vector3 OrientInRad)
		{
			return new Vector3() { x = (int)System.Math.Round(ToDegrees(OrientInRad.x)), y = (int)System.Math.Round(ToDegrees(OrientInRad.y)), z = (int)System.Math.Round(ToDegrees(OrientInRad.z)) };
		}

		/// <summary>
		/// The reverse of UpdateModifyPositionInterface: builds a local pose from the field values
		/// and the slider degrees converted to radians, then maps it to world as reference × local.
		/// With World, fields (100, 0, 50) and sliders at 0 give a world translation of (100, 0,
		/// 50).
		/// </summary>
		private Matrix4 GetUpdatedPosition()
		{
			Matrix4 newPositionLocal = new Matrix4();

			Vector3 orient;
			orient = new Vector3();

			orient.x = ToRadians(m_Orient_x.Value);
			orient.y = ToRadians(m_Orient_y.Value);
			orient.z = ToRadians(m_Orient_z.Value);
			m_grSetOrient.Text = "Orient: " + m_Orient_x.Value.ToString("0") + "," + m_Orient_y.Value.ToString("0") + "," + m_Orient_z.Value.ToString("0");

			double x = m_PositionX.Value;
			double y = m_PositionY.Value;
			double z = m_PositionZ.Value;

			newPositionLocal = new Matrix4(new Vector3(x, y, z), orient);

			return _ActiveReferenceFrame.Multiply(newPositionLocal);
		}

		/// <summary>
		/// Moves only the indicator, with reachability untested, and the arrows; the robot moves
		/// only through m_MoveToCurve. The repaint and one-millisecond yield let the view redraw
		/// between rapid edits. Always returns true.
		/// </summary>
		private async Task<bool> UpdateIndicatorLocation()
		{
			_ToolIndicatorPosition = GetUpdatedPosition();
			_TempToolIndicator.Show(_ToolIndicatorPosition, DRAVEVIO.Robotics.RobotStudio.Stations.ReachabilityState.Untested, "", false);

			ShowArrowToNewInstruction(_ToolIndicatorPosition.Translation);
			DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl.Update();
			await System.Threading.Tasks.Task.Delay(1);

			return true;
		}

		/// <summary>
		/// For example, 90 degrees gives π/2 ≈ 1.5708.
		/// </summary>
		public static double ToRadians(double AngleInDegree)
		{
			return AngleInDegree * System.Math.PI / 180.0;
		}

		/// <summary>
		/// For example, π/2 gives 90 degrees.
		/// </summary>
		public static double ToDegrees(double AngleInRadians)
		{
			return AngleInRadians * 180.0 / System.Math.PI;
		}


		/// <summary>
		/// Reachable range is -180 to 180 (Maximum 224 minus LargeChange 45 plus 1). A jump of 45
		/// or more snaps to a multiple of 45: NewValue 100 gives (100 + 180) / 45 ≈ 6.22, rounded
		/// to 6, so 45 × 6 − 180 = 90. Smaller moves update the indicator under the guard.
		/// </summary>
		private async void m_Orient_x_Scroll(object sender, ScrollEventArgs e)
		{
			if (_BlockUpdateModifyPos)
				return;

			if (System.Math.Abs(e.OldValue - e.NewValue) >= 45)
			{
				double x = System.Math.Round((e.NewValue + 180) / 45.0);
				await System.Threading.Tasks.Task.Delay(1);
				m_Orient_x.Value = (int)(45 * x) - 180;
				return;
			}

			_BlockUpdateModifyPos = true;

			await UpdateIndicatorLocation();

			_BlockUpdateModifyPos = false;
		}

		/// <summary>
		/// Same snapping and update as m_Orient_x_Scroll, for the y slider.
		/// </summary>
		private async void m_Orient_y_Scroll(object sender, ScrollEventArgs e)
		{
			if (_BlockUpdateModifyPos)
				return;

			if (System.Math.Abs(e.OldValue - e.NewValue) >= 45)
			{
				double x = System.Math.Round((e.NewValue + 180) / 45.0);
				await System.Threading.Tasks.Task.Delay(1);
				m_Orient_y.Value = (int)(45 * x) - 180;
				return;
			}

			_BlockUpdateModifyPos = true;

			await UpdateIndicatorLocation();

			_BlockUpdateModifyPos = false;
		}

		/// <summary>
		/// Same snapping and update as m_Orient_x_Scroll, for the z slider.
		/// </summary>
		private async void m_Orient_z_Scroll(object sender, ScrollEventArgs e)
		{
			if (_BlockUpdateModifyPos)
				return;

			if (System.Math.Abs(e.OldValue - e.NewValue) >= 45)
			{
				double x = System.Math.Round((e.NewValue + 180) / 45.0);
				await System.Threading.Tasks.Task.Delay(1);
				m_Orient_z.Value = (int)(45 * x) - 180;
				return;
			}

			_BlockUpdateModifyPos = true;

			await UpdateIndicatorLocation();

			_BlockUpdateModifyPos = false;
		}

		/// <summary>
		/// An edit rebuilds the pose from all three fields and sliders; the guard ignores writes
		/// made by UpdateModifyPositionInterface and stops re-entry while the update runs.
		/// </summary>
		private async void M_PositionZ_ValueChanged(object sender, EventArgs e)
		{
			if (_BlockUpdateModifyPos)
				return;

			_BlockUpdateModifyPos = true;

			await UpdateIndicatorLocation();

			_BlockUpdateModifyPos = false;
		}

		/// <summary>
		/// Same as M_PositionZ_ValueChanged, for Y.
		/// </summary>
		private async void M_PositionY_ValueChanged(object sender, EventArgs e)
		{
			if (_BlockUpdateModifyPos)
				return;
			_BlockUpdateModifyPos = true;

			await UpdateIndicatorLocation();

			_BlockUpdateModifyPos = false;
		}

		/// <summary>
		/// Same as M_PositionZ_ValueChanged, for X.
		/// </summary>
		private async void M_PositionX_ValueChanged(object sender, EventArgs e)
		{
			if (_BlockUpdateModifyPos)
				return;
			_BlockUpdateModifyPos = true;

			await UpdateIndicatorLocation();

			_BlockUpdateModifyPos = false;
		}

		#endregion


		#region Component Designer generated code

		/// <summary>
		/// Disposes the designer's component container before the base control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout and wires the combo, check-box, button and scroll handlers; the
		/// position-field and mouse-leave handlers are attached in code instead. With these values
		/// the segment bar reaches 0 to 1000 and each orientation bar reaches -180 to 180.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_SelectedInstruction = new System.Windows.Forms.Label();
			this.m_lbInsertBeforeOrAfter = new System.Windows.Forms.Label();
			this.m_Settings = new System.Windows.Forms.GroupBox();
			this.m_lbTargetName = new System.Windows.Forms.Label();
			this.m_TargetName = new System.Windows.Forms.TextBox();
			this.m_lbZone = new System.Windows.Forms.Label();
			this.m_lbSpeed = new System.Windows.Forms.Label();
			this.m_Zone = new System.Windows.Forms.ComboBox();
			this.m_Speed = new System.Windows.Forms.ComboBox();
			this.m_JointMove = new System.Windows.Forms.CheckBox();
			this.m_LinMove = new System.Windows.Forms.CheckBox();
			this.m_SelectedWorkObject = new System.Windows.Forms.ComboBox();
			this.m_lbWObj = new System.Windows.Forms.Label();
			this.m_ProcessList = new System.Windows.Forms.ComboBox();
			this.m_SelectedTool = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.m_Close = new System.Windows.Forms.Button();
			this.m_SetNormal = new System.Windows.Forms.CheckBox();
			this.m_SpinTowardsRobotBase = new System.Windows.Forms.CheckBox();
			this.m_MoveToCurve = new System.Windows.Forms.Button();
			this.m_Clear = new System.Windows.Forms.Button();
			this.m_AddAirInstruction = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.m_SelectConfig = new System.Windows.Forms.ComboBox();
			this.m_InsertBefore = new System.Windows.Forms.CheckBox();
			this.m_ScrollLastSegment = new System.Windows.Forms.HScrollBar();
			this.m_lbScrollLastSegment = new System.Windows.Forms.Label();
			this.m_grSetOrient = new System.Windows.Forms.GroupBox();
			this.m_PositionZ = new DRAVEVIO.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
			this.m_PositionY = new DRAVEVIO.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
			this.m_PositionX = new DRAVEVIO.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
			this.m_lbReferenceFrame = new System.Windows.Forms.Label();
			this.m_ReferenceFrame = new System.Windows.Forms.ComboBox();
			this.m_Orient_z = new System.Windows.Forms.HScrollBar();
			this.m_Orient_y = new System.Windows.Forms.HScrollBar();
			this.m_Orient_x = new System.Windows.Forms.HScrollBar();
			this.m_grMoveRobot = new System.Windows.Forms.GroupBox();
			this.m_PrioritizeAxis5 = new System.Windows.Forms.CheckBox();
			this.m_Settings.SuspendLayout();
			this.m_grSetOrient.SuspendLayout();
			this.m_grMoveRobot.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_SelectedInstruction
			// 
			this.m_SelectedInstruction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_SelectedInstruction.BackColor = System.Drawing.SystemColors.Window;
			this.m_SelectedInstruction.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_SelectedInstruction.Location = new System.Drawing.Point(8, 18);
			this.m_SelectedInstruction.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.m_SelectedInstruction.Name = "m_SelectedInstruction";
			this.m_SelectedInstruction.Size = new System.Drawing.Size(316, 24);
			this.m_SelectedInstruction.TabIndex = 41;
			this.m_SelectedInstruction.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_lbInsertBeforeOrAfter
			// 
			this.m_lbInsertBeforeOrAfter.AutoSize = true;
			this.m_lbInsertBeforeOrAfter.Location = new System.Drawing.Point(4, 0);
			this.m_lbInsertBeforeOrAfter.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.m_lbInsertBeforeOrAfter.Name = "m_lbInsertBeforeOrAfter";
			this.m_lbInsertBeforeOrAfter.Size = new System.Drawing.Size(70, 16);
			this.m_lbInsertBeforeOrAfter.TabIndex = 40;
			this.m_lbInsertBeforeOrAfter.Text = "Insert After";
			// 
			// m_Settings
			// 
			this.m_Settings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_Settings.Controls.Add(this.m_lbTargetName);
			this.m_Settings.Controls.Add(this.m_TargetName);
			this.m_Settings.Controls.Add(this.m_lbZone);
			this.m_Settings.Controls.Add(this.m_lbSpeed);
			this.m_Settings.Controls.Add(this.m_Zone);
			this.m_Settings.Controls.Add(this.m_Speed);
			this.m_Settings.Controls.Add(this.m_JointMove);
			this.m_Settings.Controls.Add(this.m_LinMove);
			this.m_Settings.Controls.Add(this.m_SelectedWorkObject);
			this.m_Settings.Controls.Add(this.m_lbWObj);
			this.m_Settings.Controls.Add(this.m_ProcessList);
			this.m_Settings.Controls.Add(this.m_SelectedTool);
			this.m_Settings.Controls.Add(this.label3);
			this.m_Settings.Location = new System.Drawing.Point(8, 73);
			this.m_Settings.Margin = new System.Windows.Forms.Padding(4);
			this.m_Settings.Name = "m_Settings";
			this.m_Settings.Padding = new System.Windows.Forms.Padding(4);
			this.m_Settings.Size = new System.Drawing.Size(312, 253);
			this.m_Settings.TabIndex = 55;
			this.m_Settings.TabStop = false;
			this.m_Settings.Text = "Settings";
			// 
			// m_lbTargetName
			// 
			this.m_lbTargetName.AutoSize = true;
			this.m_lbTargetName.Location = new System.Drawing.Point(2, 91);
			this.m_lbTargetName.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.m_lbTargetName.Name = "m_lbTargetName";
			this.m_lbTargetName.Size = new System.Drawing.Size(88, 16);
			this.m_lbTargetName.TabIndex = 65;
			this.m_lbTargetName.Text = "Target Name";
			// 
			// m_TargetName
			// 
			this.m_TargetName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_TargetName.Location = new System.Drawing.Point(105, 88);
			this.m_TargetName.Name = "m_TargetName";
			this.m_TargetName.Size = new System.Drawing.Size(194, 22);
			this.m_TargetName.TabIndex = 64;
			// 
			// m_lbZone
			// 
			this.m_lbZone.AutoSize = true;
			this.m_lbZone.Location = new System.Drawing.Point(2, 157);
			this.m_lbZone.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.m_lbZone.Name = "m_lbZone";
			this.m_lbZone.Size = new System.Drawing.Size(39, 16);
			this.m_lbZone.TabIndex = 63;
			this.m_lbZone.Text = "Zone";
			// 
			// m_lbSpeed
			// 
			this.m_lbSpeed.AutoSize = true;
			this.m_lbSpeed.Location = new System.Drawing.Point(2, 120);
			this.m_lbSpeed.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.m_lbSpeed.Name = "m_lbSpeed";
			this.m_lbSpeed.Size = new System.Drawing.Size(49, 16);
			this.m_lbSpeed.TabIndex = 62;
			this.m_lbSpeed.Text = "Speed";
			// 
			// m_Zone
			// 
			this.m_Zone.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_Zone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_Zone.FormattingEnabled = true;
			this.m_Zone.Location = new System.Drawing.Point(105, 153);
			this.m_Zone.Margin = new System.Windows.Forms.Padding(4);
			this.m_Zone.Name = "m_Zone";
			this.m_Zone.Size = new System.Drawing.Size(194, 24);
			this.m_Zone.TabIndex = 61;
			this.m_Zone.SelectedIndexChanged += new System.EventHandler(this.M_Zone_SelectedIndexChanged);
			// 
			// m_Speed
			// 
			this.m_Speed.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_Speed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_Speed.FormattingEnabled = true;
			this.m_Speed.Location = new System.Drawing.Point(105, 117);
			this.m_Speed.Margin = new System.Windows.Forms.Padding(4);
			this.m_Speed.Name = "m_Speed";
			this.m_Speed.Size = new System.Drawing.Size(194, 24);
			this.m_Speed.TabIndex = 60;
			this.m_Speed.SelectedIndexChanged += new System.EventHandler(this.M_Speed_SelectedIndexChanged);
			// 
			// m_JointMove
			// 
			this.m_JointMove.AutoSize = true;
			this.m_JointMove.Location = new System.Drawing.Point(105, 57);
			this.m_JointMove.Margin = new System.Windows.Forms.Padding(4);
			this.m_JointMove.Name = "m_JointMove";
			this.m_JointMove.Size = new System.Drawing.Size(55, 20);
			this.m_JointMove.TabIndex = 59;
			this.m_JointMove.Text = "Joint";
			this.m_JointMove.UseVisualStyleBackColor = true;
			this.m_JointMove.CheckedChanged += new System.EventHandler(this.m_JointMove_CheckedChanged);
			// 
			// m_LinMove
			// 
			this.m_LinMove.AutoSize = true;
			this.m_LinMove.Location = new System.Drawing.Point(12, 57);
			this.m_LinMove.Margin = new System.Windows.Forms.Padding(4);
			this.m_LinMove.Name = "m_LinMove";
			this.m_LinMove.Size = new System.Drawing.Size(64, 20);
			this.m_LinMove.TabIndex = 58;
			this.m_LinMove.Text = "Linear";
			this.m_LinMove.UseVisualStyleBackColor = true;
			this.m_LinMove.CheckedChanged += new System.EventHandler(this.m_LinMove_CheckedChanged);
			// 
			// m_SelectedWorkObject
			// 
			this.m_SelectedWorkObject.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_SelectedWorkObject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_SelectedWorkObject.FormattingEnabled = true;
			this.m_SelectedWorkObject.Location = new System.Drawing.Point(105, 220);
			this.m_SelectedWorkObject.Margin = new System.Windows.Forms.Padding(4);
			this.m_SelectedWorkObject.Name = "m_SelectedWorkObject";
			this.m_SelectedWorkObject.Size = new System.Drawing.Size(196, 24);
			this.m_SelectedWorkObject.TabIndex = 46;
			this.m_SelectedWorkObject.SelectedIndexChanged += new System.EventHandler(this.m_SelectedWorkObject_SelectedIndexChanged);
			// 
			// m_lbWObj
			// 
			this.m_lbWObj.AutoSize = true;
			this.m_lbWObj.Location = new System.Drawing.Point(2, 223);
			this.m_lbWObj.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.m_lbWObj.Name = "m_lbWObj";
			this.m_lbWObj.Size = new System.Drawing.Size(42, 16);
			this.m_lbWObj.TabIndex = 45;
			this.m_lbWObj.Text = "WObj";
			// 
			// m_ProcessList
			// 
			this.m_ProcessList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_ProcessList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_ProcessList.FormattingEnabled = true;
			this.m_ProcessList.Location = new System.Drawing.Point(9, 23);
			this.m_ProcessList.Margin = new System.Windows.Forms.Padding(4);
			this.m_ProcessList.Name = "m_ProcessList";
			this.m_ProcessList.Size = new System.Drawing.Size(292, 24);
			this.m_ProcessList.TabIndex = 36;
			this.m_ProcessList.SelectedIndexChanged += new System.EventHandler(this.m_ProcessList_SelectedIndexChanged);
			// 
			// m_SelectedTool
			// 
			this.m_SelectedTool.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_SelectedTool.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_SelectedTool.FormattingEnabled = true;
			this.m_SelectedTool.Location = new System.Drawing.Point(105, 186);
			this.m_SelectedTool.Margin = new System.Windows.Forms.Padding(4);
			this.m_SelectedTool.Name = "m_SelectedTool";
			this.m_SelectedTool.Size = new System.Drawing.Size(194, 24);
			this.m_SelectedTool.TabIndex = 44;
			this.m_SelectedTool.SelectedIndexChanged += new System.EventHandler(this.m_SelectedTool_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(2, 190);
			this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(36, 16);
			this.label3.TabIndex = 43;
			this.label3.Text = "Tool";
			// 
			// m_Close
			// 
			this.m_Close.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_Close.Location = new System.Drawing.Point(9, 849);
			this.m_Close.Margin = new System.Windows.Forms.Padding(4);
			this.m_Close.Name = "m_Close";
			this.m_Close.Size = new System.Drawing.Size(313, 30);
			this.m_Close.TabIndex = 56;
			this.m_Close.Text = "Close";
			this.m_Close.UseVisualStyleBackColor = true;
			this.m_Close.Click += new System.EventHandler(this.m_Close_Click);
			// 
			// m_SetNormal
			// 
			this.m_SetNormal.AutoSize = true;
			this.m_SetNormal.Location = new System.Drawing.Point(9, 334);
			this.m_SetNormal.Margin = new System.Windows.Forms.Padding(4);
			this.m_SetNormal.Name = "m_SetNormal";
			this.m_SetNormal.Size = new System.Drawing.Size(157, 20);
			this.m_SetNormal.TabIndex = 57;
			this.m_SetNormal.Text = "Set Normal to Surface";
			this.m_SetNormal.UseVisualStyleBackColor = true;
			// 
			// m_SpinTowardsRobotBase
			// 
			this.m_SpinTowardsRobotBase.AutoSize = true;
			this.m_SpinTowardsRobotBase.Location = new System.Drawing.Point(9, 363);
			this.m_SpinTowardsRobotBase.Margin = new System.Windows.Forms.Padding(4);
			this.m_SpinTowardsRobotBase.Name = "m_SpinTowardsRobotBase";
			this.m_SpinTowardsRobotBase.Size = new System.Drawing.Size(185, 20);
			this.m_SpinTowardsRobotBase.TabIndex = 58;
			this.m_SpinTowardsRobotBase.Text = "Spin Towards Robot Base";
			this.m_SpinTowardsRobotBase.UseVisualStyleBackColor = true;
			// 
			// m_MoveToCurve
			// 
			this.m_MoveToCurve.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_MoveToCurve.Location = new System.Drawing.Point(11, 23);
			this.m_MoveToCurve.Margin = new System.Windows.Forms.Padding(4);
			this.m_MoveToCurve.Name = "m_MoveToCurve";
			this.m_MoveToCurve.Size = new System.Drawing.Size(293, 28);
			this.m_MoveToCurve.TabIndex = 59;
			this.m_MoveToCurve.Text = "Selected Position";
			this.m_MoveToCurve.UseVisualStyleBackColor = true;
			this.m_MoveToCurve.Click += new System.EventHandler(this.m_MoveToCurve_Click);
			// 
			// m_Clear
			// 
			this.m_Clear.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_Clear.Location = new System.Drawing.Point(9, 775);
			this.m_Clear.Margin = new System.Windows.Forms.Padding(4);
			this.m_Clear.Name = "m_Clear";
			this.m_Clear.Size = new System.Drawing.Size(313, 30);
			this.m_Clear.TabIndex = 60;
			this.m_Clear.Text = "Reset";
			this.m_Clear.UseVisualStyleBackColor = true;
			this.m_Clear.Click += new System.EventHandler(this.m_Clear_Click);
			// 
			// m_AddAirInstruction
			// 
			this.m_AddAirInstruction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_AddAirInstruction.Location = new System.Drawing.Point(9, 812);
			this.m_AddAirInstruction.Margin = new System.Windows.Forms.Padding(4);
			this.m_AddAirInstruction.Name = "m_AddAirInstruction";
			this.m_AddAirInstruction.Size = new System.Drawing.Size(313, 30);
			this.m_AddAirInstruction.TabIndex = 61;
			this.m_AddAirInstruction.Text = "Add Air Instruction";
			this.m_AddAirInstruction.UseVisualStyleBackColor = true;
			this.m_AddAirInstruction.Click += new System.EventHandler(this.m_AddAirInstruction_Click);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(8, 143);
			this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(127, 16);
			this.label5.TabIndex = 63;
			this.label5.Text = "Select Configuration";
			// 
			// m_SelectConfig
			// 
			this.m_SelectConfig.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_SelectConfig.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_SelectConfig.FormattingEnabled = true;
			this.m_SelectConfig.Location = new System.Drawing.Point(4, 162);
			this.m_SelectConfig.Margin = new System.Windows.Forms.Padding(4);
			this.m_SelectConfig.Name = "m_SelectConfig";
			this.m_SelectConfig.Size = new System.Drawing.Size(297, 24);
			this.m_SelectConfig.TabIndex = 62;
			this.m_SelectConfig.SelectedIndexChanged += new System.EventHandler(this.m_SelectConfig_SelectedIndexChanged);
			// 
			// m_InsertBefore
			// 
			this.m_InsertBefore.AutoSize = true;
			this.m_InsertBefore.Location = new System.Drawing.Point(9, 44);
			this.m_InsertBefore.Margin = new System.Windows.Forms.Padding(4);
			this.m_InsertBefore.Name = "m_InsertBefore";
			this.m_InsertBefore.Size = new System.Drawing.Size(102, 20);
			this.m_InsertBefore.TabIndex = 64;
			this.m_InsertBefore.Text = "Insert Before";
			this.m_InsertBefore.UseVisualStyleBackColor = true;
			this.m_InsertBefore.CheckedChanged += new System.EventHandler(this.m_InsertBefore_CheckedChanged);
			// 
			// m_ScrollLastSegment
			// 
			this.m_ScrollLastSegment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_ScrollLastSegment.LargeChange = 250;
			this.m_ScrollLastSegment.Location = new System.Drawing.Point(8, 78);
			this.m_ScrollLastSegment.Maximum = 1249;
			this.m_ScrollLastSegment.Name = "m_ScrollLastSegment";
			this.m_ScrollLastSegment.Size = new System.Drawing.Size(300, 18);
			this.m_ScrollLastSegment.SmallChange = 50;
			this.m_ScrollLastSegment.TabIndex = 65;
			this.m_ScrollLastSegment.Scroll += new System.Windows.Forms.ScrollEventHandler(this.m_ScrollLastSegment_Scroll);
			// 
			// m_lbScrollLastSegment
			// 
			this.m_lbScrollLastSegment.AutoSize = true;
			this.m_lbScrollLastSegment.Location = new System.Drawing.Point(13, 62);
			this.m_lbScrollLastSegment.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.m_lbScrollLastSegment.Name = "m_lbScrollLastSegment";
			this.m_lbScrollLastSegment.Size = new System.Drawing.Size(168, 16);
			this.m_lbScrollLastSegment.TabIndex = 66;
			this.m_lbScrollLastSegment.Text = "Move robot along segment";
			// 
			// m_grSetOrient
			// 
			this.m_grSetOrient.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_grSetOrient.Controls.Add(this.m_PositionZ);
			this.m_grSetOrient.Controls.Add(this.m_PositionY);
			this.m_grSetOrient.Controls.Add(this.m_PositionX);
			this.m_grSetOrient.Controls.Add(this.m_lbReferenceFrame);
			this.m_grSetOrient.Controls.Add(this.m_ReferenceFrame);
			this.m_grSetOrient.Controls.Add(this.m_Orient_z);
			this.m_grSetOrient.Controls.Add(this.m_Orient_y);
			this.m_grSetOrient.Controls.Add(this.m_Orient_x);
			this.m_grSetOrient.Location = new System.Drawing.Point(8, 391);
			this.m_grSetOrient.Margin = new System.Windows.Forms.Padding(4);
			this.m_grSetOrient.Name = "m_grSetOrient";
			this.m_grSetOrient.Padding = new System.Windows.Forms.Padding(4);
			this.m_grSetOrient.Size = new System.Drawing.Size(312, 175);
			this.m_grSetOrient.TabIndex = 67;
			this.m_grSetOrient.TabStop = false;
			this.m_grSetOrient.Text = "Set Orientation";
			// 
			// m_PositionZ
			// 
			this.m_PositionZ.AccessibleName = "Z";
			this.m_PositionZ.ErrorProviderControl = null;
			this.m_PositionZ.ExpressionErrorString = "Bad Expression";
			this.m_PositionZ.LabelText = "Z";
			this.m_PositionZ.Location = new System.Drawing.Point(209, 124);
			this.m_PositionZ.Margin = new System.Windows.Forms.Padding(4);
			this.m_PositionZ.MaxValue = 1000000000D;
			this.m_PositionZ.MaxValueErrorString = "Value exceeds maximum";
			this.m_PositionZ.MinValue = -1000000000D;
			this.m_PositionZ.MinValueErrorString = "Value is below minimum";
			this.m_PositionZ.Name = "m_PositionZ";
			this.m_PositionZ.Quantity = DRAVEVIO.Robotics.RobotStudio.BuiltinQuantity.Length;
			this.m_PositionZ.ReadOnly = false;
			this.m_PositionZ.ShowLabel = true;
			this.m_PositionZ.Size = new System.Drawing.Size(93, 39);
			this.m_PositionZ.StepSize = 1D;
			this.m_PositionZ.TabIndex = 73;
			this.m_PositionZ.Text = "numericTextBox2";
			this.m_PositionZ.UserEdited = false;
			this.m_PositionZ.Value = 0D;
			// 
			// m_PositionY
			// 
			this.m_PositionY.AccessibleName = "Y";
			this.m_PositionY.ErrorProviderControl = null;
			this.m_PositionY.ExpressionErrorString = "Bad Expression";
			this.m_PositionY.LabelText = "Y";
			this.m_PositionY.Location = new System.Drawing.Point(108, 124);
			this.m_PositionY.Margin = new System.Windows.Forms.Padding(4);
			this.m_PositionY.MaxValue = 1000000000D;
			this.m_PositionY.MaxValueErrorString = "Value exceeds maximum";
			this.m_PositionY.MinValue = -1000000000D;
			this.m_PositionY.MinValueErrorString = "Value is below minimum";
			this.m_PositionY.Name = "m_PositionY";
			this.m_PositionY.Quantity = DRAVEVIO.Robotics.RobotStudio.BuiltinQuantity.Length;
			this.m_PositionY.ReadOnly = false;
			this.m_PositionY.ShowLabel = true;
			this.m_PositionY.Size = new System.Drawing.Size(93, 39);
			this.m_PositionY.StepSize = 1D;
			this.m_PositionY.TabIndex = 72;
			this.m_PositionY.Text = "numericTextBox1";
			this.m_PositionY.UserEdited = false;
			this.m_PositionY.Value = 0D;
			// 
			// m_PositionX
			// 
			this.m_PositionX.AccessibleName = "X";
			this.m_PositionX.ErrorProviderControl = null;
			this.m_PositionX.ExpressionErrorString = "Bad Expression";
			this.m_PositionX.LabelText = "X";
			this.m_PositionX.Location = new System.Drawing.Point(8, 124);
			this.m_PositionX.Margin = new System.Windows.Forms.Padding(4);
			this.m_PositionX.MaxValue = 1000000000D;
			this.m_PositionX.MaxValueErrorString = "Value exceeds maximum";
			this.m_PositionX.MinValue = -1000000000D;
			this.m_PositionX.MinValueErrorString = "Value is below minimum";
			this.m_PositionX.Name = "m_PositionX";
			this.m_PositionX.Quantity = DRAVEVIO.Robotics.RobotStudio.BuiltinQuantity.Length;
			this.m_PositionX.ReadOnly = false;
			this.m_PositionX.ShowLabel = true;
			this.m_PositionX.Size = new System.Drawing.Size(93, 39);
			this.m_PositionX.StepSize = 1D;
			this.m_PositionX.TabIndex = 71;
			this.m_PositionX.Tag = "";
			this.m_PositionX.UserEdited = false;
			this.m_PositionX.Value = 0D;
			// 
			// m_lbReferenceFrame
			// 
			this.m_lbReferenceFrame.AutoSize = true;
			this.m_lbReferenceFrame.Location = new System.Drawing.Point(8, 28);
			this.m_lbReferenceFrame.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.m_lbReferenceFrame.Name = "m_lbReferenceFrame";
			this.m_lbReferenceFrame.Size = new System.Drawing.Size(71, 16);
			this.m_lbReferenceFrame.TabIndex = 70;
			this.m_lbReferenceFrame.Text = "Reference";
			// 
			// m_ReferenceFrame
			// 
			this.m_ReferenceFrame.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_ReferenceFrame.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_ReferenceFrame.FormattingEnabled = true;
			this.m_ReferenceFrame.Location = new System.Drawing.Point(105, 25);
			this.m_ReferenceFrame.Margin = new System.Windows.Forms.Padding(4);
			this.m_ReferenceFrame.Name = "m_ReferenceFrame";
			this.m_ReferenceFrame.Size = new System.Drawing.Size(194, 24);
			this.m_ReferenceFrame.TabIndex = 69;
			this.m_ReferenceFrame.SelectedIndexChanged += new System.EventHandler(this.m_ReferenceFrame_SelectedIndexChanged);
			// 
			// m_Orient_z
			// 
			this.m_Orient_z.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_Orient_z.LargeChange = 45;
			this.m_Orient_z.Location = new System.Drawing.Point(5, 98);
			this.m_Orient_z.Maximum = 224;
			this.m_Orient_z.Minimum = -180;
			this.m_Orient_z.Name = "m_Orient_z";
			this.m_Orient_z.Size = new System.Drawing.Size(298, 18);
			this.m_Orient_z.SmallChange = 5;
			this.m_Orient_z.TabIndex = 68;
			this.m_Orient_z.Scroll += new System.Windows.Forms.ScrollEventHandler(this.m_Orient_z_Scroll);
			// 
			// m_Orient_y
			// 
			this.m_Orient_y.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_Orient_y.LargeChange = 45;
			this.m_Orient_y.Location = new System.Drawing.Point(5, 76);
			this.m_Orient_y.Maximum = 224;
			this.m_Orient_y.Minimum = -180;
			this.m_Orient_y.Name = "m_Orient_y";
			this.m_Orient_y.Size = new System.Drawing.Size(298, 18);
			this.m_Orient_y.SmallChange = 5;
			this.m_Orient_y.TabIndex = 67;
			this.m_Orient_y.Scroll += new System.Windows.Forms.ScrollEventHandler(this.m_Orient_y_Scroll);
			// 
			// m_Orient_x
			// 
			this.m_Orient_x.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_Orient_x.LargeChange = 45;
			this.m_Orient_x.Location = new System.Drawing.Point(5, 54);
			this.m_Orient_x.Maximum = 224;
			this.m_Orient_x.Minimum = -180;
			this.m_Orient_x.Name = "m_Orient_x";
			this.m_Orient_x.Size = new System.Drawing.Size(298, 18);
			this.m_Orient_x.SmallChange = 5;
			this.m_Orient_x.TabIndex = 66;
			this.m_Orient_x.Scroll += new System.Windows.Forms.ScrollEventHandler(this.m_Orient_x_Scroll);
			// 
			// m_grMoveRobot
			// 
			this.m_grMoveRobot.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_grMoveRobot.Controls.Add(this.m_PrioritizeAxis5);
			this.m_grMoveRobot.Controls.Add(this.m_MoveToCurve);
			this.m_grMoveRobot.Controls.Add(this.m_ScrollLastSegment);
			this.m_grMoveRobot.Controls.Add(this.m_lbScrollLastSegment);
			this.m_grMoveRobot.Controls.Add(this.label5);
			this.m_grMoveRobot.Controls.Add(this.m_SelectConfig);
			this.m_grMoveRobot.Location = new System.Drawing.Point(9, 564);
			this.m_grMoveRobot.Margin = new System.Windows.Forms.Padding(4);
			this.m_grMoveRobot.Name = "m_grMoveRobot";
			this.m_grMoveRobot.Padding = new System.Windows.Forms.Padding(4);
			this.m_grMoveRobot.Size = new System.Drawing.Size(312, 202);
			this.m_grMoveRobot.TabIndex = 68;
			this.m_grMoveRobot.TabStop = false;
			this.m_grMoveRobot.Text = "Move Robot";
			// 
			// m_PrioritizeAxis5
			// 
			this.m_PrioritizeAxis5.AutoSize = true;
			this.m_PrioritizeAxis5.Location = new System.Drawing.Point(11, 118);
			this.m_PrioritizeAxis5.Margin = new System.Windows.Forms.Padding(4);
			this.m_PrioritizeAxis5.Name = "m_PrioritizeAxis5";
			this.m_PrioritizeAxis5.Size = new System.Drawing.Size(146, 20);
			this.m_PrioritizeAxis5.TabIndex = 67;
			this.m_PrioritizeAxis5.Text = "Prioritize Sign Axis 5";
			this.m_PrioritizeAxis5.UseVisualStyleBackColor = true;
			// 
			// ucCreateAirMove
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.m_grMoveRobot);
			this.Controls.Add(this.m_grSetOrient);
			this.Controls.Add(this.m_InsertBefore);
			this.Controls.Add(this.m_AddAirInstruction);
			this.Controls.Add(this.m_Clear);
			this.Controls.Add(this.m_SpinTowardsRobotBase);
			this.Controls.Add(this.m_SetNormal);
			this.Controls.Add(this.m_Close);
			this.Controls.Add(this.m_Settings);
			this.Controls.Add(this.m_SelectedInstruction);
			this.Controls.Add(this.m_lbInsertBeforeOrAfter);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "ucCreateAirMove";
			this.Size = new System.Drawing.Size(329, 917);
			this.m_Settings.ResumeLayout(false);
			this.m_Settings.PerformLayout();
			this.m_grSetOrient.ResumeLayout(false);
			this.m_grSetOrient.PerformLayout();
			this.m_grMoveRobot.ResumeLayout(false);
			this.m_grMoveRobot.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
