// Stand-in for the RobotStudio host: the arguments of an instruction, by name.
using System.Collections.ObjectModel;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class RsInstructionArgumentCollection : KeyedCollection<string, RsInstructionArgument>
    {
        private readonly ProjectObject _owner;

        public RsInstructionArgumentCollection() { }

        /// <summary>The arguments of the owner: each one added gets it as Parent.</summary>
        public RsInstructionArgumentCollection(ProjectObject owner) { _owner = owner; }

        protected override string GetKeyForItem(RsInstructionArgument item) => item.Name;

        protected override void InsertItem(int index, RsInstructionArgument item) { base.InsertItem(index, item); if (_owner != null) item.Parent = _owner; }

        protected override void RemoveItem(int index) { if (_owner != null && this[index].Parent == _owner) this[index].Parent = null; base.RemoveItem(index); }

        protected override void ClearItems() { foreach (RsInstructionArgument a in this) if (a.Parent == _owner) a.Parent = null; base.ClearItems(); }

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
