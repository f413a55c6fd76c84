/*
 * Pairs a flag for whether an incremental move finished with the Matrix4 pose it ended at; both
 * can still be set after construction.
 */
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public class IncrementMoveResult
    {
        public IncrementMoveResult(bool Complete, Matrix4 EndPosition)
        {
            this.Complete = Complete;
            this.EndPosition = EndPosition;
        }
        public bool Complete { get; set; }
        public Matrix4 EndPosition { get; set; }
    }
}
