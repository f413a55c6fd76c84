using System.Linq;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using Xunit;

namespace RobotStudioArc.Tests.Business
{
    public class ArcStationTests
    {
        [Fact]
        public void LoadControllers_WrapsTheStationControllersWithTheirMotionTasksAndFindsTheActiveTask()
        {
            var s = new BusinessStation();

            ArcStation.Instance.LoadControllers();

            ArcController controller = Assert.Single(ArcStation.Instance.Controllers);
            Assert.Equal("IRC5_1", controller.Name);
            Assert.Equal(new[] { "T_ROB1" }, controller.Tasks.Select(t => t.Task.Name));
            Assert.Same(s.Task, ArcStation.Instance.ActiveTask.Task);
            Assert.Same(controller, ArcStation.Instance.ActiveController);
        }

        [Fact]
        public void Instance_StaysOnItsStationUntilDisposed()
        {
            var first = new BusinessStation();
            var second = new BusinessStation();
            Project.ActiveProject = first.Station;
            Assert.Same(second.Station, ArcStation.Instance.Station);

            ArcStation.Instance.Dispose();

            Assert.Same(first.Station, ArcStation.Instance.Station);
        }

        [Fact]
        public void RemoveController_DropsTheArcControllerOfThatId()
        {
            var s = new BusinessStation();
            ArcStation.Instance.LoadControllers();

            ArcStation.Instance.RemoveController(s.Controller.UniqueId);

            Assert.Empty(ArcStation.Instance.Controllers);
            Assert.Null(ArcStation.Instance.ActiveTask);
        }

        [Theory]
        [InlineData("633-4 Arc", "633-4", true)]
        [InlineData("616-1 PC Interface", "633-4", false)]
        public void CheckControllerComplete_LooksForTheOptionOnTheStationsVirtualController(string installed, string wanted, bool expected)
        {
            var s = new BusinessStation();
            ArcStation.Instance.LoadControllers();
            ArcController controller = ArcStation.Instance.Controllers[0];
            controller.VirtualController.RobotWare.Options.Clear();
            controller.VirtualController.RobotWare.Options.Add(new RobotWareOption(installed));

            Assert.Equal(expected, controller.CheckControllerComplete(wanted));
        }
    }
}
