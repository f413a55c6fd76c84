/*
 * Wraps one move instruction of a robot program so that its argument values, which are only names,
 * can be turned into the station objects they refer to. Every lookup walks from the instruction to
 * its parent path procedure and on to that procedure's parent task, then searches the task's data
 * declarations within the procedure's module scope. The constructors use these lookups to pick one
 * target, and the rotation methods then turn that target. The remaining members find speed, zone,
 * tool and work-object arguments by data type, carry argument values across a template change, set
 * module names and sync flags, and build new targets and circular moves. Most lookups turn errors
 * into null, empty or false results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System.Globalization;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using RobotStudio.API.Internal;
namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    /// <summary>
    /// An instance keeps the instruction in two places: it passes it to the base class, which the
    /// MoveInstruction property reads back, and it stores it in m_inst, which most lookups use
    /// directly.
    /// </summary>
    public class ArcMoveInstruction : ArcProjectObject
    {
        /// <summary>
        /// The target picked at construction. Flip180 and the two rotate methods act on it, so they
        /// need it to be non-null.
        /// </summary>
        private ArcTarget m_target;
        /// <summary>
        /// Set only by the three-argument constructor. Instances from the one-argument constructor,
        /// including those from GetPreviousInstruction, return null from Path.
        /// </summary>
        private ArcPath m_path;
        private RsMoveInstruction m_inst;
        // Default all error free
        private ErrorCodes m_errorCode = ErrorCodes.MSG_VALID;

        /// <summary>
        /// Picks the target in this order. If the to-point argument counts as a point (HasToPoint),
        /// only ToPoint is tried, and m_target stays null when it doesn't resolve. Otherwise
        /// CirPoint is tried first, then ToJointTarget.
        /// </summary>
        public ArcMoveInstruction(RsMoveInstruction rmi, MoveInstructionType type, ArcPath path)
            : base(rmi)
        {
            Type = type;
            m_inst = rmi;
            m_path = path;

            // HasToPoint is false when the instruction has no parent, has no to-point argument, or
            // has a value containing "(". In each of those cases the circle point and joint target
            // are tried instead.
            if (HasToPoint)
            {
                if (ToPoint != null)
                {
                    m_target = new ArcTarget(ToPoint);
                }
            }
            else
            {
                if (CirPoint != null)
                {
                    m_target = new ArcTarget(CirPoint);
                }
                else
                {
                    if (ToJointTarget != null)
                        m_target = new ArcTarget(ToJointTarget);
                }
            }
        }

        /// <summary>
        /// The instruction type is always Move and no path is stored. Because HasToPoint and
        /// ToPoint are tested together, a to-point that is declared but can't be resolved still
        /// falls through to CirPoint and then ToJointTarget. The three-argument constructor doesn't
        /// do this.
        /// </summary>
        public ArcMoveInstruction(RsMoveInstruction rmi) : base(rmi)
        {
            Type = MoveInstructionType.Move;
            m_inst = rmi;
            if (HasToPoint && ToPoint != null)
            {
                m_target = new ArcTarget(ToPoint);
            }
            else
            {
                if (CirPoint != null)
                {
                    m_target = new ArcTarget(CirPoint);
                }
                else
                {
                    if (ToJointTarget != null)
                        m_target = new ArcTarget(ToJointTarget);
                }
            }
        }
        public MoveInstructionType Type { get; set; }
        public ArcTarget TargetObject { get { return m_target; } }
        /// <summary>
        /// The `as` cast gives null when the base object is not a move instruction. ID, Name and
        /// several other members then throw.
        /// </summary>
        public RsMoveInstruction MoveInstruction { get { return ProjectObject as RsMoveInstruction; } }
        public override string ID
        {
            get { return MoveInstruction.UniqueId; }
        }
        public ArcPath Path
        {
            get { return m_path; }
        }

        /// <summary>
        /// Puts the ID argument in front of the display name only when that argument exists, is
        /// enabled and is non-empty. For example, ID value "7" and display name "MoveL_1" give
        /// "(7)_MoveL_1". A disabled or empty ID argument gives "MoveL_1" alone.
        /// </summary>
        public override string Name
        {
            get
            {
                string idArgString = string.Empty;
                RsInstructionArgument idArg = MoveInstruction.InstructionArguments["ID"];
                if (idArg != null && idArg.Enabled && idArg.Value.Length > 0)
                {
                    idArgString = "(" + idArg.Value + ")_";
                }
                return idArgString + MoveInstruction.DisplayName;
            }
        }
        // Custom properties
        public override ErrorCodes ErrorCode
        {
            get { return m_errorCode; }
            set { m_errorCode = value; }
        }


        /// <summary>
        /// Reads the motion type from the task's instruction description for this instruction's
        /// name. If no description is found, it returns the enum's default value.
        /// </summary>
        public DRAVEVIO.Robotics.RobotStudio.Stations.MotionType MotionType
        {
            get
            {
                // The null test is on the direct parent only. A parent with no task above it, or a
                // grandparent that is not an RsTask, fails at the cast on the next line instead.
                if (MoveInstruction.Parent == null)
                {
                    throw new ArgumentNullException("This move instruction's parent can't be null.");
                }
                // The description is cast to RsMoveInstructionDescription, so a description of
                // another kind throws InvalidCastException.
                RsMoveInstructionDescription desc = (RsMoveInstructionDescription)((RsTask)m_inst.Parent.Parent).InstructionDescriptions[m_inst.Name];
                if (desc != null)
                {
                    return desc.MotionType;
                }
                return default(DRAVEVIO.Robotics.RobotStudio.Stations.MotionType);
            }
        }

        /// <summary>
        /// Resolves the circle-point argument as a robtarget named in the procedure's module scope,
        /// then returns the first station target that uses it. It returns null when the instruction
        /// has no parent or grandparent, has no such argument, finds no declaration, or finds no
        /// target.
        /// </summary>
        public RsTarget CirPoint
        {
            get
            {
                try
                {
                    // Both levels are checked because the task is the grandparent of the
                    // instruction, with the path procedure in between.
                    if (m_inst.Parent == null || m_inst.Parent.Parent == null)
                        return null;

                    RsTask task = (RsTask)m_inst.Parent.Parent;
                    RsInstructionArgument opt = m_inst.GetCirPointArgument();
                    if (opt != null)
                    {
                        RsDataDeclaration decl = task.FindDataDeclarationFromModuleScope(opt.Value, (m_inst.Parent as RsPathProcedure).ModuleName);
                        if (decl == null)
                        {
                            return null;
                        }

                        // Several station targets may share one robtarget. Only the first one in
                        // the returned array is used.
                        RsTarget[] targs = task.FindTargetsByRobTarget(decl as RsRobTarget);
                        if (targs != null && targs.Length > 0)
                        {
                            return targs[0];
                        }
                        else
                        {
                            return null;
                        }
                    }
                    return null;
                }
                catch (InvalidOperationException)
                {
                    // Only InvalidOperationException is caught here. Other exceptions reach the
                    // caller, such as the NullReferenceException raised when the parent is not a
                    // path procedure.
                    return null;
                }
            }
        }

        /// <summary>
        /// Follows the same steps as CirPoint, but for the to-point argument. Reading this property
        /// also writes the procedure's module name into the found declaration's ModuleName, so a
        /// getter call changes station data.
        /// </summary>
        public RsTarget ToPoint
        {
            get
            {
                try
                {
                    if (m_inst.Parent == null || m_inst.Parent.Parent == null)
                        return null;

                    RsTask task = (RsTask)m_inst.Parent.Parent;
                    RsInstructionArgument opt = m_inst.GetToPointArgument();
                    if (opt != null)
                    {
                        RsTarget[] targs = null;
                        RsDataDeclaration decl = task.FindDataDeclarationFromModuleScope(opt.Value, (m_inst.Parent as RsPathProcedure).ModuleName);
                        //assigning the task related modulescope to that targetGroup.
                        if (decl != null)
                        {
                            // This assignment happens before the target search, so
                            // FindTargetsByRobTarget sees the declaration with its module name
                            // already set to the procedure's module.
                            decl.ModuleName = (m_inst.Parent as RsPathProcedure).ModuleName;
                            targs = task.FindTargetsByRobTarget(decl as RsRobTarget);
                        }

                        if (targs != null && targs.Length > 0)
                        {
                            return targs[0];
                        }
                        else
                        {
                            return null;
                        }
                    }
                    return null;
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Looks up the via-point argument the same way as CirPoint. Here the declaration found by
        /// name is cast to RsRobTarget and passed on even when the cast gives null.
        /// </summary>
        public RsTarget ViaPoint
        {
            get
            {
                try
                {
                    if (m_inst.Parent == null || m_inst.Parent.Parent == null)
                        return null;

                    RsTask task = (RsTask)m_inst.Parent.Parent;
                    RsInstructionArgument opt = m_inst.GetViaPointArgument();
                    if (opt != null)
                    {
                        RsRobTarget rob = task.FindDataDeclarationFromModuleScope(opt.Value, (m_inst.Parent as RsPathProcedure).ModuleName) as RsRobTarget;
                        RsTarget[] targs = task.FindTargetsByRobTarget(rob);
                        if (targs != null && targs.Length > 0)
                        {
                            return targs[0];
                        }
                        else
                        {
                            return null;
                        }
                    }
                    return null;
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the declaration itself rather than a station target, because joint targets are
        /// plain data. If the name resolves to data of another type, the `as` cast gives null.
        /// </summary>
        public RsJointTarget ToJointTarget
        {
            get
            {
                try
                {
                    if (m_inst.Parent == null || m_inst.Parent.Parent == null)
                        return null;
                    RsTask task = (RsTask)m_inst.Parent.Parent;
                    RsInstructionArgument opt = m_inst.GetToJointPosArgument();
                    if (opt != null)
                    {
                        return task.FindDataDeclarationFromModuleScope(opt.Value, (m_inst.Parent as RsPathProcedure).ModuleName) as RsJointTarget;
                    }
                    return null;
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads the same via-point argument as ViaPoint. It returns the declaration only when that
        /// name resolves to a joint target, so a robtarget via point gives null here.
        /// </summary>
        public RsJointTarget ViaJointTarget
        {
            get
            {
                try
                {
                    if (m_inst.Parent == null || m_inst.Parent.Parent == null)
                        return null;
                    RsTask task = (RsTask)m_inst.Parent.Parent;
                    RsInstructionArgument opt = m_inst.GetViaPointArgument();
                    if (opt != null)
                    {
                        return task.FindDataDeclarationFromModuleScope(opt.Value, (m_inst.Parent as RsPathProcedure).ModuleName) as RsJointTarget;
                    }
                    return null;
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Resolves the tool argument to its tooldata declaration in the procedure's module scope.
        /// It returns null when the argument is missing, the name is unknown, or the data is of
        /// another type.
        /// </summary>
        public RsToolData ToolData
        {
            get
            {
                try
                {
                    if (m_inst.Parent == null || m_inst.Parent.Parent == null)
                        return null;

                    RsTask task = (RsTask)m_inst.Parent.Parent;
                    RsInstructionArgument opt = m_inst.GetToolArgument();
                    if (opt != null)
                    {
                        return task.FindDataDeclarationFromModuleScope(opt.Value, (m_inst.Parent as RsPathProcedure).ModuleName) as RsToolData;
                    }
                    return null;
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Resolves the work-object argument in the same way as ToolData and returns null in the
        /// same cases.
        /// </summary>
        public RsWorkObject WorkObject
        {
            get
            {
                try
                {
                    if (m_inst.Parent == null || m_inst.Parent.Parent == null)
                        return null;

                    RsTask task = (RsTask)m_inst.Parent.Parent;
                    RsInstructionArgument opt = m_inst.GetWObjArgument();
                    if (opt != null)
                    {
                        return task.FindDataDeclarationFromModuleScope(opt.Value, (m_inst.Parent as RsPathProcedure).ModuleName) as RsWorkObject;
                    }
                    return null;
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }
        }

        //Determines lowest level of this instruction - the instruction or any of it's targets
        public DRAVEVIO.Robotics.RobotStudio.Stations.ConfigurationStatus TargetsConfigStatus
        {
            get
            {
                // Starts at Error and keeps the lowest status found among the circle, to and via
                // targets, using the enum's underlying order. If none of the three resolves, the
                // result stays Error. Joint targets are not checked.
                DRAVEVIO.Robotics.RobotStudio.Stations.ConfigurationStatus lowestStatus = DRAVEVIO.Robotics.RobotStudio.Stations.ConfigurationStatus.Error;
                RsTarget target = null;
                target = CirPoint;
                if (target != null && lowestStatus > target.RobTarget.ConfigurationStatus)
                {
                    lowestStatus = target.RobTarget.ConfigurationStatus;
                }
                target = ToPoint;
                if (target != null && lowestStatus > target.RobTarget.ConfigurationStatus)
                {
                    lowestStatus = target.RobTarget.ConfigurationStatus;
                }
                target = ViaPoint;
                if (target != null && lowestStatus > target.RobTarget.ConfigurationStatus)
                {
                    lowestStatus = target.RobTarget.ConfigurationStatus;
                }

                return lowestStatus;
            }
        }

        /// <summary>
        /// Returns true only when a via-point argument exists and its value contains no "(". An
        /// empty value counts as a via point. A missing parent, a missing argument or any exception
        /// gives false.
        /// </summary>
        public bool HasViaPoint
        {
            get
            {
                try
                {
                    if (m_inst.Parent == null)
                        return false;

                    RsInstructionArgument opt = m_inst.GetViaPointArgument();
                    if (opt != null)
                    {
                        if (opt.Value.Contains("("))
                        {
                            return false;
                        }
                        else
                            return true;
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Uses the same rule as HasViaPoint, applied to the to-point argument. The constructors
        /// and UpdateSyncReferences rely on it to choose which target to use.
        /// </summary>
        public bool HasToPoint
        {
            get
            {
                try
                {
                    if (m_inst.Parent == null)
                        return false;

                    RsInstructionArgument opt = m_inst.GetToPointArgument();
                    if (opt != null)
                    {
                        if (opt.Value.Contains("("))
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Uses the same "(" rule, applied to the to-joint-position argument. Only the direct
        /// parent is checked, not the task.
        /// </summary>
        public bool HasToJointPos
        {
            get
            {
                try
                {
                    if (m_inst.Parent == null)
                        return false;

                    RsInstructionArgument opt = m_inst.GetToJointPosArgument();
                    if (opt != null)
                    {
                        if (opt.Value.Contains("("))
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the raw argument text without resolving it. It returns an empty string when
        /// there is no parent, no via argument, or an exception occurs.
        /// </summary>
        public string ViaPointName
        {
            get
            {
                try
                {
                    if (m_inst.Parent == null)
                        return string.Empty;

                    RsInstructionArgument opt = m_inst.GetViaPointArgument();
                    if (opt != null)
                    {
                        return opt.Value;
                    }
                    return string.Empty;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Raw to-point argument text. It is empty in the same cases as ViaPointName.
        /// </summary>
        public string ToPointName
        {
            get
            {
                try
                {
                    if (m_inst.Parent == null)
                        return string.Empty;

                    RsInstructionArgument opt = m_inst.GetToPointArgument();
                    if (opt != null)
                    {
                        return opt.Value;
                    }
                    return string.Empty;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Raw to-joint-position argument text, read through MoveInstruction rather than m_inst.
        /// Any exception, including a null MoveInstruction, gives an empty string.
        /// </summary>
        public string ToJointPosName
        {
            get
            {
                try
                {
                    if (MoveInstruction.Parent == null)
                        return string.Empty;

                    RsInstructionArgument opt = MoveInstruction.GetToJointPosArgument();
                    if (opt != null)
                    {
                        return opt.Value;
                    }
                    return string.Empty;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Unlike the other name properties, this one does not check for a parent first. Any
        /// exception still gives an empty string.
        /// </summary>
        public string ToolName
        {
            get
            {
                try
                {
                    RsInstructionArgument opt = m_inst.GetToolArgument();
                    if (opt != null)
                    {
                        return opt.Value;
                    }
                    return string.Empty;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// Finds the tool argument through the task's instruction description, by parameter data
        /// type, rather than through GetToolArgument. It returns true only for a non-empty value. A
        /// missing parent or grandparent throws inside the try block and gives false.
        /// </summary>
        public bool HasToolData()
        {
            try
            {
                RsTask Task = (RsTask)m_inst.Parent.Parent;
                RsInstructionArgument hasToolData = GetToolDataInstArg(Task, MoveInstruction);
                if (hasToolData == null)
                    return false;
                if (hasToolData.Value.Length > 0)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Nothing is caught here, so exceptions from GetWObjArgument reach the caller. A missing
        /// argument gives an empty string.
        /// </summary>
        public string WObjName
        {
            get
            {
                RsInstructionArgument opt = m_inst.GetWObjArgument();
                if (opt != null)
                {
                    return opt.Value;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Finds the argument whose parameter type is "wobjdata" and reports whether it has a
        /// value. There is no try block, so an instruction without a parent or grandparent throws
        /// here, whereas HasToolData returns false in that case.
        /// </summary>
        public bool HasWobjData()
        {
            RsTask Task = (RsTask)m_inst.Parent.Parent;
            RsInstructionArgument hasWobjData = GetWobjDataInstArg(Task, m_inst);
            if (hasWobjData == null)
                return false;
            if (hasWobjData.Value.Length > 0)
                return true;
            else
                return false;
        }

        public string SpeedName
        {
            // The getter finds the speed argument by its data type. The setter writes to argument
            // position 2 directly.
            get { return GetSpeedArgumentValue(); }
            set
            {
                // The setter depends on the speed argument being the third entry in the argument
                // list. It writes nothing when MoveInstruction is null.
                if (MoveInstruction != null)
                {
                    MoveInstruction.InstructionArguments[2].Value = value;
                }
            }
        }

        public string ZoneName
        {
            // The getter finds the zone argument by its data type. The setter picks the position
            // from the argument count.
            get { return GetZoneArgumentValue(); }
            set
            {
                // For example, an instruction with 7 arguments gets its zone written at position
                // 4, while one with 6 or fewer gets it at position 3.
                if (MoveInstruction.InstructionArguments.Count > 6)
                {
                    MoveInstruction.InstructionArguments[4].Value = value;//For programs which have Corner option for the zone
                }
                else
                {
                    MoveInstruction.InstructionArguments[3].Value = value;//For programs which have Std option for the zone
                }
            }
        }

        /// <summary>
        /// Removes leading characters one at a time until the rest parses as an int or nothing is
        /// left. For example, "z10" fails, then "10" gives 10. "fine" goes through "ine", "ne" and
        /// "e" to "", which returns the 0 that TryParse left in num. "z-5" gives -5. A null name
        /// throws. Recursion depth grows with the length of the name.
        /// </summary>
        public int GetNumericzoneValue(string zoneName)
        {
            int num;
            if (int.TryParse(zoneName, out num) || zoneName.Length == 0)
            {
                return num;
            }
            else
            {
                return GetNumericzoneValue(zoneName.Substring(1));
            }
        }

        /// <summary>
        /// Returns true only when the speed argument exists and has a non-empty value. A failed
        /// lookup gives null and so false.
        /// </summary>
        public bool HasSpeedData()
        {
            RsInstructionArgument opt = GetSpeedDataInstArg();
            if (opt == null)
                return false;
            if (opt.Value.Length > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Same test as HasSpeedData, applied to the zone argument.
        /// </summary>
        public bool HasZoneData()
        {
            RsInstructionArgument opt = GetZoneDataInstArg();
            if (opt == null)
                return false;
            if (opt.Value.Length > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns an empty string both when the speed argument is missing and when its value is
        /// empty, so callers can't tell these cases apart.
        /// </summary>
        public string GetSpeedArgumentValue()
        {
            RsInstructionArgument opt = GetSpeedDataInstArg();
            if ((opt != null) && (opt.Value.Length > 0))
            {
                return opt.Value.ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns an empty string both when the zone argument is missing and when its value is
        /// empty.
        /// </summary>
        public string GetZoneArgumentValue()
        {
            RsInstructionArgument opt = GetZoneDataInstArg();
            if ((opt != null) && (opt.Value.Length > 0))
            {
                return opt.Value.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Saves the to-point, joint-position, circle, via, tool and work-object values, applies
        /// the new template, then writes each saved non-empty value into the matching argument of
        /// the new template. Speed and zone are not saved here. Nothing happens when the
        /// instruction or the template is null.
        /// </summary>
        public void OverrideWithNewInstTemplate(DRAVEVIO.Robotics.RobotStudio.Stations.RsInstructionTemplate newTemplate)
        {
            RsMoveInstruction rsMoveInstruction = m_inst;
            if ((rsMoveInstruction != null) && (newTemplate != null))
            {
                string toPoint = string.Empty;
                RsInstructionArgument toPointArg = rsMoveInstruction.GetToPointArgument();
                if (toPointArg != null)
                {
                    toPoint = toPointArg.Value;
                }
                string toJointPos = string.Empty;
                RsInstructionArgument toJointPosArg = rsMoveInstruction.GetToJointPosArgument();
                if (toJointPosArg != null)
                {
                    toJointPos = toJointPosArg.Value;
                }
                string cirPoint = string.Empty;
                RsInstructionArgument cirPointArg = rsMoveInstruction.GetCirPointArgument();
                if (cirPointArg != null)
                {
                    cirPoint = cirPointArg.Value;
                }
                string viaPoint = string.Empty;
                RsInstructionArgument viaPointArg = rsMoveInstruction.GetViaPointArgument();
                if (viaPointArg != null)
                {
                    viaPoint = viaPointArg.Value;
                }

                string toolData = string.Empty;
                RsInstructionArgument toolDataArg = rsMoveInstruction.GetToolArgument();
                if (toolDataArg != null)
                {
                    toolData = toolDataArg.Value;
                }

                string wObj = string.Empty;
                RsInstructionArgument wObjArg = rsMoveInstruction.GetWObjArgument();
                if (wObjArg != null)
                {
                    wObj = wObjArg.Value;
                }

                // The values must be saved before this call, because the argument getters
                // afterwards return the arguments of the new template.
                rsMoveInstruction.SetInstructionTemplate(newTemplate);

                RsInstructionArgument newToPointArg = rsMoveInstruction.GetToPointArgument();
                RsInstructionArgument newToJointPosArg = rsMoveInstruction.GetToJointPosArgument();
                RsInstructionArgument newcirPointArg = rsMoveInstruction.GetCirPointArgument();
                RsInstructionArgument newViaPointArg = rsMoveInstruction.GetViaPointArgument();
                RsInstructionArgument newToolDataArg = rsMoveInstruction.GetToolArgument();
                RsInstructionArgument newWobjArg = rsMoveInstruction.GetWObjArgument();

                // The to-point, tool and work-object values are written without a null check. The
                // new template must therefore provide those arguments whenever the old values were
                // non-empty. Joint, circle and via values are skipped when the template lacks
                // them.
                if (toPoint != string.Empty)
                {
                    newToPointArg.Value = toPoint;
                }
                if (toJointPos != string.Empty && newToJointPosArg != null)
                {
                    newToJointPosArg.Value = toJointPos;
                }
                if (cirPoint != string.Empty && newcirPointArg != null)
                {
                    newcirPointArg.Value = cirPoint;
                }
                if (viaPoint != string.Empty && newViaPointArg != null)
                {
                    newViaPointArg.Value = viaPoint;
                }
                if (toolData != string.Empty)
                {
                    newToolDataArg.Value = toolData;
                }
                if (wObj != string.Empty)
                {
                    newWobjArg.Value = wObj;
                }
            }
        }
        /// <summary>
        /// Scans the parameter groups, and the parameters within each group, in order. It returns
        /// the argument named by the first parameter whose data type is "tooldata", ignoring case.
        /// Any exception, and finding no match, give null.
        /// </summary>
        private RsInstructionArgument GetToolDataInstArg(RsTask Task, RsMoveInstruction Instruction)
        {
            try
            {
                RsInstructionDescription teachInstDesc = Task.InstructionDescriptions[Instruction.Name];

                if (teachInstDesc == null)
                    return null;

                foreach (RsInstructionParameterGroup group in teachInstDesc.InstructionParameterGroups)
                {
                    foreach (RsInstructionParameter param in group.InstructionParameters)
                    {
                        if (param.DataType.ToLower(CultureInfo.InvariantCulture) == "tooldata")
                        {
                            return Instruction.InstructionArguments[param.Name];
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Same scan as GetToolDataInstArg, matching the data type "wobjdata" instead.
        /// </summary>
        private RsInstructionArgument GetWobjDataInstArg(RsTask Task, RsMoveInstruction Instruction)
        {
            try
            {
                RsInstructionDescription teachInstDesc = Task.InstructionDescriptions[Instruction.Name];

                if (teachInstDesc == null)
                    return null;

                foreach (RsInstructionParameterGroup group in teachInstDesc.InstructionParameterGroups)
                {
                    foreach (RsInstructionParameter param in group.InstructionParameters)
                    {
                        if (param.DataType.ToLower(CultureInfo.InvariantCulture) == "wobjdata")
                        {
                            return Instruction.InstructionArguments[param.Name];
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Same scan, matching "speeddata". This method finds the task itself from the
        /// instruction's grandparent, so a missing parent is swallowed and gives null.
        /// </summary>
        public RsInstructionArgument GetSpeedDataInstArg()
        {
            try
            {
                var Task = (RsTask)m_inst.Parent.Parent;
                RsInstructionDescription teachInstDesc = Task.InstructionDescriptions[m_inst.Name];
                if (teachInstDesc == null)
                    return null;

                foreach (RsInstructionParameterGroup group in teachInstDesc.InstructionParameterGroups)
                {
                    foreach (RsInstructionParameter param in group.InstructionParameters)
                    {
                        if (param.DataType.ToLower(CultureInfo.InvariantCulture) == "speeddata")
                        {
                            return m_inst.InstructionArguments[param.Name];
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Same scan as GetSpeedDataInstArg, matching "zonedata". The ZoneName getter,
        /// GetZoneArgumentValue and HasZoneData all rely on it.
        /// </summary>
        public RsInstructionArgument GetZoneDataInstArg()
        {
            try
            {
                var Task = (RsTask)m_inst.Parent.Parent;
                RsInstructionDescription teachInstDesc = Task.InstructionDescriptions[m_inst.Name];

                if (teachInstDesc == null)
                    return null;

                foreach (RsInstructionParameterGroup group in teachInstDesc.InstructionParameterGroups)
                {
                    foreach (RsInstructionParameter param in group.InstructionParameters)
                    {
                        if (param.DataType.ToLower(CultureInfo.InvariantCulture) == "zonedata")
                        {
                            return m_inst.InstructionArguments[param.Name];
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Matches the first parameter whose point type is Via instead of matching by data type.
        /// Any exception gives null.
        /// </summary>
        private RsInstructionArgument GetViaPointInstArg(RsTask Task, RsMoveInstruction Instruction)
        {
            try
            {
                RsInstructionDescription teachInstDesc = Task.InstructionDescriptions[Instruction.Name];

                if (teachInstDesc == null)
                    return null;

                foreach (RsInstructionParameterGroup group in teachInstDesc.InstructionParameterGroups)
                {
                    foreach (RsInstructionParameter param in group.InstructionParameters)
                    {
                        if (param.PointType == RsPointType.Via)
                        {
                            return Instruction.InstructionArguments[param.Name];
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }


        /// <summary>
        /// Method that returns the set brush instructions placed before the move instruction
        /// </summary>
        /// <returns></returns>
        public List<RsInstruction> GetAllAssociatedSetBrushInstructions()
        {
            // The list is never null. It is empty when there is no parent or no match, and
            // exceptions are logged rather than thrown.
            List<RsInstruction> associatedSetbrush = new List<RsInstruction>();

            try
            {
                if (MoveInstruction != null)
                {
                    List<RsInstruction> prevSetInstruction = GetPrevSetBrushInstruction(MoveInstruction);
                    if (prevSetInstruction != null)
                    {
                        associatedSetbrush.AddRange(prevSetInstruction);
                    }
                }
            }
            catch (Exception e)
            {
                Helper.ErrorLog(e);
            }

            return associatedSetbrush;
        }

        /// <summary>
        /// Takes the instructions that come before this one, also stopping at any null entry, and
        /// returns the last of them. For example, [A, B, this, C] gives B, and [A, null, B, this]
        /// gives A. If the instruction is not in the list, the last instruction before the first
        /// null (or the last of all) is returned.
        /// </summary>
        private RsInstruction GetPrevRsInstruction(RsInstruction instruction)
        {
            if (instruction == null || instruction.Parent == null)
                return null;
            return ((RsPathProcedure)(instruction.Parent))
                .Instructions.TakeWhile(inst => inst != null && inst != instruction)
                .Reverse().Where(inst => inst != null).FirstOrDefault();
        }


        /// <summary>
        /// Walks backwards from the instruction, stops at the first name starting with "arcl", and
        /// keeps the names starting with "setbrush". Names are lowercased using the current
        /// culture. For example, [ArcL p1, SetBrush a, X, SetBrush b, this] gives [SetBrush b,
        /// SetBrush a], with the nearest one first.
        /// </summary>
        private List<RsInstruction> GetPrevSetBrushInstruction(RsInstruction instruction)
        {
            if (instruction == null || instruction.Parent == null)
                return null;
            return ((RsPathProcedure)(instruction.Parent))
                .Instructions.TakeWhile(inst => inst != null && inst != instruction)
                .Reverse().TakeWhile(inst => !inst.Name.ToLower().StartsWith("arcl"))
                .Where(inst => inst.Name.ToLower().StartsWith("setbrush"))
                .ToList();
        }

        /// <summary>
        /// Assigns module names and sets each datum's Synchronize flag from the task's decision.
        /// The tool goes to "GRIPPER", the work object to the calibration module, and the to point
        /// and via point to programModuleName. Every exception is swallowed, so the steps completed
        /// before a failure stay applied.
        /// </summary>
        public void UpdateSyncReferences(string programModuleName, bool realControllerMode, Hashtable updatedData)
        {
            try
            {
                var currentTask = new ArcTask((RsTask)MoveInstruction.Parent.Parent);
                var procDataModuleName = "ProcessData";
                var calibDataModuleName = "CalibData";
                var toolDataModuleName = string.Empty;

                var toolData = ToolData;
                if (toolData != null)
                {
                    toolData.ModuleName = "GRIPPER";
                    toolData.Synchronize = currentTask.NeedToSynchronizeData(toolData.TypeDisplayName, toolData.Name, realControllerMode, updatedData);
                }

                var workObject = WorkObject;
                if (workObject != null)
                {
                    // toolDataModuleName is set to an empty string above, so the work object gets
                    // "CalibData" here.
                    if (!string.IsNullOrEmpty(toolDataModuleName))
                    {
                        workObject.ModuleName = toolDataModuleName;
                    }
                    else
                    {
                        workObject.ModuleName = calibDataModuleName;
                    }
                    workObject.Synchronize = currentTask.NeedToSynchronizeData(workObject.TypeDisplayName, workObject.Name, realControllerMode, updatedData);
                }

                if (HasToPoint)
                {
                    var toPoint = new ArcTarget(ToPoint);
                    pvUpdateModuleName(toPoint, programModuleName, procDataModuleName, calibDataModuleName);
                    // Each read of ToPoint repeats the full lookup, including the module-name
                    // write inside its getter. The target changed on the line above is therefore
                    // fetched again rather than reused.
                    ToPoint.RobTarget.Synchronize = currentTask.NeedToSynchronizeData(ToPoint.RobTarget.TypeDisplayName, ToPoint.Name, realControllerMode, updatedData);

                    // The via point is handled only when a to point is present. An instruction
                    // with a via point but no usable to point gets no via-point update.
                    if (HasViaPoint)
                    {
                        var viaPoint = new ArcTarget(ViaPoint);
                        pvUpdateModuleName(viaPoint, programModuleName, procDataModuleName, calibDataModuleName);
                        ViaPoint.RobTarget.Synchronize = currentTask.NeedToSynchronizeData(ViaPoint.RobTarget.TypeDisplayName, ViaPoint.Name, realControllerMode, updatedData);
                    }
                }
            }
            catch (Exception)
            {
                //nothing todo here
            }
        }

        /// <summary>
        /// Moves the target's robtarget into the program module, whatever data and calibration
        /// module names are passed in.
        /// </summary>
        private void pvUpdateModuleName(ArcTarget lgTarget, string programModuleName, string procDataModuleName, string calibDataModuleName)
        {
            lgTarget.Target.RobTarget.ModuleName = programModuleName; // it will always go to Program Module
        }

        public void Flip180()
        {
            // The enum value is converted to an int and passed as the rotation. All three rotation
            // methods need m_target to have been set by the constructor.
            int rotation = System.Convert.ToInt32(Rotate.FLIP180);
            m_target.RotateTargetAroundZ(rotation);
        }

        public void RotateClockwise()
        {
            int rotation = System.Convert.ToInt32(Rotate.CLOCKWISE);
            m_target.RotateTargetAroundZ(rotation);
        }

        public void RotateCounterClockwise()
        {
            int rotation = System.Convert.ToInt32(Rotate.COUNTERCLOCKWISE);
            m_target.RotateTargetAroundZ(rotation);
        }

        public void DeleteTarget()
        {
        }

        public ArcMoveInstruction GetPreviousInstruction()
        {
            // Builds a new wrapper on each call with the one-argument constructor. It is typed
            // Move, has a null Path, and its ErrorCode starts at MSG_VALID again.
            return new ArcMoveInstruction(Helper.GetPrevArcLInstruction(MoveInstruction) as RsMoveInstruction);
        }

        /// <summary>
        /// Creates an instruction in the same task with the original's process definition and
        /// template names. It uses the circular target's work object, the circle and end target
        /// names, and the original tool value. It returns null if any input is null.
        /// </summary>
        public RsMoveInstruction CreateCircularMoveInstruction(RsMoveInstruction moveInst, RsTarget circularTarget, RsTarget newTarget)
        {
            if (moveInst != null && circularTarget != null && newTarget != null)
            {
                return new RsMoveInstruction(moveInst.GetInternalParentOfType<RsTask>(),
                                            moveInst.ProcessDefinitionName,
                                            moveInst.ProcessTemplateName,
                                             circularTarget.WorkObject.Name,
                                             circularTarget.Name,
                                             newTarget.Name,
                                             moveInst.GetToolArgument().Value);
            }
            return null;
        }

        public RsMoveInstruction CreateMoveInstruction(RsMoveInstruction moveInst, RsTarget newTarget)
        {
            return null;
        }

        public RsTarget CreateRsTarget(RsPathProcedure proc, RsTarget currentTarget, RsWorkObject workObject)
        {
            // Builds a copy of currentTarget's robtarget in proc's module. It returns null if any
            // input is null.
            if (proc != null && currentTarget != null && workObject != null)
            {
                var rp = new RsRobTarget();
                rp.ModuleName = proc.ModuleName;
                rp.Local = currentTarget.RobTarget.Local;
                rp.IsInline = currentTarget.RobTarget.IsInline;
                rp.ConfigurationData = currentTarget.RobTarget.ConfigurationData;
                rp.ConfigurationStatus = currentTarget.RobTarget.ConfigurationStatus;
                // The name is based on currentTarget's name and adjusted to be valid and unused in
                // the module scope. The declaration is added to the active task, so proc is
                // expected to belong to that task.
                rp.Name = ArcStation.Instance.ActiveTask.GetValidRapidNameInModuleScope(proc.ModuleName, currentTarget.Name, "_", 1);
                ArcStation.Instance.ActiveTask.Task.DataDeclarations.Add(rp);

                // The nested initializer sets GlobalMatrix on the new target's existing Transform
                // rather than replacing it. This places the copy at the same global pose, with the
                // same visibility, as currentTarget.
                return new RsTarget(workObject, rp)
                {
                    Transform = { GlobalMatrix = currentTarget.Transform.GlobalMatrix },
                    Visible = currentTarget.Visible
                };
            }
            return null;
        }

        /// <summary>
        /// Looks up the instruction's target and work object in the module scope of its procedure.
        /// argName receives the name of the target or joint target argument.
        /// </summary>
        /// <returns>the target's configuration status</returns>
        public DRAVEVIO.Robotics.RobotStudio.Stations.ConfigurationStatus GetConfigurationAndModuleStatus(out bool wrongModule, out string argName, out string wobjNotFound)
        {
            wrongModule = false;
            wobjNotFound = null;
            argName = string.Empty;
            // These two casts run outside the try block. An instruction with no parent, or a
            // parent that is not a path procedure, throws NullReferenceException to the caller.
            var thisProc = this.MoveInstruction.Parent as RsPathProcedure;
            var thisTask = thisProc.Parent as RsTask;
            var configStatus = DRAVEVIO.Robotics.RobotStudio.Stations.ConfigurationStatus.Ok;
            try
            {
                var targetArg = this.MoveInstruction.GetToPointArgument();
                if (targetArg != null)
                {
                    // An unresolved name sets wrongModule. A name that resolves to something other
                    // than a robtarget leaves the status at Ok. With neither a to-point nor a
                    // joint argument, argName stays empty and Ok is returned.
                    argName = targetArg.Value;
                    var arg = thisTask.FindDataDeclarationFromModuleScope(argName, thisProc.ModuleName);
                    if (arg != null)
                    {
                        if (arg is RsRobTarget rob)
                        {
                            configStatus = rob.ConfigurationStatus;
                        }
                    }
                    else
                    {
                        wrongModule = true;
                    }
                }
                else
                {
                    var jointArg = this.MoveInstruction.GetToJointPosArgument();
                    if (jointArg != null)
                    {
                        argName = jointArg.Value;
                        // Joint targets have no arm configuration, so they report NotApplicable
                        // even when the name can't be resolved.
                        configStatus = DRAVEVIO.Robotics.RobotStudio.Stations.ConfigurationStatus.NotApplicable;
                        if (thisTask.FindDataDeclarationFromModuleScope(argName, thisProc.ModuleName) == null)
                        {
                            wrongModule = true;
                        }
                    }
                }

                var wobj = MoveInstruction.GetWObjArgument();
                // Only a non-empty work-object name that can't be resolved is reported through
                // wobjNotFound. Otherwise it stays null.
                if (wobj != null && !string.IsNullOrEmpty(wobj.Value))
                {
                    var wobjData = thisTask.FindDataDeclarationFromModuleScope(wobj.Value, thisProc.ModuleName);
                    if (wobjData == null)
                    {
                        wobjNotFound = wobj.Value;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged, and the status reached so far is returned together with any
                // out values already set.
                Helper.ErrorLog(e);
            }
            return configStatus;
        }
    }
}
