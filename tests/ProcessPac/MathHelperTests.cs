using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using Xunit;

namespace RobotStudioArc.Tests.ProcessPac
{
    public class MathHelperTests
    {
        [Fact]
        public void InterpolateArray_blends_and_keeps_unreachable_axes()
        {
            double[] r = MathHelper.InterpolateArray(new[] { 0.0, 9e9, 2.0 }, new[] { 1.0, 5.0, 4.0 }, 0.25);
            Assert.Equal(new[] { 0.25, 9e9, 2.5 }, r);
            Assert.Throws<ArgumentException>(() => MathHelper.InterpolateArray(new[] { 0.0 }, new[] { 1.0, 2.0 }, 0.5));
        }

        [Theory]
        [InlineData(0.25, 5.0)]   // halfway along the first of two segments
        [InlineData(1.5, 20.0)]   // past the end: the last values
        public void GetInterpolatedJointArray_runs_through_the_segments(double t, double expected)
        {
            List<double[]> values = new List<double[]> { new[] { 0.0 }, new[] { 10.0 }, new[] { 20.0 } };
            Assert.Equal(expected, MathHelper.GetInterpolatedJointArray(values, t)[0], 9);
        }

        [Fact]
        public void SpinAroundZVtoXV_swaps_the_z_and_x_directions()
        {
            Matrix4 m = MathHelper.SpinAroundZVtoXV(new Vector3(1, 2, 3), new Vector3(0, 0, 1), new Vector3(1, 0, 0));
            Assert.True(m.ZVector.Distance(new Vector3(0, 0, 1)) < 1e-9);
            Assert.True(m.XVector.Distance(new Vector3(1, 0, 0)) < 1e-9);
            Assert.True(m.Translation.Distance(new Vector3(1, 2, 3)) < 1e-9);
        }

        [Fact]
        public void UpdateTargetFrame_sets_the_global_frame_through_the_work_object()
        {
            RsWorkObject wobj = new RsWorkObject();
            wobj.UserFrame.Matrix = new Matrix4(new Vector3(1, 0, 0));
            RsTarget target = new RsTarget(wobj, new RsRobTarget());
            Matrix4 frame = new Matrix4(new Vector3(1.5, 0.2, 0.1), new Vector3(0, 0, Math.PI / 2));

            MathHelper.UpdateTargetFrame(target, frame, ConfigurationStatus.Valid);

            Assert.True(target.Transform.GlobalMatrix.AlmostEquals(frame, 1e-9));
            Assert.True(target.RobTarget.Frame.Translation.Distance(new Vector3(0.5, 0.2, 0.1)) < 1e-9);
            Assert.Equal(ConfigurationStatus.Valid, target.RobTarget.ConfigurationStatus);
        }

        [Fact]
        public void ModPosExtAxesOnTarget_writes_the_positioner_joints_to_its_logical_axes()
        {
            Station station = new Station();
            RsIrc5Controller controller = new RsIrc5Controller("IRC5");
            station.Irc5Controllers.Add(controller);
            RsTask task = new RsTask("T_ROB1") { Mechanism = new Mechanism(MechanismType.Robot, 6) };
            controller.Tasks.Add(task);
            Mechanism positioner = new Mechanism(MechanismType.Device, 2) { Name = "STN1" };
            positioner.SetJointValues(new[] { 0.5, -1.0 });
            controller.MechanicalUnits.Add(new RsMechanicalUnit("STN1", positioner, task) { LogicalAxes = new[] { 2, 3 } });
            RsTarget target = new RsTarget(new RsWorkObject(), new RsRobTarget());
            task.Targets.Add(target);

            MathHelper.ModPosExtAxesOnTarget(target, true, false);

            ExternalAxisValues eax = target.RobTarget.GetExternalAxes(true);
            Assert.Equal(new[] { 9e9, 0.5, -1.0, 9e9 }, new[] { eax.Eax_a, eax.Eax_b, eax.Eax_c, eax.Eax_d });
        }
    }
}
