// Stand-in for the RobotStudio host: a robot configuration (cf1, cf4, cf6, cfx) with the joint values it was taken from.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class ConfigurationData
    {
        private double[] _joints = new double[0];

        public ConfigurationData() { }

        public ConfigurationData(int cf1, int cf4, int cf6, int cfx, double[] jointValues)
        {
            Cf1 = cf1; Cf4 = cf4; Cf6 = cf6; Cfx = cfx; _joints = jointValues ?? new double[0];
        }

        public int Cf1 { get; set; }
        public int Cf4 { get; set; }
        public int Cf6 { get; set; }
        public int Cfx { get; set; }

        public double[] GetJointValues() => (double[])_joints.Clone();

        /// <summary>The quarter turns of axes 1, 4 and 6 of the joint values (the RAPID rule), cfx 0.</summary>
        public static ConfigurationData FromJointValues(double[] j)
        {
            int q(int i) => i < j.Length ? (int)System.Math.Floor(j[i] / (System.Math.PI / 2)) : 0;
            return new ConfigurationData(q(0), q(3), q(5), 0, j);
        }

        public override string ToString() => $"[{Cf1},{Cf4},{Cf6},{Cfx}]";
    }
}
