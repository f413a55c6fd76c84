/*
 * Builds a browser tree node for one markup group record. The constructor sets the node's label
 * from the record's name and takes the record's unique id as the node's UID. It looks up the
 * station object with that same id and stores it as Component. It adds one child part node per
 * part reference, then calls Init, which sets the drag and drop flags and chooses an icon based on
 * what the resolved Component turns out to be.
 */
using System;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;

using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobApi = RobotStudio.Services.RobApi;
using System.Windows.Media.Imaging;
using DRAVEVIO.Robotics.RobotStudio;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public class NodeMarkupGCG : ComponentsBrowserNode
    {
        internal override string UID
        {
            get
            {
                return uid;
            }
        }
        /// <summary>
        /// Backing value for UID, copied from the group's MarkupGCGUniqueId.
        /// </summary>
        string uid;
        public NodeMarkupGCG(ArcMarkupGCG gcg)
        {
            Text = gcg.Name;
            uid = gcg.MarkupGCGUniqueId;
            Tag = gcg;

            // The lookup key is the same id stored in uid, so the node's identity and its
            // Component refer to the same station object; UpdateTreeNodeImage later inspects
            // whatever this lookup returns.
            Component = DRAVEVIO.Robotics.RobotStudioArc.Common.StationHelper.GetStation().GetObjectFromUniqueId(gcg.MarkupGCGUniqueId);

            // Child nodes follow the order of MarkupPartRefs; an empty list leaves the node
            // childless, although LeafNode is still set to false.
            foreach (ArcMarkUpPart part in gcg.MarkupPartRefs)
            {
                this.Children.Add(new NodeMarkUpPart(part)); 
            }

            Init();
        }

        public override ComponentsNodeType Type
        {
            get { return ComponentsNodeType.GraphicComponentGroup; }
        }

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

        public override void UpdateTreeNodeImage()
        {
            // The plain icon is the default and the checks below can only replace it. A
            // GraphicComponent that is hidden gets the Invisible icon. Otherwise, a
            // GraphicComponentGroup whose Library is read-only gets the Save icon. Any other
            // Component, including null, keeps the default.
            Image = new BitmapImage(UIDef.ImageSource("CreateComponentGroup", ".png"));

            var graphicComponent = Component as GraphicComponent;
            if (graphicComponent != null)
            {
                if (!graphicComponent.Visible)
                {
                    Image = new BitmapImage(UIDef.ImageSource("CreateComponentGroup_Invisible", ".png"));
                }
            }
            else
            {
                var componentGroup = Component as GraphicComponentGroup;
                // A failed cast yields null here, so the null-conditionals send that case to the
                // default icon; ReadOnly must be exactly true.
                if (componentGroup?.Library != null && componentGroup?.Library.ReadOnly == true)
                {
                    Image = new BitmapImage(UIDef.ImageSource("CreateComponentGroup_Save", ".png"));
                }
            }            
        }       
    }
}
