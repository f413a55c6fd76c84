// Stand-in for the RobotStudio host: a rigid 4x4 frame; columns x, y, z are the axes and t the translation (real arithmetic).
using System;

namespace DRAVEVIO.Robotics.Math
{
    public partial struct Matrix4
    {
        public Vector4 x;
        public Vector4 y;
        public Vector4 z;
        public Vector4 t;

        public Matrix4(Vector4 x, Vector4 y, Vector4 z, Vector4 t) { this.x = x; this.y = y; this.z = z; this.t = t; }

        /// <summary>A frame with the given axes and origin.</summary>
        public Matrix4(Vector3 x, Vector3 y, Vector3 z, Vector3 t) : this(new Vector4(x, 0), new Vector4(y, 0), new Vector4(z, 0), new Vector4(t, 1)) { }

        /// <summary>A pure translation.</summary>
        public Matrix4(Vector3 translation) : this(new Vector4(1, 0, 0, 0), new Vector4(0, 1, 0, 0), new Vector4(0, 0, 1, 0), new Vector4(translation, 1)) { }

        /// <summary>A translation and a rotation given as Euler angles Z-Y-X (radians).</summary>
        public Matrix4(Vector3 translation, Vector3 eulerZYX) : this(translation) { EulerZYX = eulerZYX; }

        public Matrix4(Vector3 translation, Quaternion q) : this(translation) { Quaternion = q; }

        public static Matrix4 Identity => new Matrix4(new Vector3());

        public Vector3 Translation
        {
            get { return new Vector3(t.x, t.y, t.z); }
            set { t = new Vector4(value, 1); }
        }

        public Vector3 XVector => new Vector3(x.x, x.y, x.z);
        public Vector3 YVector => new Vector3(y.x, y.y, y.z);
        public Vector3 ZVector => new Vector3(z.x, z.y, z.z);

        // element in row r, column c of the rotation part
        private double R(int r, int c)
        {
            Vector4 col = c == 0 ? x : c == 1 ? y : z;
            return r == 0 ? col.x : r == 1 ? col.y : col.z;
        }

        private void SetRotation(double[,] m)
        {
            x = new Vector4(m[0, 0], m[1, 0], m[2, 0], 0);
            y = new Vector4(m[0, 1], m[1, 1], m[2, 1], 0);
            z = new Vector4(m[0, 2], m[1, 2], m[2, 2], 0);
        }

        /// <summary>Euler angles (radians) of R = Rz(z) * Ry(y) * Rx(x).</summary>
        public Vector3 EulerZYX
        {
            get
            {
                double sy = -R(2, 0);
                sy = System.Math.Max(-1.0, System.Math.Min(1.0, sy));
                double ry = System.Math.Asin(sy);
                if (System.Math.Abs(sy) < 1 - 1e-12)
                    return new Vector3(System.Math.Atan2(R(2, 1), R(2, 2)), ry, System.Math.Atan2(R(1, 0), R(0, 0)));
                return new Vector3(System.Math.Atan2(-R(1, 2), R(1, 1)), ry, 0);
            }
            set
            {
                double cx = System.Math.Cos(value.x), sx = System.Math.Sin(value.x);
                double cy = System.Math.Cos(value.y), sy = System.Math.Sin(value.y);
                double cz = System.Math.Cos(value.z), sz = System.Math.Sin(value.z);
                SetRotation(new double[,] {
                    { cz * cy, cz * sy * sx - sz * cx, cz * sy * cx + sz * sx },
                    { sz * cy, sz * sy * sx + cz * cx, sz * sy * cx - cz * sx },
                    { -sy, cy * sx, cy * cx } });
            }
        }

        /// <summary>Euler angles (radians) of R = Rx(x) * Ry(y) * Rz(z).</summary>
        public Vector3 EulerXYZ
        {
            get
            {
                double sy = System.Math.Max(-1.0, System.Math.Min(1.0, R(0, 2)));
                double ry = System.Math.Asin(sy);
                if (System.Math.Abs(sy) < 1 - 1e-12)
                    return new Vector3(System.Math.Atan2(-R(1, 2), R(2, 2)), ry, System.Math.Atan2(-R(0, 1), R(0, 0)));
                return new Vector3(System.Math.Atan2(R(2, 1), R(1, 1)), ry, 0);
            }
            set
            {
                Matrix4 rx = Identity, ry = Identity, rz = Identity;
                rx.EulerZYX = new Vector3(value.x, 0, 0);
                ry.EulerZYX = new Vector3(0, value.y, 0);
                rz.EulerZYX = new Vector3(0, 0, value.z);
                Matrix4 r = rx * ry * rz;
                x = r.x; y = r.y; z = r.z;
            }
        }

        public Quaternion Quaternion
        {
            get
            {
                double tr = R(0, 0) + R(1, 1) + R(2, 2);
                Quaternion q;
                if (tr > 0)
                {
                    double s = System.Math.Sqrt(tr + 1.0) * 2;
                    q = new Quaternion(0.25 * s, (R(2, 1) - R(1, 2)) / s, (R(0, 2) - R(2, 0)) / s, (R(1, 0) - R(0, 1)) / s);
                }
                else if (R(0, 0) > R(1, 1) && R(0, 0) > R(2, 2))
                {
                    double s = System.Math.Sqrt(1.0 + R(0, 0) - R(1, 1) - R(2, 2)) * 2;
                    q = new Quaternion((R(2, 1) - R(1, 2)) / s, 0.25 * s, (R(0, 1) + R(1, 0)) / s, (R(0, 2) + R(2, 0)) / s);
                }
                else if (R(1, 1) > R(2, 2))
                {
                    double s = System.Math.Sqrt(1.0 + R(1, 1) - R(0, 0) - R(2, 2)) * 2;
                    q = new Quaternion((R(0, 2) - R(2, 0)) / s, (R(0, 1) + R(1, 0)) / s, 0.25 * s, (R(1, 2) + R(2, 1)) / s);
                }
                else
                {
                    double s = System.Math.Sqrt(1.0 + R(2, 2) - R(0, 0) - R(1, 1)) * 2;
                    q = new Quaternion((R(1, 0) - R(0, 1)) / s, (R(0, 2) + R(2, 0)) / s, (R(1, 2) + R(2, 1)) / s, 0.25 * s);
                }
                if (q.q1 < 0) q = new Quaternion(-q.q1, -q.q2, -q.q3, -q.q4);
                q.Normalize();
                return q;
            }
            set
            {
                Quaternion q = value; q.Normalize();
                double w = q.q1, a = q.q2, b = q.q3, c = q.q4;
                SetRotation(new double[,] {
                    { 1 - 2 * (b * b + c * c), 2 * (a * b - c * w), 2 * (a * c + b * w) },
                    { 2 * (a * b + c * w), 1 - 2 * (a * a + c * c), 2 * (b * c - a * w) },
                    { 2 * (a * c - b * w), 2 * (b * c + a * w), 1 - 2 * (a * a + b * b) } });
            }
        }

        /// <summary>A point mapped through the frame (rotation and translation).</summary>
        public Vector3 MultiplyPoint(Vector3 p) => MultiplyVector(p) + Translation;

        /// <summary>A direction mapped through the rotation only.</summary>
        public Vector3 MultiplyVector(Vector3 v) => XVector * v.x + YVector * v.y + ZVector * v.z;

        public Matrix4 Multiply(Matrix4 m) => this * m;

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            return new Matrix4(a.MultiplyVector(b.XVector), a.MultiplyVector(b.YVector), a.MultiplyVector(b.ZVector), a.MultiplyPoint(b.Translation));
        }

        /// <summary>The inverse of a rigid frame.</summary>
        public Matrix4 Inverse()
        {
            Vector3 ax = new Vector3(x.x, y.x, z.x), ay = new Vector3(x.y, y.y, z.y), az = new Vector3(x.z, y.z, z.z);
            Vector3 tr = Translation;
            return new Matrix4(ax, ay, az, -new Vector3(XVector.Dot(tr), YVector.Dot(tr), ZVector.Dot(tr)));
        }

        public void InvertRigid() { this = Inverse(); }
        public void Invert() { this = Inverse(); }

        /// <summary>Rotates the frame by angle (radians) about the axis through the point (global).</summary>
        public void Rotate(Vector3 point, Vector3 axis, double angle)
        {
            Vector3 a = axis.Normalized();
            double h = angle / 2, sh = System.Math.Sin(h);
            Matrix4 r = new Matrix4(new Vector3(), new Quaternion(System.Math.Cos(h), a.x * sh, a.y * sh, a.z * sh));
            Matrix4 toOrigin = new Matrix4(-point), back = new Matrix4(point);
            this = back * r * toOrigin * this;
        }

        /// <summary>Moves the frame along its own axes.</summary>
        public void TranslateLocal(double dx, double dy, double dz) { Translation = MultiplyPoint(new Vector3(dx, dy, dz)); }
        public void TranslateLocal(Vector3 offset) { TranslateLocal(offset.x, offset.y, offset.z); }

        /// <summary>True when the axes are orthonormal and right-handed.</summary>
        public bool IsRigid(double eps = 1e-6)
        {
            Vector3 a = XVector, b = YVector, c = ZVector;
            return System.Math.Abs(a.Length() - 1) < eps && System.Math.Abs(b.Length() - 1) < eps && System.Math.Abs(a.Dot(b)) < eps
                && a.Cross(b).Distance(c) < eps && x.w == 0 && y.w == 0 && z.w == 0 && t.w == 1;
        }

        /// <summary>Re-orthonormalises the axes (X kept, Y made square to it, Z = X x Y).</summary>
        public void CleanRigid()
        {
            Vector3 a = XVector.Normalized();
            Vector3 c = a.Cross(YVector).Normalized();
            Vector3 b = c.Cross(a);
            this = new Matrix4(a, b, c, Translation);
        }

        /// <summary>Rounds values within 1e-12 of zero to zero.</summary>
        public void Clean()
        {
            double cl(double v) => System.Math.Abs(v) < 1e-12 ? 0 : v;
            Vector4 f(Vector4 v) => new Vector4(cl(v.x), cl(v.y), cl(v.z), cl(v.w));
            x = f(x); y = f(y); z = f(z); t = f(t);
        }

        /// <summary>Frame whose origin is p1, X axis points to p2 and Z axis lies towards p3 (orthogonalised).</summary>
        public static Matrix4 FromTwoPointXZ(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            Vector3 xa = (p2 - p1).Normalized();
            Vector3 ya = (p3 - p1).Cross(xa).Normalized();
            Vector3 za = xa.Cross(ya);
            return new Matrix4(xa, ya, za, p1);
        }

        public bool AlmostEquals(Matrix4 m, double eps = 1e-9)
        {
            return XVector.Distance(m.XVector) < eps && YVector.Distance(m.YVector) < eps && ZVector.Distance(m.ZVector) < eps && Translation.Distance(m.Translation) < eps;
        }

        public override string ToString() => $"[{x},{y},{z},{t}]";
    }
}
