namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    using System.Collections.Generic;
    using System.Linq;

    using DRAVEVIO.Robotics.RobotStudio;

    public class ArcMarkupGCG : CustomProjectObject
    {
        private bool visible = true;

        /// <summary>
        /// Initializes a new instance of the ArcMarkupGCG class.
        /// </summary>
        public ArcMarkupGCG()
        {
            // Required for freeze/unfreeze
        }

        /// <summary>
        /// Initializes a new instance of the ArcMarkupGCG class.
        /// </summary>
        /// <param name="ctx">The <see cref="LoadContext"/> used for restoring the custom object</param>
        public ArcMarkupGCG(LoadContext ctx)
            : base(ctx)
        {
        }

        public string MarkupGCGUniqueId { get; set; }

        public void SetParent(ProjectObject parent)
        {
            this.InternalParent = parent;
        }

        /// <summary>
        /// Every attribute value is cast to ArcMarkUpPart, so any other value type stored in
        /// Attributes makes this getter throw InvalidCastException. A new list is built on each
        /// read, so changing it does not change the attributes.
        /// </summary>
        public IEnumerable<ArcMarkUpPart> MarkupPartRefs
        {
            get
            {
                var keys = this.Attributes.GetAttributeKeys();
                var partList = new List<ArcMarkUpPart>(keys.Count());
                partList.AddRange(keys.Select(key => (ArcMarkUpPart)this.Attributes[key]));
                return partList;
            }
        }

        public void AddMarkupRef(ArcMarkUpPart part)
        {
            // Stored under the part's UniqueId, which is the key RemoveMarkupRef expects.
            this.Attributes.Add(part.UniqueId, part);
        }

        public void RemoveMarkupRef(string uniqueId)
        {
            this.Attributes.Remove(uniqueId);
        }
    }
}
