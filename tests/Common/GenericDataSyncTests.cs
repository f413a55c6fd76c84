using System.Collections.Generic;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using Xunit;

namespace RobotStudioArc.Tests.Common
{
    public class GenericDataSyncTests
    {
        [Theory]
        [InlineData("ProcessData", SyncToModuleSetting.ProcDataModule)]
        [InlineData("CalibData", SyncToModuleSetting.CalibDataModule)]
        [InlineData("MainModule", SyncToModuleSetting.DefinedModule)]
        public void GenericDataSyncedToStationKeepsItsModuleAsSyncSetting(string module, SyncToModuleSetting setting)
        {
            RsTask task = CommonStation.Open();
            RsGenericDataDeclaration weld = new RsGenericDataDeclaration("weld1", "welddata") { ModuleName = module, InitialExpression = "[10,0.5]" };
            task.DataDeclarations.Add(weld);

            List<string> names = Helper.SynchronizeGenericDataToStation(task, new List<RsGenericDataDeclaration> { weld }).Result;

            Assert.Equal(new[] { "weld1" }, names);
            Assert.Equal(setting, weld.GetSyncToModuleSetting());
            Assert.Equal(module, weld.ModuleName);
        }
    }
}
