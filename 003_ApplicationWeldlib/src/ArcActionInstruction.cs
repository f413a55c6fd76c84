/*
 * Wraps a RobotStudio action instruction as an Arc project object and adds geometry and argument
 * helpers around it. ID, Name and the arguments are read from the wrapped instruction on every
 * call, while the error code is kept in this object. GetTargetVectors turns the targets of two
 * move instructions into millimetre vectors, GetOffsetLimits orders that pair along one axis, and
 * CalOffsetAxis moves a point along the line they define. UpdateInstructionArguments writes brush,
 * offset, applicator and condition values into the instruction's positional arguments, and
 * GetRsInstructionTemplate looks up a template by name through an ArcTask wrapper.
 */
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using Axis = DRAVEVIO.Robotics.RobotStudioArc.Business.eAxis;
using System;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System.IO;
using System.Resources;
using System.Windows.Forms;

using Vector3 = DRAVEVIO.Robotics.Math.Vector3;
using DRAVEVIO.Robotics.Math;
using System.Globalization;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudioArc.Business;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    /// <summary>
    /// The Arc action instruction object wrapper on RobotStudio RsActionInstruction object
    /// </summary>
    public class ArcActionInstruction : ArcProjectObject
    {
        #region Fields
        /// <summary>
        /// Starts as MSG_VALID and changes only through the ErrorCode setter.
        /// </summary>
        private ErrorCodes m_errorCode = ErrorCodes.MSG_VALID;
        /// <summary>
        /// Assigned only by the constructor that takes a path, so it stays null for instructions
        /// built by the task constructor.
        /// </summary>
        private ArcPath m_path;

        #endregion
        #region Properties
        /// <summary>
        /// RsActionInstruction
        /// </summary>
        public RsActionInstruction ActionInstruction
        {
            // Uses an "as" cast, so this is null when the base object is not an
            // RsActionInstruction; ID, Name and the other members use it without checking.
            get { return ProjectObject as RsActionInstruction; }
        }
        /// <summary>
        /// ID
        /// </summary>
        public override string ID
        {
            get { return ActionInstruction.UniqueId; }
        }
        /// <summary>
        /// Name
        /// </summary>
        public override string Name
        {
            get { return this.ActionInstruction.DisplayName; }

        }

        public override ErrorCodes ErrorCode
        {
            get
            {
                return m_errorCode;
            }
            set
            {
                m_errorCode = value;
            }
        }

        public bool IsPathProcedureCall
        {
            get
            {
                bool returnValue = false;

                // An instruction with no parent or no grandparent is never treated as a path
                // procedure call, whatever its arguments.
                if (ActionInstruction.Parent == null || ActionInstruction.Parent.Parent == null)
                {
                    return returnValue;
                }

                //procedure path call
                if (ActionInstruction.InstructionArguments.Count == 0)
                {
                    // Having zero arguments is the only test applied once both parents exist.
                    returnValue = true;

                }

                return returnValue;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor method used by Arc Task
        /// </summary>
        /// <param name="ins"></param>
        public ArcActionInstruction(RsActionInstruction ins)
            : base(ins)
        {

        }
        /// <summary>
        /// Constructor method used by Arc Path
        /// </summary>
        /// <param name="ins"></param>
        /// <param name="path"></param>
        public ArcActionInstruction(RsActionInstruction ins, ArcPath path)
            : base(ins)
        {
            m_path = path;
        }

        #endregion
        #region Public Methods

        public RsInstructionArgument GetInstructionArgument(int argumentIndex)
        {
            RsInstructionArgument argument = null;
            // An index at or past the argument count returns null instead of throwing.
            if (ActionInstruction.InstructionArguments.Count > argumentIndex)
            {
                argument = ActionInstruction.InstructionArguments[argumentIndex];
            }
            return argument;
        }

        /// <summary>
        /// Get the upper and lower machining limits on the given axis.
        /// </summary>
        /// <param name="axis">Axis of offset.</param>
        /// <returns>Returns a double array where the first element is
        /// the lower limit and the second is the upper limit.
        /// </returns>
        public double[] GetOffsetLimits(Axis axis, Vector3[] vectorArr)
        {
            // Index 0 holds the lower limit and index 1 the upper, e.g. X values 50 and 20 give
            // {20, 50}; for any other axis value both stay 0.
            double[] OffsetLimits = new double[2];

            try
            {
                if (axis == Axis.X)
                {
                    if (vectorArr[1].x < vectorArr[0].x)
                    {
                        OffsetLimits[0] = vectorArr[1].x;
                        OffsetLimits[1] = vectorArr[0].x;
                    }
                    else
                    {
                        OffsetLimits[0] = vectorArr[0].x;
                        OffsetLimits[1] = vectorArr[1].x;
                    }
                }
                else if (axis == Axis.Y)
                {
                    if (vectorArr[1].y < vectorArr[0].y)
                    {
                        OffsetLimits[0] = vectorArr[1].y;
                        OffsetLimits[1] = vectorArr[0].y;
                    }
                    else
                    {
                        OffsetLimits[0] = vectorArr[0].y;
                        OffsetLimits[1] = vectorArr[1].y;
                    }
                }
                else if (axis == Axis.Z)
                {
                    if (vectorArr[1].z < vectorArr[0].z)
                    {
                        OffsetLimits[0] = vectorArr[1].z;
                        OffsetLimits[1] = vectorArr[0].z;
                    }
                    else
                    {
                        OffsetLimits[0] = vectorArr[0].z;
                        OffsetLimits[1] = vectorArr[1].z;
                    }
                }
            }
            catch (Exception ex)
            {
                // A null array or one with fewer than two vectors is logged, and the limits filled
                // so far (zeros by default) are still returned.
                Helper.ErrorLog(ex);
            }

            return OffsetLimits;
        }

        /// <summary>
        /// Calculate the offset position.
        /// </summary>
        /// <param name="vecPoint1">First point.</param>
        /// <param name="vecPoint2">Second point.</param>
        /// <param name="doubOffset">Offset.</param>
        /// <returns>Returns the offset position.</returns>
        public static Vector3 CalOffsetAxis(Vector3 vecPoint1, Vector3 vecPoint2, double doubOffset)
        {
            try
            {
                // Computes p2 - (p2 - p1) * (d + offset) / d. With p1 = (0,0,0), p2 = (10,0,0) and
                // offset 5, d is 10 and x = 10 - 10*15/10 = -5, which is 5 beyond p1 on the side
                // away from p2. An offset of -3 gives x = 3, which is 3 from p1 towards p2.
                double doubTotalDist = vecPoint1.Distance(vecPoint2);
                // Coincident points give no direction, so p2 is returned unchanged and no division
                // by zero occurs.
                if (doubTotalDist != 0)
                {
                    double doubTotalOffset = doubTotalDist + doubOffset;

                    double xdist = CalDistBw2Point(vecPoint1.x, vecPoint2.x);
                    double x = vecPoint2.x - ((xdist * doubTotalOffset) / doubTotalDist);

                    double ydist = CalDistBw2Point(vecPoint1.y, vecPoint2.y);
                    double y = vecPoint2.y - ((ydist * doubTotalOffset) / doubTotalDist);

                    double zdist = CalDistBw2Point(vecPoint1.z, vecPoint2.z);
                    double z = vecPoint2.z - ((zdist * doubTotalOffset) / doubTotalDist);

                    return new Vector3(x, y, z);
                }
                else
                {
                    return vecPoint2;
                }
            }
            catch (Exception ex)
            {
                Helper.ErrorLog(ex);
                // On any exception the origin is returned after logging, so callers get a vector
                // and not an exception.
                return Vector3.ZeroVector;
            }
        }

        private static double CalDistBw2Point(double doublePoint1, double doublePoint2)
        {
            // A signed difference, second minus first and not an absolute distance, which keeps
            // the direction in CalOffsetAxis.
            return doublePoint2 - doublePoint1;
        }

        /// <summary>
        /// Get the target vectors of the two move instructions.
        /// </summary>
        /// <returns>Returns the target vectors in millimeters.</returns>
        public Vector3[] GetTargetVectors(RsMoveInstruction movePrev, RsMoveInstruction moveLat)
        {
            //Normal move target
            RsTarget target1 = Helper.GetTargetFromInstruction(movePrev);
            // A null target leaves its vector at the origin instead of failing.
            RsTarget target2 = Helper.GetTargetFromInstruction(moveLat);

            Vector3 vec1 = new Vector3();
            Vector3 vec2 = new Vector3();

            if (target1 != null)
            {
                // Target translations are scaled by 1000 so the vectors are in millimetres.
                vec1 = new Vector3(1000 * target1.Transform.Translation.x,
                    1000 * target1.Transform.Translation.y,
                    1000 * target1.Transform.Translation.z);
            }
            if (target2 != null)
            {
                vec2 = new Vector3(1000 * target2.Transform.Translation.x,
                    1000 * target2.Transform.Translation.y,
                    1000 * target2.Transform.Translation.z);
            }
            // Element 0 comes from the earlier move and element 1 from the later one, the order
            // GetOffsetLimits reads.
            return new Vector3[2] { vec1, vec2 };
        }

        private void UpdateInstructionArguments(double offsetValue, string brush, string conditionalParameter, string applicatorNumber, Axis axis)
        {
            // Arguments are positional: 0 brush, 1 to 3 the X, Y and Z offsets, 4 applicator, and
            // 5 the condition when there are exactly six. Only the offset of the given axis is
            // written, and the other two stay unchanged.
            RsInstructionArgument[] arguments = ActionInstruction.InstructionArguments.ToArray();
      
            arguments[0].Value = brush;
            if (axis == Axis.X)
            {
                // Invariant culture keeps a point as the decimal separator, so 2.5 is always
                // written as "2.5" whatever the locale.
                arguments[1].Value = offsetValue.ToString(CultureInfo.InvariantCulture);
            }
            else if (axis == Axis.Y)
            {
                arguments[2].Value = offsetValue.ToString(CultureInfo.InvariantCulture);
            }
            else if (axis == Axis.Z)
            {
                arguments[3].Value = offsetValue.ToString(CultureInfo.InvariantCulture);
            }

            if (arguments.Length == 6)
            {
                // "Disabled" is stored as an empty string, which clears the condition argument.
                if (conditionalParameter == "Disabled")
                {
                    conditionalParameter = "";
                }
                arguments[5].Value = conditionalParameter;
            }

            // "All Applicators" clears argument 4, and any other text is copied as given.
            if (applicatorNumber == "All Applicators")
            {
                arguments[4].Value = "";
            }
            else
            {
                arguments[4].Value = applicatorNumber;
            }
        }

        /// <summary>
        /// To get rsInstruction template for a specific instruction name
        /// </summary>
        /// <param name="task">Task</param>
        /// <param name="instName">The instruction name</param>
        /// <returns>Returns a RsInstructionTemplate.</returns>
        public RsInstructionTemplate GetRsInstructionTemplate(RsTask task, string instName)
        {
            // A fresh ArcTask wrapper is made on each call to find the instruction description by
            // name.
            ArcTask arcTask = new ArcTask(task);
            RsActionInstructionDescription desc = arcTask.FindActionInstructionDescription(instName);
            for (int i = 0; i < desc.InstructionTemplates.Count; i++)
            {
                // Returns the first template whose name matches instName exactly, using ordinal,
                // case-sensitive string equality.
                if (desc.InstructionTemplates[i].Name == instName)
                {
                    return desc.InstructionTemplates[i];
                }
            }
            // Reached when the description has no template with that name.
            return null;
        }

        #endregion
    }
}
