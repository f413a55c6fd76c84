// Stand-in for the RobotStudio host: geometric helper functions.
namespace DRAVEVIO.Robotics.Math
{
    public static partial class MathFunctions
    {
        /// <summary>The circle through three points: radius, centre and unit normal (p1-p2 x p3-p2 sense). False when they are in line.</summary>
        public static bool ThreePointCircle(Vector3 p1, Vector3 p2, Vector3 p3, ref double radius, ref Vector3 center, ref Vector3 normal)
        {
            Vector3 a = p1 - p3, b = p2 - p3;
            Vector3 axb = a.Cross(b);
            double d = 2 * axb.Dot(axb);
            if (d < 1e-18) return false;
            Vector3 c = (b * a.Dot(a) - a * b.Dot(b)).Cross(axb) / d;
            center = c + p3;
            radius = c.Length();
            normal = axb.Normalized();
            return true;
        }
    }
}
