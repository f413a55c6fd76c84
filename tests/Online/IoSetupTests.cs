using System.Linq;
using DRAVEVIO.Robotics.RobotStudioArc.Online;
using RobotStudio.Services.RobApi;
using Xunit;

namespace RobotStudioArc.Tests.Online
{
    public class IoSetupTests
    {
        [Fact]
        public void The_IO_setup_is_saved_per_controller_and_read_back()
        {
            using (var cell = new OnlineController())
            {
                var docName = OnLineHelperTools.Get_RC_SubscriptionsDocName(cell.Real);
                var setup = new ControllerInterfaceIOs();
                setup.CreateDefault();
                setup.Settings.Rate = 5;
                OnLineHelperTools.SaveIOSubscriptionsProjectDocument(cell.Station, setup, docName);
                OnLineHelperTools.SaveIOSubscriptionsProjectDocument(cell.Station, setup, docName);

                var loaded = OnLineHelperTools.LoadIOSubscriptionsProjectDocument(cell.Station, docName);

                Assert.Equal("RC_IRC5_Cell_Subscriptions.xml", docName);
                Assert.Single(cell.Station.Documents, d => d.Name == docName);
                Assert.Equal(5, loaded.Settings.Rate);
                Assert.Equal(setup.StreamIOs.Select(s => s.ToString()), loaded.StreamIOs.Select(s => s.ToString()));
                Assert.Equal("soCtrlStartAtMainCont", loaded.GetSystemInIOByAction(SYSSIG_IN_Action.StartMain_CONT).Name);
                Assert.Equal("soCtrlAutoOnState", loaded.GetSystemOutIOByStatus(SYSSIG_OUT_Status.AutoOn).Name);
                Assert.Equal("Example", loaded.UserIO.Single().Name);
                Assert.Null(OnLineHelperTools.LoadIOSubscriptionsProjectDocument(cell.Station, "RC_Other_Subscriptions.xml"));
            }
        }

        [Fact]
        public void System_IOs_are_valid_only_when_the_controller_has_them_with_that_type()
        {
            using (var cell = new OnlineController())
            {
                cell.Real.IO.AddSignal("soCtrlMotorsOn", RobIOSignalType.DigitalOutput);
                cell.Real.IO.AddSignal("soCtrlStart", RobIOSignalType.DigitalInput);
                cell.Real.IO.AddSignal("soCtrlMotorOnState", RobIOSignalType.DigitalOutput);
                var setup = new ControllerInterfaceIOs();
                setup.CreateDefault();

                setup.ValidateSystemIOs(cell.Real).Wait();

                Assert.True(setup.GetSystemInIOByAction(SYSSIG_IN_Action.MotorOn).GetIsValid());
                Assert.False(setup.GetSystemInIOByAction(SYSSIG_IN_Action.Start).GetIsValid());
                Assert.False(setup.GetSystemInIOByAction(SYSSIG_IN_Action.Stop).GetIsValid());
                Assert.True(setup.GetSystemOutIOByStatus(SYSSIG_OUT_Status.MotOnState).GetIsValid());
            }
        }
    }
}
