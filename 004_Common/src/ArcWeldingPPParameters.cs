/*
 * Holds the argument list of a process instruction and lets callers look arguments up by name and
 * filter them by data type. PpInstructionParameters owns an ordered list of PpInstructionParameter
 * wrappers, and each wrapper pairs an RsInstructionParameter with two indexes. Every query walks
 * that list from the start. IsSystemParamType is the shared rule that separates the "tooldata",
 * "wobjdata", "jointtarget" and "robtarget" arguments from the rest, and ContainsArgument,
 * GetSystemParamType and GetSyncableParamType all build on it. ToolPosition carries a default tool
 * offset and orientation chosen per process type, and PathGenerationSettings carries the default
 * tolerances and options for path generation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.ProcessPac;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using System.Security.Permissions;
using DRAVEVIO.Robotics.Math;
using Microsoft.Win32;



namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    /// <summary>
    /// Ties an instruction name to its argument wrappers; the list starts empty and the name starts
    /// as an empty string until a caller fills them.
    /// </summary>
    public class PpInstructionParameters
    {
        public string InstructionName = "";
        public List<PpInstructionParameter> InstructionParameters = new List<PpInstructionParameter>();

        public PpInstructionParameters()
        {
        }

        public PpInstructionParameters(string InstructionName)
        {
            this.InstructionName = InstructionName;
        }

        /// <summary>
        /// Returns the first argument whose Name equals ArgumentName under the ordinal,
        /// case-sensitive == comparison; returns null when nothing matches or the list is empty.
        /// </summary>
        public RsInstructionParameter GetInstructionParameter(string ArgumentName)
        {
            foreach (PpInstructionParameter instructionParameter in InstructionParameters)
            {
                if (instructionParameter.InstructionParameter.Name == ArgumentName)
                {
                    return instructionParameter.InstructionParameter;
                }
            }

            return null;
        }

        /// <summary>
        /// Only the first argument with that name is checked. If that argument is a system type and
        /// ExcludeSystemParams is true, the result is false even when a later argument shares the
        /// name. No match also gives false.
        /// </summary>
        public bool ContainsArgument(string ArgumentName, bool ExcludeSystemParams)
        {
            foreach (PpInstructionParameter instructionParameter in InstructionParameters)
            {
                if (instructionParameter.InstructionParameter.Name == ArgumentName)
                {
                    if (ExcludeSystemParams && IsSystemParamType(instructionParameter.InstructionParameter))
                    {
                        return false;
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects the system-type arguments in list order; with no matches the result is an empty
        /// array, not null.
        /// </summary>
        public RsInstructionParameter[] GetSystemParamType()
        {
            List<RsInstructionParameter> RetList = new List<RsInstructionParameter>();
            foreach (PpInstructionParameter paraTemp in InstructionParameters)
            {
                if (IsSystemParamType(paraTemp.InstructionParameter))
                {
                    RetList.Add(paraTemp.InstructionParameter);
                }
            }

            return RetList.ToArray();
        }

        /// <summary>
        /// Keeps the arguments that are not system types and have SyncReferencedData set, in list
        /// order; with no matches the result is an empty array.
        /// </summary>
        public RsInstructionParameter[] GetSyncableParamType()
        {
            List<RsInstructionParameter> RetList = new List<RsInstructionParameter>();
            foreach (PpInstructionParameter paraTemp in InstructionParameters)
            {
                if (!IsSystemParamType(paraTemp.InstructionParameter))
                {
                    if (paraTemp.InstructionParameter.SyncReferencedData)
                    {
                        RetList.Add(paraTemp.InstructionParameter);
                    }
                }
            }

            return RetList.ToArray();
        }

        /// <summary>
        /// Unlike ContainsArgument, this keeps scanning past the first name match and returns true
        /// if any argument with that name has data type "identno", compared after lower-casing.
        /// </summary>
        public bool IsSyncIdArgument(string ArgumentName)
        {
            foreach (PpInstructionParameter instructionParameter in InstructionParameters)
            {
                if (instructionParameter.InstructionParameter.Name == ArgumentName)
                {
                    if (instructionParameter.InstructionParameter.DataType.ToLower() == "identno")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The data type is lower-cased before the switch, so "ToolData" and "tooldata" both count;
        /// a null DataType throws from ToLower.
        /// </summary>
        public bool IsSystemParamType(RsInstructionParameter InstructionParameter)
        {
            switch (InstructionParameter.DataType.ToLower())
            {
                case "tooldata":
                case "wobjdata":
                case "jointtarget":
                case "robtarget":
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Wraps one instruction argument together with two position indexes set by the caller; the
    /// parameterless constructor leaves both indexes at 0 and the argument null.
    /// </summary>
    public class PpInstructionParameter
    {
        public int ParameterGroupIndex;
        public int InstructionParameterIndex;
        public RsInstructionParameter InstructionParameter;

        public PpInstructionParameter()
        {          
        }

        public PpInstructionParameter(RsInstructionParameter InstructionParameter, int ParameterGroupIndex, int InstructionParameterIndex)
        {
            this.InstructionParameter = InstructionParameter;
            this.ParameterGroupIndex = ParameterGroupIndex;
            this.InstructionParameterIndex = InstructionParameterIndex;
        }
    }

    public class ToolPosition
    {
        public Vector3 Offset = new Vector3(0, 0, 0);
        public Vector3 Orientation = new Vector3(0, 0, 0);

        public ToolPosition()
        {
        }

        /// <summary>
        /// Laser scanning, laser cutting and gluing get no offset and orientation (PI/4, 0, PI/2),
        /// that is 45° and 90° on the first and third components. Every other type gets an offset
        /// of 0.05 along Z and no rotation.
        /// </summary>
        public ToolPosition(PpInstructionType InstructionType)
        {
            switch (InstructionType)
            {
                case PpInstructionType.LaserScanning:
                case PpInstructionType.LaserCutting:
                case PpInstructionType.Gluing:
                    this.Offset = new Vector3(0, 0, 0);
                    this.Orientation = new Vector3((System.Math.PI / 4), 0, (System.Math.PI / 2));
                    break;
                default:
                    this.Offset = new Vector3(0, 0, 0.05);
                    this.Orientation = new Vector3(0, 0, 0);
                    break;
            }
        }

        public ToolPosition(Vector3 Offset, Vector3 Orientation)
        {
            this.Offset = Offset;
            this.Orientation = Orientation;
        }

        /// <summary>
        /// Returns a new ToolPosition holding the current Offset and Orientation, so reassigning a
        /// field on the copy leaves the original's fields untouched.
        /// </summary>
        public ToolPosition Copy()
        {
            return new ToolPosition(Offset, Orientation);
        }
    }

    /// <summary>
    /// Any instance created without setting these properties uses the initialised defaults below;
    /// the bool properties default to false.
    /// </summary>
    public class PathGenerationSettings
    {
        /// <summary>
        /// Options for how RCS is generated
        /// </summary>
        public bool Tool_X_FixedInWorld { get; set; } // Generate RCS orientation with respect to the World coordinate system
        public double DistanceFromStartForInsertedPoint { get; set; } // DInsert1 - Distance from point 1 for inserted point
        public double DistanceToEndForInsertedPoint { get; set; } // DInsert2 - Distance to last point for inserted points
        /// <summary>
        /// Default is 144 × π/180 ≈ 2.513 radians.
        /// </summary>
        public double MaxAngleBetweenLinearSegments { get; set; } = (144 * (System.Math.PI / 180)); // Maximum angle between two segments in the path
        public double DistanceToCornerForInsertedPoints { get; set; } = 0.01;
        public double CordaFault { get; set; } = 0.00001;
        public double MinDistance { get; set; } = 0.003;
        /// <summary>
        /// Both intermediate moves default to joint motion.
        /// </summary>
        public MotionType MotionTypeIntermediateApproach { get; set; } = MotionType.Joint;
        public MotionType MotionTypeIntermediateDepart { get; set; } = MotionType.Joint;

        /// <summary>
        /// Approach and depart offsets both default to 0.02 along Z.
        /// </summary>
        public Vector3 IntermediateOffsetApproach { get; set; } = new Vector3(0, 0, 0.02);
        public Vector3 IntermediateOffsetDepart { get; set; } = new Vector3(0, 0, 0.02);

        public bool SetAll_RCS_Z_Normal { get; set; }
        public bool SetAll_RCS_Z_To_Center { get; set; }
    }
}
