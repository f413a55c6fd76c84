// Stand-in for the RobotStudio host: a RAPID data declaration of a task.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsDataDeclaration : ProjectObject
    {
        public RsDataDeclaration() { }

        /// <summary>The RAPID data type, e.g. "robtarget", "tooldata", "num".</summary>
        public virtual string DataType { get; set; } = string.Empty;
        public string ModuleName { get; set; } = string.Empty;
        public bool Local { get; set; }
        public RapidStorageType StorageType { get; set; } = RapidStorageType.PersistentValue;
        /// <summary>True when the declaration is written to the controller on synchronisation.</summary>
        public bool Synchronize { get; set; } = true;
    }
}
