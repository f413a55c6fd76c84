/*
 * Custom project object for a workpiece, with a visibility flag, an IdentifyAsWorkpiece flag and a
 * unique-id string. It holds ArcMarkupGCG references as attributes keyed by each one's UniqueId.
 * InvokeRequired raises WeldMarkupModified for a given project object.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    using System.Collections.Generic;
    using System.Linq;

    using DRAVEVIO.Robotics.RobotStudio;

    public class ArcWorkpiece : CustomProjectObject
    {
        private bool visible = true;

        public ArcWorkpiece()
        {
        }

        public ArcWorkpiece(LoadContext ctx)
            : base(ctx)
        {
        }

        public delegate void WeldMarkupRemoveEventHandler(ProjectObject projectObject);

        /// <summary>
        /// Triggered when markup part has been modified
        /// </summary>
        public event WeldMarkupRemoveEventHandler WeldMarkupModified;

        public void SetParent(ProjectObject parent)
        {
            this.InternalParent = parent;
        }

        public bool Visible
        {
            get { return this.visible; }

            set { this.visible = value; }
        }

        public bool IdentifyAsWorkpiece { get; set; }

        public string WorkPieceUniqueId { get; set; }

        /// <summary>
        /// Raises WeldMarkupModified with pObject; with no subscribers the null-conditional call
        /// does nothing.
        /// </summary>
        public void InvokeRequired(ProjectObject pObject)
        {
            this.WeldMarkupModified?.Invoke(pObject);
        }

        /// <summary>
        /// Casts every attribute value to ArcMarkupGCG, so any other kind of attribute throws
        /// InvalidCastException; the returned list is a snapshot.
        /// </summary>
        public IEnumerable<ArcMarkupGCG> MarkupGCGRefs
        {
            get
            {
                var keys = this.Attributes.GetAttributeKeys();
                var gcgList = new List<ArcMarkupGCG>(keys.Count());
                gcgList.AddRange(keys.Select(key => (ArcMarkupGCG)this.Attributes[key]));
                return gcgList;
            }
        }

        public void AddMarkupRef(ArcMarkupGCG gcg)
        {
            this.Attributes.Add(gcg.UniqueId, gcg);
        }

        /// <summary>
        /// uniqueId must be the UniqueId the markup was added under.
        /// </summary>
        public void RemoveMarkupRef(string uniqueId)
        {
            this.Attributes.Remove(uniqueId);
        }
    }
}
