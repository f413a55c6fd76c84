/*
 * Combines the start and end MoveToResult of one path segment with display names taken from the
 * two move instructions.
 */
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System.Windows;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public class SegmentMoveResult
    {
        public MoveToResult MoveToResultStart { get; set; } = new MoveToResult();
        public MoveToResult MoveToResultEnd { get; set; } = new MoveToResult();
        public string StartPointDisplayName { get; set; } = string.Empty;
        public string ToPointDisplayName { get; set; } = string.Empty;

        public bool MovedFromPresentLocation { get; set; }

        public SegmentMoveResult()
        {
        }

        public SegmentMoveResult(RsMoveInstruction StartInstr, RsMoveInstruction ToInstr)
        {
            // Null instructions are allowed: the display name stays empty and the matching
            // MoveToResult gets an empty ObjectName.
            StartPointDisplayName = StartInstr == null ? string.Empty : StartInstr.DisplayName;
            ToPointDisplayName = ToInstr == null ? string.Empty : ToInstr.DisplayName;

            MoveToResultStart = new MoveToResult(StartInstr);
            MoveToResultEnd = new MoveToResult(ToInstr);
        }

        public bool Canceled
        {
            get
            {
                // The non-short-circuit | reads both ends; the segment counts as canceled if
                // either end was.
                return MoveToResultStart.Canceled | MoveToResultEnd.Canceled;
            }
        }

        /// <summary>
        /// Unlike MoveToResult.Complete, joint values count only when both ends have them, and a
        /// finished external-axes move counts only on the end result.
        /// </summary>
        public bool Complete
        {
            get
            {
                // If final move was by joint values then the return value should be true since the movement cannot be undone.
                return (MoveToResultStart.ConfigurationHasJointValues && MoveToResultEnd.ConfigurationHasJointValues) || MoveToResultEnd.ExternalAxesMoveComplete;
            }
        }
    }
}
