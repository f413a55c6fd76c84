// Stand-in for the RobotStudio host: the RAPID pose value (translation and orientation quaternion).
namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    public partial struct Pos
    {
        public float X;
        public float Y;
        public float Z;
    }

    public partial struct Orient
    {
        public double Q1;
        public double Q2;
        public double Q3;
        public double Q4;
    }

    public partial struct Pose
    {
        public Pos Trans;
        public Orient Rot;
    }
}
