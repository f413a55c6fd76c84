// Stand-in for the RobotStudio host: the result of a VR pick.
using DRAVEVIO.Robotics.Math;

namespace RobotStudio.Services.Graphics.VR
{
    public partial class PickData
    {
        /// <summary>The station object picked (a wire, face, target, instruction, path...), or null.</summary>
        public object selectedObject;
        /// <summary>The geometry the pick hit (the wire or face), or null.</summary>
        public object pickedFaceOrWire;
        /// <summary>The picked point in world coordinates.</summary>
        public Vector3 snapPos;
    }
}
