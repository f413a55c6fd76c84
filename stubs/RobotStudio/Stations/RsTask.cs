// Stand-in for the RobotStudio host: a RAPID task of a controller with its paths, data and targets.
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.Math;
using RobotStudio.Services.Rapid;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsTask : ProjectObject
    {
        public RsTask()
        {
            PathProcedures = new ProjectObjectCollection<RsPathProcedure>(this);
            DataDeclarations = new ProjectObjectCollection<RsDataDeclaration>(this);
            Targets = new ProjectObjectCollection<RsTarget>(this);
            InstructionDescriptions = new ProjectObjectCollection<RsInstructionDescription>(this);
            ProcessDefinitions = new RsProcessDefinitionCollection(this);
        }

        public RsTask(string name) : this() { Name = name; }

        public ProjectObjectCollection<RsPathProcedure> PathProcedures { get; }
        public ProjectObjectCollection<RsDataDeclaration> DataDeclarations { get; }
        public ProjectObjectCollection<RsTarget> Targets { get; }
        public ProjectObjectCollection<RsInstructionDescription> InstructionDescriptions { get; }
        public RsProcessDefinitionCollection ProcessDefinitions { get; }

        /// <summary>Whether the task's paths and targets are shown in the 3D view.</summary>
        public bool Visible { get; set; } = true;

        /// <summary>A RAPID name: a letter, then letters, digits or underscores, 32 characters at most.</summary>
        public static bool IsValidRapidName(string name) => name != null && System.Text.RegularExpressions.Regex.IsMatch(name, @"^[A-Za-z][A-Za-z0-9_]{0,31}\z");

        public RsPathProcedure ActivePathProcedure
        {
            get => _activePathProcedure;
            set
            {
                if (_activePathProcedure == value) return;
                RsPathProcedure old = _activePathProcedure;
                _activePathProcedure = value;
                ActivePathProcedureChanged?.Invoke(this, new ProjectObjectPropertyChangedEventArgs("ActivePathProcedure", old, value));
            }
        }
        private RsPathProcedure _activePathProcedure;
        public event ProjectObjectPropertyChangedEventHandler ActivePathProcedureChanged;
        /// <summary>The process definition new move instructions use: the task's first until another is set.</summary>
        public RsProcessDefinition ActiveProcessDefinition { get => _activeProcessDefinition ?? ProcessDefinitions.FirstOrDefault(); set => _activeProcessDefinition = value; }
        private RsProcessDefinition _activeProcessDefinition;

        /// <summary>The targets that use the robtarget.</summary>
        public RsTarget[] FindTargetsByRobTarget(RsRobTarget robTarget) => Targets.Where(t => t.RobTarget == robTarget).ToArray();
        public RsToolData ActiveTool { get; set; }
        public RsWorkObject ActiveWorkObject { get; set; }
        public bool IsMotionTask { get; set; } = true;

        /// <summary>The task's robot (or other mechanism).</summary>
        public Mechanism Mechanism { get; set; }

        /// <summary>The task frame (global): the base of the task's mechanism, else the station origin.</summary>
        public Matrix4 Frame => Mechanism?.Transform.GlobalMatrix ?? Matrix4.Identity;

        /// <summary>The data declaration of that name visible from the module (task-global or local to the module).</summary>
        public RsDataDeclaration FindDataDeclarationFromModuleScope(string name, string moduleName = "")
        {
            return DataDeclarations.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)
                && (!d.Local || string.IsNullOrEmpty(moduleName) || d.ModuleName == moduleName));
        }

        /// <summary>
        /// Writes the named procedures ("module/name") and data to the task's controller. This stand-in's virtual
        /// controller keeps no program: each name not found in the task is logged as a message and fails the sync.
        /// </summary>
        public System.Threading.Tasks.Task<bool> SynchronizeAsync(IEnumerable<string> procedures, IEnumerable<string> data, SyncDirection direction, List<SyncLogMessage> messages, Action<double> progress)
        {
            foreach (string p in procedures)
                if (FindPathProcedureFromModuleScope(p.Substring(p.IndexOf('/') + 1)) == null) messages.Add(new SyncLogMessage("Procedure not found: " + p));
            progress?.Invoke(100);
            return System.Threading.Tasks.Task.FromResult(messages.Count == 0);
        }

        public RsDataDeclaration[] FindDataDeclarationsByType(Type type) => DataDeclarations.Where(type.IsInstanceOfType).ToArray();

        /// <summary>The data declarations of the RAPID data type (e.g. "tooldata", "num").</summary>
        public RsDataDeclaration[] FindDataDeclarationsByType(string dataType) =>
            DataDeclarations.Where(d => string.Equals(d.DataType, dataType, StringComparison.OrdinalIgnoreCase)).ToArray();

        public RsPathProcedure FindPathProcedureFromModuleScope(string name, string moduleName = "")
        {
            return PathProcedures.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(moduleName) || p.ModuleName == moduleName));
        }

        public RsTarget[] FindTargetsByWorkObject(RsWorkObject workObject) => Targets.Where(t => t.WorkObject == workObject).ToArray();

        public RsTarget[] FindTargets(RsWorkObject workObject, RsRobTarget robTarget) =>
            Targets.Where(t => t.WorkObject == workObject && t.RobTarget == robTarget).ToArray();

        /// <summary>True when the name is a valid RAPID identifier not yet used by data or a procedure of the task.</summary>
        public bool IsValidRapidNameInTaskScope(string name, string moduleName = "") => IsValidRapidNameInModuleScope("", name);

        /// <summary>True when the name is a valid RAPID identifier not yet used by data or a procedure seen from the module.</summary>
        public bool IsValidRapidNameInModuleScope(string moduleName, string name)
        {
            return IsValidRapidName(name) && FindDataDeclarationFromModuleScope(name, moduleName) == null && FindPathProcedureFromModuleScope(name, moduleName) == null;
        }

        public RsMechanicalUnit[] GetMechanicalUnitsOfMode(MechanicalUnitActivationMode mode) =>
            RsIrc5Controller.FindMechanicalUnitsByTask(this).Where(m => m.ActivationMode == mode).ToArray();

        /// <summary>The current values of the external axes driven by the task's mechanical units.</summary>
        public double[] GetExternalAxisJointValues()
        {
            ExternalAxisValues eax = new ExternalAxisValues();
            foreach (RsMechanicalUnit mu in RsIrc5Controller.FindMechanicalUnitsByTask(this))
            {
                if (mu.Mechanism == null || mu.Mechanism == Mechanism) continue;
                ExternalAxisValues.SetAxisValues(ref eax, mu.Mechanism.GetJointValues(), mu.GetLogicalAxis());
            }
            return eax.GetAxisValues();
        }

        private RapidTaskContext _context;

        /// <summary>The task's RAPID context: its symbol table is built from the task's data declarations and procedures.</summary>
        public RapidTaskContext GetTaskContext() => _context ?? (_context = new RapidTaskContext(this));
    }
}
