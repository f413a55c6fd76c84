/*
 * Steps a joint move through a precomputed array of per-step joint values, using one Index cursor
 * shared by the robot array JointMove and the external-axes array EaxJointMove. The status
 * properties read JointMove whenever it is non-null and otherwise fall back to EaxJointMove. A
 * caller fills one array, then reads values while checking MoveComplete or LastMoveIncrement as
 * Index advances.
 */
using DRAVEVIO.Robotics.Math;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.ProcessPac
{
    using Math = System.Math;
    public class JointMoveArray
    {
        public int Index = 0;

        public IncJointMove[] JointMove { get; set; }
        public IncJointMove[] EaxJointMove { get; set; }

        public Matrix4 StartPosition { get; set; }
        public Matrix4 EndPosition { get; set; }

        public JointMoveArray() { }

        /// <summary>
        /// Robot movement segment
        /// </summary>
        /// <param name="StartPosition"></param>
        /// <param name="EndPosition"></param>
        public JointMoveArray(Matrix4 StartPosition, Matrix4 EndPosition)
        {
            // Only the poses are stored; JointMove has to be assigned through its property before
            // values are read.
            this.StartPosition = StartPosition;
            this.EndPosition = EndPosition;
            Index = 0;
        }

        /// <summary>
        /// External axes movement segment
        /// </summary>
        /// <param name="ExtAxStart"></param>
        /// <param name="ExtAxTo"></param>
        /// <param name="MaxAngleChange"></param>
        public JointMoveArray(double[] ExtAxStart, double[] ExtAxTo, double MaxAngleChange)
        {
            // The step count is the largest absolute axis change divided by MaxAngleChange, then
            // rounded. For example, start {0, 0.1}, target {0.3, 0.1} and limit 0.1 give 0.3 / 0.1
            // = 3 steps. Zip stops at the shorter array.
            int CountOfInstructions = (int)Math.Round(ExtAxStart.Zip(ExtAxTo, (i, t) => Math.Abs(t - i)).Max() / MaxAngleChange);
            // A zero change still yields one step, so the array holds at least a start entry and
            // an end entry.
            if (CountOfInstructions < 1) { CountOfInstructions = 1; }

            this.EaxJointMove = GetEaxJointMoveArray(ExtAxStart, ExtAxTo, CountOfInstructions);

            Index = 0;
        }

        private static IncJointMove[] GetEaxJointMoveArray(double[] Start, double[] To, double StepCount)
        {
            List<IncJointMove> List = new List<IncJointMove>();

            double[] Step = new double[Start.Length];

            for (int i = 0; i < Start.Length; i++)
            {
                // Entries equal to 9E+09 get no step and are copied unchanged into every generated
                // value set.
                if (Start[i] != 9E+09)
                {
                    Step[i] = (To[i] - Start[i]) / StepCount;
                }
            }

            // The bound is inclusive, so StepCount steps produce StepCount + 1 entries, running
            // from Start to To.
            for (int i = 0; i <= StepCount; i++)
            {
                double[] Values = new double[Start.Length];
                for (int j = 0; j < Start.Length; j++)
                {
                    if (Start[j] == 9E+09)
                    {
                        Values[j] = 9E+09;
                    }
                    else
                    {
                        Values[j] = Start[j] + Step[j] * i;
                    }
                }
                IncJointMove OneMove = new IncJointMove(Values);
                List.Add(OneMove);
            }

            return List.ToArray();
        }

        public double[] GetNexJointValues()
        {
            // Returns the current entry and then advances Index. An Index past the end throws
            // IndexOutOfRangeException from the array access.
            IncJointMove OneMove = JointMove[Index];

            Index += 1;

            return OneMove.Values;
        }

        public double[] GetNexEaxJointValues()
        {
            return GetNexEaxJointValues(false);
        }

        public double[] GetNexEaxJointValues(bool Increment)
        {
            IncJointMove OneMove;

            // Past the end, the last entry is repeated so the external axes hold their final
            // values; Index moves only when Increment is true.
            if (Index < EaxJointMove.Length)
            {
                OneMove = EaxJointMove[Index];
            }
            else
            {
                OneMove = EaxJointMove[EaxJointMove.Length - 1];
            }

            if (Increment)
            {
                Index += 1;
            }

            return OneMove.Values;
        }

        public bool MoveComplete
        {
            get
            {
                if (JointMove != null)
                {
                    // An empty array never counts as complete, even though Index 0 is already past
                    // its end.
                    return (JointMove.Length != 0 && Index >= JointMove.Length);
                }
                else
                {
                    return (EaxJointMove.Length != 0 && Index >= EaxJointMove.Length);
                }
            }
        }

        public bool LastMoveIncrement
        {
            get
            {
                // Becomes true once Index reaches the last entry, for example Index 3 of four
                // entries.
                return JointMove != null ? Index >= JointMove.Length - 1 : Index >= EaxJointMove.Length - 1;
            }
        }

        public bool MakeIncrementalMove
        {
            get
            {
                // Only arrays with more than two entries, more than just a start and an end, count
                // as incremental.
                return JointMove != null ? JointMove.Length > 2 : EaxJointMove.Length > 2;
            }
        }

        public void SetMoveComplete()
        {
            if (JointMove != null)
            {
                Index = JointMove.Length;
            }
            else
            {
                Index = EaxJointMove.Length;
            }
        }
    }

    public class IncJointMove
    {
        /// <summary>
        /// Defaults to six zeros; the constructor replaces it with the caller's array itself, not a
        /// copy.
        /// </summary>
        public double[] Values = new double[6];

        public IncJointMove() { }
        public IncJointMove(double[] Values)
        {
            this.Values = Values;
        }
    }
}
