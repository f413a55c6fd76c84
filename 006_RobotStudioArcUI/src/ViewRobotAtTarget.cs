/*
 * Keeps the robot posed at the selected target while the Enabled toggle is on. Turning it on
 * subscribes to project-change, idle, active-project and selection events. The change handler
 * collects affected objects in _movedObjects, and the selection handler sets _currentTarget and
 * _forceUpdate. On each idle tick, Application_Idle checks its guards and awaits Update. Update
 * resolves the target or joint target, the tool and the task, then jumps the robot inside one undo
 * step. _jumpToBlocked stops a second jump from starting while one is still being awaited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using global::RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI;

public class ViewRobotAtTarget
{
    private static bool _enabled = false;

    /// <summary>
    /// Set when the feature is turned on or a new target is selected, so the next idle tick jumps
    /// even if nothing moved; Update reads and clears it.
    /// </summary>
    private static bool _forceUpdate;

    /// <summary>
    /// Object the robot should be posed at; may be any ProjectObject taken from the selection on
    /// enable, in which case Update finds nothing to jump to.
    /// </summary>
    private static ProjectObject _currentTarget;

    /// <summary>
    /// True while Update awaits a jump, so later idle ticks return instead of overlapping it.
    /// </summary>
    private static bool _jumpToBlocked;

    /// <summary>
    /// Objects whose lock flag changed, or robtargets that were assigned, since the last update;
    /// Update swaps in a new set before jumping.
    /// </summary>
    private static HashSet<ProjectObject> _movedObjects = new HashSet<ProjectObject>();

    internal static bool Enabled
    {
        get
        {
            return _enabled;
        }
        set
        {
            // Returning on an unchanged value keeps event handlers from being attached twice or
            // detached when not attached.
            if (_enabled == value)
            {
                return;
            }
            _enabled = value;
            if (_enabled)
            {
                _forceUpdate = true;
                ViewRobotAtTarget.Subscribe();
                _currentTarget = Selection.SelectedObjects.SingleSelectedObject as ProjectObject;
                // Picks the first document window whose runtime type name is "GraphicWindow" to
                // host the notification; this is null if no such window is open.
                DocumentWindow vp = Enumerable.FirstOrDefault(Enumerable.OfType<DocumentWindow>(UIEnvironment.Windows), (DocumentWindow w) => w.GetType().Name == "GraphicWindow");
                UIEnvironment.ShowNotificationArea(ResManager.GetImage("information2"), ResManager.GetString("ACTIVE_ROBOT_AT_TARGET"), null, "ViewRobotAtTarget", vp);
            }
            else
            {
                if (ArcStation.Instance.ActiveTask.JointTgt != null)
                {
                    _currentTarget = ArcStation.Instance.ActiveTask.JointTgt;
                }
                // Pending changes are dropped so they cannot trigger a jump after a later
                // re-enable.
                _movedObjects.Clear();
                ViewRobotAtTarget.Unsubscribe();
                UIEnvironment.HideNotificationArea();
            }
        }
    }

    public static void Subscribe()
    {
        ProjectObject.ProjectObjectChanged += ProjectObject_ProjectObjectChanged;
        UIEnvironment.Idle += Application_Idle;
        Project.ActiveProjectChanged += Project_ActiveProjectChanged;
        Selection.SelectedObjects.ObjectAdded += Selection_ObjectAdded;
    }

    public static void Unsubscribe()
    {
        ProjectObject.ProjectObjectChanged -= ProjectObject_ProjectObjectChanged;
        UIEnvironment.Idle -= Application_Idle;
        Project.ActiveProjectChanged -= Project_ActiveProjectChanged;
        Selection.SelectedObjects.ObjectAdded -= Selection_ObjectAdded;
    }

    /// <summary>
    /// Switching projects turns the feature off, which also unsubscribes and hides the
    /// notification.
    /// </summary>
    private static void Project_ActiveProjectChanged(object sender, EventArgs e)
    {
        Enabled = false;
    }

    private static void Selection_ObjectAdded(object sender, SelectionEventArgs e)
    {
        // Only these three kinds retarget; selecting anything else leaves the robot on the
        // previous target.
        if (e.SelectionObject is RsTarget || e.SelectionObject is RsMoveInstruction || e.SelectionObject is RsJointTarget)
        {
            _currentTarget = e.SelectionObject as ProjectObject;
            _forceUpdate = true;
        }
    }

    private static void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
    {
        ProjectObject projobj = e.ChangedObject;
        bool isgoodchangetype = false;
        // Only lock-flag changes on target-related objects and assignments of robtargets count as
        // movement; other change types are ignored.
        switch (e.ChangeType)
        {
            case ProjectObjectChangeType.LockFlagChanged:
                isgoodchangetype = projobj is RsTarget || projobj is RsRobTarget || projobj is RsWorkObject || projobj is RsToolData || projobj is Mechanism || projobj is RsJointTarget || projobj is ConveyorObject;
                break;
            case ProjectObjectChangeType.Assigned:
                isgoodchangetype = projobj is RsRobTarget;
                break;
        }
        if (isgoodchangetype && !_movedObjects.Contains(projobj))
        {
            _movedObjects.Add(projobj);
        }
        // A removed target is dropped so idle ticks stop trying to jump to it.
        if (projobj == _currentTarget && e.ChangeType == ProjectObjectChangeType.Remove)
        {
            _currentTarget = null;
        }
    }

    /// <summary>
    /// This is an async void event handler, so every exception is caught here and logged once
    /// rather than escaping.
    /// </summary>
    private static async void Application_Idle(object sender, EventArgs e)
    {
        if ((Project.ActiveProject == null) || (_currentTarget == null))
        {
            return;
        }
        // Skips the work on idle ticks when nothing relevant changed and no update is forced.
        if ((_movedObjects.Count == 0) && !_forceUpdate)
        {
            return;
        }
        // A target left over from another project is discarded.
        if (_currentTarget.ContainingProject != Project.ActiveProject)
        {
            _currentTarget = null;
            return;
        }
        if (Simulator.State == SimulationState.Running || Simulator.State == SimulationState.RunningRapid)
        {
            return;
        }
        if (_jumpToBlocked)
        {
            return;
        }

        try
        {
            // If the handler still fires after the feature was turned off, it detaches itself.
            if (!ViewRobotAtTarget.Enabled)
            {
                ViewRobotAtTarget.Unsubscribe();
                return;
            }
            await Update();
        }
        catch (Exception ex)
        {
            ApplicationLogger.LogExceptionOnce(ex, false);
        }
    }

    internal static async Task Update()
    {
        if (_currentTarget == null)
        {
            return;
        }
        // Grab all desired things that we'll need from station
        RsTarget target = _currentTarget as RsTarget;
        RsJointTarget jointtarget = _currentTarget as RsJointTarget;
        // The task is the target's parent; for a joint target the task stays null.
        RsTask task = target?.Parent as RsTask;
        RsToolData tool = task?.ActiveTool;

        if (target != null)
        {
            // Uses the first instruction that references the robtarget. With none, it returns
            // before _forceUpdate is cleared, so later idle ticks try again.
            RsInstruction movetotarget = ((RsDataDeclaration)target.RobTarget).GetReferencingInstructions().ToList().FirstOrDefault();
            if (movetotarget == null)
            {
                return;
            }
            var move = movetotarget as RsMoveInstruction;
            var toolName = move?.GetToolArgument()?.Value;
            var tools = task?.FindDataDeclarationsByType(typeof(RsToolData));
            if (tools != null && toolName != null)
            {
                // First needs a tool declaration with that exact name; without one it throws, and
                // the idle handler logs the exception.
                var newTool = tools.ToList().First(item => item.Name == toolName) as RsToolData;
                tool = newTool;
            }
        }
        if (_currentTarget is RsMoveInstruction)
        {
            RsMoveInstruction moveinstruction = _currentTarget as RsMoveInstruction;
            // The instruction must sit in a procedure whose parent is a task.
            if (moveinstruction.Parent?.Parent == null)
            {
                return;
            }
            task = moveinstruction.Parent.Parent as RsTask;
            RsInstructionArgument wobjarg = moveinstruction.GetWObjArgument();
            RsInstructionArgument jointposarg = moveinstruction.GetToJointPosArgument();
            RsInstructionArgument toolarg = moveinstruction.GetToolArgument();
            RsInstructionArgument posarg = moveinstruction.GetToPointArgument();
            RsDataDeclaration dataDeclaration;
            var modulename = (moveinstruction.Parent as RsPathProcedure).ModuleName;
            if (posarg != null)
            {
                // A missing, disabled or empty work object argument falls back to "wobj0".
                string wobjvalue = wobjarg == null || !wobjarg.Enabled || string.IsNullOrEmpty(wobjarg.Value) ? "wobj0" : wobjarg.Value;
                RsWorkObject wobj = task.FindDataDeclarationFromModuleScope(wobjvalue, modulename) as RsWorkObject;
                RsRobTarget robtarget = task.FindDataDeclarationFromModuleScope(posarg.Value, modulename) as RsRobTarget;
                if (wobj != null && robtarget != null)
                {
                    // The first target matching the work object and robtarget pair is used.
                    RsTarget[] targets = task.FindTargets(wobj, robtarget);
                    if (targets.Length > 0)
                    {
                        target = targets[0];
                        // With no tool argument, "tool0" is looked up in module scope.
                        dataDeclaration = task.FindDataDeclarationFromModuleScope(toolarg != null ? toolarg.Value : "tool0", modulename);
                        if (dataDeclaration != null)
                        {
                            tool = dataDeclaration as RsToolData;
                        }
                    }
                }
            }
            else if (jointposarg != null)
            {
                dataDeclaration = task.FindDataDeclarationFromModuleScope(jointposarg.Value, modulename);
                if(dataDeclaration != null)
                {
                    jointtarget = dataDeclaration as RsJointTarget;
                }
            }
        }
        // Shared state is snapshotted and reset before awaiting, so changes that arrive during the
        // jump land in the new set and trigger the next tick.
        bool forceupdate = _forceUpdate;
        _jumpToBlocked = true;
        _forceUpdate = false;
        HashSet<ProjectObject> moved = _movedObjects;
        _movedObjects = new HashSet<ProjectObject>();
        // The undo step is named after the command button's caption with '&' accelerator markers
        // removed, e.g. "&View" becomes "View".
        Project.UndoContext.BeginUndoStep(((CommandBarControl)CommandBarButton.FromID("ViewRobotAtTarget")).Caption.Replace("&", string.Empty));
        try
        {
            var targetName = string.Empty;
            // A joint target takes precedence over a cartesian target. A false result from
            // JumpToAsync means it could not be reached, so the name is kept for the log.
            if (jointtarget != null)
            {
                if (!await jointtarget.JumpToAsync(true))
                {
                    targetName = jointtarget.Name;
                }
            }
            else if (target != null && tool != null && task.Mechanism != null )
            {
                // Jumps only if forced, or if the target, its robtarget, work object, tool or
                // mechanism was changed; e.g. a lock-flag change on the tool data qualifies.
                if (forceupdate
                    || moved.Contains(target)
                    || moved.Contains(target.RobTarget)
                    || moved.Contains(target.WorkObject)
                    || moved.Contains(tool)
                    || moved.Contains(task.Mechanism))
                {
                    var foundTool = false;
                    // 1. check if a TCP change is active
                    if (Station.ActiveStation.IOSignals.Where(sig => sig.Name.StartsWith("zTCP_")).ToList().Count > 0)
                    {
                        var allTCPs =
                            Station.ActiveStation.IOSignals.Where(sig => sig.Name.StartsWith("zTCP_")).ToList();
                        foreach (var tcp in allTCPs)
                        {
                            // 2. if so, look for correct tooldata <TCP_xxx
                            if (tcp.Value.ToString() == "1")
                            {
                                var tcpName = tcp.Name;
                                // "zTCP_gun2" splits into two parts, so the tool ending in "gun2"
                                // is chosen. "zTCP_a_b" splits into three and breaks out, falling
                                // back to the instruction's tool.
                                var tcpValues = tcpName.Split('_');
                                if (tcpValues.Length != 2)
                                {
                                    break;
                                }
                                var tools = task.FindDataDeclarationsByType(typeof(RsToolData)).ToList();
                                if (!tools.Exists(item => item.Name.EndsWith(tcpValues[1])))
                                {
                                    break;
                                }
                                var newtool = tools.First(item => item.Name.EndsWith(tcpValues[1])) as RsToolData;

                                // 3. jump to it and notify user that target was selected not moved to
                                foundTool = true;
                                if (!await target.JumpToAsync(newtool, true))
                                {
                                    targetName = target.Name;
                                }
                                // Only the first active signal is considered.
                                break;
                            }
                        }
                        // 4. if there is not TCP change or there is no tool for it, jump to instruction tool
                        if (!foundTool)
                        {
                            if (!await target.JumpToAsync(tool, true))
                            {
                                targetName = target.Name;
                            }
                        }
                    }
                    else
                    {
                        if (!await target.JumpToAsync(tool, true))
                        {
                            targetName = target.Name;
                        }
                    }
                }
            }

            // Any unreachable target is reported once in the output log.
            if (!string.IsNullOrEmpty(targetName))
            {
                Helper.OutputLog(LogMessageSeverity.Information, string.Format(ResManager.GetString("MSG_TARGET_OUT_OF_REACH"), targetName));
            }
        }
        catch (Exception)
        {
            // A failure rolls the undo step back, and the exception is not rethrown.
            Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
        }
        finally
        {
            Project.UndoContext.EndUndoStep();
            // Clearing the block in finally lets the next idle tick update even after an error.
            _jumpToBlocked = false;
        }
    }
}
