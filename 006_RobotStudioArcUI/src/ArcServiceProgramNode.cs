/*
 * Defines the fixed "Service Programs" group node in the tree. No business object stands behind
 * it, and its text is set before Init. Init sets the drag and drop flags and then refreshes the
 * node, which applies the service-programs icon.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
	public class NodeServiceProgram : ArcInstructionNode
	{
        private string uid;
		public NodeServiceProgram() : base()
		{
            Text = "Service Programs";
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
            // The group can't be dragged but accepts drops, and as a non-leaf it can hold child
            // nodes.
            Draggable = false;
            LeafNode = false;
        }

        private void UpdateImageKey()
        {            
            Image = new System.Windows.Media.Imaging.BitmapImage(UIDef.ImageSource("ServicePrograms", ".png"));
        }

        
    }
}
