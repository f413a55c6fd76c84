// Stand-in for the RobotStudio host: a pane shown in VR, attached to a tracked device or free in the room.
using DRAVEVIO.Robotics.Math;

namespace RobotStudio.API.Internal
{
    public partial class VrPane
    {
        public VrPane(VrTrackedDevice device, double width, double height)
        {
            Device = device;
            Width = width;
            Height = height;
        }

        public VrTrackedDevice Device { get; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>Relative to the device, or global when there is none.</summary>
        public Matrix4 Matrix { get; set; } = Matrix4.Identity;

        public Matrix4 GetGlobalMatrix() => Device == null ? Matrix : Device.Transform * Matrix;
    }
}
