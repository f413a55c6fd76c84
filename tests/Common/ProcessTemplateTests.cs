using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using Xunit;

namespace RobotStudioArc.Tests.Common
{
    public class ProcessTemplateTests
    {
        internal static PpPathProcessTemplate Fillet()
        {
            PpPathProcessTemplate t = new PpPathProcessTemplate("Fillet", "Fillet weld");
            t.Instructions.Add(new PpInstructionTemplate(PpInstructionType.Approach, "Move", "Default", MotionType.Joint));
            foreach (PpInstructionType type in new[] { PpInstructionType.ProcStart, PpInstructionType.ProcVia, PpInstructionType.ProcEnd })
            {
                PpInstructionTemplate weld = new PpInstructionTemplate(type, "ArcL", "Default", MotionType.Linear);
                weld.EnabledInstructionArguments.Add(new PpInstructionArgument("Speed", "vWeld"));
                weld.EnabledInstructionArguments.Add(new PpInstructionArgument("Zone", type == PpInstructionType.ProcVia ? "z1" : "fine"));
                t.Instructions.Add(weld);
            }
            t.Instructions.Add(new PpInstructionTemplate(PpInstructionType.Depart, "Move", "Default", MotionType.Linear));
            return t;
        }

        [Fact]
        public void TemplateListIsSavedAsStationDocumentAndLoadedBack()
        {
            RsTask task = CommonStation.Open();
            Station stn = Station.ActiveStation;
            string docName = AppSettings.GetPathProcessListDocName(task);
            PpPathProcessCollection list = new PpPathProcessCollection(Fillet());

            ArcHelperFunctions.SaveProcessPathsCollectionProjectDocument(stn, list, docName);
            list.Templates.Add(new PpPathProcessTemplate("Lap", "Lap weld"));
            ArcHelperFunctions.SaveProcessPathsCollectionProjectDocument(stn, list, docName);

            Assert.Equal("IRC5_1_T_ROB1_ProcessList.xml", docName);
            Assert.Single(stn.Documents);
            Assert.Equal(new[] { "Fillet", "Lap" }, ArcHelperFunctions.LoadProcessPathsCollectionProjectDocument(stn, docName).GetAllNamesAsList(true));
            PpPathProcessTemplate loaded = ArcHelperFunctions.GetPathProcessTemplate(task, "Fillet");
            Assert.Equal(PpInstructionType.ProcVia, loaded.GetDefinition(PpInstructionType.ProcVia, false).InstructionType);
            Assert.Equal("z1", loaded.GetDefinition(PpInstructionType.ProcVia, false).GetArgumentByName("Zone").Value);
            Assert.Null(ArcHelperFunctions.GetPathProcessTemplate(task, "Butt"));
        }

        [Fact]
        public void CopiedTemplateTakesTheNewNameAndDescriptionAndKeepsTheInstructions()
        {
            PpPathProcessTemplate fillet = Fillet();

            PpPathProcessTemplate copy = fillet.DeepCopy("Fillet_2", "Copy of fillet");

            Assert.Equal(("Fillet_2", "Copy of fillet"), (copy.Name, copy.Description));
            Assert.Equal(("Fillet", "Fillet weld"), (fillet.Name, fillet.Description));
            Assert.Equal("z1", copy.GetDefinition(PpInstructionType.ProcVia, false).GetArgumentByName("Zone").Value);
        }

        [Fact]
        public void TemplateListIsMissingWhenTheStationHasNoDocument()
        {
            RsTask task = CommonStation.Open();
            Assert.Null(ArcHelperFunctions.GetPathProcessTemplate(task, "Fillet"));
            Assert.Equal(string.Empty, AppSettings.GetPathProcessListDocName(new RsTask("T_ROB2")));
        }

        [Fact]
        public void CommonWeldArgumentsAreKeptOnceAndAddedToEachWeldInstruction()
        {
            PpPathProcessTemplate t = Fillet();

            t.UpdateCommonProcInstructionArguments();

            Assert.Equal(new[] { "Speed" }, t.CommonProcInstructionArguments.Select(a => a.Name));
            Assert.Equal(new[] { "Zone" }, t.GetDefinition(PpInstructionType.ProcStart, false).EnabledInstructionArguments.Select(a => a.Name));
            Assert.Equal(new[] { "Zone", "Speed" }, t.GetDefinition(PpInstructionType.ProcEnd, true).EnabledInstructionArguments.Select(a => a.Name));
            Assert.Empty(t.GetDefinition(PpInstructionType.Approach, true).EnabledInstructionArguments);
        }

        [Fact]
        public void InstructionTemplateFillsAnEmptyArgumentWithTheControllersDataOfItsType()
        {
            RsTask task = CommonStation.Open();
            task.DataDeclarations.Add(new RsGenericDataDeclaration("weld1", "welddata") { ModuleName = "ProcessData" });
            RsInstructionParameterGroup group = new RsInstructionParameterGroup();
            group.InstructionParameters.Add(new RsInstructionParameter("Weld", "welddata"));
            RsMoveInstructionDescription arcL = new RsMoveInstructionDescription("ArcL");
            arcL.InstructionParameterGroups.Add(group);
            task.InstructionDescriptions.Add(arcL);
            ArcHelperFunctions.GetRsInstructionTemplate(task, "ArcL", "Default", MotionType.Linear).InstructionArguments["Weld"].Enabled = true;

            PpInstructionTemplate weld = new PpInstructionTemplate(task, PpInstructionType.ProcStart, "ArcL", "Default", MotionType.Linear);

            Assert.Equal("weld1", weld.GetArgumentByName("Weld").Value);
        }

        [Fact]
        public void GenericDataListIsLoadedFromTheStationDocument()
        {
            CommonStation.Open();
            PpGenericDataTemplateCollection list = new PpGenericDataTemplateCollection();
            list.List.Add(new PpGenericDataTemplate(RapidStorageType.PersistentValue, "seamdata", "seam1", SyncToModuleSetting.ProcDataModule, "ProcessData", "[0.5,0.5]"));
            list.List.Add(new PpGenericDataTemplate(RapidStorageType.PersistentValue, "welddata", "weld1", SyncToModuleSetting.ProcDataModule, "ProcessData", ""));
            list.List.Add(new PpGenericDataTemplate(RapidStorageType.PersistentValue, "welddata", "weld2", SyncToModuleSetting.CalibDataModule, "CalibData", ""));
            using (MemoryStream s = new MemoryStream())
            {
                new XmlSerializer(typeof(PpGenericDataTemplateCollection)).Serialize(s, list);
                Station.ActiveStation.Documents.Add(new ProjectDocument(AppSettings.SupportedGenDataListDocName, s.ToArray()));
            }

            PpGenericDataTemplateCollection loaded = ArcHelperFunctions.LoadGenericDataCollectionProjectDocument(AppSettings.SupportedGenDataListDocName);

            Assert.Equal(new[] { "seamdata", "welddata" }, loaded.GetDataTypesAsList());
            Assert.Equal("weld1", loaded.GetGenDataByDataType("welddata").Name);
            Assert.Equal("[0.5,0.5]", loaded.GetGenDataByDataType("seamdata").Expression);
            Assert.Null(loaded.GetGenDataByDataType("trackdata"));
            Assert.Null(ArcHelperFunctions.LoadGenericDataCollectionProjectDocument("Other.xml"));
        }
    }
}
