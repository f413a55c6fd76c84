using System.Collections.Generic;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudioArc.Business;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Programming-browser node of a process section (the instructions of one arc stroke in a path).
    /// </summary>
    public class NodeProcessSection : ArcInstructionNode
    {
        public NodeProcessSection(ArcProcessSection processSection) : base(processSection)
        {
            Init();
        }

        public ArcProcessSection RefProcessSection
        {
            get { return RefBaseObject as ArcProcessSection; }
        }

        internal override string UID => RefProcessSection?.ID;

        protected override void Init()
        {
            base.Init();
            AddNodeInHash();
            UpdateTreeNode();
        }

        protected override void InitDragDropProperties()
        {
            base.InitDragDropProperties();
            Droppable = true;
            Draggable = true;
        }

        internal override CommandBarContextPopup CreateContextMenuItems(List<object> types)
        {
            CommandBarContextPopup popup = null;
            if (types.Count == 1)
            {
                popup = UIEnvironment.GetContextMenu(types[0]);
                popup.Controls.Clear();
                foreach (CommandBarControl command in UIManager.Instance.MenuHandler.ProcessSectionNodeCommands)
                {
                    if (!popup.Controls.Contains(command.Id))
                        popup.Controls.Add(command);
                }
            }
            return popup;
        }
    }
}
