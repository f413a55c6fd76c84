// Stand-in for the RobotStudio host: an add-in's own project object, saved with the station.
namespace DRAVEVIO.Robotics.RobotStudio
{
    /// <summary>A project object an add-in defines; setting InternalParent hangs it under that object.</summary>
    public partial class CustomProjectObject : ProjectObject
    {
        public CustomProjectObject()
        {
        }

        /// <summary>Restores the object from the context it was saved in.</summary>
        public CustomProjectObject(LoadContext ctx)
        {
            Name = ctx.Name;
        }

        public static void RegisterType<T>(string name) where T : CustomProjectObject { }

        protected ProjectObject InternalParent
        {
            get { return Parent; }
            set
            {
                if (value != null)
                    value.AttachChild(this);
                else
                    Parent?.DetachChild(this);
            }
        }
    }
}
