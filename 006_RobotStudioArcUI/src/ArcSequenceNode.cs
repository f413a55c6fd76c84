/*
 * Shows an arc sequence as a draggable, droppable leaf node in the tree. The node's label and
 * tooltip come from the sequence name. Its icon depends on which kind of RobotStudio instruction
 * the sequence wraps. The UID is taken once from the sequence ID at construction. Init adds the
 * node to the hash and Remove takes it out again.
 */
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System;
using System.Linq;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
	class NodeSequence : ArcInstructionNode
	{
        private string uid;
        public Business.ArcSequence RefSequence
        {
            get
            {
                return RefBaseObject as Business.ArcSequence;
            }
            set
            {
                RefBaseObject = value;
            }
        }

        public NodeSequence(Business.ArcSequence sequenceInstruction) : base(sequenceInstruction)
		{
            RefSequence = sequenceInstruction;
            // The ID is copied here, so UID keeps returning it even if RefBaseObject is later
            // replaced.
            uid = RefSequence.ID;
            Init();
		}

		protected override void Init()
		{
            base.Init();
            AddNodeInHash();
            InitDragDropProperties();
			UpdateTreeNode();
        }

        /// <summary>
        /// If the instruction is neither kind checked below, Image keeps its previous value.
        /// </summary>
        private void UpdateImageKey()
        {
            // An action instruction always gets the path-call icon.
            if (RefSequence.SequenceInstruction is RsActionInstruction)
            {
                Image = new System.Windows.Media.Imaging.BitmapImage(UIDef.ImageSource("RsPathProcedureCall", ".png"));
            }

            // A path call gets the path-call icon only when its procedure is found and holds at
            // least one move. A missing procedure, or one with no moves, falls back to the RAPID
            // procedure-call icon.
            if (RefSequence.SequenceInstruction is RsPathCallInstruction)
            {
                RsPathProcedure path = (RefSequence.SequenceInstruction as RsPathCallInstruction).FindPathProcedure();
                if (path != null)
                {
                    if(path.Instructions.Any(i => i is RsMoveInstruction))
                    {
                        Image = new System.Windows.Media.Imaging.BitmapImage(UIDef.ImageSource("RsPathProcedureCall", ".png"));
                        return;
                    }
                }

                Image = new System.Windows.Media.Imaging.BitmapImage(UIDef.ImageSource("RapidProcedureCall", ".png"));
            }
        }        

        public override void UpdateTreeNodeText()
		{
            base.UpdateTreeNodeText();
            if (RefSequence == null) return;            
            Text = RefSequence.Name;
            ToolTip = RefSequence.Name;            
        }

        public override void UpdateTreeNode()
        {
            // The icon is chosen after the base update has run.
            base.UpdateTreeNode();           
            UpdateImageKey();
        }

        protected override void InitDragDropProperties()
        {
            Droppable = true;
            Draggable = true;
            LeafNode = true;
        }

        internal override string UID
        {
            get => uid;
        }

        internal override void Remove()
        {
            // The base removal runs first, and the node then leaves the hash.
            base.Remove();
            RemoveNodeFromHash();
        }

        private void cmd_Click(object sender, EventArgs e)
        {
        }
        
    }
}
