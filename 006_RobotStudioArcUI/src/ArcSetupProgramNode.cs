/*
 * Defines the fixed "Setup Programs" group node in the tree, with a constant caption and no
 * business object behind it. Init sets the drag and drop flags before the refresh, and the refresh
 * applies the setup-programs icon.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public class NodeSetupProgram : ArcInstructionNode
    {
        private string uid;
        public NodeSetupProgram() : base()
        {
            Text = "Setup Programs";
            Init();
        }

        internal override string UID
        {
            get => uid;
        }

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
            // The group isn't draggable but accepts drops, and as a non-leaf it can hold child
            // nodes below it.
            Draggable = false;
            LeafNode = false;
        }

        private void UpdateImageKey()
        {
            Image = new System.Windows.Media.Imaging.BitmapImage(UIDef.ImageSource("Setup_Programs", ".png"));
        }
    }
}
