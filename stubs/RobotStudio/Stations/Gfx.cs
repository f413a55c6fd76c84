// Stand-in for the RobotStudio host: the graphics of a station object (nothing is drawn).
using System.Collections.Generic;
using System.Drawing;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum GfxRenderStateUsage { Selection, Highlight, HighlightColour }

    public partial class Gfx
    {
        /// <summary>The global points the graphics are drawn through.</summary>
        public List<Math.Vector3> Points { get; } = new List<Math.Vector3>();

        public BoundingBox GetBoundingBox() => new BoundingBox(Points);

        public void AddRenderState(GfxRenderStateUsage usage, Color color, int priority) { }
        public void RemoveRenderState(GfxRenderStateUsage usage, int priority) { }
    }
}
