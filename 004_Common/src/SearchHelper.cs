/*
 * Builds and inspects arc search instructions in a path procedure. GetSearchMoveInstruction
 * filters a task's move instruction template into a PpSearchInstructionTemplate whose
 * EnabledInstructionArguments holds PpExtendedInstructionArgument entries. Other methods walk
 * Path.Instructions by index to number searches, decide whether a search is the first after a
 * PDispSet or PDispOff, find the last search move, and remove a following PDispSet inside an undo
 * step. Factory methods create PDispOff, ActSmarTac and PDispSet action instructions from the
 * first template of each description. GetGetInitialTargetFrame and CalcRotAngle derive a starting
 * frame from the tool geometry.
 */
using System.Collections.Generic;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;
using System;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    /// <summary>
    /// PpSearchInstructionTemplate
    /// </summary>
    public class PpSearchInstructionTemplate
    {
        /// <summary>
        /// GetSearchMoveInstruction fills this from the template's grandparent name and
        /// TemplateName from its parent name.
        /// </summary>
        public string DefinitionName;
        public string TemplateName;        
        public PpSearchType SearchType;
        public MotionType MotionType = MotionType.Linear;
        /// <summary>
        /// Stays empty unless GetSearchMoveInstruction finds a via parameter of data type
        /// robtarget.
        /// </summary>
        public string ViaPointArgName = string.Empty;
        /// <summary>
        /// Starts true; GetSearchMoveInstruction sets it to false only when it adds the wire
        /// switch.
        /// </summary>
        public bool IsGasCupSearch = true;       // search with or without wire
        /// <summary>
        /// Holds only the arguments kept by the filter in GetSearchMoveInstruction;
        /// GetArgumentByName searches this list.
        /// </summary>
        public List<PpExtendedInstructionArgument> EnabledInstructionArguments = new List<PpExtendedInstructionArgument>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="DefinitionName">Name</param>
        /// <param name="TemplateName">Name</param>
        public PpSearchInstructionTemplate(string DefinitionName, string TemplateName)
        {
            this.DefinitionName = DefinitionName;
            this.TemplateName = TemplateName;
        }

        public PpExtendedInstructionArgument GetArgumentByName(string ArgumentName)
        {
            // Linear scan with an exact, case-sensitive name match; on duplicate names the first
            // entry wins, and no match gives null.
            foreach (PpExtendedInstructionArgument Argument in EnabledInstructionArguments)
            {
                if (Argument.Name == ArgumentName)
                    return Argument;
            }
            return null;
        }

        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString()
        {
            // Example: a Normal search with IsGasCupSearch true on definition "Def" yields "Def :
            // GasCup Search"; any other search type returns the bare name.
            if (SearchType == PpSearchType.Normal && IsGasCupSearch)
                return DefinitionName + " : GasCup Search";
            else if (SearchType == PpSearchType.Normal)
                return DefinitionName + " : Wire Search";
            else
                return DefinitionName;
        }
    }

    /// <summary>
    /// PpExtendedInstructionArgument
    /// </summary>
    public class PpExtendedInstructionArgument
    {
        public string Name { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
        public string DataType { get; set; } = string.Empty;
        public bool SyncReferencedData { get; set; } = false;
        public bool Optional { get; set; } = false;
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// Null by default; neither constructor nor Copy sets it.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<string> Values { get; set; } = null;

        public PpExtendedInstructionArgument() { }
        public PpExtendedInstructionArgument(string Name, string Value, string DataType,
                    bool SyncReferencedData, bool Optional, bool Enabled)
        {
            this.Name = Name;
            this.Value = Value;
            this.DataType = DataType;
            this.SyncReferencedData = SyncReferencedData;
            this.Optional = Optional;
            this.Enabled = Enabled;
        }

        public PpExtendedInstructionArgument Copy()
        {
            // Copies the six scalar properties through the full constructor, so Values on the copy
            // is left null.
            return new PpExtendedInstructionArgument(this.Name, this.Value, this.DataType, this.SyncReferencedData, this.Optional, this.Enabled);
        }

        public bool Equals(PpExtendedInstructionArgument Object)
        {
            // Only Name and Value decide equality; DataType and the three flags are ignored. The
            // argument must not be null, since its members are read directly.
            if ((this.Name == Object.Name) &&
                (this.Value == Object.Value))
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// SearchHelper
    /// </summary>
    public static class SearchHelper
    {
        /// <summary>
        /// GetSearchMoveInstruction
        /// </summary>
        /// <param name="task">your task</param>
        /// <param name="InstructionTemplate">your insturction template</param>
        /// <param name="AddWireArgument">AddWireArgument</param>
        /// <returns>returns the PpSearchInstructionTemplate by given RsTask and RsInstructionTemplate</returns>
        public static PpSearchInstructionTemplate GetSearchMoveInstruction(RsTask task, RsInstructionTemplate InstructionTemplate, bool AddWireArgument)
        {
            // The template is created before any checks, so every early exit still returns an
            // object carrying both names.
            PpSearchInstructionTemplate returnTemplate = new PpSearchInstructionTemplate(InstructionTemplate.Parent.Parent.Name, InstructionTemplate.Parent.Name);

            // Without a matching description the template keeps no arguments and IsGasCupSearch
            // true, which the check at the end turns into null when AddWireArgument is set.
            if (!task.InstructionDescriptions.Contains(InstructionTemplate.Name)) return returnTemplate;
            RsInstructionDescription instructionDescription = task.InstructionDescriptions[InstructionTemplate.Name];
            // Only move instruction descriptions are inspected, recognised by their display-name
            // string; for any other kind the template comes back without arguments.
            if (instructionDescription.TypeDisplayName == "RsMoveInstructionDescription")
            {
                foreach (object oInstructionParameterGroup in ((RsMoveInstructionDescription)instructionDescription).InstructionParameterGroups)
                {                
                    foreach (RsInstructionParameter InstructionParameter in ((RsInstructionParameterGroup)oInstructionParameterGroup).InstructionParameters)
                    {
                        RsInstructionArgument Argument = TryGetsInstructionTemplateArgument(InstructionTemplate, InstructionParameter.Name);
                        // Parameters that the instruction template has no argument for are skipped
                        // entirely.
                        if (Argument == null) continue;

                        // The via robtarget is only remembered by name and is never added to the
                        // argument list.
                        if ((InstructionParameter.PointType == RsPointType.Via) && ((InstructionParameter.DataType.ToLower()) == "robtarget"))
                        {
                            returnTemplate.ViaPointArgName = InstructionParameter.Name;
                        }
                        // remove optional arguments like: "\Wire", ""\MaxSpeed", "\MinSpeed"
                        else if (InstructionParameter.DataType == "switch")
                        {
                            // The wire switch is kept only when a wire search is requested, which
                            // also marks the template as a wire search; all other switches are
                            // kept whatever AddWireArgument is. Switches are stored with an empty
                            // Value and carry the template argument's Enabled state.
                            if (AddWireArgument && (InstructionParameter.Name.ToLower() == "wire"))
                            {
                                returnTemplate.IsGasCupSearch = false;
                                returnTemplate.EnabledInstructionArguments.Add(new PpExtendedInstructionArgument(InstructionParameter.Name, string.Empty,
                                    InstructionParameter.DataType, InstructionParameter.SyncReferencedData, InstructionParameter.Optional, Argument.Enabled));
                            }
                            else if (InstructionParameter.Name.ToLower() != "wire")
                            {
                                returnTemplate.EnabledInstructionArguments.Add(new PpExtendedInstructionArgument(InstructionParameter.Name, string.Empty,
                                        InstructionParameter.DataType, InstructionParameter.SyncReferencedData, InstructionParameter.Optional, Argument.Enabled));
                            }
                        }
                        // remove optional arguments like: "\Conc", "\Corr", "\WeaveC", "\Rep"
                        // remove rest arguments like: "Tool", "Wobj"
                        else if (Argument.Enabled && (InstructionParameter.DataType.ToLower() != "tooldata") && (InstructionParameter.DataType.ToLower() != "wobjdata"))
                        {
                            // Non-switch arguments survive only when enabled in the template and
                            // not of tooldata or wobjdata type; their Value is copied from the
                            // template argument.
                            returnTemplate.EnabledInstructionArguments.Add(new PpExtendedInstructionArgument(InstructionParameter.Name, Argument.Value,
                                    InstructionParameter.DataType, InstructionParameter.SyncReferencedData, InstructionParameter.Optional, Argument.Enabled));
                        }
                    }                
                }
            }

            // Example: AddWireArgument is true but no parameter named wire was found, so
            // IsGasCupSearch is still true and the caller receives null instead of a template.
            if (AddWireArgument && returnTemplate.IsGasCupSearch)
                returnTemplate = null;

            return returnTemplate;
        }

        private static RsInstructionArgument TryGetsInstructionTemplateArgument(RsInstructionTemplate InstructionTemplate, string ArgumentName)
        {
            RsInstructionArgument ReturnArgument = null;
            // Returns the first argument whose name matches exactly (case-sensitive), or null when
            // none does.
            foreach (RsInstructionArgument CurrentArgument in InstructionTemplate.InstructionArguments.ToArray())
            {
                if (ArgumentName == CurrentArgument.Name)
                {
                    ReturnArgument = CurrentArgument;
                    break;
                }
            }
            return ReturnArgument;
        }

        /// <summary>
        ///  Returns the next search number by returning the count auf present seach instructions, if 
        ///  there are no search instructions the count is 1 and returned
        ///  Goes through all instruction til end index and increments the return value for search instructions and 
        ///  return them
        /// </summary>
        /// <param name="Path">Selected instruction to insert after or before</param>
        /// <param name="EndIndex">last index to count</param>
        /// <param name="IsFirstSearch">the first search actvates the measurments, every following not</param>
        /// <returns>Returns the next search number by returning the count auf present seach instructions</returns>
        public static int GetSearchInstructionIndex(RsPathProcedure Path, int EndIndex, out bool IsFirstSearch)
        {
            // Counting starts at 1, so a path with no earlier searches yields 1. Example: two
            // search moves at or before EndIndex give 3. The loop includes EndIndex, so it must be
            // a valid index into Path.Instructions.
            int SearchIndex = 1;
            IsFirstSearch = true;
            for (int InstrIndex = 0; InstrIndex <= EndIndex; InstrIndex++)
            {
                // A move counts as a search when its process template's parent name contains
                // "search" in any letter case.
                if (Path.Instructions[InstrIndex] is RsMoveInstruction moveInstruction)
                {
                    RsProcessTemplate procTemplate = moveInstruction.GetProcessTemplate();
                    if ((procTemplate != null) && procTemplate.Parent.Name.ToLower().Contains("search"))
                        SearchIndex++;
                }
                else if (Path.Instructions[InstrIndex] is RsActionInstruction actInstruction)
                {
                    // The last PDispOff or PDispSet at or before EndIndex decides the flag:
                    // PDispOff clears it, PDispSet sets it again. Search moves do not change it
                    // here.
                    RsInstructionDescription instrDescr = actInstruction.GetInstructionDescription();
                    if (instrDescr.Name == "PDispOff")
                        IsFirstSearch = false;
                    else if (instrDescr.Name == "PDispSet")
                        IsFirstSearch = true;
                }                
            }
            return SearchIndex;
        }

        /// <summary>
        /// Returns the default name for the next search
        /// </summary>
        /// <param name="InstructionBefore">Instruction before this one</param>
        /// <returns> Returns e.g. Path_1_S1</returns>
        public static string GetDefaultSearchName(RsInstruction InstructionBefore)
        {
            // Is null, is the first instruction
            if (InstructionBefore == null)
                return "Search";

            // The path and the index of InstructionBefore are looked up, and counting includes
            // InstructionBefore itself.
            RsPathProcedure Path = InstructionBefore.GetInternalParentOfType<RsPathProcedure>();
            int PathIndex = InstructionBefore.GetPathInstructionIndex();
            int SearchIndex = 1;
            for (int InstrIndex = 0; InstrIndex <= PathIndex; InstrIndex++)
            {
                if (Path.Instructions[InstrIndex] is RsMoveInstruction moveInstruction)
                {
                    RsProcessTemplate procTemplate = moveInstruction.GetProcessTemplate();
                    if ((procTemplate != null) && procTemplate.Parent.Name.ToLower().Contains("search"))
                        SearchIndex++;
                }
            }
            // Example: in a path named "Weld" with one earlier search move, the result is
            // "Weld_S2".
            return Path.Name + "_S" + SearchIndex.ToString();
        }

        public static bool IsFirstSearch(RsInstruction InstructionBefore)
        {
            bool IsFirstSearch = true;
            // Is null, is the first instruction
            if (InstructionBefore == null)
                return true;

            RsPathProcedure Path = InstructionBefore.GetInternalParentOfType<RsPathProcedure>();
            int PathIndex = InstructionBefore.GetPathInstructionIndex();
            for (int InstrIndex = 0; InstrIndex <= PathIndex; InstrIndex++)
            {
                if (Path.Instructions[InstrIndex] is RsMoveInstruction moveInstruction)
                {
                    RsProcessTemplate procTemplate = moveInstruction.GetProcessTemplate();
                    // Unlike GetSearchInstructionIndex, a search move also clears the flag here.
                    // Example: PDispSet then a search move gives false; a search move then
                    // PDispSet gives true.
                    if ((procTemplate != null) && procTemplate.Parent.Name.ToLower().Contains("search"))
                        IsFirstSearch = false;
                }
                 else if (Path.Instructions[InstrIndex] is RsActionInstruction actInstruction)
                {
                    RsInstructionDescription instrDescr = actInstruction.GetInstructionDescription();
                    if (instrDescr.Name == "PDispOff")
                        IsFirstSearch = false;
                    else if (instrDescr.Name == "PDispSet")
                        IsFirstSearch = true;
                }
                
            }
            return IsFirstSearch;
        }

        public static RsMoveInstruction GetLastSearchInstruction(RsInstruction PresentInstruction)
        {
            // Is null, is the first instruction
            if (PresentInstruction == null)
                return null;

            RsMoveInstruction moveInstructionBefore = PresentInstruction as RsMoveInstruction;

            // Present instruction is supported search instruction --> nothing todo!
            if ((moveInstructionBefore != null) && (moveInstructionBefore!.GetInstructionType() == PpInstructionType.Search))
                return moveInstructionBefore;

            int PathIndex = PresentInstruction.GetPathInstructionIndex();
            RsPathProcedure Path = PresentInstruction.GetInternalParentOfType<RsPathProcedure>();

            // go through previous path to find last search instruction
            for (int InstrIndex = PathIndex; InstrIndex >= 0; InstrIndex--)
            {
                // The backward walk starts at the present instruction. A PDispOff or a move whose
                // display name contains "Arc" closes the search block and yields null; other
                // action instructions are passed over at any distance.
                if (Path.Instructions[InstrIndex] is RsActionInstruction ActInstr)
                {
                    // end of search
                    if (ActInstr.GetInstructionDescription().Name == "PDispOff")
                        return null;
                }
                else if (Path.Instructions[InstrIndex].TypeDisplayName == "RsMoveInstruction")
                {
                    RsMoveInstruction MoveInstr = (RsMoveInstruction)Path.Instructions[InstrIndex];
                    // end of search
                    if (MoveInstr.DisplayName.Contains("Arc"))
                        return null;
                    // supported search move instruction found
                    if (MoveInstr.GetInstructionType() == PpInstructionType.Search)
                        return MoveInstr;
                }
                else if (InstrIndex < PathIndex - 3)
                {
                    // allow up to 3 other instructions between
                    return null;
                }
            }
            return null;
        }

        public static RsActionInstruction CreatePDispOffInstruction(RsTask Task)
        {
            RsActionInstruction NewActiveInstruction = null;
            RsActionInstructionDescription PDispOffActionDescription = Task.GetRsActionInstructionDescription("PDispOff");
            // Yields null when the task has no PDispOff description or it has no templates;
            // otherwise the first template is used.
            if ((PDispOffActionDescription != null) && (PDispOffActionDescription.InstructionTemplates.Count > 0))
            {
                RsInstructionTemplate PDispOfffTemplate = PDispOffActionDescription.InstructionTemplates[0];
                NewActiveInstruction = new RsActionInstruction(Task, PDispOffActionDescription.Name, PDispOfffTemplate.Name);
            }
            return NewActiveInstruction;
        }

        public static RsActionInstruction Create_ActSmarTac_Instruction(RsTask Task, bool UseWire)
        {
            RsActionInstruction NewActiveInstruction = null;
            RsActionInstructionDescription PDispOffActionDescription = Task.GetRsActionInstructionDescription("ActSmarTac");
            if ((PDispOffActionDescription != null) && (PDispOffActionDescription.InstructionTemplates.Count > 0))
            {
                RsInstructionTemplate PDispOfffTemplate = PDispOffActionDescription.InstructionTemplates[0];
                NewActiveInstruction = new RsActionInstruction(Task, PDispOffActionDescription.Name, PDispOfffTemplate.Name);
                // Only an argument named wire (any letter case) is touched, enabled exactly when
                // UseWire is true; all other arguments keep their template defaults.
                for (int Index = 0; Index < NewActiveInstruction.InstructionArguments.Count; Index++)
                {
                    if (NewActiveInstruction.InstructionArguments[Index].Name.ToLower() == "wire")
                        NewActiveInstruction.InstructionArguments[Index].Enabled = UseWire;
                }
            }
            return NewActiveInstruction;
        }

        public static RsActionInstruction CreatePDispSetInstruction(RsTask Task, string DispFrame)
        {
            RsActionInstruction NewActiveInstruction = null;
            RsActionInstructionDescription PDispSetActionDescription = Task.GetRsActionInstructionDescription("PDispSet");
            if ((PDispSetActionDescription != null) && (PDispSetActionDescription.InstructionTemplates.Count > 0))
            {
                RsInstructionTemplate PDispSetTemplate = PDispSetActionDescription.InstructionTemplates[0];
                NewActiveInstruction = new RsActionInstruction(Task, PDispSetActionDescription.Name, PDispSetTemplate.Name);
                // The frame name goes into the first argument, so the PDispSet template needs at
                // least one argument.
                NewActiveInstruction.InstructionArguments[0].Value = DispFrame;
            }
            return NewActiveInstruction;
        }

        public static bool DeleteNextPDispSetInstruction(RsInstruction Instr, string UndoStepName)
        {
            bool HasDeleteFrameActuation = false;
            if (Instr == null) return HasDeleteFrameActuation;

            RsPathProcedure path = Instr.GetInternalParentOfType<RsPathProcedure>();
            int PathInstrIndex = Instr.GetPathInstructionIndex();
            RsInstruction pDispSetInst = null;
            // Scans forward from Instr's own index. Later non-search moves are skipped at any
            // distance, while a search move stops the scan. Other instructions stop it beyond four
            // positions or when named PDispOff. Example: Instr at index 5, a non-move at index 10
            // ends the scan, a non-search move at index 12 is passed over.
            for (int index = PathInstrIndex; index < path.Instructions.Count; index++)
            {
                // skip following move instructions, stop at the next search move instruction
                if ((index > PathInstrIndex) && (path.Instructions[index].TypeDisplayName == "RsMoveInstruction"))
                {
                    if( ((RsMoveInstruction)path.Instructions[index]).GetInstructionType() != PpInstructionType.Search )
                        continue;
                    else
                        break;
                }
                // do not delete through instructions or next PDisp instruction
                if ((index > PathInstrIndex + 4) ||
                    path.Instructions[index].Name.Contains("PDispOff"))
                    break;
                if (path.Instructions[index].Name.Contains("PDispSet"))
                {
                    pDispSetInst = path.Instructions[index];
                    break;
                }
            }

            if (pDispSetInst != null)
            {
                // The removal is wrapped in an undo step named UndoStepName, and true is returned
                // only when a PDispSet was found and removed.
                ArcHelperFunctions.WithUndoAppend(UndoStepName, () =>
                {
                    path.Instructions.Remove(pDispSetInst);
                });  
                HasDeleteFrameActuation = true;
            }
            return HasDeleteFrameActuation;
        }

        public static Matrix4 GetGetInitialTargetFrame(Matrix4 SearchReference, ProcessPacToolGeometryProperties ToolGeometryProperties, Vector3 Target_xv)
        {
            Matrix4 retFrame = Matrix4.Identity;
            // GetActiveClearance supplies the distance used by CalcRotAngle in both branches.
            double ClearDistance = ToolGeometryProperties.GetActiveClearance();

            if (ToolGeometryProperties.GasCupSearchActive)
            {
                Vector3 GasCupData = ToolGeometryProperties.GetActiveGasCupData();
                double RotAngle = CalcRotAngle(GasCupData, ClearDistance, ToolGeometryProperties.WireDiameter / 2, true);
                double Radius = System.Math.Sqrt(GasCupData.x * GasCupData.x + GasCupData.y * GasCupData.y);

                // Gas cup search: the offset (Radius, 0, -GasCupData.z) is applied to the search
                // reference, then the frame is rotated about the reference's y axis through the
                // reference origin.
                retFrame = SearchReference.GetMatrixOffsetAngleXYS(new Vector3(Radius, 0, -GasCupData.z), new Vector3());
                retFrame.Rotate(SearchReference.Translation, new Vector3(SearchReference.y), RotAngle);
            }
            else
            {
                double RotAngle = CalcRotAngle(ToolGeometryProperties.GetActiveGasCupData(), ClearDistance, ToolGeometryProperties.WireDiameter / 2, false);
                // Wire search: the offset is the wire radius along x only, and the rotation about
                // the reference's y axis passes through the offset point itself.
                retFrame = SearchReference.GetMatrixOffsetAngleXYS(new Vector3(ToolGeometryProperties.WireDiameter / 2, 0, 0), new Vector3());
                retFrame.Rotate(retFrame.Translation, new Vector3(SearchReference.y), RotAngle);
            }

            // Create frame from z vect and given x vect
            return ArcHelperFunctions.CreateMatrixFrom_ZX_vect(retFrame.Translation, Target_xv, new Vector3(retFrame.z));
        }

        private static double CalcRotAngle(Vector3 GasCupData, double ClearDistance, double WireRadius, bool IsGasCupSearch)
        {
            // Treats the gas cup data as a right triangle: the xy distance is one leg, z the
            // other, c the hypotenuse, and angleA the angle at the z leg.
            double Radius = System.Math.Sqrt(GasCupData.x * GasCupData.x + GasCupData.y * GasCupData.y);

            double angleA = System.Math.Atan(Radius / GasCupData.z);
            double c = System.Math.Sqrt(GasCupData.z * GasCupData.z + Radius * Radius);
            double angleB, b, angleC;
            if (IsGasCupSearch)
            {
                // The value in angleB is a length, clearance plus wire radius, capped at Radius so
                // it stays below c and the square root is real. atan(angleB / b) equals
                // asin(angleB / c). Example: data (0.006, 0.008, 0.02), clearance 0.002, wire
                // radius 0.0006 give Radius 0.01, angleA ≈ 0.4636, c ≈ 0.02236, angleC ≈ 0.1166,
                // result ≈ 0.347 rad.
                angleB = ClearDistance + WireRadius;
                if (angleB > Radius) angleB = Radius;
                b = System.Math.Sqrt(c * c - angleB * angleB);
                angleC = System.Math.Atan(angleB / b);
                return angleA - angleC;
            }
            else
            {
                // For wire search the length is clearance minus wire radius, capped at z, and its
                // angle is added. Same example: 0.0014 gives angleBeta ≈ 0.0626, result ≈ 0.526
                // rad.
                angleB = ClearDistance - WireRadius;
                if (angleB > GasCupData.z) angleB = GasCupData.z;
                b = System.Math.Sqrt(c * c - angleB * angleB);
                double angleBeta = System.Math.Atan(angleB / b);
                return angleA + angleBeta;
            }
        }
    }
}
