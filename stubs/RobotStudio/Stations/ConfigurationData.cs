// Stand-in for the RobotStudio host: a robot configuration (cf1, cf4, cf6, cfx) with the joint values it was taken from.
// A value: its default has no joint values, and it keeps its own copy of the joint values it is given.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial struct ConfigurationData
    {
        private double[] _joints;

        public ConfigurationData(int cf1, int cf4, int cf6, int cfx, double[] jointValues)
        {
            Cf1 = cf1; Cf4 = cf4; Cf6 = cf6; Cfx = cfx; _joints = (double[])jointValues?.Clone();
        }

        public int Cf1 { get; set; }
        public int Cf4 { get; set; }
        public int Cf6 { get; set; }
        public int Cfx { get; set; }

        public double[] GetJointValues() => _joints == null ? new double[0] : (double[])_joints.Clone();

        /// <summary>The quarter turns of axes 1, 4 and 6 of the joint values (the RAPID rule), cfx 0.</summary>
        public static ConfigurationData FromJointValues(double[] j)
        {
            int q(int i) => i < j.Length ? (int)System.Math.Floor(j[i] / (System.Math.PI / 2)) : 0;
            return new ConfigurationData(q(0), q(3), q(5), 0, j);
        }

        /// <summary>Equal when the four values and the joint values are the same.</summary>
        public static bool operator ==(ConfigurationData a, ConfigurationData b) =>
            a.ToString() == b.ToString() && System.Linq.Enumerable.SequenceEqual(a.GetJointValues(), b.GetJointValues());
        public static bool operator !=(ConfigurationData a, ConfigurationData b) => !(a == b);
        public override bool Equals(object obj) => obj is ConfigurationData c && this == c;
        public override int GetHashCode() => ToString().GetHashCode();

        public override string ToString() => $"[{Cf1},{Cf4},{Cf6},{Cfx}]";
    }
}
