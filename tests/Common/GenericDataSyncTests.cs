using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using Xunit;

namespace RobotStudioArc.Tests.Common
{
    public class GenericDataSyncTests
    {
        [Theory]
        [InlineData(SyncToModuleSetting.ProcDataModule, "ProcessData")]
        [InlineData(SyncToModuleSetting.CalibDataModule, "CalibData")]
        public void GenericDataSyncedToRapidIsTheChosenDataNotYetOnTheControllerInItsModule(SyncToModuleSetting setting, string module)
        {
            RsTask task = CommonStation.Open();
            RsGenericDataDeclaration weld1 = new RsGenericDataDeclaration("weld1", "welddata") { InitialExpression = "[10,0.5]" };
            RsGenericDataDeclaration weld2 = new RsGenericDataDeclaration("weld2", "welddata") { ModuleName = "ProcessData" };
            weld1.SetSyncToModuleSetting(setting);
            task.DataDeclarations.Add(weld1);
            task.DataDeclarations.Add(weld2);

            Helper.UpdateDataDeclarationSynchronizeSettings(task, new List<RsGenericDataDeclaration> { weld1, weld2 });

            Assert.Equal(new[] { "weld1" }, task.DataDeclarations.Where(d => d.Synchronize).Select(d => d.Name));
            Assert.Equal(module, weld1.ModuleName);
        }

        [Theory]
        [InlineData("ProcessData", SyncToModuleSetting.ProcDataModule)]
        [InlineData("CalibData", SyncToModuleSetting.CalibDataModule)]
        [InlineData("MainModule", SyncToModuleSetting.DefinedModule)]
        [InlineData("MainModule", SyncToModuleSetting.DefinedModule, RapidStorageType.ConstantValue)]
        public void GenericDataSyncedToStationKeepsItsModuleAsSyncSetting(string module, SyncToModuleSetting setting, RapidStorageType storage = RapidStorageType.PersistentValue)
        {
            RsTask task = CommonStation.Open();
            RsGenericDataDeclaration weld = new RsGenericDataDeclaration("weld1", "welddata") { ModuleName = module, InitialExpression = "[10,0.5]", StorageType = storage };
            task.DataDeclarations.Add(weld);

            List<string> names = Helper.SynchronizeGenericDataToStation(task, new List<RsGenericDataDeclaration> { weld }).Result;

            Assert.Equal(new[] { "weld1" }, names);
            Assert.Equal(setting, weld.GetSyncToModuleSetting());
            Assert.Equal(module, weld.ModuleName);
        }
    }
}
