using System.Collections.Generic;
using System.Drawing;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// What a label shows for.
    /// </summary>
    public enum LabelType
    {
        None,
        Markup
    }

    /// <summary>
    /// How a markup label looks.
    /// </summary>
    public class LabelSpec
    {
        public int FontSize { get; set; } = 10;
        public Color BackgroundColor { get; set; } = Color.White;
        public Color TextColor { get; set; } = Color.Black;
    }

    /// <summary>
    /// The temporary label graphics shown for the wires of a markup part.
    /// </summary>
    public class TempWireList
    {
        private readonly List<TemporaryGraphic> _labels = new List<TemporaryGraphic>();

        /// <summary>
        /// Labels without a part: nothing to show.
        /// </summary>
        public void ShowLabels(LabelSpec spec)
        {
            Clear();
        }

        /// <summary>
        /// One label with the part's name for each of its wires, at the wire's start (world coordinates), in the spec's size and colours.
        /// </summary>
        public void ShowLabels(Part part, LabelSpec spec)
        {
            Clear();
            GraphicControl control = GraphicControl.ActiveGraphicControl;
            if (control == null || part == null)
            {
                return;
            }
            foreach (Body body in part.Bodies)
            {
                foreach (Wire wire in body.Wires)
                {
                    Vector3 start = part.Transform.GlobalMatrix.MultiplyPoint(wire.StartVertex.Position);
                    _labels.Add(control.TemporaryGraphics.DrawText(start, part.Name, spec.FontSize, spec.TextColor, spec.BackgroundColor));
                }
            }
        }

        public void Clear()
        {
            foreach (TemporaryGraphic label in _labels)
            {
                label.Delete();
            }
            _labels.Clear();
        }
    }
}
