/*
 * Wraps a Business.ArcProgram as a tree node. The node's UID is the program's ID and its text is
 * the program's name. Its context menu is fetched from the UI environment for the selected type
 * and emptied before it is returned. Init registers the node in the hash and then refreshes it, so
 * RefProgram must already be set.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.RobotStudio.Environment;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
	public class NodeProgram : ArcInstructionNode
	{
		public NodeProgram(Business.ArcProgram arcProgram) : base(arcProgram)
		{
            // UID and the text refresh both read RefProgram, so it is assigned before Init runs.
            RefProgram = arcProgram;
			Init();
		}

        internal override string UID
        {
            get => RefProgram.ID;
        }

        public Business.ArcProgram RefProgram
		{
            get
            {
                // The as-cast gives null when RefBaseObject holds another type, which
                // UpdateTreeNodeText checks for.
                return RefBaseObject as Business.ArcProgram;
            }
            set
            {
                RefBaseObject = value;
            }
        }
        protected override void Init()
		{
            base.Init();
            AddNodeInHash();
			UpdateTreeNode();
        }

        public override void UpdateTreeNodeText()
        {
            base.UpdateTreeNodeText();
            if (RefProgram == null) return;
            Text = RefProgram.Name;
        }

        internal override CommandBarContextPopup CreateContextMenuItems(List<object> types)
        {
            CommandBarContextPopup popup = null;
            // Only a single selected type gets a menu; with none or several, null is returned.
            if (types.Count==1)
            {
                popup = UIEnvironment.GetContextMenu(types[0]);
                popup.Controls.Clear();
            }
            return popup;
        }

        internal override CommandBarContextPopup CreateContextMenuItemsMultiNodes(List<object> types)
        {
            // Only the first type's menu is used, so an empty list makes types[0] throw.
            var popup = UIEnvironment.GetContextMenu(types[0]);
            popup.Controls.Clear();
            return popup;
        }

        private void AddCommandBarButton(CommandBarButton cmd, CommandBarContextPopup popup)
        {
            cmd.DefaultEnabled = true;
            // Removing any control with the same Id first keeps a command from appearing twice in
            // the popup.
            if (popup.Controls.Contains(cmd.Id)) popup.Controls.Remove(cmd.Id);
            popup.Controls.Add(cmd);
        }
    }
}
