/*
 * Tree node for the Part Programs folder of an arc project: it accepts drops, cannot be dragged
 * and is not a leaf. When built from a project object it takes that object's ID as its UID, while
 * the parameterless constructor leaves UID null. Init sets the drag-drop flags and refreshes the
 * node, and each refresh reassigns the Part_Programs icon.
 */
using System.Windows.Media.Imaging;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public class NodePartProgram : ArcInstructionNode
    {
        private string uid;

        public NodePartProgram(ArcProjectObject arcObject) : base(arcObject)
        {
            Text = "Part Programs";
            uid = arcObject.ID;
            Init();
        }

        public NodePartProgram()
        {
            Text = "Part Programs";
            Init();
        }

        internal override string UID => uid;

        protected override void Init()
        {
            base.Init();
            InitDragDropProperties();
            UpdateTreeNode();
        }

        public override void UpdateTreeNode()
        {
            base.UpdateTreeNode();
            UpdateImageKey();
        }

        protected override void InitDragDropProperties()
        {
            Droppable = true;
            Draggable = false;
            LeafNode = false;
        }

        private void UpdateImageKey()
        {
            Image = new BitmapImage(UIDef.ImageSource("Part_Programs",".png"));
        }
    }
}
