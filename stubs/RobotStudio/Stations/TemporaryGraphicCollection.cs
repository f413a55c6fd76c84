// Stand-in for the RobotStudio host: the temporary graphics of a view or station (records of what is drawn).
using System.Collections.ObjectModel;
using System.Drawing;
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations.Forms
{
    public partial class TemporaryGraphicCollection : Collection<TemporaryGraphic>
    {
        private TemporaryGraphic Draw(string kind, Matrix4 frame, Color color)
        {
            TemporaryGraphic g = new TemporaryGraphic(this, kind, frame, color);
            Add(g);
            return g;
        }

        /// <summary>An arrow from start to the tip.</summary>
        public TemporaryGraphic DrawArrow(Vector3 start, Vector3 tip, double radius, float lineWidth, Color color) =>
            Draw("Arrow", Matrix4.FromTwoPointXZ(start, tip == start ? start + Vector3.XVector : tip, start + Vector3.ZVector), color);

        public TemporaryGraphic DrawSphere(Vector3 center, double radius, Color color) => Draw("Sphere", new Matrix4(center), color);

        public TemporaryGraphic DrawCircle(Matrix4 frame, double radius, int lineWidth, Color color) => Draw("Circle", frame, color);

        public TemporaryGraphic DrawCylinder(Matrix4 frame, double radius, double length, Color color) => Draw("Cylinder", frame, color);

        public TemporaryGraphic DrawCylinder(Matrix4 frame, double bottomRadius, double topRadius, double length, Color color) => Draw("Cylinder", frame, color);

        public TemporaryGraphic DrawCone(Matrix4 frame, double radius, double height, Color color) => Draw("Cone", frame, color);

        public TemporaryGraphic DrawBox(Matrix4 frame, Vector3 size, Color color) => Draw("Box", frame, color);

        public TemporaryGraphic DrawMesh(Matrix4 frame, Mesh mesh, bool useMeshColor) => Draw("Mesh", frame, Color.Empty);

        public TemporaryGraphic DrawLine(Vector3 start, Vector3 end, double lineWidth, Color color) => Draw("Line", new Matrix4(start), color);

        public TemporaryGraphic DrawSurfaceCircle(Matrix4 frame, double radius, Color color) => Draw("SurfaceCircle", frame, color);

        public TemporaryGraphic DrawArrow(Vector3 start, Vector3 tip, double radius, double lineWidth, Color color) => DrawArrow(start, tip, radius, (float)lineWidth, color);

        /// <summary>A trace starting at the point.</summary>
        public TemporaryGraphic DrawTrace(Vector3 start, double lineWidth, double maxLength) => Draw("Trace", new Matrix4(start), Color.Empty);

        public TemporaryGraphic DrawPart(Matrix4 frame, Part part) => Draw("Part", frame, part.Color);

        /// <summary>A text label at a position.</summary>
        private TemporaryGraphic DrawText(Vector3 position, string text, Color color) => Draw("Text:" + text, new Matrix4(position), color);
        public TemporaryGraphic DrawText(Vector3 position, string text, float fontSize, Color color, Color backgroundColor) => DrawText(position, text, color);
        public TemporaryGraphic DrawText(Vector3 position, string text) => DrawText(position, text, Color.Black);

        /// <summary>The three axes of a frame.</summary>
        public TemporaryGraphic DrawFrame(Matrix4 frame, double size, double lineWidth) => Draw("Frame", frame, Color.Empty);

        /// <summary>A tube of the radius along the points.</summary>
        public TemporaryGraphic DrawCable(Matrix4 frame, double radius, Vector3[] points, Color color) => Draw("Cable", frame, color);

        public TemporaryGraphic DrawMesh(Matrix4 frame, Mesh mesh) => DrawMesh(frame, mesh, false);
    }
}
