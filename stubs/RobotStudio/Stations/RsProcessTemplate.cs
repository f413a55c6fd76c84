// Stand-in for the RobotStudio host: a process template with one instruction template per motion type.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsProcessTemplate : ProjectObject
    {
        public RsProcessTemplate() { InstructionTemplates = new ProjectObjectCollection<RsInstructionTemplate>(this); }
        public RsProcessTemplate(string name) : this() { Name = name; }

        public ProjectObjectCollection<RsInstructionTemplate> InstructionTemplates { get; }

        /// <summary>A template of the given joint, linear and circular instruction templates (null ones left out).</summary>
        public RsProcessTemplate(RsInstructionTemplate joint, RsInstructionTemplate linear, RsInstructionTemplate circular) : this()
        {
            foreach (RsInstructionTemplate t in new[] { joint, linear, circular })
                if (t != null) InstructionTemplates.Add(t);
        }

        /// <summary>The motion type new instructions of this template use.</summary>
        public MotionType ActiveMotionType { get; set; }

        /// <summary>The instruction template of the motion type, or null.</summary>
        public RsInstructionTemplate GetTemplate(MotionType motionType)
        {
            foreach (RsInstructionTemplate t in InstructionTemplates)
                if (t.MotionType == motionType) return t;
            return null;
        }
    }
}
