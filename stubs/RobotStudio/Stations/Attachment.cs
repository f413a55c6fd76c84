// Stand-in for the RobotStudio host: an attachment of one station object to another.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class Attachment : ProjectObject
    {
        public Attachment(ProjectObject parent, ProjectObject child) { AttachmentParent = parent; AttachmentChild = child; }

        public ProjectObject AttachmentParent { get; set; }
        public ProjectObject AttachmentChild { get; set; }
    }
}
