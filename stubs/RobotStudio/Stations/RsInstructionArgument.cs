// Stand-in for the RobotStudio host: an argument of a RAPID instruction.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsInstructionArgument
    {
        public RsInstructionArgument() { }
        public RsInstructionArgument(string name, string value) { Name = name; Value = value; }

        public string Name { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
        public bool Enabled { get; set; } = true;
        public bool Optional { get; set; }
        public string DataType { get; set; } = string.Empty;

        public override string ToString() => Name + ":=" + Value;
    }
}
