/*
 * A named custom project object with a string unique id, which ArcTemplates uses as the key for
 * its process references; SetParent attaches it through InternalParent.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    using DRAVEVIO.Robotics.RobotStudio;

    public class ArcProcess : CustomProjectObject
    {
        public ArcProcess(string name)
        {
            this.Name = name;
        }

        public ArcProcess(LoadContext ctx) : base(ctx) { }

        public void SetParent(ProjectObject parent)
        {
            this.InternalParent = parent;
        }

        public string ArcProcessUniqueId { get; set; }
    }
}
