using System;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.ProcessPac
{
    /// <summary>
    /// PpInstructionArgumentData
    /// </summary>
    public class PpInstructionArgumentData
    {
        /// <summary>
        /// Type Switch
        /// </summary>
        public const string TypeSwitch = "switch";
        /// <summary>
        /// Type JointTarget
        /// </summary>
        public const string TypeJointTarget = "jointtarget";
        /// <summary>
        /// Type RobTarget
        /// </summary>
        public const string TypeRobTarget = "robtarget";
        /// <summary>
        /// Type WobjData
        /// </summary>
        public const string TypeWObjData = "wobjdata";
        /// <summary>
        /// Type ToolData
        /// </summary>
        public const string TypeToolData = "tooldata";
        /// <summary>
        /// Type Tasks
        /// </summary>
        public const string TypeTasks = "tasks";
        /// <summary>
        /// Type SyncIndent
        /// </summary>
        public const string TypeSyncIdent = "syncident";
        /// <summary>
        /// Type SpeedData
        /// </summary>
        public const string TypeSpeedData = "speeddata";
        /// <summary>
        /// Type ZoneData
        /// </summary>
        public const string TypeZoneData = "zonedata";
        /// <summary>
        /// Type Num
        /// </summary>
        public const string TypeNum = "num";
        /// <summary>
        /// Type String
        /// </summary>
        public const string TypeString = "string";
        /// <summary>
        /// Type IdentNo
        /// </summary>
        public const string TypeIdentNo = "identno";
        /// <summary>
        /// Type Pose
        /// </summary>
        public const string TypePose = "pose";
        /// <summary>
        /// Type Pos
        /// </summary>
        public const string TypePos = "pos";
        /// <summary>
        /// Type WeldData
        /// </summary>
        public const string TypeWeldData = "welddata";
        /// <summary>
        /// Type WeaveData
        /// </summary>
        public const string TypeWeaveData = "weavedata";
        /// <summary>
        /// Type TrackData
        /// </summary>
        public const string TypeTrackData = "trackdata";
        /// <summary>
        /// Type SeamData
        /// </summary>
        public const string TypeSeamData = "seamdata";
        /// <summary>
        /// Type MenuData
        /// </summary>
        public const string TypeMenuData = "menudata";
        /// <summary>
        /// Type PartData
        /// </summary>
        public const string TypePartData = "partdata";
        /// <summary>
        /// Type AdvPartData
        /// </summary>
        public const string TypeAdvPartData = "partadv";

        /// <summary>
        /// Parameter name: Wire
        /// </summary>
        public const string ParNameWire = "Wire";
        /// <summary>
        /// Parameter name: SeamName
        /// </summary>
        public const string ParNameSeamName = "SeamName";
        /// <summary>
        /// Parameter name: Tool
        /// </summary>
        public const string ParNameTool = "Tool";
        /// <summary>
        /// Parameter name: Wobj
        /// </summary>
        public const string ParNameWobj = "Wobj";
        /// <summary>
        /// Parameter name: DispFrame
        /// </summary>
        public const string ParNameDispFrame = "DispFrame";
        /// <summary>
        /// Parameter name: RefFrame
        /// </summary>
        public const string ParNameRefFrame = "RefFrame";
        /// <summary>
        /// Parameter name: RefVectX
        /// </summary>
        public const string ParNameRefVectX = "RefVectX";
        /// <summary>
        /// Parameter name: RefVectY
        /// </summary>
        public const string ParNameRefVectY = "RefVectY";
        /// <summary>
        /// Parameter name: RefVectZ
        /// </summary>
        public const string ParNameRefVectZ = "RefVectZ";
        /// <summary>
        /// Parameter name: ToPoint
        /// </summary>
        public const string ParNameToPoint = "ToPoint";
        /// <summary>
        /// Parameter name: CirPoint
        /// </summary>
        public const string ParNameCircPoint = "CirPoint";
        /// <summary>
        /// Parameter name: ID
        /// </summary>
        public const string ParNameID = "ID";
        /// <summary>
        /// Parameter name: Speed
        /// </summary>
        public const string ParNameSpeed = "Speed";
        /// <summary>
        /// Parameter name: Zone
        /// </summary>
        public const string ParNameZone = "Zone";
        /// <summary>
        /// Parameter name: SearchName
        /// </summary>
        public const string ParNameSearchName = "SearchName";
        /// <summary>
        /// Parameter name: MeasureName
        /// </summary>
        public const string ParNameMeasureName = "MeasureName";
        /// <summary>
        /// Parameter name: SchSpeed
        /// </summary>
        public const string ParNameSchSpeed = "SchSpeed";
        /// <summary>
        /// Parameter name: SetupRadius
        /// </summary>
        public const string ParNameSetupRadius = "SetupRadius";
        /// <summary>
        /// Parameter name: NomWidth
        /// </summary>
        public const string ParNameNomWidth = "NomWidth";
        /// <summary>
        /// Parameter name: InitSchL
        /// </summary>
        public const string ParNameInitSchL = "InitSchL";

        /// <summary>
        /// ArgumentIndex
        /// </summary>
        public int ArgumentIndex;
        /// <summary>
        /// ParameterName
        /// </summary>
        public string ParameterName;
        /// <summary>
        /// DataType
        /// </summary>
        public string DataType;
        /// <summary>
        /// Optional
        /// </summary>
        public bool Optional;
        /// <summary>
        /// IsDataReferenced
        /// </summary>
        public bool IsDataReferenced;
        /// <summary>
        /// AccessMode
        /// </summary>
        public ParameterAccessMode AccessMode;
        /// <summary>
        /// Dimensions
        /// </summary>
        public int Dimensions;
        /// <summary>
        /// ParameterGroupCount
        /// </summary>
        public int ParameterGroupCount;
        /// <summary>
        /// ParameterGroupIndex
        /// </summary>
        public int ParameterGroupIndex;
        /// <summary>
        /// Enabled
        /// </summary>
        public bool Enabled;
        /// <summary>
        /// Value
        /// </summary>
        public string Value;
        /// <summary>
        /// InitValue
        /// </summary>
        public string InitValue;
        /// <summary>
        /// ModifyEnabled
        /// </summary>
        public bool ModifyEnabled;
        /// <summary>
        /// BaseDataType
        /// </summary>
        public string BaseDataType;
        /// <summary>
        /// Modified
        /// </summary>
        public bool Modified;
        /// <summary>
        /// This property is used for the point type it's to be checked if it's cartesian or join-joint. 
        /// </summary>
        public RsPointType PointType;

        /// <summary>
        /// This property refers to the instruction type to know which instruction it is, dov or arc on etc.
        /// </summary>
        public int InstructionType;
        //------------------------------------------------------------------------------
        // PpInstructionArgumentData
        //
        // Description:
        //		Constructor of class PpInstructionArgumentData
        // 
        // Attributes:
        //      InstructionType                 Instruction type
        //		ArgumentIndex  	                Index of argument
        //      [ParameterName]		            Name of parameter, MUST NOT be NULL or Empty string
        //      DataType                        RAPID data type
        //		Optional		                Set if it's optional
        //		AccessMode		                INOUT = Write and read.
        //							                CONST = Read. If RefPoint argument, it states option -AI=
        //							                VAR = Write
        //							                PERS = Write and read.
        //		Dimensions	                    Dimension 0 = single value, 1 = 1D array.., max 3
        //		ParameterGroupCount 	        How many groups 0 = no group
        //		ParameterGroupIndex	            Max 70 parameter groups
        //		Enabled		                    Is argument return Available in Interface station class
        //		[Value]     	                Value data
        //      pointType                       Point type
        // 
        //------------------------------------------------------------------------------
        /// <summary>
        /// Constructs an instance with the specified arguments.
        /// </summary>
        /// <param name="InstructionType">Instruction type</param>
        /// <param name="IsActionInstruction">Action instruction or execution instruction</param>
        /// <param name="ArgumentIndex">Index of argument</param>
        /// <param name="ParameterName">Name of parameter, MUST NOT be NULL or Empty string</param>
        /// <param name="DataType">RAPID data type</param>
        /// <param name="Optional">Set if it's optional</param>
        /// <param name="SyncReferencedData">Set if data is registered as in-data</param>
        /// <param name="AccessMode">
        ///		INOUT: Write and read. 
        ///		CONST: Read. If RefPoint argument, it states option -AI=
        ///		VAR: Write only
        ///		PERS: Write and read.
        /// </param>
        /// <param name="Dimensions">Dimension: 0 = single value, 1 = 1D array.., max 3</param>
        /// <param name="ParameterGroupCount">Number of parameter groups. 0 = no group</param>
        /// <param name="ParameterGroupIndex">Max 70 parameter groups</param>
        /// <param name="Enabled">Is argument return Available in Interface station class</param>
        /// <param name="Value">Value data</param>
        /// <param name="PointType">Point Type</param>
        public PpInstructionArgumentData(int InstructionType,
                                         bool IsActionInstruction, 
                                         int ArgumentIndex, 
                                         string ParameterName, 
                                         string DataType, 
                                         bool Optional, 
                                         bool SyncReferencedData, 
                                         ParameterAccessMode AccessMode, 
                                         int Dimensions, 
                                         int ParameterGroupCount, 
                                         int ParameterGroupIndex, 
                                         bool Enabled, 
                                         string Value, 
                                         RsPointType PointType)
        {
            // Every argument is stored as given. ModifyEnabled is derived at the end from the
            // fields set here, so these assignments must come before that call.
            this.InstructionType = InstructionType;
            this.ArgumentIndex = ArgumentIndex;
            this.ParameterName = ParameterName;
            this.DataType = DataType;
            this.Optional = Optional;
            // SyncReferencedData is kept under the name IsDataReferenced.
            this.IsDataReferenced   = SyncReferencedData;
            this.AccessMode = AccessMode;
            this.Dimensions = Dimensions;
            this.ParameterGroupCount = ParameterGroupCount;
            this.ParameterGroupIndex = ParameterGroupIndex;
            this.Enabled = Enabled;
            this.Value = Value;
            // InitValue keeps the value passed at construction, while the public Value field may
            // be changed afterwards.
            this.InitValue = Value;
            this.PointType = PointType;            
            // Action instructions are always modifiable. For other instructions the data type,
            // instruction type and point type decide.
            if(IsActionInstruction)
            {
                this.ModifyEnabled = true;
            }
            else
            {
                // This reads the fields assigned above, so DataType must not be null here or
                // ToLower throws.
                this.ModifyEnabled = pvCheckIfModifyEnable(this.InstructionType, this.DataType, this.PointType);
            }
            // A new argument always starts as unmodified, even when a Value is supplied.
            this.Modified = false;
        }

        /// <summary>
        /// Return parameter text for menu and property browser
        /// </summary>
        public string ParameterText
        {
            get
            {
                // Group index 0 marks the first member of an optional group and gets the backslash
                // prefix; later members get the bar. Example: an optional Tool with index 0 gives
                // "\ Tool", and with index 2 gives "| Tool". Required arguments ignore the group
                // index.
                if (Optional && ParameterGroupIndex == 0)
                    return "\\ " + ParameterName; //Return optional start character
                else if (Optional)
                    return "| " + ParameterName; //Return next in group character
                else
                    return ParameterName;
            }
        }

        /// <summary>
        /// Return tool tip text for menu and property browser
        /// </summary>
        public string ToolTipText
        {
            get
            {
                string strAccMode = string.Empty;

                // Const, and any mode not listed, adds no prefix. Example: an optional PERS
                // robtarget ToPoint with group index 0 gives "\ PERS robtarget  ToPoint", with two
                // spaces before the name.
                if (AccessMode == ParameterAccessMode.Pers)
                    strAccMode = "PERS ";
                else if (AccessMode == ParameterAccessMode.InOut)
                    strAccMode = "INOUT ";
                else if (AccessMode == ParameterAccessMode.Var)
                    strAccMode = "VAR ";

                // This uses the same prefix rule as ParameterText, placed before the access mode.
                if (Optional && ParameterGroupIndex == 0)
                    return "\\ " + strAccMode + DataType + "  " + ParameterName; //Return optional start character
                else if (Optional)
                    return "| " + strAccMode + DataType + "  " + ParameterName; //Return next in group character
                else
                    return strAccMode + DataType + "  " + ParameterName;
            }
        }

        /// <summary>
        /// Check if a instruction parameters are allowed to be modified
        /// by the argument UI forms.
        /// </summary>
        private static bool pvCheckIfModifyEnable(int InstructionType, string DataType, RsPointType PointType)
        {
            // Matching is done on the lowercase form, so "RobTarget" and "robtarget" both hit the
            // constants, which are all lowercase.
            switch (DataType.ToLower())
            {
                /*Checking if the Instruction type is a MoveL or a MoveJ for modifyability */
                case PpInstructionArgumentData.TypeRobTarget:
                    {
                        // MoveL and MoveJ can edit a robtarget of any point type.
                        if (InstructionType == (int)RsInstTypeEnum.T_MOVE_L || InstructionType == (int)RsInstTypeEnum.T_MOVE_J)
                        {
                            return true;
                        }
                        else
                        {
                            // Other instructions may edit a robtarget only when the point is
                            // Cartesian. That case leaves the switch and is allowed by the final
                            // return.
                            if (PointType != RsPointType.Cartesian) { return false; }
                        }
                        break;
                    }
                /*Checking if the Instruction type is a MoveJ for modifyability */
                case PpInstructionArgumentData.TypeJointTarget:
                    {
                        // A jointtarget is editable only in MoveJ; every other instruction,
                        // including MoveL, gets false.
                        if (InstructionType == (int)RsInstTypeEnum.T_MOVE_J)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                  /*  if wobj is requested to be  modifyable, return false*/
                case PpInstructionArgumentData.TypeWObjData:
                    {
                        // Work object data is never editable for non-action instructions, whatever
                        // the instruction or point type.
                        return false;
                    }
                default:
                    {
                        // Every other type, including tooldata, speeddata and zonedata, stays
                        // editable.
                        return true;
                    }
            }
            // This is reached only by a Cartesian robtarget in an instruction other than MoveL or
            // MoveJ.
            return true;
        }
    }
}
