// Stand-in for the RobotStudio host: a 2D vector (u, v), e.g. a thumbstick position.
namespace DRAVEVIO.Robotics.Math
{
    public partial struct Vector2
    {
        public double u;
        public double v;

        public Vector2(double u, double v) { this.u = u; this.v = v; }

        public double SquareLength() => u * u + v * v;
    }
}
