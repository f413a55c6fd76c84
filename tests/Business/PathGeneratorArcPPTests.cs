using System.Linq;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using RobotStudioArc.Tests.ProcessPac;
using Xunit;

namespace RobotStudioArc.Tests.Business
{
    /// <summary>On the L-shaped seam of tests/ProcessPac: A(1,0,0) - B(1.3,0,0) - C(1.3,0.1,0) in world coordinates.</summary>
    public class PathGeneratorArcPPTests
    {
        private static void AssertFrame(Matrix4 m, Vector3 origin, Vector3 travel)
        {
            Assert.True(m.Translation.AlmostEquals(origin, 1e-9), m.Translation.ToString());
            Assert.True(new Vector3(m.y).AlmostEquals(travel, 1e-9), "y " + new Vector3(m.y));
            Assert.True(new Vector3(m.z).AlmostEquals(Vector3.ZVector, 1e-9), "z " + new Vector3(m.z));
        }

        [Fact]
        public void GenerateMatrices_GivesAFrameInTheMiddleOfEachEdgeAlongItsDirection()
        {
            var generator = new PathGeneratorArcPP();
            generator.AddWireEdge(ProcessPathSectionTests.LSeam(), "seam");

            generator.GenerateMatrices();

            Matrix4[] frames = generator.GetMatrices().Keys.ToArray();
            Assert.Equal(2, frames.Length);
            AssertFrame(frames[0], new Vector3(1.15, 0, 0), Vector3.XVector);
            AssertFrame(frames[1], new Vector3(1.3, 0.05, 0), Vector3.YVector);
            Assert.All(generator.GetMatrices().Values, prefix => Assert.Equal("seam", prefix));
            Assert.All(generator.GetMatrixTypeInPath(), type => Assert.Equal(RsPointType.Linear, type));
        }

        [Fact]
        public void Reverse_RunsTheFramesFromTheOtherEnd()
        {
            var generator = new PathGeneratorArcPP();
            generator.AddWireEdge(ProcessPathSectionTests.LSeam(), "seam");

            generator.Reverse();
            generator.GenerateMatrices();

            Matrix4[] frames = generator.GetMatrices().Keys.ToArray();
            Assert.Equal(2, frames.Length);
            AssertFrame(frames[0], new Vector3(1.3, 0.05, 0), -Vector3.YVector);
            AssertFrame(frames[1], new Vector3(1.15, 0, 0), -Vector3.XVector);
        }

        [Fact]
        public void AddWireEdge_StartsTheSeamAgainAfterAllEdgesWereRemovedWithAnEndOffset()
        {
            var generator = new PathGeneratorArcPP();
            generator.AddWireEdge(ProcessPathSectionTests.LSeam(), "seam");
            generator.EndOffsetLength = 0.05;
            generator.RemoveLast();
            generator.RemoveLast();

            generator.AddWireEdge(ProcessPathSectionTests.LSeam(), "seam");
            generator.GenerateMatrices();

            Assert.Equal(2, generator.GetMatrices().Count);
        }
    }
}
