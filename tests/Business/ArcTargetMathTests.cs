using System;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using Xunit;

namespace RobotStudioArc.Tests.Business
{
    public class ArcTargetMathTests
    {
        // a reference frame turned 90 degrees about z, at (1, 2, 3)
        private static readonly Matrix4 Ref = new Matrix4(new Vector3(0, 1, 0), new Vector3(-1, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 2, 3));

        private static void AssertVector(Vector3 expected, Vector3 actual) => Assert.True(expected.AlmostEquals(actual, 1e-9), $"{expected} != {actual}");

        [Fact]
        public void Offset_IsTheTargetPositionInTheReferenceFrameAndMovesOnlyThePosition()
        {
            var math = new ArcTargetMath(Ref, Ref * new Matrix4(new Vector3(0.1, 0.2, 0.3)));
            AssertVector(new Vector3(0.1, 0.2, 0.3), math.Offset);

            math.Offset = new Vector3(0, 0, 0.5);

            AssertVector(new Vector3(1, 2, 3.5), math.TargetFrame.Translation);
            AssertVector(new Vector3(Ref.x), new Vector3(math.TargetFrame.x));
        }

        [Theory]
        [InlineData(0.1, -0.2, 0.3)]
        public void AngleXYS_ReadsBackTheToolAnglesItWasGivenAndKeepsTheOffset(double rx, double ry, double spin)
        {
            var math = new ArcTargetMath(Ref) { Offset = new Vector3(0.01, 0, 0.02) };

            math.AngleXYS = new Vector3(rx, ry, spin);

            AssertVector(new Vector3(rx, ry, spin), math.AngleXYS);
            AssertVector(new Vector3(0.01, 0, 0.02), math.Offset);
            Assert.True(math.TargetFrame.IsRigid());
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void SetRefAxis_TurnsTheReferenceOntoTheVectorAndCarriesTheTargetOnlyWhenAsked(int axis)
        {
            Vector3 v = new Vector3(1, 1, 0.5);
            Matrix4 target = Ref * new Matrix4(new Vector3(0.1, 0, 0));
            var fixedTarget = new ArcTargetMath(Ref, target);
            var carried = new ArcTargetMath(Ref, target);

            Action<ArcTargetMath, bool> set = axis == 0 ? (m, carry) => m.SetRefX(v, carry)
                : axis == 1 ? (Action<ArcTargetMath, bool>)((m, carry) => m.SetRefY(v, carry)) : (m, carry) => m.SetRefZ(v, carry);
            set(fixedTarget, false);
            set(carried, true);

            Vector4 turned = axis == 0 ? fixedTarget.RefFrame.x : axis == 1 ? fixedTarget.RefFrame.y : fixedTarget.RefFrame.z;
            AssertVector(v.Normalized(), new Vector3(turned));
            Assert.True(fixedTarget.RefFrame.IsRigid());
            Assert.True(fixedTarget.TargetFrame.AlmostEquals(target));
            AssertVector(new Vector3(0.1, 0, 0), carried.Offset);
        }

    }
}
