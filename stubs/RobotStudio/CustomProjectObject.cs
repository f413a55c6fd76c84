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

        /// <summary>The custom types registered with the host (their type and name), so they load with the station.</summary>
        public static System.Collections.Generic.Dictionary<string, System.Type> RegisteredTypes { get; } = new System.Collections.Generic.Dictionary<string, System.Type>();

        public static void RegisterType<T>(string name) where T : CustomProjectObject => RegisteredTypes[name] = typeof(T);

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
