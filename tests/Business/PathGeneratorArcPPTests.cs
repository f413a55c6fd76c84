using System.Linq;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using Xunit;

namespace RobotStudioArc.Tests.Business
{
    public class PathGeneratorArcPPTests
    {
        /// <summary>An L-shaped wire A(0,0,0) - B(0.2,0,0) - C(0.2,0.1,0) on a part placed at (1,0,0.5).</summary>
        private static Wire AddLWire(BusinessStation s)
        {
            var part = new Part { Name = "Workpiece" };
            part.Transform.Matrix = new Matrix4(new Vector3(1, 0, 0.5));
            s.Station.GraphicComponents.Add(part);
            var body = new Body();
            var wire = new Wire(new[]
            {
                new Coedge(new Edge(new Vector3(0, 0, 0), new Vector3(0.2, 0, 0)), false),
                new Coedge(new Edge(new Vector3(0.2, 0, 0), new Vector3(0.2, 0.1, 0)), false),
            });
            body.Wires.Add(wire);
            part.Bodies.Add(body);
            return wire;
        }

        private static void AssertFrame(Matrix4 m, Vector3 origin, Vector3 travel)
        {
            Assert.True(m.Translation.AlmostEquals(origin, 1e-9), m.Translation.ToString());
            Assert.True(new Vector3(m.y).AlmostEquals(travel, 1e-9), "y " + new Vector3(m.y));
            Assert.True(new Vector3(m.z).AlmostEquals(Vector3.ZVector, 1e-9), "z " + new Vector3(m.z));
        }

        [Fact]
        public void GenerateMatrices_GivesAFrameAtEachCornerOfTheWireAlongItsDirection()
        {
            var s = new BusinessStation();
            var generator = new PathGeneratorArcPP { ConstantLength = false };
            generator.AddWireEdge(AddLWire(s), "seam");

            generator.GenerateMatrices();

            Matrix4[] frames = generator.GetMatrices().Keys.ToArray();
            Assert.Equal(3, frames.Length);
            AssertFrame(frames[0], new Vector3(1, 0, 0.5), Vector3.XVector);
            AssertFrame(frames[1], new Vector3(1.2, 0, 0.5), Vector3.XVector);
            AssertFrame(frames[2], new Vector3(1.2, 0.1, 0.5), Vector3.YVector);
            Assert.All(generator.GetMatrices().Values, prefix => Assert.Equal("seam", prefix));
            Assert.All(generator.GetMatrixTypeInPath(), type => Assert.Equal(RsPointType.Linear, type));
        }

        [Fact]
        public void GenerateMatrices_WithConstantLengthGivesTheMiddleOfEachEdge()
        {
            var s = new BusinessStation();
            var generator = new PathGeneratorArcPP();
            generator.AddWireEdge(AddLWire(s), "seam");

            generator.GenerateMatrices();

            Matrix4[] frames = generator.GetMatrices().Keys.ToArray();
            Assert.Equal(2, frames.Length);
            AssertFrame(frames[0], new Vector3(1.1, 0, 0.5), Vector3.XVector);
            AssertFrame(frames[1], new Vector3(1.2, 0.05, 0.5), Vector3.YVector);
        }

        [Fact]
        public void Reverse_RunsTheFramesFromTheOtherEnd()
        {
            var s = new BusinessStation();
            var generator = new PathGeneratorArcPP { ConstantLength = false };
            generator.AddWireEdge(AddLWire(s), "seam");

            generator.Reverse();
            generator.GenerateMatrices();

            Matrix4[] frames = generator.GetMatrices().Keys.ToArray();
            AssertFrame(frames[0], new Vector3(1.2, 0.1, 0.5), -Vector3.YVector);
            AssertFrame(frames[2], new Vector3(1, 0, 0.5), -Vector3.XVector);
        }

        [Fact]
        public void StartOffsetLength_ClipsTheStartOfTheFirstEdge()
        {
            var s = new BusinessStation();
            var generator = new PathGeneratorArcPP { ConstantLength = false };
            generator.AddWireEdge(AddLWire(s), "seam");

            generator.StartOffsetLength = 0.05;

            Matrix4[] frames = generator.GetMatrices().Keys.ToArray();
            AssertFrame(frames[0], new Vector3(1.05, 0, 0.5), Vector3.XVector);
            Assert.Equal(3, frames.Length);
        }
    }
}
