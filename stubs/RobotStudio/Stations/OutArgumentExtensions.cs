// Stand-in for the RobotStudio host: Mechanism's, Part's and Face's methods also called with out arguments.
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public static partial class MechanismExtensions
    {
        public static void GetJointLimits(this Mechanism mechanism, double[] jointValues, out double[] lower, out double[] upper)
        {
            lower = null; upper = null;
            mechanism.GetJointLimits(jointValues, ref lower, ref upper);
        }

        public static Mechanism GetTrackAndOffset(this Mechanism mechanism, out Matrix4 offset)
        {
            offset = Matrix4.Identity;
            return mechanism.GetTrackAndOffset(ref offset);
        }

        public static Matrix4 CalculateForwardKinematics(this Mechanism mechanism, double[] jointValues, out ForwardKinematicsResult result)
        {
            result = ForwardKinematicsResult.Ok;
            return mechanism.CalculateForwardKinematics(jointValues, ref result);
        }
    }

    public static partial class GeometryExtensions
    {
        public static bool IntersectRay(this Part part, Vector3 start, Vector3 dir, out Vector3 hitPoint, out Face face)
        {
            hitPoint = new Vector3(); face = null;
            return part.IntersectRay(start, dir, ref hitPoint, ref face);
        }

        public static bool TryGetNormalToSurface(this Part part, Vector3 point, out Vector3 hitPoint, out Vector3 normal, out Face face)
        {
            hitPoint = new Vector3(); normal = new Vector3(); face = null;
            return part.TryGetNormalToSurface(point, ref hitPoint, ref normal, ref face);
        }

        public static bool GetNormalToSurface(this Face face, Vector3 point, out Vector3 hitPoint, out Vector3 normal)
        {
            hitPoint = new Vector3(); normal = new Vector3();
            return face.GetNormalToSurface(point, ref hitPoint, ref normal);
        }
    }
}
