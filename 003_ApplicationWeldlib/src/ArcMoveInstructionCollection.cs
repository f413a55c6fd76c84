using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    /// <summary>
    /// Each bulk operation below forwards to every ArcMoveInstruction in enumeration order and does
    /// nothing on an empty collection.
    /// </summary>
    public class ArcMoveInstructionCollection : BaseObjectCollection<ArcMoveInstruction>
    {
        /// <summary>
        /// constructor
        /// </summary>
        public ArcMoveInstructionCollection()
            : base()
        {
        }

        /// <summary>
        /// Indexer to find an ArcMoveInstruction based on ID.
        /// </summary>
        /// <param name="id">unique ID</param>
        /// <returns>An instance of ArcMoveInstruction if found otherwise null.</returns>
        public ArcMoveInstruction this[string id]
        {
            get
            {
                // The "as" cast gives null both for an unknown ID and for a match of another type,
                // so callers must check for null.
                return GetBaseObjectByID(id) as ArcMoveInstruction;
            }
        }

        /// <summary>
        /// This process flips all orientations by 180 degrees rotation.
        /// </summary>
        public void Flip180()
        {
            foreach (var item in this)
            {
                item.Flip180();
            }
        }

        /// <summary>
        /// Rotation 90 degrees clockwise.
        /// </summary>
        public void RotateClockwise()
        {
            foreach (var item in this)
            {
                item.RotateClockwise();
            }
        }

        /// <summary>
        /// Rotation 90 degrees counter clockwise.
        /// </summary>
        public void RotateCounterClockwise()
        {
            foreach (var item in this)
            {
                item.RotateCounterClockwise();
            }
        }

        /// <summary>
        /// Delete all targets.
        /// </summary>
        public void DeleteTargets()
        {
            foreach (var item in this)
            {
                item.DeleteTarget();
            }
        }
    }
}
