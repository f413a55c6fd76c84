// Stand-in for the RobotStudio host: the editable data of a move instruction (its template and arguments).
using System.Collections.Generic;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIOInternal.ElementCommands
{
    public partial class InstructionData
    {
        private readonly RsMoveInstruction _instruction;

        public InstructionData(RsMoveInstruction instruction, RsTask task, ref Dictionary<string, RsDataDeclaration> declarations)
        {
            _instruction = instruction;
        }

        /// <summary>Gives the instruction its process template's instruction template of that motion type.</summary>
        public void ChangeMotionType(MotionType motionType)
        {
            RsInstructionTemplate template = _instruction.GetProcessTemplate()?.GetTemplate(motionType);
            if (template != null) _instruction.SetInstructionTemplate(template);
        }
    }
}
