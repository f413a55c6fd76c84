// Stand-in for the RobotStudio host: a 4D vector (a column of Matrix4).
using System;

namespace DRAVEVIO.Robotics.Math
{
    public partial struct Vector4
    {
        public double x;
        public double y;
        public double z;
        public double w;

        public Vector4(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public Vector4(Vector3 v, double w) : this(v.x, v.y, v.z, w) { }

        public static Vector4 operator -(Vector4 v) => new Vector4(-v.x, -v.y, -v.z, -v.w);
        public Vector4 Multiply(double s) => new Vector4(x * s, y * s, z * s, w * s);
        public override string ToString() => $"[{x},{y},{z},{w}]";
    }
}
