// Stand-in for the RobotStudio host: a station object with a frame that can be shown.
using System.Drawing;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial class GraphicComponent : ProjectObject
    {
        public GraphicComponent()
        {
            Transform = new Transform(() => (Parent as GraphicComponent)?.Transform.GlobalMatrix ?? (Parent as Station)?.Transform.GlobalMatrix ?? Math.Matrix4.Identity);
        }

        public Transform Transform { get; }
        /// <summary>The graphic components this one holds.</summary>
        public System.Collections.Generic.IEnumerable<GraphicComponent> ChildInstances => System.Linq.Enumerable.OfType<GraphicComponent>(Children);
        public bool Visible { get; set; } = true;
        public Color Color { get; set; } = Color.Gray;

        public void Highlight(bool on, Color color) { }
        public void Highlight(bool on) { Highlight(on, Color); }

        /// <summary>Records in the station that child is attached to (follows) this object.</summary>
        public Attachment Attach(GraphicComponent child) => Attach(child, false, child.Transform.GlobalMatrix);

        /// <summary>As Attach(child); with mount the child is first placed at the (global) offset frame.</summary>
        public Attachment Attach(GraphicComponent child, bool mount, Math.Matrix4 offset)
        {
            if (mount) child.Transform.GlobalMatrix = offset;
            Attachment a = new Attachment(this, child);
            (GetInternalParentOfType<Station>() ?? child.GetInternalParentOfType<Station>() ?? Station.ActiveStation)?.Attachments.Add(a);
            return a;
        }

        /// <summary>A new component of the same type with the same name, colour and frame.</summary>
        public GraphicComponent CopyInstance()
        {
            GraphicComponent copy = (GraphicComponent)System.Activator.CreateInstance(GetType());
            copy.Name = Name; copy.Color = Color; copy.Visible = Visible; copy.Transform.Matrix = Transform.Matrix;
            return copy;
        }
    }
}
