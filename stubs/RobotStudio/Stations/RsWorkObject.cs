// Stand-in for the RobotStudio host: a work object (user frame and object frame).
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    /// <summary>Global frame = UserFrame (global) * ObjectFrame.</summary>
    public partial class RsWorkObject : RsDataDeclaration
    {
        public bool Visible { get; set; } = true;

        public RsWorkObject()
        {
            DataType = "wobjdata";
            UserFrame = new Transform();
            ObjectFrame = new Transform(() => UserFrame.GlobalMatrix);
        }

        public Transform UserFrame { get; }
        public Transform ObjectFrame { get; }
        public bool RobotHold { get; set; }
        public bool UserFrameProgrammed { get; set; } = true;
        public string UserFrameMechanicalUnit { get; set; } = string.Empty;

        public Matrix4 GlobalMatrix => ObjectFrame.GlobalMatrix;
    }
}
