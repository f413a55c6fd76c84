using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using Xunit;

namespace RobotStudioArc.Tests.ProcessPac
{
    public class ProcessPathSectionTests
    {
        /// <summary>A part at x = 1 holding an L-shaped seam: 0.3 m along X, then 0.1 m along Y.</summary>
        internal static Wire LSeam()
        {
            Station station = new Station();
            Project.ActiveProject = station;
            Options.SetValue("RobotStudio", "Graphics.FrameSize.Current", 0.1);
            Part part = new Part { Name = "Workpiece" };
            part.Transform.Matrix = new Matrix4(new Vector3(1, 0, 0));
            station.GraphicComponents.Add(part);
            Body body = new Body();
            part.Bodies.Add(body);
            Vector3 a = new Vector3(0, 0, 0), b = new Vector3(0.3, 0, 0), c = new Vector3(0.3, 0.1, 0);
            Wire wire = new Wire(new[] { new Coedge(new Edge(a, b), false), new Coedge(new Edge(b, c), false) });
            body.Wires.Add(wire);
            return wire;
        }

        [Theory]
        [InlineData(0.5, 1.2, 0.0)]    // half of 0.4 m: 0.2 m along the first edge
        [InlineData(0.875, 1.3, 0.05)] // 0.35 m: into the second edge
        public void GetPointOnWire_follows_the_seam_in_world_coordinates(double parameter, double x, double y)
        {
            PpProcessPathSection section = new PpProcessPathSection(LSeam());

            Assert.Equal(0.4, section.GetPathLength(), 9);
            Assert.True(section.GetPointOnWire(parameter).Distance(new Vector3(x, y, 0)) < 1e-9);
        }

        [Fact]
        public void ReverseDirection_starts_the_section_at_the_other_end()
        {
            PpProcessPathSection section = new PpProcessPathSection(LSeam());

            section.ReverseDirection();

            Assert.True(section.GetPointOnWire(0.0).Distance(new Vector3(1.3, 0.1, 0)) < 1e-9);
        }
    }
}
