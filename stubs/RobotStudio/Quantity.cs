// Stand-in for the RobotStudio host: physical quantities and the measuring unit the user shows them in.
namespace DRAVEVIO.Robotics.RobotStudio
{
    public partial class Quantity
    {
        /// <summary>Lengths are shown in millimetres.</summary>
        public static readonly Quantity Length = new Quantity(new MeasuringUnit("mm", 0.001));
        /// <summary>Angles are shown in degrees.</summary>
        public static readonly Quantity Angle = new Quantity(new MeasuringUnit("deg", System.Math.PI / 180.0));

        /// <summary>A plain number without unit.</summary>
        public static readonly Quantity None = new Quantity(new MeasuringUnit("", 1.0));

        public Quantity(MeasuringUnit unit) { _unit = unit; }

        private MeasuringUnit _unit;

        /// <summary>Setting another unit raises ActiveMeasuringUnitChanged.</summary>
        public MeasuringUnit ActiveMeasuringUnit
        {
            get { return _unit; }
            set { if (_unit == value) return; _unit = value; ActiveMeasuringUnitChanged?.Invoke(this, System.EventArgs.Empty); }
        }

        public event System.EventHandler ActiveMeasuringUnitChanged;
    }

    public partial class MeasuringUnit
    {
        public MeasuringUnit(string name, double toSI) { Name = name; ToSI = toSI; }

        public string Name { get; }
        public string DisplayName => Name;
        /// <summary>The SI value of one of this unit.</summary>
        public double ToSI { get; }

        public double ConvertToSI(double value) { return value * ToSI; }

        public double ConvertFromSI(double value) { return value / ToSI; }

        /// <summary>The SI value in this unit as text (all its digits).</summary>
        public string ConvertFromSIToDisplayString(double value) { return ConvertFromSI(value).ToString(System.Globalization.CultureInfo.CurrentCulture); }

        /// <summary>The SI value in this unit as text with that many decimals.</summary>
        public string ConvertFromSIToDisplayString(double value, int decimals) { return ConvertFromSI(value).ToString("F" + decimals, System.Globalization.CultureInfo.CurrentCulture); }
    }
}
