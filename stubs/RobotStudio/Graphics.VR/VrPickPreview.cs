// Stand-in for the RobotStudio host: the highlight of what the VR picker points at.
namespace RobotStudio.Services.Graphics.VR
{
    public partial class VrPickPreview
    {
        public void Update(global::RobotStudio.API.Internal.VrSession session, PickData pick) { }

        public void Clear(global::RobotStudio.API.Internal.VrSession session) { }
    }
}
