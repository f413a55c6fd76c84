/*
 * Frame helpers that describe an orientation relative to a reference matrix by three angles XYS. X
 * and Y tilt the approach direction, and S spins about it. Matrix_from_Trans_XYS builds a frame
 * from a translation and XYS. GetAngleXYS does the reverse and uses SpinAngle for S. SetAngleXYS
 * keeps a target's position relative to a reference but replaces its orientation. Frames built
 * from angles have their y and z axes negated by Reverse. So all-zero angles give x=(1,0,0),
 * y=(0,-1,0), z=(0,0,-1) in the reference frame, the same flip GetAirMoveReferenceFrame applies.
 */
using DRAVEVIO.Robotics.Math;
using System;

namespace DRAVEVIO.Robotics.ProcessPac
{
    using Math = System.Math;
    public static class RsMatrix4Extensions
    {
        /// <summary>
        /// Get the target Frame to use as ProcessTargetFrame, given a reference-tool Matrix, like a flange or designPosition...
        /// </summary>
        /// <param name="RcsMatrix"></param>
        /// <returns></returns>
        public static Matrix4 GetProcessTargetFrame(this Matrix4 RcsMatrix, Vector3 Offset, Vector3 XYS)
        {
            // Right-multiplying means Offset and XYS are read in RcsMatrix's local frame.
            Matrix4 process = Matrix_from_Trans_XYS(Offset, XYS);
            return RcsMatrix.Multiply(process);
        }

        public static Matrix4 SetAngleXYS(this Matrix4 TargetMatrix, Matrix4 RefMatrix, Vector3 XYS)
        {
            // The target's translation relative to RefMatrix is kept, its orientation is rebuilt
            // from XYS, and the result is mapped back through RefMatrix.
            Matrix4 process = RefMatrix.Inverse();
            Matrix4 traOffset = process.Multiply(TargetMatrix);
            Matrix4 airMove = Matrix_from_Trans_XYS(traOffset.Translation, XYS);

            return RefMatrix.Multiply(airMove);
        }

        /// <summary>
        /// with given XYS angle as Robot end-angle offset evaluate the oriented matrix
        /// </summary>
        public static Matrix4 GetMatrixOffsetAngleXYS(this Matrix4 RefMatrix, Vector3 Offset, Vector3 XYS)
        {
            Matrix4 process = Matrix_from_Trans_XYS(Offset, XYS);
            return RefMatrix.Multiply(process);
        }

        public static Matrix4 GetAirMoveReferenceFrame(this Matrix4 TargetMatrix)
        {
            // Keeping x and negating y and z is a 180° turn about x, so the frame stays
            // right-handed with z pointing the opposite way.
            Matrix4 airMove = new Matrix4(TargetMatrix.Translation);
            airMove.x = TargetMatrix.x;
            airMove.y = Reverse(TargetMatrix.y);
            airMove.z = Reverse(TargetMatrix.z);
            airMove.CleanRigid();
            return airMove;
        }
        /// <summary>
        /// Having fixed RefMatrix, evaluate the Offset:XYS as Robot-target/JpObjectframe-offset
        /// </summary>
        public static Vector3 GetAngleXYS(this Matrix4 TargetMatrix, Matrix4 RefMatrix)
        {
            Matrix4 process = RefMatrix.Inverse();
            Matrix4 traOffset = process.Multiply(TargetMatrix);

            // Negating y and z undoes the Reverse applied in Matrix_from_Trans_XYS, so the angles
            // are read from the unflipped frame.
            traOffset.y = Reverse(traOffset.y);
            traOffset.z = Reverse(traOffset.z);

            double spin = SpinAngle(ref traOffset);

            Vector3 dir = new Vector3(traOffset.z);
            // This inverts norm = (tan y, -sin x, cos x). The ratio dir.y/dir.z is -tan x, so
            // -Atan2 returns x. dir.x/l is tan y, so Atan returns y, limited to (-π/2, π/2);
            // normalisation scale cancels in both.
            double x = -Math.Atan2(dir.y, dir.z);
            double l = Math.Sqrt(dir.y * dir.y + dir.z * dir.z);
            double y = Math.Atan(dir.x / l);

            return new Vector3(x, y, spin);
        }


        private static Matrix4 Matrix_from_Trans_XYS(Vector3 translation, Vector3 XYZ)
        {
            Vector3 norm = default(Vector3);
            // All-zero angles give norm (0,0,1).
            norm.x = Math.Tan(XYZ.y);
            norm.y = -Math.Sin(XYZ.x);
            norm.z = Math.Cos(XYZ.x);

            norm.Normalize();

            Vector3 auxDir;
            // Near the X axis the helper vector is tipped slightly so the cross product below
            // cannot vanish.
            if (norm.x > 0.999)
                auxDir = new Vector3(1.0, 0.0, -0.001);
            else if (norm.x < -0.999)
                auxDir = new Vector3(1.0, 0.0, 0.001);
            else
                auxDir = new Vector3(1.0, 0.0, 0.0);
            auxDir.Normalize();
            // Cross products give an orthonormal x, y, z frame whose x lies in the plane of norm
            // and the helper vector.
            Vector3 crossDir = norm.Cross(auxDir);
            crossDir.Normalize();

            auxDir = crossDir.Cross(norm);
            auxDir.Normalize();

            Matrix4 orientation = default(Matrix4);
            orientation.x = new Vector4(auxDir, 0.0);
            orientation.y = new Vector4(crossDir, 0.0);
            orientation.z = new Vector4(norm, 0.0);

            // Spin about local z: x=(cos s, sin s, 0) and y = z × x = (-sin s, cos s, 0).
            auxDir.x = Math.Cos(XYZ.z);
            auxDir.y = Math.Sin(XYZ.z);
            auxDir.z = 0.0;
            auxDir.Normalize();

            norm = new Vector3(0.0, 0.0, 1.0);
            crossDir = norm.Cross(auxDir);
            crossDir.Normalize();

            // The spin is right-multiplied, so it turns about the already tilted z axis.
            Matrix4 endAngle = orientation.Multiply(new Matrix4() { x = new Vector4(auxDir, 0.0), y = new Vector4(crossDir, 0.0), z = new Vector4(norm, 0.0) });

            return new Matrix4(translation) { x = endAngle.x, y = Reverse(endAngle.y), z = Reverse(endAngle.z) };
        }

        private static double SpinAngle(ref Matrix4 mat)
        {
            // Builds the spin-free frame for mat's z axis exactly as Matrix_from_Trans_XYS does,
            // so what remains after removing it is a pure rotation about z.
            Vector3 norm = new Vector3(mat.z);
            Vector3 auxDir = new Vector3(1.0, 0.0, 0.0);
            if (norm.x > 0.999)
                auxDir.z = -0.001;
            else if (norm.x < -0.999)
                auxDir.z = 0.001;
            auxDir.Normalize();

            Vector3 crossDir = norm.Cross(auxDir);
            crossDir.Normalize();

            auxDir = crossDir.Cross(norm);
            auxDir.Normalize();

            Matrix4 rotaux = new Matrix4(default(Vector3));
            rotaux.x = new Vector4(auxDir, 0.0);
            rotaux.y = new Vector4(crossDir, 0.0);
            rotaux.z = new Vector4(norm, 0.0);
            rotaux.Invert();

            // This expresses mat's x axis in the spin-free frame; Atan2 of its y and x gives the
            // spin in (-π, π].
            Matrix4 endAngle = rotaux.Multiply(mat);

            Vector3 dirEnd = new Vector3(endAngle.x);
            return Math.Atan2(dirEnd.y, dirEnd.x);
        }

        private static Vector4 Reverse(Vector4 v)
        {
            // w is kept, so axis vectors with w = 0 stay directions.
            return new Vector4(-v.x, -v.y, -v.z, v.w);
        }
    }
}
