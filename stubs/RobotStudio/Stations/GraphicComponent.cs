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
        public bool Highlighted { get; private set; }

        public void Highlight(bool on, Color color) { Highlighted = on; }
        public void Highlight(bool on) { Highlight(on, Color); }

        /// <summary>A new component of the same type with the same name, colour and frame.</summary>
        public GraphicComponent CopyInstance()
        {
            GraphicComponent copy = (GraphicComponent)System.Activator.CreateInstance(GetType());
            copy.Name = Name; copy.Color = Color; copy.Visible = Visible; copy.Transform.Matrix = Transform.Matrix;
            return copy;
        }
    }
}
