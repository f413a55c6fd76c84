// Stand-in for the RobotStudio host: base of a VR input mode, driven by the session.
namespace RobotStudio.API.Internal
{
    public abstract partial class VrUpdateHandler
    {
        public VrSession Session { get; internal set; }

        public virtual void Activate() { }
        public virtual void Deactivate() { }
        public virtual void Update(VrUpdateArgs args) { }
    }
}
