// Stand-in for the RobotStudio host: physical quantities and the measuring unit the user shows them in.
namespace DRAVEVIO.Robotics.RobotStudio
{
    public partial class Quantity
    {
        /// <summary>Lengths are shown in millimetres.</summary>
        public static readonly Quantity Length = new Quantity(new MeasuringUnit("mm", 0.001));
        /// <summary>Angles are shown in degrees.</summary>
        public static readonly Quantity Angle = new Quantity(new MeasuringUnit("deg", System.Math.PI / 180.0));

        public Quantity(MeasuringUnit unit) { ActiveMeasuringUnit = unit; }

        public MeasuringUnit ActiveMeasuringUnit { get; set; }
    }

    public partial class MeasuringUnit
    {
        public MeasuringUnit(string name, double toSI) { Name = name; ToSI = toSI; }

        public string Name { get; }
        /// <summary>The SI value of one of this unit.</summary>
        public double ToSI { get; }

        public double ConvertToSI(double value) { return value * ToSI; }

        public double ConvertFromSI(double value) { return value / ToSI; }
    }
}
