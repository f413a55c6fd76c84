using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;
using RobotStudioArc.Tests.Common;
using Xunit;

namespace RobotStudioArc.Tests.ProcessPac
{
    public class ControllerModuleTests
    {
        [Fact]
        public void GetOpenProgramModuleNamesInController_offers_the_task_modules_a_program_can_be_written_to()
        {
            RsTask task = CommonStation.Open();
            RobRapidDomain rapid = task.GetTaskContext().RobControllerConnection.Rapid;
            rapid.Modules.AddRange(new[] { "T_ROB1/MainModule", "T_ROB1/user", "T_ROB1/BASE", "T_ROB1/Locked", "T_ROB1/Hidden", "T_ROB1/Shown", "T_ROB2/Other" });
            rapid.ModuleAttributes["T_ROB1/user"] = RobModuleAttributes.SystemModule;
            rapid.ModuleAttributes["T_ROB1/BASE"] = RobModuleAttributes.SystemModule | RobModuleAttributes.NoStepIn;
            rapid.ModuleAttributes["T_ROB1/Locked"] = RobModuleAttributes.ReadOnly;
            rapid.ModuleAttributes["T_ROB1/Hidden"] = RobModuleAttributes.Hidden;
            rapid.ModuleAttributes["T_ROB1/Shown"] = RobModuleAttributes.ShowSource;

            Assert.Equal(new[] { "MainModule", "user" }, PpControllerHelper.GetOpenProgramModuleNamesInController(task, true).Result);
        }
    }
}
