// Stand-in for the RobotStudio host: the VR robot animator's joint interpolation.
namespace DRAVEVIOInternal.ElementCommands.VR
{
    public static partial class RobotAnimator
    {
        /// <summary>The values between from (t = 0) and to (t = 1), each joint linearly.</summary>
        public static double[] InterpolateArray(double[] from, double[] to, double t)
        {
            double[] result = new double[from.Length];
            for (int i = 0; i < from.Length; i++)
                result[i] = from[i] + (to[i] - from[i]) * t;
            return result;
        }
    }
}
