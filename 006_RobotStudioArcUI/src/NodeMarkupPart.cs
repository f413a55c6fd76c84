/*
 * Builds a browser tree node for one markup part record. The record's name becomes the label, and
 * its PartUniqueId serves both as UID and as the key for looking up the matching station object as
 * Component. Init marks the node as neither draggable nor droppable and not a leaf. It always uses
 * the Part icon, whatever state Component is in.
 */
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.Business;

using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.UI;
using System;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using RobApi = RobotStudio.Services.RobApi;
using System.Windows.Media.Imaging;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public sealed class NodeMarkUpPart : ComponentsBrowserNode
    {
        #region Properties
        private string uid;

        internal override string UID
        {
            get
            {
                return uid;
            }
        }

        public override ComponentsNodeType Type
        {
            get { return ComponentsNodeType.Part; }
        }
        #endregion Properties

        #region Constructor
        private Part _part;
        /// <summary>
        /// Constructs a new ComponentNode, to be used as the component root node object.
        /// </summary>
        public NodeMarkUpPart(ArcMarkUpPart part)
        {
            Tag = part;
            Text = part.Name;
            // The same PartUniqueId is used for the Component lookup below, so UID and Component
            // identify the same station object.
            uid = part.PartUniqueId;

            Component = DRAVEVIO.Robotics.RobotStudioArc.Common.StationHelper.GetStation().GetObjectFromUniqueId(part.PartUniqueId);

            Init();
        }
        #endregion Constructor

        protected override void Init()
        {
            base.Init();
            InitDragDropProperties();
            UpdateTreeNodeImage();
        }

        protected override void InitDragDropProperties()
        {
            this.Droppable = false;
            this.Draggable = false;
            this.LeafNode = false;
        }

        /// <summary>
        /// Returns the display label, so anywhere the node is formatted as a string shows the part
        /// name.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }

        public override void UpdateTreeNodeImage()
        {
            // The icon is fixed, unlike the group node, whose icon follows visibility and library
            // state.
            Image = new BitmapImage(UIDef.ImageSource("Part", ".png"));
        }
    }
}
