namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    /// <summary>
    /// Each bulk operation forwards to every ArcPath in enumeration order; an empty collection is
    /// left unchanged.
    /// </summary>
    public class ArcPathCollection : BaseObjectCollection<ArcPath>
    {
        public ArcPathCollection()
        {
        }

        /// <summary>
        /// Indexer to find an ArcPath based on ID.
        /// </summary>
        /// <param name="id">unique ID</param>
        /// <returns>An instance of ArcPath if found otherwise null</returns>
        public new ArcPath this[string id]
        {
            get
            {
                // Hides the base indexer so lookups return ArcPath; a missing ID or an object of
                // another type gives null.
                return GetBaseObjectByID(id) as ArcPath;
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
