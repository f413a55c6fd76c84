namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    /// <summary>
    /// Each bulk operation forwards to every ArcProcessSection in enumeration order and does
    /// nothing when the collection is empty.
    /// </summary>
    public class PathElementsCollection : BaseObjectCollection<ArcProcessSection>
    {
        /// <summary>
        /// constructor
        /// </summary>
        public PathElementsCollection()
            : base()
        {
        }

        /// <summary>
        /// Indexer to find an ArcProcessSection based on ID.
        /// </summary>
        /// <param name="id">unique ID</param>
        /// <returns>An instance of ArcProcessSection if found otherwise null.</returns>
        public new ArcProcessSection this[string id]
        {
            get
            {
                // Hides the base indexer; gives null when no item has the ID or the item is not an
                // ArcProcessSection.
                return GetBaseObjectByID(id) as ArcProcessSection;
            }
        }

        /// <summary>
        /// Align arc stroke
        /// </summary>
        public void AlignArcStroke()
        {
            foreach (var item in this)
            {
                item.AlignArcStroke();
            }
        }

        /// <summary>
        /// This process flips all arc strokes contained in the path element by 180 degrees rotation.
        /// </summary>
        public void Flip180()
        {
            foreach (var item in this)
            {
                item.Flip180();
            }
        }

        /// <summary>
        /// Rotation arc strokes contained in the path element by 90 degrees clockwise.
        /// </summary>
        public void RotateClockwise()
        {
            foreach (var item in this)
            {
                item.RotateClockwise();
            }
        }

        /// <summary>
        /// Rotation arc strokes contained in the path element by 90 degrees counter clockwise.
        /// </summary>
        public void RotateCounterClockwise()
        {
            foreach (var item in this)
            {
                item.RotateCounterClockwise();
            }
        }

        /// <summary>
        /// Delete targets
        /// </summary>
        public void DeleteTargets()
        {
            foreach (var item in this)
            {
                item.DeleteTargets();
            }
        }
    }
}
