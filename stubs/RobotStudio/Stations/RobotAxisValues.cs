// Stand-in for the RobotStudio host: the six robot axis values of a jointtarget.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RobotAxisValues
    {
        public double Rax_1, Rax_2, Rax_3, Rax_4, Rax_5, Rax_6;

        public RobotAxisValues() { }
        public RobotAxisValues(double[] values) { SetAxisValues(values); }

        public double[] GetAxisValues() => new[] { Rax_1, Rax_2, Rax_3, Rax_4, Rax_5, Rax_6 };

        public void SetAxisValues(double[] v)
        {
            double[] a = GetAxisValues();
            for (int i = 0; i < a.Length && i < v.Length; i++) a[i] = v[i];
            Rax_1 = a[0]; Rax_2 = a[1]; Rax_3 = a[2]; Rax_4 = a[3]; Rax_5 = a[4]; Rax_6 = a[5];
        }

        public RobotAxisValues Clone() => (RobotAxisValues)MemberwiseClone();
    }
}
