// Stand-in for the RobotStudio host: a 2D vector (u, v), e.g. a thumbstick position.
namespace DRAVEVIO.Robotics.Math
{
    public partial struct Vector2
    {
        public double u;
        public double v;

        public double SquareLength() => u * u + v * v;
    }
}
