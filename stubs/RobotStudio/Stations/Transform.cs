// Stand-in for the RobotStudio host: the frame of a station object, local to its parent frame.
using System;
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    /// <summary>Matrix is the frame relative to the parent frame; GlobalMatrix = parent global frame * Matrix.</summary>
    public partial class Transform
    {
        private readonly Func<Matrix4> _parentGlobal;

        public Transform() : this(null) { }
        public Transform(Func<Matrix4> parentGlobal) { _parentGlobal = parentGlobal; }

        private Matrix4 _matrix = Matrix4.Identity;

        public virtual Matrix4 Matrix { get { return _matrix; } set { _matrix = value; } }

        public Matrix4 ParentGlobalMatrix => _parentGlobal != null ? _parentGlobal() : Matrix4.Identity;

        public Matrix4 GlobalMatrix
        {
            get { return ParentGlobalMatrix * Matrix; }
            set { Matrix = ParentGlobalMatrix.Inverse() * value; }
        }

        public Vector3 Translation
        {
            get { return Matrix.Translation; }
            set { Matrix4 m = Matrix; m.Translation = value; Matrix = m; }
        }

        public double X { get { return Translation.x; } set { Vector3 v = Translation; v.x = value; Translation = v; } }
        public double Y { get { return Translation.y; } set { Vector3 v = Translation; v.y = value; Translation = v; } }
        public double Z { get { return Translation.z; } set { Vector3 v = Translation; v.z = value; Translation = v; } }
        public double RX { get { return Matrix.EulerZYX.x; } set { SetEuler(0, value); } }
        public double RY { get { return Matrix.EulerZYX.y; } set { SetEuler(1, value); } }
        public double RZ { get { return Matrix.EulerZYX.z; } set { SetEuler(2, value); } }

        private void SetEuler(int i, double value)
        {
            Matrix4 m = Matrix; Vector3 e = m.EulerZYX;
            e[i] = value;
            m.EulerZYX = e; Matrix = m;
        }

        /// <summary>This frame expressed in the reference frame.</summary>
        public Matrix4 GetRelativeTransform(Transform reference) => GetRelativeTransform(reference.GlobalMatrix);
        public Matrix4 GetRelativeTransform(Matrix4 reference) => reference.Inverse() * GlobalMatrix;
    }
}
