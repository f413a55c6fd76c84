// Stand-in for the RobotStudio host: writes an instruction's arguments as RAPID text for tree tooltips.
using System.Text;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIOInternal.GUISupport
{
    public static partial class ArgumentListFormatter
    {
        /// <summary>The enabled arguments as in RAPID, e.g. "p10,v1000,z50,tool0\WObj:=wobj0".</summary>
        public static string GetFormattedArgumentList(RsInstruction instruction)
        {
            StringBuilder sb = new StringBuilder();
            string sep = string.Empty;
            foreach (RsInstructionArgument a in instruction.InstructionArguments)
            {
                if (!a.Enabled) continue;
                if (a.Optional) sb.Append(@"\").Append(a.Name).Append(string.IsNullOrEmpty(a.Value) ? "" : ":=" + a.Value);
                else { sb.Append(sep).Append(a.Value); sep = ","; }
            }
            return sb.ToString();
        }
    }
}
