using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

using RobotStudio.Services.RobApi;
using RobotStudio.API.Internal;

using DRAVEVIO.Robotics.ProcessPac;
using System.Runtime.InteropServices;
using System.Drawing;

using RobotStudio.Services.Rapid;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RapidLanguage;
using RobotStudio.Services.RapidLanguage.Symbols;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    public class Helper
    {
        private static string _applicationName = "ArcWelding2 PowerPac";
        public static string ApplicationFullName
        {
            get { return _applicationName; }
        }

        public static void ResetAllPathsSynchronizeFlag(RsTask task)
        {
            foreach (RsPathProcedure path in task.PathProcedures)
            {
                path.SetSynchronizeFlag(false);
            }
        }

        public static void UpdateSyncReferences(RsTask task, List<RsPathProcedure> ProcedureList)
        {
            foreach (RsPathProcedure path in task.PathProcedures)
            {
                if (ProcedureList.Contains(path))
                    UpdateSyncReferences(path);
                else
                    path.Synchronize = false;
            }
        }

        public static void UpdateSyncReferences(RsPathProcedure Path)
        {
            RsTask task = Path.GetInternalParentOfType<RsTask>();

            Path.Synchronize = true;

            Dictionary<string, RsInstructionParameter> SyncableData = new Dictionary<string, RsInstructionParameter>();

            foreach (RsInstruction instruction in Path.Instructions)
            {
                if (instruction.TypeDisplayName == "RsMoveInstruction")
                {
                    RsMoveInstruction MvInstr = (RsMoveInstruction)instruction;

                    ValidateInstructionTemplate(MvInstr);

                    GetSyncableData(MvInstr, ref SyncableData);
                }
                else if (instruction.TypeDisplayName == "RsActionInstruction")
                {
                    RsActionInstruction ActInstr = (RsActionInstruction)instruction;

                    GetSyncableData(ActInstr, ref SyncableData);
                }
            }

            RapidTaskContext taskContext = task.GetTaskContext();

            foreach (var item in SyncableData)
            {
                RsDataDeclaration Declaration = task.FindDataDeclarationFromModuleScope(item.Key, string.Empty);

                if (Declaration != null)
                {
                    if (Declaration.TypeDisplayName == "RsGenericDataDeclaration")
                    {
                        if (taskContext.SymbolTable.GetVisibleDataDeclarations(taskContext.TaskUrl, Declaration.DataType).Select(s => s.Name).ToList().Contains(Declaration.Name))
                        {
                            Declaration.Synchronize = false;
                            continue;
                        }
                        else
                        {
                            Declaration.ModuleName = "ProcessData";
                            Declaration.Synchronize = true;
                            Declaration.Local = false;
                        }
                    }
                    else
                    {
                        switch (Declaration.DataType.ToLower())
                        {
                            case "tooldata":
                                Declaration.ModuleName = "CalibData";
                                break;
                            case "wobjdata":
                                Declaration.ModuleName = "CalibData";
                                break;
                            case "jointtarget":
                                Declaration.ModuleName = Path.ModuleName;
                                break;
                            case "robtarget":
                                Declaration.ModuleName = Path.ModuleName;
                                break;
                            default:
                                Declaration.ModuleName = Path.ModuleName;
                                break;
                        }
                        Declaration.Synchronize = true;
                        Declaration.Local = false;
                    }
                }
            }
        }

        public static void UpdateDataDeclarationSynchronizeSettings(RsTask task, List<RsGenericDataDeclaration> GenericDatas)
        {
            RapidTaskContext taskContext = task.GetTaskContext();

            foreach (RsDataDeclaration dataDecelaration in task.DataDeclarations)
            {
                if (dataDecelaration is RsGenericDataDeclaration)
                {
                    RsGenericDataDeclaration genericDataDecelaration = (RsGenericDataDeclaration)dataDecelaration;

                    if (GenericDatas.Contains(genericDataDecelaration))
                    {
                        if (!taskContext.SymbolTable.GetVisibleDataDeclarations(taskContext.TaskUrl, genericDataDecelaration.DataType).Select(s => s.Name).ToList().Contains(genericDataDecelaration.Name))
                        {
                            var syncSetting = genericDataDecelaration.GetSyncToModuleSetting();

                            if (syncSetting == SyncToModuleSetting.ProcDataModule)
                                genericDataDecelaration.ModuleName = "ProcessData";
                            else if (syncSetting == SyncToModuleSetting.CalibDataModule)
                                genericDataDecelaration.ModuleName = "CalibData";

                            dataDecelaration.Synchronize = true;
                        }
                        else
                            dataDecelaration.Synchronize = false;
                    }
                    else
                        dataDecelaration.Synchronize = false;
                }
                else
                    dataDecelaration.Synchronize = false;
            }
        }

        public static async Task<List<string>> SynchronizeGenericDataToStation(RsTask task, List<RsGenericDataDeclaration> GenericDatas)
        {
            List<string> names = new List<string>();

            foreach (RsGenericDataDeclaration genericData in GenericDatas)
            {
                var dataDeclaration = await task.GetControllerDataByNameAndDataType(genericData.Name, genericData.DataType);
                if (dataDeclaration != null)
                {
                    names.Add(genericData.Name);
                    genericData.InitialExpression = dataDeclaration.GetInitialExpression();
                    genericData.ModuleName = dataDeclaration.ModuleName;
                    if (genericData.ModuleName == "ProcessData")
                    {
                        genericData.SetSyncToModuleSetting(SyncToModuleSetting.ProcDataModule);
                    }
                    else if (genericData.ModuleName == "CalibData")
                    {
                        genericData.SetSyncToModuleSetting(SyncToModuleSetting.CalibDataModule);
                    }
                    else
                    {
                        genericData.SetSyncToModuleSetting(SyncToModuleSetting.DefinedModule);
                    }
                }
            }

            return names;
        }

        public static async Task<List<string>> SynchronizeNewGenericDataToStation(RsTask task, string DataType)
        {
            List<string> names = new List<string>();

            List<RsGenericDataDeclaration> dataDeclarations = await task.GetControllerDataByDataType(DataType);

            if (dataDeclarations.Count > 0)
            {
                foreach (RsGenericDataDeclaration item in dataDeclarations)
                {
                    if (task.IsValidRapidNameInTaskScope(item.Name))
                    {
                        names.Add(item.Name);
                        if (item.ModuleName == "ProcessData")
                        {
                            item.SetSyncToModuleSetting(SyncToModuleSetting.ProcDataModule);
                        }
                        else if (item.ModuleName == "CalibData")
                        {
                            item.SetSyncToModuleSetting(SyncToModuleSetting.CalibDataModule);
                        }
                        else
                        {
                            item.SetSyncToModuleSetting(SyncToModuleSetting.DefinedModule);
                        }
                        task.DataDeclarations.Add(item);
                    }
                }
            }

            return names;
        }

        private static void GetSyncableData(RsMoveInstruction MvInstr, ref Dictionary<string, RsInstructionParameter> declarations)
        {
            try
            {
                MotionType mType = MvInstr.GetMotionType();

                RsInstructionTemplate instructionTemplate = MvInstr.GetProcessTemplate().GetTemplate(mType);

                if (instructionTemplate == null)
                    return;

                PpInstructionParameters InstructionParameters = Helper.GetInstructionParameters(instructionTemplate, false);

                foreach (RsInstructionParameter InstructionParameter in InstructionParameters.GetSystemParamType())
                {
                    RsInstructionArgument InstructionArgument = MvInstr.InstructionArguments[InstructionParameter.Name];

                    if (InstructionArgument.Enabled && InstructionArgument.Value.Length > 0 && !declarations.ContainsKey(InstructionArgument.Value))
                    {
                        declarations.Add(InstructionArgument.Value, InstructionParameter);
                    }
                }

                foreach (RsInstructionParameter ip in InstructionParameters.GetSyncableParamType())
                {
                    RsInstructionArgument ia = MvInstr.InstructionArguments[ip.Name];

                    if (ia.Enabled && ia.Value.Length > 0 && !declarations.ContainsKey(ia.Value))
                    {
                        declarations.Add(ia.Value, ip);
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Warning, ex.Message);
            }
        }

        private static void GetSyncableData(RsActionInstruction ActInstr, ref Dictionary<string, RsInstructionParameter> declarations)
        {
            try
            {
                foreach (RsInstructionParameterGroup paramGrp in ((RsActionInstructionDescription)ActInstr.GetInstructionDescription()).InstructionParameterGroups)
                {
                    foreach (RsInstructionParameter ip in paramGrp.InstructionParameters)
                    {
                        if (ip.SyncReferencedData)
                        {
                            RsInstructionArgument ia = ActInstr.InstructionArguments[ip.Name];
                            if (!declarations.ContainsKey(ia.Value))
                            {
                                declarations.Add(ia.Value, ip);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Warning, ex.Message);
            }
        }

        public static PpInstructionParameters GetInstructionParameters(RsInstructionTemplate InstructionTemplate, bool ExcludeSystemParams)
        {
            PpInstructionParameters InstructionParams = new PpInstructionParameters(InstructionTemplate.Name);

            RsInstructionDescription instructionDescription = InstructionTemplate.GetInternalParentOfType<RsTask>().InstructionDescriptions[InstructionTemplate.Name];

            if (instructionDescription == null)
                return InstructionParams;

            for (int grpIndex = 0; grpIndex < instructionDescription.InstructionParameterGroups.Count; grpIndex++)
            {
                for (int paramIndex = 0; paramIndex < instructionDescription.InstructionParameterGroups[grpIndex].InstructionParameters.Count; paramIndex++)
                {
                    RsInstructionParameter InstructionParameter = instructionDescription.InstructionParameterGroups[grpIndex].InstructionParameters[paramIndex];

                    if (!IsSystemParamType(InstructionParameter) | !ExcludeSystemParams)
                    {
                        InstructionParams.InstructionParameters.Add(new PpInstructionParameter(InstructionParameter, grpIndex, paramIndex));
                    }
                }
            }
            return InstructionParams;
        }

        public static void ValidateInstructionTemplate(RsMoveInstruction MvInstr)
        {
            try
            {
                RsTask task = MvInstr.GetInternalParentOfType<RsTask>();

                if (task.ProcessDefinitions[MvInstr.ProcessDefinitionName] == null)
                {
                    RsInstructionTemplate instructionTemplate = GetInstructionTemplateByInstructionName(task, MvInstr.Name);

                    if (instructionTemplate != null)
                        ReapplyInstructionTemplate(MvInstr, instructionTemplate);
                }
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Warning, ex.Message);
            }
        }

        private static bool IsSystemParamType(RsInstructionParameter InstructionParameter)
        {
            string dataType = InstructionParameter.DataType.ToLower();

            if (dataType == "tooldata" | dataType == "wobjdata" | dataType == "jointtarget" | dataType == "robtarget")
            {
                return true;
            }
            return false;
        }

        private static RsInstructionTemplate GetInstructionTemplateByInstructionName(RsTask Task, string InstructionName)
        {
            RsInstructionTemplate instructionTemplate = null;

            foreach (RsProcessDefinition processDefinition in Task.ProcessDefinitions)
            {
                for (int index = 0; index < processDefinition.ProcessTemplates.Count; index++)
                {
                    RsProcessTemplate processTemplate = processDefinition.ProcessTemplates[index];

                    RsInstructionTemplate instTempl = processTemplate.GetTemplate(MotionType.Joint);

                    if (CheckIfMatch(Task, instTempl, InstructionName))
                    {
                        instructionTemplate = instTempl;
                        break;
                    }

                    instTempl = processTemplate.GetTemplate(MotionType.Linear);

                    if (CheckIfMatch(Task, instTempl, InstructionName))
                    {
                        instructionTemplate = instTempl;
                        break;
                    }

                    instTempl = processTemplate.GetTemplate(MotionType.Circular);

                    if (CheckIfMatch(Task, instTempl, InstructionName))
                    {
                        instructionTemplate = instTempl;
                        break;
                    }
                }
            }

            return instructionTemplate;
        }

        private static bool CheckIfMatch(RsTask Task, RsInstructionTemplate instTempl, string InstructionName)
        {
            if (instTempl == null)
                return false;

            RsInstructionDescription instDescr = Task.InstructionDescriptions[instTempl.Name];

            if (instDescr == null)
                return false;

            if (instDescr.Name == InstructionName)
                return true;

            return false;
        }

        public static void ReapplyInstructionTemplate(RsMoveInstruction moveInstruction, RsInstructionTemplate instructionTemplate)
        {
            RsInstructionArgument[] previousArguments = moveInstruction.InstructionArguments.ToArray();
            moveInstruction.SetInstructionTemplate(instructionTemplate);
            RsInstruction instruction = moveInstruction;
            foreach (RsInstructionArgument argument in previousArguments)
            {
                RsInstructionArgument newArgument;
                if (instruction.InstructionArguments.TryGetInstructionArgument(argument.Name, out newArgument))
                {
                    newArgument.Value = argument.Value;
                    newArgument.Enabled = argument.Enabled;
                }
            }
        }

        public static void ErrorLog(Exception exception)
        {
            Logger.AddMessage(new ExceptionLogMessage("Exception has occurred : DoubleClick to find more details", ApplicationFullName, exception));
        }

        public static void OutputLog(LogMessageSeverity Severity, string message)
        {
            if ((message != null) && (message != string.Empty))
            {
                Logger.AddMessage(new LogMessage(message, ApplicationFullName, Severity));
            }
        }

        public static void OutputLogDebug(LogMessageSeverity Severity, string message)
        {
#if DEBUG
            if ((message != null) && (message != string.Empty))
            {
                Logger.AddMessage(new LogMessage(message, ApplicationFullName, Severity));
            }
#endif
        }

        public static void OutputLog(LogMessageSeverity Severity, string controllerName, string message)
        {
            if ((controllerName != null) && (controllerName != string.Empty) && (message != null) && (message != string.Empty))
            {
                Logger.AddMessage(new LogMessage(controllerName + ": " + message, UIHelper.ApplicationFullName, Severity));
            }
        }

        public static void LogWarning(string warningMessage)
        {
            Helper.OutputLog(LogMessageSeverity.Warning, warningMessage);
        }

        public static RsInstruction GetPrevArcLInstruction(RsInstruction instruction)
        {
            RsInstruction result = null;

            if ((instruction != null) && (instruction.Parent != null))
            {
                result = ((RsPathProcedure)instruction.Parent).Instructions.TakeWhile(inst => inst != instruction).Reverse().Where(inst => inst.Name.StartsWith("ArcL")).FirstOrDefault();
            }

            return result;
        }

        public static string RemoveIndexNumber(string InString, out int IndexNumber)
        {
            IndexNumber = 0;
            string result = string.Empty;
            string IndexNoString = string.Empty;

            bool flag = true;

            if (InString.Length > 0)
            {
                string tempStr = InString.Trim();

                for (int count = tempStr.Length - 1; count >= 0; count--)
                {
                    if (char.IsDigit(tempStr[count]) & flag)
                    {
                        IndexNoString = IndexNoString + tempStr[count].ToString();
                    }
                    else
                    {
                        flag = false;
                        result = result + tempStr[count].ToString();
                    }
                }
            }

            if (IndexNoString.Length > 0)
            {

                IndexNumber = Convert.ToInt32(pvReverseString(IndexNoString));
            }

            return pvReverseString(result);
        }

        static private string pvReverseString(string In)
        {
            string result = string.Empty;
            if (In.Length > 0)
            {
                for (int Count = In.Length - 1; Count >= 0; Count--)
                {
                    result = result + In[Count].ToString();
                }
            }
            return result;
        }

        public static bool IsRobotStudioSimulationRunning()
        {
            if (Simulator.State == SimulationState.Running)
                return true;
            else
                return false;
        }

        public static RsTarget GetTargetFromInstruction(RsInstruction instruction)
        {
            try
            {
                RsPathProcedure proc = instruction.Parent as RsPathProcedure;
                if (proc == null)
                    return null;

                RsTask task = proc.Parent as RsTask;
                if (task == null)
                    return null;

                RsRobTarget rt = null;

                if (instruction.Name != "MoveAbsJ")
                {
                    if (instruction.InstructionArguments.Contains("ToPoint"))
                        rt = task.FindDataDeclarationsByType(typeof(RsRobTarget)).Cast<RsRobTarget>().Where(robtarget => robtarget.ModuleName == proc.ModuleName).Where(robtarget => robtarget.Name == instruction.InstructionArguments["ToPoint"].Value.ToString()).FirstOrDefault();
                }
                else
                {
                    rt = task.FindDataDeclarationsByType(typeof(RsRobTarget)).Cast<RsRobTarget>()
                        .Where(robtarget => robtarget.ModuleName == proc.ModuleName)
                        .Where(robtarget => robtarget.Name == instruction.InstructionArguments["ToJointPos"].Value.ToString()).FirstOrDefault();
                }


                if (rt == null)
                    return null;

                return task.FindTargetsByRobTarget(rt).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
            }

            return null;
        }

        #region "Simulation Helper"


        public static List<ProjectObject> GetTargetByInstruction(RsMoveInstruction instruction)
        {
            List<ProjectObject> result = new List<ProjectObject>();
            List<RsInstructionArgument> argList = new List<RsInstructionArgument>();

            // argList holds the arguments that are not JointTarget types, they pass into GetTargets(..) to look for sub-elements
            argList.Add(instruction.GetToPointArgument());
            argList.Add(instruction.GetCirPointArgument());
            argList.Add(instruction.GetViaPointArgument());

            foreach (RsInstructionArgument arg in argList)
            {
                List<RsTarget> tgts = GetTargets(instruction, arg) as List<RsTarget>;
                if (tgts.Any())
                    result.Add(tgts.First() as ProjectObject);
            }
            //Added to support joint movements
            RsInstructionArgument ToJointPos = instruction.GetToJointPosArgument();
            if (ToJointPos != null)
            {
                RsDataDeclaration tgtsj = GetTargets(instruction, ToJointPos) as RsDataDeclaration;
                if (tgtsj != null)
                    result.Add(tgtsj as RsJointTarget);
            }

            return result;
        }

        private static object GetTargets(RsMoveInstruction instruction, RsInstructionArgument targetArg)
        {
            List<RsTarget> result = new List<RsTarget>();

            if (targetArg != null)
            {
                RsPathProcedure mPath = instruction.Parent as RsPathProcedure;

                if (mPath != null)
                {
                    RsDataDeclaration foundDataDeclaration = Station.ActiveStation.ActiveTask.FindDataDeclarationFromModuleScope(targetArg.Value, mPath.ModuleName);

                    if (foundDataDeclaration != null)
                    {
                        if (targetArg.Equals(instruction.GetToJointPosArgument()))
                        {
                            return foundDataDeclaration;
                        }
                        else
                        {
                            result = Station.ActiveStation.ActiveTask.FindTargetsByRobTarget(foundDataDeclaration as RsRobTarget).ToList();
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        public static string UTF8ByteArrayToString(Byte[] characters)
        {
            return (new UTF8Encoding()).GetString(characters);
        }

        public static Byte[] StringToUTF8ByteArray(string xmlString)
        {
            return (new UTF8Encoding()).GetBytes(xmlString);
        }

        public static RsInstruction GetFirstEndInstruction(RsPathProcedure myPath)
        {
            RsInstruction firstInst = null;

            bool testInstComplete = false;

            for (int i = 0; i <= myPath.Instructions.Count - 1; i++)
            {
                RsInstruction tempinst = myPath.Instructions[i];
                if (!tempinst.Attributes.ContainsAttributeKey("ParentUID"))
                {
                    firstInst = tempinst;
                    testInstComplete = true;
                    break;
                }
            }

            if ((testInstComplete == false) & (myPath.Instructions.Count == 2))
                firstInst = myPath.Instructions[0];

            return firstInst;
        }

        public static MotionType GetMotionType(RsMoveInstruction inst)
        {
            RsMoveInstructionDescription MvInstrDescr = (RsMoveInstructionDescription)((RsTask)inst.Parent.Parent).InstructionDescriptions[inst.Name];

            if (MvInstrDescr != null)
            {
                return MvInstrDescr.MotionType;
            }
            return MotionType.Joint;
        }

        public static bool IsProcessTargets(RsTarget target)
        {
            switch (target.GetInstructionType())
            {
                case PpInstructionType.ProcStart:
                case PpInstructionType.ProcVia:
                case PpInstructionType.ProcEnd:
                    return true;

                default:
                    return false;
            }
        }

        public static double ToRadians(double AngleInDegree)
        {
            return ((AngleInDegree * System.Math.PI) / 180.0);
        }

        public static string[] GetDataNamesByDataType(DRAVEVIO.Robotics.Controllers.RapidDomain.Task tk, string dataTypeName)
        {
            RapidSymbolSearchProperties SearchProperty = RapidSymbolSearchProperties.CreateDefault();
            RapidSymbolSearchProperties SearchProperty2 = RapidSymbolSearchProperties.CreateDefault();

            SearchProperty.Types = SymbolTypes.Constant | SymbolTypes.Variable | SymbolTypes.Persistent;
            SearchProperty.InUse = false;
            SearchProperty.Recursive = true;
            SearchProperty.SearchMethod = SymbolSearchMethod.Scope;

            SearchProperty2.Types = SymbolTypes.Constant | SymbolTypes.Variable | SymbolTypes.Persistent;
            SearchProperty2.InUse = false;
            SearchProperty2.Recursive = true;
            SearchProperty2.SearchMethod = SymbolSearchMethod.Block;

            List<string> names = new List<string>();

            DRAVEVIO.Robotics.Controllers.RapidDomain.RapidSymbol[] symbols = tk.SearchRapidSymbol(SearchProperty, dataTypeName, string.Empty);
            DRAVEVIO.Robotics.Controllers.RapidDomain.RapidSymbol[] symbolsForProg = tk.SearchRapidSymbol(SearchProperty2, dataTypeName, string.Empty);

            foreach (DRAVEVIO.Robotics.Controllers.RapidDomain.RapidSymbol sym in symbols)
            {
                names.Add(sym.Name);
            }

            foreach (DRAVEVIO.Robotics.Controllers.RapidDomain.RapidSymbol sym in symbolsForProg)
            {
                names.Add(sym.Name);
            }

            return names.ToArray();
        }

        public static List<string> GetExcludedPartList(Station stn)
        {
            List<string> excludePartIDs = new List<string>();

            try
            {
                for (int attachedIndex = 0; attachedIndex < stn.Attachments.Count; attachedIndex++)
                {
                    Attachment attacheObj = stn.Attachments[attachedIndex];

                    if (IsPartAttachedToRobot(attacheObj))
                    {
                        ProjectObject parentObject = attacheObj.AttachmentChild;

                        //Add attached part
                        if (!excludePartIDs.Contains(parentObject.UniqueId))
                            excludePartIDs.Add(parentObject.UniqueId);

                        //add children of attached part
                        foreach (ProjectObject existObj in parentObject.Children)
                        {
                            if ((existObj.Name.Length > 0) && (!excludePartIDs.Contains(existObj.UniqueId)))
                            {
                                excludePartIDs.Add(existObj.UniqueId);

                                if (existObj.Children != null)
                                {
                                    //attached object child
                                    foreach (ProjectObject existObj2 in existObj.Children)
                                    {
                                        if ((existObj2.Name.Length > 0) && (!excludePartIDs.Contains(existObj2.UniqueId)))
                                        {
                                            excludePartIDs.Add(existObj2.UniqueId);

                                            //sub children
                                            if (existObj2.Children != null)
                                            {
                                                foreach (ProjectObject existObj3 in existObj2.Children)
                                                {
                                                    if ((existObj3.Name.Length > 0) && (!excludePartIDs.Contains(existObj3.UniqueId)))
                                                    {
                                                        excludePartIDs.Add(existObj3.UniqueId);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog(ex);
            }

            return excludePartIDs;
        }

        private static bool IsPartAttachedToRobot(Attachment AttachedObject)
        {
            bool result = false;

            try
            {
                ProjectObject AttachedChild = AttachedObject.AttachmentChild;
                ProjectObject AttachedParent = AttachedObject.AttachmentParent;

                if (AttachedParent.TypeDisplayName == "Part" && AttachedParent.Parent.TypeDisplayName == "Mechanism")
                {
                    Mechanism parentMechanism = (Mechanism)AttachedParent.Parent;

                    if (parentMechanism.MechanismType == MechanismType.Device || parentMechanism.MechanismType == MechanismType.Robot)
                    {
                        if (AttachedChild.TypeDisplayName == "Part" || AttachedChild.TypeDisplayName == "Mechanism")
                        {
                            result = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog(ex);
            }

            return result;
        }

        public static string[] GetMatchedStrings(string str, string[] inpStrings)
        {
            List<string> matchedStrs = new List<string>();

            foreach (string i in inpStrings)
            {
                if (i.StartsWith(str))
                {
                    matchedStrs.Add(i);
                }
            }

            return matchedStrs.ToArray();
        }

        public static bool IsProsessSectionAvailable(Part part)
        {
            if (part == null)
                return false;

            string[] keys = GetMatchedStrings("PS_", part.Attributes.GetAttributeKeys());

            string key, value;

            if (IsProsessSectionAvailable(part, out key, out value, keys))
                return true;

            return false;
        }

        public static bool IsProsessSectionAvailable(Part part, out string key, out string value)
        {
            string[] keys = GetMatchedStrings("PS_", part.Attributes.GetAttributeKeys());

            key = value = string.Empty;

            if (IsProsessSectionAvailable(part, out key, out value, keys))
                return true;

            return false;
        }

        private static bool IsProsessSectionAvailable(Part part, out string key, out string value, string[] matchedStrings)
        {
            key = value = string.Empty;

            foreach (string k in matchedStrings.ToList())
            {
                key = k.Substring(3);

                if (StationHelper.GetObjectFromUniqueId(key).FirstOrDefault() != null)
                {
                    value = part.Attributes[k].ToString();

                    if (StationHelper.GetObjectFromUniqueId(value).FirstOrDefault() != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static List<Wire> AddWireCollection(Part part)
        {
            List<Wire> wire = new List<Wire>();

            foreach (Body body in part.Bodies)
            {
                foreach (Wire wi in body.Wires)
                    wire.Add(wi);
            }
            return wire;
        }

        /// <summary>
        /// Search the closest Part to the Wires
        /// </summary>
        public static Part FindClosestPartToWirePart(Station Stn, Part WirePart)
        {
            Color clr;
            return FindClosestPartToWirePart(Stn, WirePart, out clr);
        }

        /// <summary>
        /// Search the closest Part to the Wires
        /// </summary>
        public static Part FindClosestPartToWirePart(Station Stn, Part WirePart, out Color FaceColor)
        {
            FaceColor = Color.Yellow;
            Part closestPart = null;
            Vector3 wirePosition = WirePart.Bodies[0].Wires[0].GetVertices()[0].Position;
            double distace = double.MaxValue;
            Face closestFace;

            foreach (Part P in Stn.FindGraphicComponentsByType(typeof(Part)))
            {
                if (P.HasGeometry && P.Bodies.Count > 0 && (P.Bodies[0].Wires.Count == 0))
                {
                    Vector3 pointOnSuface;
                    Vector3 outNormal;
                    if (P.TryGetNormalToSurface(wirePosition, out pointOnSuface, out outNormal, out closestFace))
                    {
                        if (wirePosition.Distance(pointOnSuface) < distace)
                        {
                            distace = wirePosition.Distance(pointOnSuface);
                            closestPart = P;
                            FaceColor = ((closestFace != null) ? closestFace.Color : closestPart.Color);
                            if (wirePosition.Distance(pointOnSuface) < 0.001)
                                break;
                        }
                    }
                }
            }
            return closestPart;
        }

        public static GraphicControl GetGraphicControl()
        {
            foreach (Window WindowObj in UIEnvironment.Windows)
            {
                if (WindowObj.Control is GraphicControl)
                {
                    return (GraphicControl)WindowObj.Control;
                }
            }
            return null;
        }

        public static string RemoveInvalidCharsInRapidName(string name)
        {
            string result = name;
            char[] invalidChars = new char[] { '-', '+', '/', '*', '%' };
            foreach (char c in invalidChars)
                result = result.Replace(c, '_');

            return result;
        }

    }
}
