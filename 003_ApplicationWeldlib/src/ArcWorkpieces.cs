namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    using System.Collections.Generic;
    using System.Linq;

    using DRAVEVIO.Robotics.RobotStudio;

    /// <summary>
    /// Holds ArcWorkpiece references as attributes keyed by each workpiece's UniqueId.
    /// </summary>
    public class ArcWorkpieces : CustomProjectObject
    {
        /// <summary>
        /// Initializes a new instance of the ArcWorkpieces class.
        /// </summary>
        public ArcWorkpieces()
        {
            // Required for freeze/unfreeze
        }

        /// <summary>
        /// Initializes a new instance of the ArcWorkpieces class.
        /// </summary>
        /// <param name="ctx">The <see cref="LoadContext"/> used for restoring the custom object</param>
        public ArcWorkpieces(LoadContext ctx)
            : base(ctx)
        {
        }

        public void SetParent(ProjectObject parent)
        {
            this.InternalParent = parent;
        }

        public void AddWorkpieceRef(ArcWorkpiece arcWorkpiece)
        {
            this.Attributes.Add(arcWorkpiece.UniqueId, arcWorkpiece);
        }

        /// <summary>
        /// Expects the same UniqueId that AddWorkpieceRef used as the key.
        /// </summary>
        public void RemoveWorkpieceRef(string uniqueId)
        {
            this.Attributes.Remove(uniqueId);
        }

        public IEnumerable<ArcWorkpiece> WorkpieceRefs
        {
            get
            {
                // Attribute values that are not ArcWorkpiece are filtered out. The result is a
                // list snapshot, so later adds or removes do not show in it.
                return (from key in this.Attributes.GetAttributeKeys() select this.Attributes[key]).OfType<ArcWorkpiece>().ToList();
            }
        }
    }
}
