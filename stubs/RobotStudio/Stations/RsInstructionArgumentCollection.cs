// Stand-in for the RobotStudio host: the arguments of an instruction, by name.
using System.Collections.ObjectModel;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsInstructionArgumentCollection : KeyedCollection<string, RsInstructionArgument>
    {
        protected override string GetKeyForItem(RsInstructionArgument item) => item.Name;

        /// <summary>The argument of that name, or null when the instruction has none.</summary>
        public new RsInstructionArgument this[string name] => TryGetInstructionArgument(name, out RsInstructionArgument a) ? a : null;

        public RsInstructionArgument[] ToArray() { RsInstructionArgument[] a = new RsInstructionArgument[Count]; CopyTo(a, 0); return a; }

        public bool TryGetInstructionArgument(string name, out RsInstructionArgument argument)
        {
            argument = null;
            return Dictionary != null ? Dictionary.TryGetValue(name, out argument) : TryFind(name, out argument);
        }

        private bool TryFind(string name, out RsInstructionArgument argument)
        {
            foreach (RsInstructionArgument a in this)
                if (a.Name == name) { argument = a; return true; }
            argument = null;
            return false;
        }
    }
}
