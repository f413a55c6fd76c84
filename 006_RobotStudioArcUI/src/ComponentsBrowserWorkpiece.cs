/*
 * One browser node for a single workpiece, built from an ArcWorkpiece. The constructor copies the
 * name, unique id and workpiece into the node and resolves the station object with that id. It
 * registers the workpiece's browser nodes and adds one child for each markup group reference. Init
 * runs last, so the flags and icon are set after Component is known. The icon reflects whether the
 * component is a hidden graphic component or a group in a read-only library.
 */
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using System;
using System.Linq;
using System.Windows.Media.Imaging;


namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public sealed class NodeWorkpiece : ComponentsBrowserNode
    {

        private string uid;
        public NodeWorkpiece(ArcWorkpiece workpiece)
        {
            this.Text = workpiece.Name;
            // UID is the workpiece's unique id, which FindWorkpieceNode also compares against.
            uid = workpiece.WorkPieceUniqueId;
            // FindWorkpieceNode and other callers read the workpiece back from Tag as an
            // ArcWorkpiece.
            this.Tag = workpiece;
          
            var record = StationHelper.GetStation();
            // If the lookup yields null, the Component setter ignores it and Component stays null.
            Component = record.GetObjectFromUniqueId(workpiece.WorkPieceUniqueId);

            // The as cast gives null when the first object found is not a GraphicComponent or
            // nothing is found.
            WorkpieceHelper.AddBrowserNodes((StationHelper.GetObjectFromUniqueId(workpiece.WorkPieceUniqueId)).FirstOrDefault() as GraphicComponent, workpiece);

            foreach (ArcMarkupGCG arcMarkupGCG in workpiece.MarkupGCGRefs)
            {
                this.Children.Add(new NodeMarkupGCG(arcMarkupGCG));
            }
            // Init must follow the Component assignment, because UpdateTreeNodeImage chooses the
            // icon from it.
            this.Init();
        }
        /// <summary>
        /// Gets the Component type index enum.
        /// </summary>
        public override ComponentsBrowserNode.ComponentsNodeType Type
        {
            get
            {
                return ComponentsBrowserNode.ComponentsNodeType.Workpiece;
            }
        }

        internal override string UID
        {
            get
            {
                return uid;
            }
        }

        /// <summary>
        /// Initialization routine.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            this.InitDragDropProperties();
            this.UpdateTreeNodeImage();
        }

        /// <summary>
        /// Sets Droppable,Draggable and Leafnode flags.
        /// </summary>
        protected override void InitDragDropProperties()
        {
            this.Droppable = false;
            this.Draggable = false;
            this.LeafNode = false;
        }

        /// <summary>
        /// Update tree node icons.
        /// </summary>
        public override void UpdateTreeNodeImage()
        {
            // The default icon is set first and replaced only in the two cases below.
            this.Image = new BitmapImage(UIDef.ImageSource("CreateComponentGroup", ".png"));

            var graphicComponent = this.Component as GraphicComponent;
            if (graphicComponent != null)
            {
                // A hidden graphic component gets the invisible variant.
                if (!graphicComponent.Visible)
                {
                    this.Image = new BitmapImage(UIDef.ImageSource("CreateComponentGroup_Invisible", ".png"));
                }
            }
            else
            {
                var graphicComponentGroup = this.Component as GraphicComponentGroup;
                // For a group, the save-variant icon is used only when it has a library and that
                // library is read-only; otherwise the default icon stays.
                if (graphicComponentGroup?.Library != null && graphicComponentGroup.Library.ReadOnly)
                {
                    this.Image = new BitmapImage(UIDef.ImageSource("CreateComponentGroup_Save", ".png"));
                }
            }
        }
    }
}
