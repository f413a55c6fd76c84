// Stand-in for the RobotStudio host: an IO signal of a controller as a search returns it.
namespace RobotStudio.Services.RobApi
{
    public partial class RobIOSignalObject
    {
        public RobIOSignalObject(string name, RobIOSignalType type, RobIOSignalValue logicalValue)
        {
            Name = name;
            Type = type;
            LogicalValue = logicalValue;
        }

        public string Name { get; }

        public RobIOSignalType Type { get; }

        public RobIOSignalValue LogicalValue { get; }

        internal RobIOSignalObject Copy()
        {
            return new RobIOSignalObject(Name, Type, LogicalValue.Copy());
        }
    }

    public enum RobIOSignalType
    {
        Unknown,
        DigitalInput,
        DigitalOutput,
        AnalogInput,
        AnalogOutput
    }
}
