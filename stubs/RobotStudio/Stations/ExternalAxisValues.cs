// Stand-in for the RobotStudio host: the six external axis values (eax_a ... eax_f); 9E9 marks an unused axis.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class ExternalAxisValues
    {
        public const double Unused = 9E9;
        public double Eax_a = Unused, Eax_b = Unused, Eax_c = Unused, Eax_d = Unused, Eax_e = Unused, Eax_f = Unused;

        public double[] GetAxisValues() => new[] { Eax_a, Eax_b, Eax_c, Eax_d, Eax_e, Eax_f };

        /// <summary>The values of the given logical axes (1 = eax_a ... 6 = eax_f).</summary>
        public double[] GetAxisValues(int[] logicalAxes)
        {
            double[] all = GetAxisValues();
            double[] v = new double[logicalAxes.Length];
            for (int i = 0; i < v.Length; i++) v[i] = logicalAxes[i] >= 1 && logicalAxes[i] <= 6 ? all[logicalAxes[i] - 1] : Unused;
            return v;
        }

        /// <summary>Sets eax_a.. from the values in order.</summary>
        public static void SetAxisValues(ref ExternalAxisValues target, double[] values) =>
            SetAxisValues(ref target, values, new[] { 1, 2, 3, 4, 5, 6 });

        /// <summary>Sets the given logical axes (1 = eax_a ... 6 = eax_f) from the values.</summary>
        public static void SetAxisValues(ref ExternalAxisValues target, double[] values, int[] logicalAxes)
        {
            if (target == null) target = new ExternalAxisValues();
            double[] all = target.GetAxisValues();
            for (int i = 0; i < values.Length && i < logicalAxes.Length; i++)
                if (logicalAxes[i] >= 1 && logicalAxes[i] <= 6) all[logicalAxes[i] - 1] = values[i];
            target.Eax_a = all[0]; target.Eax_b = all[1]; target.Eax_c = all[2];
            target.Eax_d = all[3]; target.Eax_e = all[4]; target.Eax_f = all[5];
        }

        public ExternalAxisValues Clone() => (ExternalAxisValues)MemberwiseClone();
    }
}
