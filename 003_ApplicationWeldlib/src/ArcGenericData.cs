/*
 * Defines a named custom project object carrying a unique-id string and an object-type string,
 * both empty by default, which can also be restored from a LoadContext.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    using DRAVEVIO.Robotics.RobotStudio;
    using DRAVEVIO.Robotics.RobotStudio.Stations;

    public class ArcGenericData : CustomProjectObject
    {
        public string ArcGenericDataUniqueId{ get; set; } = string.Empty;
        public string ArcObjectType { get; set; } = string.Empty;

        public ArcGenericData(string name) { this.Name = name; }

        public ArcGenericData(string name, string ArcObjectType) { this.Name = name; this.ArcObjectType = ArcObjectType; }

        public ArcGenericData(LoadContext ctx) : base(ctx) { }

        /// <summary>
        /// Attaches the object under the given parent by setting InternalParent directly.
        /// </summary>
        public void SetParent(ProjectObject parent)
        {
            this.InternalParent = parent;
        }
    }
}
