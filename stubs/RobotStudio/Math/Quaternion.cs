// Stand-in for the RobotStudio host: a unit quaternion q1 + q2 i + q3 j + q4 k (real arithmetic).
using System;

namespace DRAVEVIO.Robotics.Math
{
    public partial struct Quaternion
    {
        public double q1;
        public double q2;
        public double q3;
        public double q4;

        public Quaternion(double q1, double q2, double q3, double q4) { this.q1 = q1; this.q2 = q2; this.q3 = q3; this.q4 = q4; }

        public void Normalize()
        {
            double l = System.Math.Sqrt(q1 * q1 + q2 * q2 + q3 * q3 + q4 * q4);
            if (l > 0) { q1 /= l; q2 /= l; q3 /= l; q4 /= l; }
        }

        /// <summary>Spherical linear interpolation from this rotation (t = 0) to q (t = 1).</summary>
        public Quaternion Interpolate(Quaternion q, double t)
        {
            double d = q1 * q.q1 + q2 * q.q2 + q3 * q.q3 + q4 * q.q4;
            if (d < 0) { q = new Quaternion(-q.q1, -q.q2, -q.q3, -q.q4); d = -d; }
            double a = 1 - t, b = t;
            if (d < 0.9995)
            {
                double th = System.Math.Acos(d), s = System.Math.Sin(th);
                a = System.Math.Sin((1 - t) * th) / s; b = System.Math.Sin(t * th) / s;
            }
            Quaternion r = new Quaternion(a * q1 + b * q.q1, a * q2 + b * q.q2, a * q3 + b * q.q3, a * q4 + b * q.q4);
            r.Normalize();
            return r;
        }

        public override string ToString() => $"[{q1},{q2},{q3},{q4}]";
    }
}
