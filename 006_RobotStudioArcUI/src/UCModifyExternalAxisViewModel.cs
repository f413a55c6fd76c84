/*
 * Backs a panel that edits the external axis values of the selected targets. On construction, and
 * again whenever an addition to the selection leaves a target selected, Initialize takes its start
 * from the first selected target's first referencing instruction, its path and its task. It
 * enables the mechanical units those targets use and collects the task's enabled external axis
 * units. It then fills six parallel slot collections (Val, Min, Max, ToolTipText, IsVisible),
 * indexed by logical axis number minus 7. Editing a Val slot runs OnValChanged, which converts the
 * value to SI and moves the owning mechanism; with LockTCP on, it also re-solves the robot's
 * inverse kinematics so the flange keeps its pose. ApplyCommand writes the mechanisms' current
 * external joint values, and optionally the robot configuration, back into the selected targets.
 * Shared fields such as target, Inst, jointIndex and logicalAxis are overwritten by most methods,
 * so they only hold what the latest call left.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using RobotStudio.API.Internal;
using DRAVEVIOInternal.AttachmentManager;
using DRAVEVIO.Robotics.PowerPacComponents.TreeView;


namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    using Math = System.Math;
    public class UCModifyExternalAxisViewModel : ViewBase
    {
        /// <summary>
        /// One slot per external axis a to f, where slot = logical axis - 7 (logical axis 7 is slot
        /// 0, 12 is slot 5). Values are in the slot's active display unit, rounded to two decimals.
        /// Writing an element raises CollectionChanged, which runs OnValChanged with that slot's
        /// index whenever the handlers are subscribed.
        /// </summary>
        public ObservableCollection<double> Val { get; } = new ObservableCollection<double> { 0, 0, 0, 0, 0, 0 };
        /// <summary>
        /// Initialize clears every flag; UpdateAxesValues sets a flag for each slot an active unit
        /// fills.
        /// </summary>
        public ObservableCollection<bool> IsVisible { get; } = new ObservableCollection<bool> { false, false, false, false, false, false };

        /// <summary>
        /// Each slot holds 90000 until UpdateAxesValues writes the converted upper joint limit into
        /// it. Element writes go straight into the collection; only replacing the whole collection
        /// goes through the setter and raises its notification.
        /// </summary>
        private ObservableCollection<double> _maximum = new ObservableCollection<double> { 90000, 90000, 90000, 90000, 90000, 90000 };
        public ObservableCollection<double> Max
        {
            get => _maximum;
            set
            {
                _maximum = value;
                NotifyPropertyChanged("Max");
            }
        }

        /// <summary>
        /// Set only by FindActiveMechanicalUnits, when no enabled external axis unit was found for
        /// the task.
        /// </summary>
        private string _displayTextNotExternalAxisStation = "";
        public string DisplayTextNotExternalAxisStation
        {
            get => _displayTextNotExternalAxisStation;
            set
            {
                _displayTextNotExternalAxisStation = value;
                NotifyPropertyChanged("DisplayTextNotExternalAxisStation");
            }
        }

        /// <summary>
        /// Derived as the negation of IsExternalAxisStation at the end of
        /// FindActiveMechanicalUnits.
        /// </summary>
        private bool _VisibilityTextBlock;

        public bool VisibilityTextBlock
        {
            get => _VisibilityTextBlock;
            set
            {
                _VisibilityTextBlock = value;
                NotifyPropertyChanged("VisibilityTextBlock");
            }
        }

        private string _LockTCPToolTip = "";

        public string LockTCPToolTip
        {
            get => _LockTCPToolTip;
            set
            {
                _LockTCPToolTip = value;
                NotifyPropertyChanged("LockTCPToolTip");
            }
        }

        /// <summary>
        /// Per-slot tooltip built as mechanism name + " J" + one-based joint index; a jointIndex of
        /// 0 gives "J1".
        /// </summary>
        private ObservableCollection<string> _toolTip = new ObservableCollection<string> { "", "", "", "", "", "" };
        public ObservableCollection<string> ToolTipText
        {
            get => _toolTip;
            set
            {
                _toolTip = value;
                NotifyPropertyChanged("ToolTipText");
            }
        }


        private ObservableCollection<double> _minimum = new ObservableCollection<double> { 0, 0, 0, 0, 0, 0 };
        public ObservableCollection<double> Min
        {
            get => _minimum;
            set
            {
                _minimum = value;
                NotifyPropertyChanged("Min");
            }
        }

        /// <summary>
        /// The setter calls OnLockTcpChecked on every assignment, including false. That method only
        /// acts while LockTCP and EnableLockTCP are both true and at least one active unit exists.
        /// </summary>
        private bool _lockTCP;
        public bool LockTCP
        {
            get => _lockTCP;
            set
            {
                _lockTCP = value;
                NotifyPropertyChanged("LockTCP");
                OnLockTcpChecked();
            }
        }

        /// <summary>
        /// LockTcpEnabler and ObjectRemoved clear this for selections that cannot be locked.
        /// Initialize sets it afterwards from whether the task's mechanism is a robot.
        /// </summary>
        private bool _enableLockTCP = true;
        public bool EnableLockTCP
        {
            get => _enableLockTCP;
            set
            {
                _enableLockTCP = value;
                NotifyPropertyChanged("EnableLockTCP");
            }
        }

        /// <summary>
        /// Scratch arrays overwritten for each unit processed. Entries of logicalAxis that are 7 or
        /// more mark external axes, and the arrays are read together by joint position i.
        /// </summary>
        private int[] logicalAxis = new int[6];
        private double[] values = new double[6];
        private int[] jointIndex = new int[6];
        /// <summary>
        /// All mechanical units of the task, as found by the last FindActiveMechanicalUnits call.
        /// </summary>
        private RsMechanicalUnit[] mechUnits;
        /// <summary>
        /// True when the robot's mechanism is attached under the activated external mechanism.
        /// TryReachLockedTcp then keeps the saved world flange pose instead of following the
        /// external flange.
        /// </summary>
        private bool _bExtAxisMovesRobot;
        /// <summary>
        /// Robot flange world pose, captured just before the external joints move in OnValChanged.
        /// </summary>
        private Matrix4 _SavedFlangeTf;
        /// <summary>
        /// Inverse of the external default flange pose times the robot flange pose, that is, the
        /// robot flange relative to the external flange. TryReachLockedTcp re-applies it after the
        /// external axis moves.
        /// </summary>
        private Matrix4 _matMech2ExtFL;
        /// <summary>
        /// Set by OnLockTcpChecked when moving to the selected instruction did not complete. While
        /// it is true, OnValChanged skips the locked path and moves only the external axis.
        /// </summary>
        private bool unreachable;
        /// <summary>
        /// One permit. OnValChanged waits up to 100 ms and drops the edit if the permit is still
        /// held, so overlapping slot changes are never run at the same time.
        /// </summary>
        private SemaphoreSlim _asyncLock = new SemaphoreSlim(1);
        private ICommand _applyCommand;
        private ExternalAxisValues externalaxes;
        private ConfigurationData _config;
        private RsMechanicalUnit _ActivatedMechanism;
        private bool _isexternalaxisstation;
        /// <summary>
        /// Persists across Initialize calls. FindActiveMechanicalUnits adds enabled units and
        /// removes disabled ones, comparing them by UniqueId.
        /// </summary>
        List<RsMechanicalUnit> _activeMechUnits = new List<RsMechanicalUnit>();
        /// <summary>
        /// Rebuilt by LockTcpEnabler from the selected targets whose first referencing instruction
        /// is circular. ApplyChanges uses it to apply the configuration to both ends of an arc.
        /// </summary>
        List<RsTarget> circulartargets = new List<RsTarget>();
        RsInstruction[] mv;
        RsInstruction Inst;
        RsMoveInstruction rsmoveinst;
        RsTarget target;

        public ConfigurationData Config
        {
            get => _config;
            set
            {
                _config = value;
                NotifyPropertyChanged("Config");
            }
        }

        public RsMechanicalUnit ActivatedMechanism
        {
            get => _ActivatedMechanism;
            set
            {
                _ActivatedMechanism = value;
                NotifyPropertyChanged("ActivatedMechanism");
            }
        }

        public List<RsMechanicalUnit> ActiveMechanicalUnits
        {
            get => _activeMechUnits;
            set
            {
                _activeMechUnits = value;
                NotifyPropertyChanged("ActiveMechanicalUnits");
            }
        }

        public bool IsExternalAxisStation
        {
            get => _isexternalaxisstation;
            set
            {
                _isexternalaxisstation = value;
                NotifyPropertyChanged("IsExternalAxisStation");
            }
        }


        private string _header = "";
        public string Header
        {
            get => _header;
            set
            {
                _header = value;
                NotifyPropertyChanged("Header");
            }
        }

        /// <summary>
        /// Quantity per slot, used to convert between SI and display units. All slots start as
        /// Angle; SetMeasuringQuantity switches a slot to Length when its joint is prismatic.
        /// </summary>
        private List<Quantity> m_quantity = Enumerable.Repeat(Quantity.Angle, 6).ToList();

        #region EventFunctions

        /// <summary>
        /// Initialize runs while no handlers are attached, so filling Val does not trigger
        /// OnValChanged and move mechanisms. The leading unsubscribe does nothing here, since
        /// removing a handler that was never added is a no-op.
        /// </summary>
        public UCModifyExternalAxisViewModel()
        {
            UnSubscribeEvents();
            Initialize();
            SubscribeEvents();
        }

        /// <summary>
        /// Rebuilds all state when at least one target remains selected. Handlers are detached
        /// during the rebuild so that Val writes from UpdateAxesValues and OnLockTcpChecked do not
        /// jog mechanisms. IsExternalAxisStation is reset first because FindActiveMechanicalUnits
        /// can only set it to true.
        /// </summary>
        private void ObjectAdded(object ob, SelectionEventArgs e)
        {
            try
            {
                if (Selection.SelectedObjects.OfType<RsTarget>().Any())
                {
                    IsExternalAxisStation = false;
                    UnSubscribeEvents();
                    Initialize();
                    OnLockTcpChecked();
                    SubscribeEvents();
                }
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Does not rebuild; it only re-derives lock eligibility from the count of selected
        /// targets. One target enables the lock, two or more disable and clear it, and an empty
        /// selection just changes the header. OnLockTcpChecked then runs with the handlers still
        /// attached.
        /// </summary>
        private void ObjectRemoved(object ob, SelectionEventArgs e)
        {
            try
            {
                if (Selection.SelectedObjects.OfType<RsTarget>().Any())
                {
                    if (Selection.SelectedObjects.OfType<RsTarget>().Count() == 1)
                    {
                        EnableLockTCP = true;
                    }
                    else
                    {
                        EnableLockTCP = false;
                        LockTCP = false;
                    }

                    OnLockTcpChecked();
                }
                else
                {
                    Header = "No Target Selection";
                }
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }
        }

        public void SubscribeEvents()
        {
            // Unsubscribing in UnSubscribeEvents must remove exactly these three handlers, or
            // repeated rebuilds would stack duplicates.
            Selection.SelectedObjects.ObjectAdded += ObjectAdded;
            Selection.SelectedObjects.ObjectRemoved += ObjectRemoved;
            Val.CollectionChanged += ValOnCollectionChanged;
        }

        public void UnSubscribeEvents()
        {
            Selection.SelectedObjects.ObjectAdded -= ObjectAdded;
            Selection.SelectedObjects.ObjectRemoved -= ObjectRemoved;
            Val.CollectionChanged -= ValOnCollectionChanged;
        }

        /// <summary>
        /// async void, so any exception inside OnValChanged must be caught there. For an element
        /// replacement such as Val[i] = x, NewStartingIndex is i, the edited slot.
        /// </summary>
        private async void ValOnCollectionChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            await OnValChanged(e.NewStartingIndex);
        }

        #endregion

        /// <summary>
        /// Everything is derived from the first selected target. Any exception, for example from a
        /// target with no referencing instruction, is logged and skips the rest of initialization.
        /// </summary>
        private void Initialize()
        {
            try
            {
                var selectedTargets = Selection.SelectedObjects.OfType<RsTarget>().ToList();
                target = Selection.SelectedObjects.OfType<RsTarget>().FirstOrDefault();
                var robTarget = target?.RobTarget;
                mv = target?.RobTarget?.GetReferencingInstructions();
                Inst = mv?.FirstOrDefault();
                rsmoveinst = Inst as RsMoveInstruction;
                var ActivePath = Inst.GetInternalParentOfType<RsPathProcedure>();
                var ActiveTask = Inst.GetInternalParentOfType<RsTask>();

                if (selectedTargets.Any())
                {
                    if (selectedTargets.Count == 1)
                    {
                        // Header reads "path : target" for one target, and "path : Multiple
                        // Selection" otherwise.
                        Header = ActivePath.Name + " : " + target?.Name;
                    }
                    else
                    {
                        Header = ActivePath.Name + " : " + "Multiple Selection";
                    }
                }

                // Order matters: ActivateMechanism enables the units used by the selection before
                // FindActiveMechanicalUnits reads activation modes, so newly enabled units are
                // included.
                LockTcpEnabler();
                ActivateMechanism(selectedTargets, ActivePath, ActiveTask);
                FindActiveMechanicalUnits(ActiveTask, robTarget);

                // Hides every slot from the previous selection. Val, Min and Max keep their old
                // numbers until an active unit overwrites them.
                for (int i = 0; i < IsVisible.Count; i++)
                    IsVisible[i] = false;

                if (ActiveMechanicalUnits.Any() && ActiveMechanicalUnits != null)
                {
                    // Units sharing a logical axis write the same slot, and the later unit in the
                    // list wins.
                    foreach (var activatedUnit in ActiveMechanicalUnits)
                    {
                        if (activatedUnit != null)
                            UpdateAxesValues(activatedUnit, robTarget);
                    }
                }

                // Lock TCP only makes sense when the task's own mechanism is a robot. Otherwise
                // the checkbox is disabled and its tooltip gives the reason.
                if (ActiveTask.Mechanism.MechanismType == MechanismType.Robot)
                {
                    EnableLockTCP = true;
                    LockTCPToolTip = "";
                }
                else
                {
                    LockTCPToolTip = "Mechanism is not a Robot";
                    EnableLockTCP = false;
                }

            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }
        }

        private void FindActiveMechanicalUnits(RsTask task, RsRobTarget robTarget)
        {
            // Config is read from the robot unit whose mechanism's task matches the robtarget's
            // parent, compared by UniqueId.
            mechUnits = RsIrc5Controller.FindMechanicalUnitsByTask(task);

            foreach (var mu in mechUnits)
            {
                if (mu.MechanicalUnitType == MechanicalUnitType.Robot)
                {
                    if (robTarget.Parent.UniqueId == mu.Mechanism.Task.UniqueId)
                        Config = mu.Mechanism.GetConfiguration();
                }

                // For external axis and rail units, a disabled unit that is already listed is
                // dropped and an enabled unit is added if missing. Each change refreshes the
                // notification area with the names joined by " , ". Any enabled external unit
                // marks the station as an external axis station.
                if (mu.MechanicalUnitType == MechanicalUnitType.ExternalAxis || mu.MechanicalUnitType == MechanicalUnitType.ExternalAxisRail)
                {
                    if (mu.ActivationMode == MechanicalUnitActivationMode.Disabled && ActiveMechanicalUnits.Exists(x => x.UniqueId == mu.UniqueId))
                    {
                        ActiveMechanicalUnits.Remove(mu);
                        UIEnvironment.HideNotificationArea();
                        var names = string.Join(" , ", ActiveMechanicalUnits.Select(x => x.Name));
                        UIEnvironment.ShowNotificationArea(null, "Activated Mechanisms:  " + names, null, "External Axis");
                    }

                    if (mu.ActivationMode == MechanicalUnitActivationMode.Enabled)
                    {
                        if (!ActiveMechanicalUnits.Exists(x => x.UniqueId == mu.UniqueId))
                        {
                            ActiveMechanicalUnits.Add(mu);
                            UIEnvironment.HideNotificationArea();
                            var names = string.Join(" , ", ActiveMechanicalUnits.Select(x => x.Name));
                            UIEnvironment.ShowNotificationArea(null, "Activated Mechanisms:  " + names, null, "External Axis");
                        }

                        IsExternalAxisStation = true;
                    }
                }
            }

            // The text block is shown only when no enabled external unit was found; nothing here
            // sets IsExternalAxisStation back to false.
            VisibilityTextBlock = !IsExternalAxisStation;
            if (VisibilityTextBlock)
            {
                DisplayTextNotExternalAxisStation = "No external axes for the Parent Task";
            }

        }

        /// <summary>
        /// One selected target always allows the lock. Two targets allow it only if both are
        /// circular, and zero or three or more targets disable and clear it. For example, a linear
        /// target plus a circular one gives circulartargets.Count 1, so the lock is turned off.
        /// </summary>
        private void LockTcpEnabler()
        {
            circulartargets.Clear();
            var selectedTargets = Selection.SelectedObjects.OfType<RsTarget>().ToList();
            foreach (var selectedTarget in selectedTargets)
            {
                // Also leaves mv, Inst and rsmoveinst pointing at the last selected target's
                // instruction. The Contains check keeps each target at most once.
                mv = selectedTarget?.RobTarget?.GetReferencingInstructions();
                Inst = mv?.FirstOrDefault();
                rsmoveinst = Inst as RsMoveInstruction;
                if (rsmoveinst.GetMotionType() == MotionType.Circular && !circulartargets.Contains(selectedTarget))
                {
                    circulartargets.Add(selectedTarget);
                }
            }


            if (selectedTargets.Count == 1)
            {
                EnableLockTCP = true;
            }
            else if (selectedTargets.Count == 2)
            {
                if (circulartargets.Count == 2)
                {
                    EnableLockTCP = true;
                }
                else
                {
                    LockTCP = false;
                    EnableLockTCP = false;
                }
            }
            else
            {
                EnableLockTCP = false;
                LockTCP = false;
            }
        }

        private void UpdateAxesValues(RsMechanicalUnit activatedUnit, RsRobTarget robTarget)
        {
            // The external axis values of the robtarget are read once and indexed by slot. Joint
            // limits are indexed by active joint number minus 1.
            externalaxes = robTarget.GetExternalAxes(true);

            values = externalaxes.GetAxisValues();
            jointIndex = activatedUnit.GetMechanismJointIndex();
            logicalAxis = activatedUnit.GetLogicalAxis();
            var types = activatedUnit.Mechanism.GetJointTypes();
            activatedUnit.Mechanism.GetJointLimits(out var lowerLimits, out var upperLimits);
            var ActiveJoints = activatedUnit.GetActiveJoints();
            // Runs before the loop so each slot converts with the correct quantity.
            SetMeasuringQuantity(activatedUnit);

            for (int i = 0; i < jointIndex.Length; i++)
            {

                // Example: a unit with logicalAxis {7, 8} and ActiveJoints {1, 2} fills slot 0
                // from limit index 0 and values[0], and slot 1 from limit index 1 and values[1].
                // Each SI value is converted by the slot's quantity and rounded to two decimals.
                // The Val write fires OnValChanged if the handlers are attached.
                if (logicalAxis[i] >= 7)
                {
                    Max[logicalAxis[i] - 7] = Math.Round(m_quantity[logicalAxis[i] - 7].ActiveMeasuringUnit.ConvertFromSI(upperLimits[ActiveJoints[i] - 1]), 2);
                    Min[logicalAxis[i] - 7] = Math.Round(m_quantity[logicalAxis[i] - 7].ActiveMeasuringUnit.ConvertFromSI(lowerLimits[ActiveJoints[i] - 1]), 2);
                    Val[logicalAxis[i] - 7] = Math.Round(m_quantity[logicalAxis[i] - 7].ActiveMeasuringUnit.ConvertFromSI(values[logicalAxis[i] - 7]), 2);
                    ToolTipText[logicalAxis[i] - 7] = activatedUnit.Mechanism.Name + " J" + (jointIndex[i] + 1);
                    IsVisible[logicalAxis[i] - 7] = true;
                }
            }



        }

        /// <summary>
        /// Starts by deactivating all external axes of the task, then re-enables only the units
        /// that the path refers to.
        /// </summary>
        private void ActivateMechanism(List<RsTarget> selectedTargets, RsPathProcedure activePath, RsTask ActiveTask)
        {
            List<string> MechNames = new List<string>();
            ArcHelperFunctions.DeactivateAllExtAxes(ActiveTask);

            target = selectedTargets.FirstOrDefault();
            mv = target?.RobTarget?.GetReferencingInstructions();
            Inst = mv?.FirstOrDefault();
            RsTask task = Inst.GetInternalParentOfType<RsTask>();

            // For a move instruction, a name is collected only when its target is selected and its
            // work object has a user frame mechanical unit but no programmed user frame. Any
            // action instruction whose name starts with "actunit" (ignoring case) contributes its
            // MechUnit argument, whether or not its target is selected.
            if (activePath.Instructions.Count > 0)
            {
                for (int i = 0; i < activePath.Instructions.Count; i++)
                {
                    if (activePath.Instructions[i] is RsMoveInstruction)
                    {
                        RsMoveInstruction CurrentInstruction = (RsMoveInstruction)activePath.Instructions[i];
                        RsTarget CurrentTarget = Helper.GetTargetFromInstruction(CurrentInstruction);
                        if (selectedTargets.Contains(CurrentTarget))
                        {
                            RsWorkObject wobj = CurrentInstruction?.GetWorkObject();
                            if (wobj != null && !wobj.UserFrameProgrammed && wobj.UserFrameMechanicalUnit.Length > 0)
                            {
                                if (!MechNames.Contains(wobj.UserFrameMechanicalUnit))
                                {
                                    MechNames.Add(wobj.UserFrameMechanicalUnit);
                                }
                            }
                        }
                    }

                    if (activePath.Instructions[i] is RsActionInstruction)
                    {
                        RsActionInstruction CurrentInstruction = (RsActionInstruction)activePath.Instructions[i];
                        if (CurrentInstruction.Name.ToLower().StartsWith("actunit"))
                        {
                            var arg = CurrentInstruction.InstructionArguments["MechUnit"];
                            if (arg != null && !MechNames.Contains(arg.Value))
                            {
                                MechNames.Add(arg.Value);
                            }
                        }
                    }
                }
            }

            if (MechNames.Count > 0)
            {
                // A unit is enabled only if it is found, may be deactivated, and is currently
                // disabled. The mode is read back after the assignment, and a failure is logged.
                // Example: a path with an actunit for one station plus a selected target in
                // another station's work object enables both.
                foreach (var name in MechNames)
                {
                    RsMechanicalUnit Mech = ArcHelperFunctions.GetMechUnitByName(ActiveTask, name, true);
                    if (Mech != null && Mech.DeactivationAllowed && Mech.ActivationMode == MechanicalUnitActivationMode.Disabled)
                    {
                        Mech.ActivationMode = MechanicalUnitActivationMode.Enabled;

                        if (Mech.ActivationMode != MechanicalUnitActivationMode.Enabled)
                        {
                            Logger.AddMessage(new LogMessage($"MechUnit {Mech} could not be activated"));
                        }
                    }

                }
            }

        }

        /// <summary>
        /// val is the edited slot, so the owning unit is the one whose logical axes include val +
        /// 7. If the lock is still held after 100 ms, the edit is ignored and not retried.
        /// </summary>
        private async Task OnValChanged(int val)
        {

            if (await _asyncLock.WaitAsync(100))
            {
                try
                {
                    var selectedTargets = Selection.SelectedObjects.OfType<RsTarget>().ToList();
                    target = Selection.SelectedObjects.OfType<RsTarget>().FirstOrDefault();
                    var robTarget = target?.RobTarget;
                    mv = target?.RobTarget?.GetReferencingInstructions();
                    if (ActiveMechanicalUnits.Any() && mv != null)
                    {
                        Inst = mv?.FirstOrDefault();
                        rsmoveinst = Inst as RsMoveInstruction;
                        var ParentTask = Inst.GetInternalParentOfType<RsTask>();

                        foreach (var mech in ActiveMechanicalUnits)
                        {
                            if (mech != null)
                            {
                                // The inner break only leaves the axis scan. If no unit matches,
                                // ActivatedMechanism keeps its previous value.
                                logicalAxis = mech.GetLogicalAxis();
                                foreach (var axisnumber in logicalAxis)
                                {
                                    if (axisnumber == val + 7)
                                    {
                                        ActivatedMechanism = mech;
                                        break;
                                    }
                                }

                                if (ActivatedMechanism != null)
                                {
                                    // Recomputed whenever ActivatedMechanism is set, always for
                                    // the current ActivatedMechanism.
                                    _bExtAxisMovesRobot = IsMovedBaseFrame(ParentTask);
                                }

                            }

                        }

                        if (ActivatedMechanism != null)
                        {
                            // Starts from the mechanism's current joint vector and overwrites
                            // every external slot of this mechanism, not only the edited one, with
                            // Val converted to SI. Example: a rotary slot showing 45 is converted
                            // with the Angle quantity and written to index ActiveJoints[i] - 1.
                            jointIndex = ActivatedMechanism.GetMechanismJointIndex();
                            var jValues = ActivatedMechanism.Mechanism.GetJointValues();
                            var ActiveJoints = ActivatedMechanism.GetActiveJoints();
                            var types = ActivatedMechanism.Mechanism.GetJointTypes();
                            logicalAxis = ActivatedMechanism.GetLogicalAxis();
                            for (int i = 0; i < jointIndex.Length; i++)
                            {
                                if (logicalAxis[i] >= 7)
                                {
                                    jValues[ActiveJoints[i] - 1] = m_quantity[logicalAxis[i] - 7].ActiveMeasuringUnit.ConvertToSI(Val[logicalAxis[i] - 7]);
                                }
                            }




                            // Both flange poses are captured before the external axis moves,
                            // because _matMech2ExtFL must describe the relative pose at the old
                            // position.
                            if (LockTCP && !unreachable)
                            {
                                var extJointValuesOrig = ActivatedMechanism.Mechanism.GetJointValues();

                                Flange toolflange = ParentTask.Mechanism.GetFlange(0);
                                _SavedFlangeTf = toolflange.GlobalMatrix;
                                var defFlange = ActivatedMechanism.GetDefaultFlange().Value;
                                var matExtFlange2Mech = defFlange.GlobalMatrix;

                                matExtFlange2Mech.InvertRigid();
                                _matMech2ExtFL = matExtFlange2Mech * _SavedFlangeTf;
                                unreachable = false;

                                // we don´t want the axes to visibly wiggle, so we do it this way.
                                GraphicControl.SuspendUpdate = true;

                                // first, update ext. axis position - this may change the actual TCP.
                                ActivatedMechanism.Mechanism.SetJointValues(jValues);

                                // then, try to re-establish adjust the robot position in a way, that still allows the corresponding TCP to be reached 
                                if (!await TryReachLockedTcp(ActivatedMechanism, ParentTask))
                                {
                                    // set back axis to orig position
                                    ActivatedMechanism.Mechanism.SetJointValues(extJointValuesOrig);
                                }
                            }
                            else
                            {
                                // Without a lock, or after an unreachable move, only the external
                                // mechanism moves and the robot may change its TCP.
                                ActivatedMechanism.Mechanism.SetJointValues(jValues);
                            }

                        }

                        // After any move the graphics are refreshed, and the robot configuration
                        // is re-read for ApplyChanges to write into targets.
                        ApiServices.Graphics.UpdateGraphics(null, false);
                        GraphicControl.UpdateAll();
                        Config = ParentTask.Mechanism.GetConfiguration();
                    }
                }
                catch (Exception ex)
                {
                    Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
                }
                finally
                {
                    // Runs only when the lock was acquired, so the release always matches a
                    // successful wait. It also resumes drawing if the locked path suspended it.
                    GraphicControl.SuspendUpdate = false;
                    _asyncLock.Release();
                }
            }
        }

        /// <summary>
        /// async void triggered by the LockTCP setter. It first moves the robot to the selected
        /// instruction to set the pose that will be held, then reloads the slot values from the
        /// first selected target.
        /// </summary>
        private async void OnLockTcpChecked()
        {
            try
            {
                if (LockTCP && EnableLockTCP && ActiveMechanicalUnits.Count > 0)
                {
                    RsMoveInstruction rsMoveInstruction = null;
                    RsTarget toTarget = null;
                    var selectedTargets = Selection.SelectedObjects.OfType<RsTarget>().ToList();
                    if (selectedTargets.Count > 0)
                    {
                        // With two targets, the to-target of the circular instruction is used; if
                        // both are circular, the last one wins. Its first referencing move
                        // instruction becomes the move goal.
                        if (selectedTargets.Count == 2)
                        {
                            foreach (RsTarget rsTarget in selectedTargets)
                            {
                                rsmoveinst = rsTarget?.RobTarget?.GetReferencingInstructions()?.FirstOrDefault() as RsMoveInstruction;
                                if (rsmoveinst.GetMotionType() == MotionType.Circular)
                                {
                                    toTarget = rsmoveinst.GetToTarget();
                                }
                            }

                            rsMoveInstruction = toTarget?.RobTarget?.GetReferencingInstructions()?.FirstOrDefault() as RsMoveInstruction;
                        }
                        else
                        {
                            toTarget = Selection.SelectedObjects.OfType<RsTarget>().FirstOrDefault();
                            rsMoveInstruction = toTarget?.RobTarget?.GetReferencingInstructions()?.FirstOrDefault() as RsMoveInstruction;
                        }


                    }

                    // The token source is never cancelled, so the move runs to completion or
                    // failure.
                    var cancellationTokenSource = new CancellationTokenSource();
                    if (rsMoveInstruction != null)
                    {
                        var segmentMoveResult = await MoveToHelper.MoveToInstruction(rsMoveInstruction, cancellationTokenSource.Token,
                            10, true);
                        // An incomplete move marks the target unreachable, and OnValChanged then
                        // skips the locked TCP path until a later move succeeds.
                        if (!segmentMoveResult.Complete)
                        {
                            Helper.OutputLog(LogMessageSeverity.Information, ResManager.GetString("TARGET_UNREACHABLE"));
                            unreachable = true;
                        }
                        else
                        {
                            unreachable = false;
                        }
                    }

                    var robTarget = Selection.SelectedObjects.OfType<RsTarget>().FirstOrDefault()?.RobTarget;

                    // With the handlers attached, these Val writes run OnValChanged for each
                    // filled slot.
                    if (ActiveMechanicalUnits.Any() && ActiveMechanicalUnits != null && robTarget != null)
                    {
                        foreach (var activatedUnit in ActiveMechanicalUnits)
                        {
                            if (activatedUnit != null)
                                UpdateAxesValues(activatedUnit, robTarget);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }
        }

        private async Task<bool> TryReachLockedTcp(RsMechanicalUnit mu, RsTask ParentTask)
        {
            try
            {
                Matrix4 matFlange;

                Flange toolFlange = ParentTask.Mechanism.GetFlange(0);
                // If the external axis carries the robot, the saved world flange pose stays the
                // goal and the robot compensates for its moved base. Otherwise the goal is the
                // external flange's new pose (link global matrix times offset) times
                // _matMech2ExtFL, so the robot flange follows the workpiece.
                if (_bExtAxisMovesRobot)
                {
                    matFlange = _SavedFlangeTf;
                }
                else
                {
                    var defFlange = mu.GetDefaultFlange().Value;
                    // set tool flange on same spot as after previous ext. axis movement
                    matFlange = defFlange.Link.Transform.GlobalMatrix * defFlange.Offset * _matMech2ExtFL;
                }

                // The goal is expressed in the robot base frame by pre-multiplying the inverse
                // base pose, and solved with an identity tool frame.
                var matMeshBase = ParentTask.Mechanism.Transform.GlobalMatrix;
                matMeshBase.InvertRigid();

                var jointValues = await ParentTask.Mechanism.CalculateInverseKinematicsAsync(matMeshBase * matFlange, Matrix4.Identity);
                // No inverse kinematics solution returns false, and the caller then restores the
                // external joints.
                if (jointValues == null)
                {
                    return false;
                }

                // succeeded, so set new init joint values

                return ParentTask.Mechanism.SetJointValues(jointValues);
            }
            catch (Exception ex)
            {
                // Any exception is logged and treated like an unreachable pose, so the external
                // axis is reset.
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
                return false;
            }
        }

        // check whether axis moves base, i.e. robot:
        private bool IsMovedBaseFrame(RsTask ParentTask)
        {
            // True when the robot's mechanism is among the attached children of
            // ActivatedMechanism's mechanism. The caller checks that ActivatedMechanism is not
            // null first.
            return (AttachmentSupport.GetAttachedChildren(ActivatedMechanism.Mechanism, true) as IEnumerable<ProjectObject>).Contains(ParentTask.Mechanism);
        }

        private void SetMeasuringQuantity(RsMechanicalUnit mechUnit)
        {
            // Joint types are indexed by mechanism joint index, while the limits in
            // UpdateAxesValues are indexed by active joint number minus 1. Slots that this unit
            // does not own keep their previous quantity.
            var jointTypes = mechUnit.Mechanism.GetJointTypes();
            jointIndex = mechUnit.GetMechanismJointIndex();
            logicalAxis = mechUnit.GetLogicalAxis();
            for (int i = 0; i < jointIndex.Length; i++)
            {
                if (logicalAxis[i] >= 7)
                {
                    if (jointTypes[jointIndex[i]] == JointType.Prismatic)
                    {
                        m_quantity[logicalAxis[i] - 7] = Quantity.Length;
                    }
                    else
                    {
                        m_quantity[logicalAxis[i] - 7] = Quantity.Angle;
                    }
                }

            }

        }

        public ICommand ApplyCommand
        {
            get
            {
                // Created on first access and reused, so bindings always see the same command.
                if (_applyCommand == null)
                {
                    _applyCommand = new RelayCommand(ApplyChanges);
                }

                return _applyCommand;
            }
        }

        private void ApplyChanges(object obj)
        {
            try
            {
                var selectedTargets = Selection.SelectedObjects.OfType<RsTarget>().ToList();
                // 9e9 marks a slot as not set, so UpdateExternalAxesValues leaves that axis of the
                // target unchanged.
                double[] AxisVal = new[] { 9e9, 9e9, 9e9, 9e9, 9e9, 9e9 };
                foreach (var mech in ActiveMechanicalUnits)
                {
                    jointIndex = mech.GetMechanismJointIndex();
                    logicalAxis = mech.GetLogicalAxis();
                    var ActiveJoints = mech.GetActiveJoints();
                    // Values are taken from the mechanisms' current joint positions in SI, not
                    // from Val. Units sharing a slot overwrite it in list order.
                    for (int i = 0; i < jointIndex.Length; i++)
                    {
                        if (logicalAxis[i] >= 7)
                        {
                            AxisVal[logicalAxis[i] - 7] = mech.Mechanism.GetJointValues()[ActiveJoints[i] - 1];
                        }
                    }
                }


                if (selectedTargets.Count > 0)
                {
                    // Every selected target receives the same external axis values.
                    foreach (var t in selectedTargets)
                    {
                        var rt = t.RobTarget;
                        UpdateExternalAxesValues(rt, AxisVal);
                    }

                    Helper.OutputLog(LogMessageSeverity.Information, "External Axis values updated for selected targets");
                }


                // The robot configuration is written only when the lock is active. One target gets
                // Config; with two, both circular targets get it, matching the pair
                // OnLockTcpChecked moved to.
                switch (selectedTargets.Count)
                {
                    case 1:
                        if (EnableLockTCP && LockTCP)
                        {
                            selectedTargets.FirstOrDefault()?.RobTarget.SetConfiguration(Config.Cf1, Config.Cf4, Config.Cf6, Config.Cfx);
                            Helper.OutputLog(LogMessageSeverity.Information, "Configuration Applied:  " + selectedTargets.FirstOrDefault()?.RobTarget.Name);
                        }

                        break;
                    case 2:
                        if (EnableLockTCP && LockTCP && circulartargets.Count == 2)
                        {
                            foreach (var RsTarget in circulartargets)
                            {
                                RsTarget.RobTarget.SetConfiguration(Config.Cf1, Config.Cf4, Config.Cf6, Config.Cfx);
                            }
                            Helper.OutputLog(LogMessageSeverity.Information, "Configuration Applied:  " + circulartargets[0].Name + " , " + circulartargets[1].Name);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }
        }

        private void UpdateExternalAxesValues(RsRobTarget rt, double[] NewValue)
        {

            // Slots 0 to 5 map to Eax_a to Eax_f. Example: NewValue {0.5, 9e9, 9e9, 9e9, 9e9, 9e9}
            // sets only Eax_a to 0.5, and the others keep the target's stored values.
            var ext = rt.GetExternalAxes(true);
            if (NewValue[0] != 9e9)
                ext.Eax_a = NewValue[0];
            if (NewValue[1] != 9e9)
                ext.Eax_b = NewValue[1];
            if (NewValue[2] != 9e9)
                ext.Eax_c = NewValue[2];
            if (NewValue[3] != 9e9)
                ext.Eax_d = NewValue[3];
            if (NewValue[4] != 9e9)
                ext.Eax_e = NewValue[4];
            if (NewValue[5] != 9e9)
                ext.Eax_f = NewValue[5];
            rt.SetExternalAxes(ext, true);
        }
    }
}
