// Stand-in for the RobotStudio host: interpolation of frames along a linear or circular move.
using DRAVEVIO.Robotics.Math;

namespace QualeLia.AdditionalTools
{
    /// <summary>
    /// Count steps from the start frame (step 0) to the end frame (step Count - 1); the steps are at most
    /// linIncrement apart in position and angIncrement apart in rotation. Positions run on the line, or on the
    /// circle through start, circ point and end; rotations are interpolated between start and end.
    /// </summary>
    public partial class IPOMatrix
    {
        private readonly Matrix4 _start, _end;
        private readonly bool _circular;
        private readonly Vector3 _center, _normal;
        private readonly double _sweep;

        public IPOMatrix(Matrix4 start, Matrix4 end, double linIncrement, double angIncrement)
        {
            _start = start; _end = end;
            Count = Steps(start.Translation.Distance(end.Translation), linIncrement, angIncrement);
        }

        public IPOMatrix(Matrix4 start, Matrix4 circ, Matrix4 end, double linIncrement, double angIncrement) : this(start, end, linIncrement, angIncrement)
        {
            double r = 0; Vector3 c = new Vector3(), n = new Vector3();
            if (!MathFunctions.ThreePointCircle(start.Translation, circ.Translation, end.Translation, ref r, ref c, ref n)) return;
            _circular = true; _center = c;
            Vector3 a = start.Translation - c, b = end.Translation - c, m = circ.Translation - c;
            _normal = a.Cross(m).Length() > 1e-12 ? a.Cross(m).Normalized() : n;
            _sweep = a.AngleBetween(b);
            if (a.Cross(b).Dot(_normal) < 0) _sweep = 2 * System.Math.PI - _sweep;
            Count = Steps(r * _sweep, linIncrement, angIncrement);
        }

        private int Steps(double length, double lin, double ang)
        {
            double rot = 2 * System.Math.Acos(System.Math.Min(1, System.Math.Abs(Dot(_start.Quaternion, _end.Quaternion))));
            int n = 1;
            if (lin > 0) n = System.Math.Max(n, (int)System.Math.Ceiling(length / lin));
            if (ang > 0) n = System.Math.Max(n, (int)System.Math.Ceiling(rot / ang));
            return n + 1;
        }

        private static double Dot(Quaternion a, Quaternion b) => a.q1 * b.q1 + a.q2 * b.q2 + a.q3 * b.q3 + a.q4 * b.q4;

        public int Count { get; private set; }

        /// <summary>The frame of step i.</summary>
        public Matrix4 ExecuteStep(int i)
        {
            double t = Count <= 1 ? 1 : (double)i / (Count - 1);
            Vector3 p;
            if (_circular)
            {
                Matrix4 rot = Matrix4.Identity;
                rot.Rotate(_center, _normal, _sweep * t);
                p = rot.MultiplyPoint(_start.Translation);
            }
            else p = _start.Translation + (_end.Translation - _start.Translation) * t;
            return new Matrix4(p, _start.Quaternion.Interpolate(_end.Quaternion, t));
        }
    }
}
