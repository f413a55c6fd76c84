/*
 * Custom project object that holds ArcProcess references as attributes keyed by each process's
 * ArcProcessUniqueId.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    using System.Collections.Generic;
    using System.Linq;

    using DRAVEVIO.Robotics.RobotStudio;

    public class ArcTemplates : CustomProjectObject
    {
        public ArcTemplates()
        {
        }

        public ArcTemplates(LoadContext ctx) : base(ctx) { }

        public void SetParent(ProjectObject parent)
        {
            this.InternalParent = parent;
        }

        /// <summary>
        /// RemoveProcessRef must be given that same ArcProcessUniqueId, not the object's UniqueId.
        /// </summary>
        public void AddProcessRef(ArcProcess arcProcess)
        {
            this.Attributes.Add(arcProcess.ArcProcessUniqueId, arcProcess);
        }

        public void RemoveProcessRef(string uniqueId)
        {
            this.Attributes.Remove(uniqueId);
        }

        public IEnumerable<ArcProcess> ProcessRefs
        {
            get
            {
                // OfType skips attribute values that are not ArcProcess, and ToList returns a
                // snapshot rather than a live view.
                return (from key in this.Attributes.GetAttributeKeys() select this.Attributes[key]).OfType<ArcProcess>().ToList();
            }
        }
    }

}
