// Stand-in for the RobotStudio host: the ordered controls of a popup, a group or the host's command list, found by id.
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public partial class CommandBarControlCollection : List<CommandBarControl>
    {
        public new void Add(CommandBarControl control)
        {
            base.Add(control);
            CommandBarControl.Register(control);
        }

        public int IndexOf(string id) => FindIndex(c => c != null && c.Id == id);

        public bool Contains(string id) => IndexOf(id) >= 0;

        public bool Remove(string id)
        {
            int index = IndexOf(id);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public CommandBarControl this[string id] => Find(c => c != null && c.Id == id);
    }
}
