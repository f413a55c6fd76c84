// Stand-in for the RobotStudio host: an argument of a RAPID instruction (its Parent is the instruction holding it).
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsInstructionArgument : ProjectObject
    {
        public RsInstructionArgument(string name, string value) { Name = name; Value = value; }

        public override string Name { get; set; } = string.Empty;

        private string _value = string.Empty;

        /// <summary>A new value of an argument held by an instruction raises ProjectObjectChanged (Assigned).</summary>
        public string Value
        {
            get { return _value; }
            set { if (_value == value) return; _value = value; if (Parent != null) RaiseProjectObjectChanged(this, ProjectObjectChangeType.Assigned); }
        }
        public bool Enabled { get; set; } = true;
        public bool Optional { get; set; }
        public string DataType { get; set; } = string.Empty;

        public override string ToString() => Name + ":=" + Value;
    }
}
