// Stand-in for the RobotStudio host: a 3D vector (real arithmetic).
using System;

namespace DRAVEVIO.Robotics.Math
{
    public partial struct Vector3
    {
        public double x;
        public double y;
        public double z;

        public Vector3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(Vector4 v) : this(v.x, v.y, v.z) { }

        public static Vector3 ZeroVector => new Vector3(0, 0, 0);
        public static Vector3 XVector => new Vector3(1, 0, 0);
        public static Vector3 YVector => new Vector3(0, 1, 0);
        public static Vector3 ZVector => new Vector3(0, 0, 1);

        public double Length() => System.Math.Sqrt(x * x + y * y + z * z);

        public void Normalize()
        {
            double l = Length();
            if (l > 0) { x /= l; y /= l; z /= l; }
        }

        public Vector3 Normalized() { Vector3 v = this; v.Normalize(); return v; }
        public double Dot(Vector3 v) => x * v.x + y * v.y + z * v.z;
        public Vector3 Cross(Vector3 v) => new Vector3(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
        public double Distance(Vector3 v) => (this - v).Length();
        public bool AlmostEquals(Vector3 v) => Distance(v) < 1e-9;
        public bool AlmostEquals(Vector3 v, double tolerance) => Distance(v) <= tolerance;
        public Vector3 Add(Vector3 v) => this + v;
        public Vector3 Subtract(Vector3 v) => this - v;
        public Vector3 Multiply(double s) => this * s;

        /// <summary>This vector rotated by angle (radians) about the axis (right hand rule).</summary>
        public Vector3 Rotate(Vector3 axis, double angle)
        {
            Vector3 k = axis.Normalized();
            double c = System.Math.Cos(angle), s = System.Math.Sin(angle);
            return this * c + k.Cross(this) * s + k * (k.Dot(this) * (1 - c));
        }

        /// <summary>The component 0 (x), 1 (y) or 2 (z).</summary>
        public double this[int index]
        {
            get { return index == 0 ? x : index == 1 ? y : index == 2 ? z : throw new System.IndexOutOfRangeException(); }
            set { if (index == 0) x = value; else if (index == 1) y = value; else if (index == 2) z = value; else throw new System.IndexOutOfRangeException(); }
        }

        /// <summary>This point, given in the frame from, expressed in the frame to.</summary>
        public Vector3 TransformPoint(Matrix4 from, Matrix4 to) => to.Inverse().MultiplyPoint(from.MultiplyPoint(this));

        /// <summary>The unit vector of this direction.</summary>
        public Vector3 Normal() => Normalized();

        /// <summary>Angle in radians between this vector and v.</summary>
        public double Angle(Vector3 v) => AngleBetween(v);

        /// <summary>Angle in radians between this vector and v (0..pi).</summary>
        public double AngleBetween(Vector3 v)
        {
            double l = Length() * v.Length();
            if (l == 0) return 0;
            double c = Dot(v) / l;
            return System.Math.Acos(System.Math.Max(-1.0, System.Math.Min(1.0, c)));
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, double s) => new Vector3(a.x * s, a.y * s, a.z * s);
        public static Vector3 operator *(double s, Vector3 a) => a * s;
        public static Vector3 operator /(Vector3 a, double s) => new Vector3(a.x / s, a.y / s, a.z / s);
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object obj) => obj is Vector3 v && v == this;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() * 31) ^ (z.GetHashCode() * 17);
        public override string ToString() => $"[{x},{y},{z}]";
    }
}
