/*
 * Tree node for the Path Procedures folder: it accepts drops, cannot be dragged and is not a leaf.
 * uid is never assigned here, so UID returns null. Each tree refresh reapplies the PathProcedures
 * icon after the base refresh.
 */
using System.Windows.Media.Imaging;
using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{

    public class NodePathProcedure : ArcInstructionNode
    {
        public NodePathProcedure()
        {
            Text = "Path Procedures";
            Init();
        }

        private string uid;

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
            Image = new BitmapImage(UIDef.ImageSource("PathProcedures",".png"));
        }

    }
}
