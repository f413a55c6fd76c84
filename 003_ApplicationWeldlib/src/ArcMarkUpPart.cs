/*
 * A custom project object holding a part's unique-id string; it can be restored through its
 * LoadContext constructor and is attached to a parent by setting InternalParent directly.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    using DRAVEVIO.Robotics.RobotStudio;

    public class ArcMarkUpPart : CustomProjectObject
    {
        private bool visible = true;

        public ArcMarkUpPart()
        {
        }

        public ArcMarkUpPart(LoadContext ctx)
            : base(ctx)
        {
        }

        public string PartUniqueId { get; set; }

        public void SetParent(ProjectObject parent)
        {
            this.InternalParent = parent;
        }
    }
}
