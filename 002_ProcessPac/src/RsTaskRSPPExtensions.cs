/*
 * Extension methods on RsTask that look up and filter task content from two sources: the station
 * model (data declarations, path procedures, process definitions, instruction descriptions) and
 * the controller's RAPID symbol table and live values. Two module names, for calibration data and
 * process data, are stored as task attributes with fixed defaults, and the module listing uses
 * them to hide those modules. Controller reads go through the task context's symbol table and its
 * controller connection. They are async wherever values or module attributes must be fetched, and
 * they skip #SYS and modules flagged ReadOnly, SafeMove, NoMods or ServerModule. The sync
 * identifier helpers compare declared and used ids within one task and then across the
 * controller's motion tasks, and the name helpers search for a RAPID name that is valid in task
 * scope. Many lookups catch exceptions and return null, an empty value or a default instead of
 * throwing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;

using RobotStudio.API.Internal;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Rapid;
using RobotStudio.Services.RapidLanguage.Symbols;


namespace DRAVEVIO.Robotics.ProcessPac
{
    public static class RsTaskPPExtensions
    {
        #region [WorkTask gloabl constants]
        /// <summary>
        /// Attribute key on the task under which the calibration data module name is stored;
        /// GetModuleNames relies on it to exclude that module.
        /// </summary>
        private const string cKeyCalibrationDataModuleName = "ppCalibrationDataModuleName";
        /// <summary>
        /// Attribute key for the process data module name, read and written by the same get/set
        /// pattern as the calibration key.
        /// </summary>
        private const string cKeyProcessDataModuleName = "ppProcessDataModuleName";
        #endregion
        /// <summary>
        /// Reads the Task Calibration DataModule Name.
        /// </summary>
        /// <returns></returns>
        public static string GetCalibrationDataModuleName(this RsTask Task)
        {
            // Default returned when the attribute is absent or reading it throws, so callers
            // always get a non-null name unless the stored attribute value itself is null.
            var result = "CalibData";
            try
            {
                // The key is checked first so a missing attribute falls back to the default. The
                // direct string cast would throw for a non-string value, and the catch below then
                // also keeps the default.
                if (Task.Attributes.ContainsAttributeKey(cKeyCalibrationDataModuleName))
                    result = (string)Task.Attributes[cKeyCalibrationDataModuleName];
            }
            catch
            {
                //Did NOT exist so was not logged when controller or task opened
            }
            return result;
        }

        /// <summary>
        /// Sets the name of the calibration data module loaded for the task.
        /// </summary>
        /// <param name="ModuleName">Name of the calibration module.</param>
        public static void SetCalibrationDataModuleName(this RsTask Task, string ModuleName)
        {
            // A null ModuleName throws on ToLower, and the catch swallows it, so nothing is
            // stored.
            try
            {
                // When a value is already stored, it is only written again if it differs ignoring
                // case, e.g. stored "CalibData" and new "calibdata" leaves the attribute
                // untouched.
                if (Task.Attributes.ContainsAttributeKey(cKeyCalibrationDataModuleName))
                {
                    if (ModuleName.ToLower() != ReadTaskStringAttribute(Task, cKeyCalibrationDataModuleName).ToLower())
                        Task.Attributes.Add(cKeyCalibrationDataModuleName, ModuleName);
                }
                else
                    Task.Attributes.Add(cKeyCalibrationDataModuleName, ModuleName);
            }
            catch
            {
                //Did NOT exist so was not logged when controller or task opened
            }
        }
        /// <summary>
        /// Reads the Task Process Data DataModule Name.
        /// </summary>
        /// <returns></returns>
        public static string GetProcessDataModuleName(this RsTask Task)
        {
            // Same fallback scheme as the calibration name, with "ProcessData" as the default.
            var s = "ProcessData";
            try
            {
                if (Task.Attributes.ContainsAttributeKey(cKeyProcessDataModuleName))
                    s = (string)Task.Attributes[cKeyProcessDataModuleName];
            }
            catch
            {
                //Did NOT exist so was not logged when controller or task opened
            }
            return s;
        }
        /// <summary>
        /// Sets the task Process Data DataModule Name
        /// </summary>
        /// <param name="ModuleName">Name of the process data module.</param>
        public static void SetProcessDataModuleName(this RsTask Task, string ModuleName)
        {
            try
            {
                if (Task.Attributes.ContainsAttributeKey(cKeyProcessDataModuleName))
                {
                    // Case-insensitive comparison against the stored value, so a change of letter
                    // case alone is not written.
                    if (ModuleName.ToLower() != ReadTaskStringAttribute(Task, cKeyProcessDataModuleName).ToLower())
                        Task.Attributes.Add(cKeyProcessDataModuleName, ModuleName);
                }
                else
                    Task.Attributes.Add(cKeyProcessDataModuleName, ModuleName);
            }
            catch
            {
                //Did NOT exist so was not logged when controller or task opened
            }
        }

        /// <summary>
        /// Shared reader for the setters: returns the attribute as a string, or string.Empty when
        /// the key is absent or the read or cast throws. This lets the ToLower comparison in the
        /// setters run without a null check.
        /// </summary>
        private static string ReadTaskStringAttribute(RsTask task, string Key)
        {
            try
            {
                if (task.Attributes.ContainsAttributeKey(Key))
                    return (string)task.Attributes[Key];
                else
                    return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Casts the task's Parent directly, so a parent that is not an RsIrc5Controller throws
        /// InvalidCastException instead of returning null.
        /// </summary>
        public static RobControllerConnection GetControllerConnection(this RsTask Task)
        {
            return ((RsIrc5Controller)Task.Parent).GetControllerConnection();
        }

        /// <summary>
        /// Searches the station's declarations of DataType for an exact, case-sensitive Name match
        /// and returns the first one, or null. Each entry is cast directly to
        /// RsGenericDataDeclaration, so a declaration of another class throws.
        /// </summary>
        public static RsGenericDataDeclaration FindGenericDataDeclarationsByTypeAndName(this RsTask Task, string DataType, string Name)
        {
            RsGenericDataDeclaration result = null;

            RsDataDeclaration[] stationDataDeclarations = Task.FindDataDeclarationsByType(DataType);
            if (stationDataDeclarations.Length > 0)
            {
                RsGenericDataDeclaration loaded;
                for (int i = 0; i < stationDataDeclarations.Length; i++)
                {
                    loaded = (RsGenericDataDeclaration)stationDataDeclarations[i];
                    if (loaded.InitialExpression != "")
                    {
                        var test = new PartData(loaded.InitialExpression);
                    }
                    // The break stops at the first match, so a later declaration with the same
                    // name is never returned.
                    if (loaded.Name == Name)
                    {
                        result = loaded;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Collects the station's generic declarations of DataType, skipping any whose name equals
        /// its data type ignoring case. For example, a declaration named "tooldata" of type
        /// "tooldata" is left out. Declarations of other classes are ignored by the pattern match
        /// rather than cast.
        /// </summary>
        public static List<RsGenericDataDeclaration> GetGenericDataDeclarationsByDataType(this RsTask Task, string DataType)
        {
            var result = new List<RsGenericDataDeclaration>();

            RsDataDeclaration[] stationDataDeclarations = Task.FindDataDeclarationsByType(DataType);
            if (stationDataDeclarations.Length > 0)
            {
                for (int i = 0; i < stationDataDeclarations.Length; i++)
                {
                    if (stationDataDeclarations[i] is RsGenericDataDeclaration dataDeclaration)
                    {
                        if (dataDeclaration.Name.ToLower() != dataDeclaration.DataType.ToLower())
                            result.Add(dataDeclaration);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True when the task's symbol table holds any symbol with this name. The kind of symbol is
        /// not checked, so a data or type of that name also counts.
        /// </summary>
        public static bool ProcedurePresentInController(this RsTask Task, string ProcedureName)
        {
            var taskCtx = Task.GetTaskContext();
            if (taskCtx.SymbolTable.GetSymbolsFromName(ProcedureName).Length > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Merges station declaration names (when SearchStation is set) with data names visible in
        /// the controller task, drops duplicates and sorts them. For example, station {"b","a"}
        /// plus controller {"a","c"} gives ["a","b","c"].
        /// </summary>
        public static string[] GetAllDataNamesByDataType(this RsTask Task, string dataType, bool buseBuiltInDatatypes, bool SearchStation)
        {
            var result = new List<string>();

            if (SearchStation)
            {
                RsDataDeclaration[] stationDataDeclarations = Task.FindDataDeclarationsByType(dataType);
                if (stationDataDeclarations.Length > 0)
                {
                    for (int i = 0; i < stationDataDeclarations.Length; i++)
                    {
                        // Only generic declarations from the station contribute names; other
                        // declaration classes of the same type are skipped.
                        if (stationDataDeclarations[i] is RsGenericDataDeclaration)
                            result.Add(stationDataDeclarations[i].Name);
                    }
                }
            }
            RapidTaskContext taskCtx = Task.GetTaskContext();
            var controllerData = taskCtx.SymbolTable.GetVisibleDataDeclarations(taskCtx.TaskUrl, dataType);
            foreach (var item in controllerData)
            {
                // The duplicate check is case-sensitive, so "Data1" and "data1" both survive.
                if (!result.Contains(item.Name))
                    result.Add(item.Name);
            }
            result.Sort();
            return result.ToArray();
        }

        /// <summary>
        /// Controller-only variant of the name lookup: visible declarations of dataType in the task
        /// scope, deduplicated case-sensitively and sorted.
        /// </summary>
        public static List<string> GetControllerDataNamesByDataType(this RsTask Task, string dataType)
        {
            var result = new List<string>();
            RapidTaskContext taskCtx = Task.GetTaskContext();
            var controllerData = taskCtx.SymbolTable.GetVisibleDataDeclarations(taskCtx.TaskUrl, dataType);
            foreach (var item in controllerData)
            {
                if (!result.Contains(item.Name))
                    result.Add(item.Name);
            }
            result.Sort();
            return result;
        }

        /// <summary>
        /// Same symbol-table check as ProcedurePresentInController; any symbol with the given name
        /// makes it true.
        /// </summary>
        public static bool DataTypePresentInController(this RsTask Task, string DataType)
        {
            var taskCtx = Task.GetTaskContext();
            if (taskCtx.SymbolTable.GetSymbolsFromName(DataType).Length > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Prefers the first station declaration of dataType when SearchStation is set, and falls
        /// back to the first visible controller declaration. Returns string.Empty when neither
        /// source has one.
        /// </summary>
        public static string GetFirstDataNameByDataType(this RsTask Task, string moduleName, string procedureName, string dataType, bool buseBuiltInDatatypes, bool SearchStation)
        {
            string s = string.Empty;

            if (SearchStation)
            {
                RsDataDeclaration[] stationDataDeclarations = Task.FindDataDeclarationsByType(dataType);
                if (stationDataDeclarations.Length > 0)
                    s = stationDataDeclarations[0].Name;
            }
            if (s == string.Empty)
            {
                RapidTaskContext taskCtx = Task.GetTaskContext();
                RapidSymbolDataDeclaration controllerData = taskCtx.SymbolTable.GetVisibleDataDeclarations(taskCtx.TaskUrl, dataType).FirstOrDefault();

                // FirstOrDefault yields null when the controller has no such data, and the type
                // test is false for null, so s stays empty.
                if (controllerData is RapidSymbolDataDeclaration)
                    s = controllerData.Name;
            }

            return s;

        }

        /// <summary>
        /// Returns the first visible controller declaration named DataName, with its module,
        /// storage type and current value read from the controller. It returns null when no such
        /// declaration exists, or when the first match lies in #SYS or in a module with any of the
        /// four restricting flags. In those cases the loop breaks instead of trying later matches.
        /// </summary>
        public static async Task<RsGenericDataDeclaration> GetControllerDataByNameAndDataType(this RsTask Task, string DataName, string DataType)
        {
            RsGenericDataDeclaration result = null;

            var taskCtx = Task.GetTaskContext();
            var controllerData = taskCtx.SymbolTable.GetVisibleDataDeclarations(taskCtx.TaskUrl, DataType);
            foreach (var item in controllerData)
            {
                // Declarations without a module name are passed over.
                if (item.Url.ModuleName != null)
                {
                    if (item.Name == DataName)
                    {
                        if (item.Url.ModuleName == "#SYS")
                        {
                            break;
                        }
                        // One controller round-trip per matching declaration, fetching the module
                        // attributes to see whether the module may be used.
                        var attr = await taskCtx.RobControllerConnection.Rapid.GetModuleAttributes(Task.Name, item.Url.ModuleName);
                        if (attr.HasFlag(RobModuleAttributes.ReadOnly) || attr.HasFlag(RobModuleAttributes.SafeMove) || attr.HasFlag(RobModuleAttributes.NoMods) || attr.HasFlag(RobModuleAttributes.ServerModule))
                        {
                            break;
                        }

                        // The value is read by the declaration's URL. A null value still yields a
                        // declaration, but one without an InitialExpression.
                        string value = await taskCtx.RobControllerConnection.RobData.TryGetValue((string)item.Url);
                        result = new RsGenericDataDeclaration(DataName, DataType);
                        result.ModuleName = item.Url.ModuleName;
                        // GetSymbolStorageType throws ArgumentException for kinds it does not map,
                        // and that exception escapes this method.
                        result.StorageType = GetSymbolStorageType(item);
                        if (value == null)
                        {
                            break;
                        }
                        result.InitialExpression = value;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a declaration for every visible controller data of DataType that lies in a named
        /// module other than #SYS and whose module carries none of the four restricting flags. Each
        /// entry costs two awaited controller calls, one for attributes and one for the value.
        /// </summary>
        public static async Task<List<RsGenericDataDeclaration>> GetControllerDataByDataType(this RsTask Task, string DataType)
        {
            var result = new List<RsGenericDataDeclaration>();

            var taskCtx = Task.GetTaskContext();
            var controllerData = taskCtx.SymbolTable.GetVisibleDataDeclarations(taskCtx.TaskUrl, DataType);
            foreach (var item in controllerData)
            {
                if (item.Url.ModuleName != null)
                {
                    if (item.Url.ModuleName != "#SYS")
                    {
                        var attr = await taskCtx.RobControllerConnection.Rapid.GetModuleAttributes(Task.Name, item.Url.ModuleName);
                        if (!attr.HasFlag(RobModuleAttributes.ReadOnly) && !attr.HasFlag(RobModuleAttributes.SafeMove) && !attr.HasFlag(RobModuleAttributes.NoMods) && !attr.HasFlag(RobModuleAttributes.ServerModule))
                        {
                            string stringValue = await taskCtx.RobControllerConnection.RobData.TryGetValue((string)item.Url);
                            RsGenericDataDeclaration value = new RsGenericDataDeclaration(item.Name, item.DataType);
                            value.ModuleName = item.Url.ModuleName;
                            value.StorageType = GetSymbolStorageType(item);
                            // When the value read returns null, the declaration is still added,
                            // only without an InitialExpression.
                            if (stringValue != null)
                            {
                                value.InitialExpression = stringValue;
                            }
                            result.Add(value);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Lists modules in three passes. The first pass takes controller modules that are
        /// editable, optionally non-system, and not the excluded data modules. The next two add
        /// modules named by station path procedures and data declarations that are not yet listed.
        /// Those later passes do not check module attributes.
        /// </summary>
        public static async Task<List<string>> GetModuleNames(this RsTask Task, bool ExcludeSystemModules, bool ExcludeCaliDataModule, bool ExcludeProcessDataModule)
        {
            var nameList = new List<string>();
            // When exclusion is off the name is string.Empty, and since every name compared
            // against it is non-empty, the comparison never removes anything.
            string calibDataModuleName = ExcludeCaliDataModule ? Task.GetCalibrationDataModuleName() : string.Empty;
            string processDataModuleName = ExcludeProcessDataModule ? Task.GetProcessDataModuleName() : string.Empty;

            try
            {
                var taskCtx = Task.GetTaskContext();
                var controllerModules = await taskCtx.RobControllerConnection.Rapid.GetModules(Task.Name);
                foreach (var item in controllerModules)
                {
                    // The Contains check avoids fetching attributes twice for a module name
                    // already accepted.
                    if (!nameList.Contains(item.Name))
                    {
                        var attr = await taskCtx.RobControllerConnection.Rapid.GetModuleAttributes(Task.Name, item.Name);
                        if (!attr.HasFlag(RobModuleAttributes.ReadOnly) && !attr.HasFlag(RobModuleAttributes.ServerModule) && !attr.HasFlag(RobModuleAttributes.NoMods) && !attr.HasFlag(RobModuleAttributes.SafeMove))
                        {
                            // System modules are kept unless ExcludeSystemModules is set; the four
                            // restricting flags exclude a module in either case.
                            if (!ExcludeSystemModules || !attr.HasFlag(RobModuleAttributes.System))
                            {
                                // Exclusion of the data modules is case-insensitive, e.g.
                                // "calibdata" is dropped when the stored name is "CalibData".
                                if (item.Name != string.Empty)
                                    if (item.Name.ToLower() != calibDataModuleName.ToLower())
                                        if (item.Name.ToLower() != processDataModuleName.ToLower())
                                            nameList.Add(item.Name);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }

            // Adds modules that so far exist only in the station model, for example ones holding
            // procedures not yet synchronised. The Length check skips items without a module.
            foreach (RsPathProcedure item in Task.PathProcedures)
            {
                if (item.ModuleName.Length > 0)
                {
                    if (!nameList.Contains(item.ModuleName))
                        if (item.ModuleName.ToLower() != calibDataModuleName.ToLower())
                            if (item.ModuleName.ToLower() != processDataModuleName.ToLower())
                                nameList.Add(item.ModuleName);
                }
            }
            // Same pass for station data declarations, with the same case-insensitive exclusion of
            // the two data modules.
            foreach (RsDataDeclaration item in Task.DataDeclarations)
            {
                if (item.ModuleName.Length > 0)
                {
                    if (!nameList.Contains(item.ModuleName))
                        if (item.ModuleName.ToLower() != calibDataModuleName.ToLower())
                            if (item.ModuleName.ToLower() != processDataModuleName.ToLower())
                                nameList.Add(item.ModuleName);
                }
            }
            return nameList;
        }

        /// <summary>
        /// Returns the named description only if it is an action instruction description. A missing
        /// name, a description of another class or an exception during lookup all give null.
        /// </summary>
        public static RsActionInstructionDescription GetRsActionInstructionDescription(this RsTask Task, string InstructionName)
        {
            try
            {
                if (Task.InstructionDescriptions.Contains(InstructionName))
                    return Task.InstructionDescriptions[InstructionName] as RsActionInstructionDescription;
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Maps the symbol-table declaration kind to the storage type used on
        /// RsGenericDataDeclaration. Variable and LocalVariable both map to VariableValue, and any
        /// other kind throws ArgumentException.
        /// </summary>
        private static RapidStorageType GetSymbolStorageType(RapidSymbolDataDeclaration dd)
        {
            switch (dd.Kind)
            {
                case RapidSymbolDataDeclarationKind.TaskPersistent:
                    return RapidStorageType.PersistentValue;
                case RapidSymbolDataDeclarationKind.Variable:
                    return RapidStorageType.VariableValue;
                case RapidSymbolDataDeclarationKind.Constant:
                    return RapidStorageType.ConstantValue;
                case RapidSymbolDataDeclarationKind.ReferenceParameter:
                    return RapidStorageType.ByReferenceParameter;
                case RapidSymbolDataDeclarationKind.NonreferenceParameter:
                    return RapidStorageType.ByValueParameter;
                case RapidSymbolDataDeclarationKind.LocalVariable:
                    return RapidStorageType.VariableValue;
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// Names of all station tool data declarations in this task, in the order the station
        /// returns them.
        /// </summary>
        public static List<string> GetAllToolNames(this RsTask Task)
        {
            var result = new List<string>();
            RsDataDeclaration[] stationDataDeclarations = Task.FindDataDeclarationsByType(typeof(RsToolData));
            foreach (var tool in stationDataDeclarations)
            {
                result.Add(tool.Name);
            }

            return result;
        }

        /// <summary>
        /// First station tool whose name matches exactly (case-sensitive), or null.
        /// </summary>
        public static RsToolData GetToolByName(this RsTask Task, string ToolName)
        {
            RsDataDeclaration[] stationDataDeclarations = Task.FindDataDeclarationsByType(typeof(RsToolData));
            foreach (var tool in stationDataDeclarations)
            {
                if (tool.Name == ToolName)
                    return (RsToolData)tool;
            }
            return null;
        }

        /// <summary>
        /// Names of all station work object declarations in this task.
        /// </summary>
        public static List<string> GetAllWorkObjectNames(this RsTask Task)
        {
            var result = new List<string>();
            RsDataDeclaration[] stationDataDeclarations = Task.FindDataDeclarationsByType(typeof(RsWorkObject));
            foreach (var wobj in stationDataDeclarations)
            {
                result.Add(wobj.Name);
            }

            return result;
        }

        /// <summary>
        /// First station work object with an exact, case-sensitive name match, or null.
        /// </summary>
        public static RsWorkObject GetWorkObjectByName(this RsTask Task, string WorkObjectName)
        {
            RsDataDeclaration[] stationDataDeclarations = Task.FindDataDeclarationsByType(typeof(RsWorkObject));
            foreach (var wobj in stationDataDeclarations)
            {
                if (wobj.Name == WorkObjectName)
                    return (RsWorkObject)wobj;
            }
            return null;
        }

        /// <summary>
        /// Names of all path procedures in the task, in the collection's order.
        /// </summary>
        public static List<string> GetAllPathProceduresNames(this RsTask Task)
        {
            var result = new List<string>();
            foreach (RsPathProcedure proc in Task.PathProcedures)
            {
                result.Add(proc.Name);
            }
            return result;
        }
        /// <summary>
        /// Keeps only procedures whose GetPathProcedureType equals the requested type.
        /// </summary>
        public static List<string> GetAllPathProceduresNames(this RsTask Task, PpPathProcedureType PathProcedureType)
        {
            var result = new List<string>();
            foreach (RsPathProcedure proc in Task.PathProcedures)
            {
                if (proc.GetPathProcedureType() == PathProcedureType)
                    result.Add(proc.Name);
            }
            return result;
        }
        /// <summary>
        /// Returns true if selected ProcessDefinition Name already present in Task.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool PpProcessValidNewName(RsTask task, string name)
        {
            if (task.ProcessDefinitions.Contains(name))
                return true;
            return false;
        }

        /// <summary>
        /// True when the nearest RsTask ancestor of the instruction is this task.
        /// </summary>
        public static bool IsChild(this RsTask t, RsInstruction Instruction)
        {
            RsTask parent = Instruction.GetInternalParentOfType<RsTask>();
            return t.Equals(parent);
        }

        /// <summary>
        /// With ApproachDepart set, collects definitions that have a template containing both
        /// Linear and Joint instruction templates. Without it, collects those with a template
        /// containing both Linear and Circular. Any exception is swallowed, and the definitions
        /// found up to that point are returned.
        /// </summary>
        public static List<RsProcessDefinition> GetProcessTemplateProcessDefinitions(this RsTask Task, bool ApproachDepart)
        {
            bool Approach;
            var result = new List<RsProcessDefinition>();
            try
            {
                foreach (RsProcessDefinition pDefinition in Task.ProcessDefinitions)
                {
                    foreach (RsProcessTemplate pTemplate in pDefinition.ProcessTemplates)
                    {
                        Approach = (pTemplate.GetTemplate(MotionType.Joint) != null);
                        // A Linear template is required in both modes; Joint alone or Circular
                        // alone never qualifies a definition.
                        if (pTemplate.GetTemplate(MotionType.Linear) != null)
                        {
                            if (ApproachDepart & Approach)
                            {
                                result.Add(pDefinition);
                                // Breaking after the first qualifying template adds each
                                // definition at most once.
                                break;
                            }
                            else if (!ApproachDepart && (pTemplate.GetTemplate(MotionType.Circular) != null))
                            {
                                result.Add(pDefinition);
                                break;
                            }
                        }
                    }
                }
            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// Looks up a process definition by name, returning null when it is absent or the lookup
        /// throws.
        /// </summary>
        public static RsProcessDefinition GetRsProcessDefinition(this RsTask Task, string Name)
        {
            try
            {
                if (Task.ProcessDefinitions.Contains(Name))
                    return Task.ProcessDefinitions[Name];
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Exact, case-sensitive search of the definition's templates by name; null when none
        /// matches. The task argument is not needed for the search.
        /// </summary>
        public static RsProcessTemplate GetRsProcessTemplate(this RsTask Task, RsProcessDefinition ProcessDefinition, string ProcessTemplateName)
        {
            for (int i = 0; i < ProcessDefinition.ProcessTemplates.Count; i++)
            {
                if (ProcessDefinition.ProcessTemplates[i].Name == ProcessTemplateName)
                    return ProcessDefinition.ProcessTemplates[i];
            }
            return null;
        }
        /// <summary>
        /// Resolves the definition by name and then the template. If the named template is missing,
        /// it falls back to the definition's first template, which is null only when the definition
        /// has none. A missing definition or an exception gives null.
        /// </summary>
        public static RsProcessTemplate GetRsProcessTemplate(this RsTask Task, string ProcessDefinitionName, string ProcessTemplateName)
        {
            try
            {
                if (Task.ProcessDefinitions.Contains(ProcessDefinitionName))
                {
                    var procDef = Task.ProcessDefinitions[ProcessDefinitionName];
                    var procTemp = GetRsProcessTemplate(procDef, ProcessTemplateName);
                    return procTemp ?? procDef.ProcessTemplates.FirstOrDefault();
                }
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Non-extension twin of the search above, used by the name-based overload.
        /// </summary>
        public static RsProcessTemplate GetRsProcessTemplate(RsProcessDefinition ProcessDefinition, string ProcessTemplateName)
        {
            for (int i = 0; i < ProcessDefinition.ProcessTemplates.Count; i++)
            {
                if (ProcessDefinition.ProcessTemplates[i].Name == ProcessTemplateName)
                    return ProcessDefinition.ProcessTemplates[i];
            }
            return null;
        }
        /// <summary>
        /// Falls back through motion types in a fixed order: defaultMt, then Joint, Linear,
        /// Circular. For example, with defaultMt Circular and only a Linear template present, the
        /// Circular and Joint lookups return null and the Linear template is returned.
        /// </summary>
        public static RsInstructionTemplate GetRsInstructionTemplateAnyMotionType(this RsTask Task, RsProcessTemplate procTemplate, MotionType defaultMt)
        {
            var result = procTemplate.GetTemplate(defaultMt);
            if (result == null)
            {
                result = procTemplate.GetTemplate(MotionType.Joint);
                if (result == null)
                {
                    result = procTemplate.GetTemplate(MotionType.Linear);
                    if (result == null)
                        result = procTemplate.GetTemplate(MotionType.Circular);
                }
            }
            return result;
        }
        /// <summary>
        /// Null when the description is missing or is not a move instruction description.
        /// </summary>
        public static RsMoveInstructionDescription GetRsMoveInstructionDescription(this RsTask Task, string InstName)
        {
            RsInstructionDescription instT = GetRsInstructionDescription(Task, InstName);
            if (instT is RsMoveInstructionDescription)
                return (RsMoveInstructionDescription)instT;
            return null;
        }
        /// <summary>
        /// Named lookup of any instruction description, returning null on absence or on an
        /// exception.
        /// </summary>
        public static RsInstructionDescription GetRsInstructionDescription(RsTask Task, string InstName)
        {
            try
            {
                if (Task.InstructionDescriptions.Contains(InstName))
                    return Task.InstructionDescriptions[InstName];
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Linear scan over the targets of the given work object, comparing UniqueId exactly; null
        /// when none matches.
        /// </summary>
        public static RsTarget FindTargetByUniqueId(this RsTask Task, RsWorkObject WorkObject, string UniqueId)
        {
            RsTarget[] tArray = Task.FindTargetsByWorkObject(WorkObject);

            for (int i = 0; i < tArray.Length; i++)
            {
                if (tArray[i].UniqueId == UniqueId)
                    return tArray[i];
            }
            return null;
        }

        public static RsInstruction ActiveRsInstruction(this RsTask Task)
        {
            return null;
        }

        /// <summary>
        /// Walks every argument of every instruction in every path procedure and returns "procedure
        /// instruction, DataName" for the first argument whose value equals DataName ignoring case.
        /// Returns string.Empty when none matches.
        /// </summary>
        public static string FindFirstGenericDataReferenceInInstructions(this RsTask Task, string DataName)
        {
            foreach (RsPathProcedure proc in Task.PathProcedures)
            {
                foreach (RsInstruction ins in proc.Instructions)
                {
                    foreach (RsInstructionArgument arg in ins.InstructionArguments)
                    {
                        if (arg.Value.ToLower() == DataName.ToLower())
                            return proc.Name + " " + ins.ToString() + ", " + DataName;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Searches process templates first, in Joint, Linear, Circular order per template, and
        /// then action instruction description templates. It returns a text naming where the first
        /// case-insensitive match was found, or string.Empty.
        /// </summary>
        public static string FindFirstGenericDataReferenceInTemplates(this RsTask Task, string DataName)
        {
            RsInstructionTemplate tempJoint;
            RsInstructionTemplate tempLinear;
            RsInstructionTemplate tempCircular;
            foreach (RsProcessDefinition def in Task.ProcessDefinitions)
            {
                foreach (RsProcessTemplate tem in def.ProcessTemplates)
                {
                    tempJoint = tem.GetTemplate(MotionType.Joint);
                    if (tempJoint != null)
                        foreach (RsInstructionArgument arg in tempJoint.InstructionArguments)
                        {
                            // Empty argument values are skipped before the comparison.
                            if (arg.Value.Length > 0)
                                if (arg.Value.ToLower() == DataName.ToLower())
                                    return def.Name + " " + tempJoint.Name + ", " + DataName;
                        }
                    tempLinear = tem.GetTemplate(MotionType.Linear);
                    if (tempLinear != null)
                        foreach (RsInstructionArgument arg in tempLinear.InstructionArguments)
                        {
                            if (arg.Value.Length > 0)
                                if (arg.Value.ToLower() == DataName.ToLower())
                                    return def.Name + " " + tempLinear.Name + ", " + DataName;
                        }
                    tempCircular = tem.GetTemplate(MotionType.Circular);
                    if (tempCircular != null)
                        foreach (RsInstructionArgument arg in tempCircular.InstructionArguments)
                        {
                            if (arg.Value.Length > 0)
                                if (arg.Value.ToLower() == DataName.ToLower())
                                    return def.Name + " " + tempCircular.Name + ", " + DataName;
                        }
                }
            }

            foreach (RsInstructionDescription item in Task.InstructionDescriptions)
            {
                // Action descriptions are picked out by comparing TypeDisplayName with a fixed
                // string, and only then cast.
                if (item.TypeDisplayName == "RsActionInstructionDescription")
                {
                    RsActionInstructionDescription actInstDesc = (RsActionInstructionDescription)item;
                    foreach (RsInstructionTemplate template in actInstDesc.InstructionTemplates)
                    {
                        foreach (RsInstructionArgument arg in template.InstructionArguments)
                        {
                            if (arg.Value.Length > 0)
                                if (arg.Value.ToLower() == DataName.ToLower())
                                    return actInstDesc.Name + ", " + DataName;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Activates each named unit found in this or any other motion task, but only when it is
        /// currently deactivated and allows deactivation. A null list throws at the Count check.
        /// </summary>
        public static void ActivateMechUnitByNameList(this RsTask Task, List<string> MechUnitNames)
        {
            if (MechUnitNames.Count > 0)
            {
                foreach (string MechUnitName in MechUnitNames)
                {
                    RsMechanicalUnit mUnit = Task.GetMechUnitByName(MechUnitName, true);
                    if (mUnit != null)
                        if (mUnit.DeactivationAllowed)
                            if (mUnit.ActivationMode == MechanicalUnitActivationMode.Deactivated)
                            {
                                // The mode is read back after setting it, and a message is logged
                                // when the unit still reports another mode.
                                mUnit.ActivationMode = MechanicalUnitActivationMode.Activated;
                                if (mUnit.ActivationMode != MechanicalUnitActivationMode.Activated)
                                    Logger.AddMessage(new LogMessage("MechUnit " + mUnit + " could not be activated"));
                            }
                }
            }
        }

        /// <summary>
        /// Looks first at the units of this task. With SearchAllTasks set, it then looks at the
        /// other motion tasks of the parent controller. The name match is exact, and the first hit
        /// wins.
        /// </summary>
        public static RsMechanicalUnit GetMechUnitByName(this RsTask task, string MechUnitName, bool SearchAllTasks = false)
        {
            foreach (RsMechanicalUnit item in RsIrc5Controller.FindMechanicalUnitsByTask(task))
            {
                if (item.Name == MechUnitName)
                    return item;
            }
            if (SearchAllTasks)
            {
                RsIrc5Controller controller = task.GetInternalParentOfType<RsIrc5Controller>();
                foreach (RsTask tsk in controller.Tasks)
                {
                    // The own task is skipped because it was already searched above, and
                    // non-motion tasks are skipped.
                    if (!tsk.Equals(task))
                        if (tsk.IsMotionTask)
                        {
                            foreach (RsMechanicalUnit item in RsIrc5Controller.FindMechanicalUnitsByTask(tsk))
                            {
                                if (item.Name == MechUnitName)
                                    return item;
                            }
                        }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a list of Sync Ids actually used by WaitSyncTask, SyncMoveOn and SyncMoveOff instructions.
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public static List<string> GetUsedSyncIds(this RsTask task)
        {
            // Collects the SyncID argument values of WaitSyncTask, SyncMoveOn and SyncMoveOff
            // actions, matched by name ignoring case, with duplicates removed. Other instruction
            // classes are ignored.
            var result = new List<string>();
            foreach (RsPathProcedure proc in task.PathProcedures)
            {
                foreach (RsInstruction instruction in proc.Instructions)
                {
                    if (instruction is RsActionInstruction action)
                    {
                        if ((action.Name.ToLower() == "waitsynctask") || (action.Name.ToLower() == "syncmoveon") || (action.Name.ToLower() == "syncmoveoff"))
                        {
                            var arg = action.InstructionArguments["SyncID"];
                            if (!result.Contains(arg.Value))
                                result.Add(arg.Value);
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Returns a string list of all synch Ids whether used by the task or not.
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public static List<string> GetAllSyncIDs(this RsTask task)
        {
            var result = new List<string>();
            // Station declarations of type "syncident" define the full pool of ids; duplicate
            // names are kept once.
            RsDataDeclaration[] stationDataDeclarations = task.FindDataDeclarationsByType("syncident");
            foreach (var item in stationDataDeclarations)
            {
                if (!result.Contains(item.Name))
                    result.Add(item.Name);
            }

            return result;
        }

        /// <summary>
        /// Set difference of declared minus used ids, in the declared order. For example, declared
        /// {s1,s2,s3} and used {s2} gives {s1,s3}.
        /// </summary>
        public static List<string> GetUnusedSyncIds(this RsTask task)
        {
            var allSyncIds = GetAllSyncIDs(task);
            var usedSyncIds = GetUsedSyncIds(task);
            var availableSyncIds = new List<string>();
            foreach (var id in allSyncIds)
            {
                if (!usedSyncIds.Contains(id))
                    availableSyncIds.Add(id);
            }
            return availableSyncIds;
        }

        /// <summary>
        /// Takes the first id that is unused here and in every other motion task. Returns false
        /// with string.Empty when there is none.
        /// </summary>
        public static bool GetUnusedSyncId(this RsTask task, out string availableSyncId)
        {
            availableSyncId = string.Empty;
            List<string> candidates = task.GetUnusedAndAvailableSyncIdsInAllTasks();

            if (candidates.Count > 0)
            {
                availableSyncId = candidates[0];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps those ids that are unused in this task and also unused in every other motion task
        /// of the controller. For example, if this task has {a,b} unused and the only other motion
        /// task has {b}, the result is {b}.
        /// </summary>
        public static List<string> GetUnusedAndAvailableSyncIdsInAllTasks(this RsTask task)
        {
            List<string> candidates = new List<string>();

            Dictionary<string, List<string>> taskUnusedSyncIds = new Dictionary<string, List<string>>();
            var controller = task.GetInternalParentOfType<RsIrc5Controller>();
            foreach (var item in controller.Tasks)
            {
                // The per-task sets are computed once up front so the nested loop below only does
                // lookups. Tasks are keyed by name, and this task must be among the controller's
                // tasks or the lookup at the next loop throws KeyNotFoundException.
                taskUnusedSyncIds.Add(item.Name, item.GetUnusedSyncIds());
            }

            foreach (string s in taskUnusedSyncIds[task.Name])
            {
                bool foundInAllOtherTasks = true;
                foreach (RsTask t in controller.Tasks)
                {
                    // Non-motion tasks do not constrain the result; only other motion tasks must
                    // also have the id unused.
                    if (t.IsMotionTask)
                    {
                        if (t.Name != task.Name)
                        {
                            foundInAllOtherTasks &= taskUnusedSyncIds[t.Name].Contains(s);
                            if (!foundInAllOtherTasks)
                                break;
                        }
                    }
                }
                if (foundInAllOtherTasks)
                    candidates.Add(s);
            }

            return candidates;
        }

        /// <summary>
        /// Returns a valid task name in the Task network based on preFix, InintialTaskName and IndexNumber.
        /// IndexNumber is applied if preFix and initialTaskName are insufficient to define a uniqiue robot task name.
        /// Leading character must be A-Z a-z or underscore ("_") after that, letters, numerics and underscores of any mix up to 32 long.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="preFix">precedes the initial task name</param>
        /// <param name="initialName">default string for task name if not supplied</param>
        /// <returns></returns>
        public static string GetValidRapidName(this RsTask task, string preFix, string initialName)
        {
            // Splits a trailing index off initialName through RemoveIndexNumber and continues the
            // search from that index.
            string s;
            int initIndex;
            s = initialName.RemoveIndexNumber(out initIndex);
            return GetValidRapidName(task, preFix, s, initIndex);
        }

        /// <summary>
        /// Returns a valid task name in the Task network based on preFix, InintialTaskName and IndexNumber.
        /// IndexNumber is applied if preFix and initialTaskName are insufficient to define a uniqiue robot task name.
        /// Leading character must be A-Z a-z or underscore ("_") after that, letters, numerics and underscores of any mix up to 32 long.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="preFix">precedes the initial task name</param>
        /// <param name="initialName">default string for task name if not supplied</param>
        /// <param name="initIndex">integer number inserted directly onto the end of the string,</param>
        /// <returns></returns>
        public static string GetValidRapidName(this RsTask task, string preFix, string initialName, int initIndex)
        {
            // Candidates are built as prefix + initialName + index, trying index, index+1 and so
            // on until IsValidRapidNameInTaskScope accepts one. For example, prefix "T_", name
            // "ROB" and initIndex 0 try "T_ROB1", then "T_ROB2". An index of 0 starts at 1.
            int index = (initIndex == 0) ? 1 : initIndex;
            string s;
            int loops = 0;
            // Length limit handed to TrimStringLengthKeepEnd; when a prefix is used, its length is
            // subtracted so the prefix itself is not trimmed.
            int maxLength = 32;
            do
            {
                loops++;
                //If not finding a name within 10,000 loops replace intialName with Default.
                if (loops >= 10000)
                {
                    // On the 10000th attempt the index is reset once, and from then on the
                    // candidates are "Default1", "Default2" and so on.
                    if (loops == 10000)
                        index = 1;
                    s = ("Default" + index.ToString()).TrimStringLengthKeepEnd(maxLength, true);
                }
                else
                {
                    if (preFix.Length > 0)
                        s = preFix + (initialName + index.ToString()).TrimStringLengthKeepEnd(maxLength - preFix.Length, false);
                    else
                        s = (initialName + index.ToString()).TrimStringLengthKeepEnd(maxLength, true);
                }
                // The index advances after every attempt, whether or not the candidate proves
                // valid.
                index++;
            } while ((!task.IsValidRapidNameInTaskScope(s)) && (loops < 20000));

            // After 20000 attempts the loop ends, and the last candidate is returned whether or
            // not it was accepted.
            return s;
        }
    }
}
