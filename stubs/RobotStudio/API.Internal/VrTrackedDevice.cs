// Stand-in for the RobotStudio host: a tracked VR device (the headset); its pose is set by the caller.
using DRAVEVIO.Robotics.Math;

namespace RobotStudio.API.Internal
{
    public partial class VrTrackedDevice
    {
        public VrTrackedDevice(VrSession session) { Session = session; }

        public VrSession Session { get; }
        public Matrix4 Transform { get; set; } = Matrix4.Identity;
    }
}
