using System;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.Discovery;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.UI;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Markup;
using DRAVEVIO.Robotics.RobotStudioArc.UI.MultiPane;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Properties;
using RobotStudioArc.Tests.Common;
using Xunit;

namespace RobotStudioArc.Tests.UI
{
    /// <summary>The add-in started on a station whose virtual controller has the arc welding option; afterwards the add-in no longer follows the station changes of the other tests.</summary>
    public class ContextMenuPaneTests : IDisposable
    {
        private readonly RsPathProcedure _path;

        public ContextMenuPaneTests()
        {
            RsTask task = StartTests.OpenArcWeldingStation();
            Options.SetValue("RobotStudio", "Graphics.FrameSize.Current", 0.1);
            Station stn = Station.ActiveStation;
            ArcHelperFunctions.SaveProcessPathsCollectionProjectDocument(stn, new PpPathProcessCollection(ProcessTemplateTests.Fillet()), AppSettings.GetPathProcessListDocName(task));
            Part seam = new Part { Name = "Seam" };
            stn.GraphicComponents.Add(seam);
            seam.Bodies.Add(Body.CreatePolyLine(new[] { new Vector3(0.5, 0, 0.1), new Vector3(0.7, 0, 0.1) }));
            _path = ArcHelperFunctions.CreateProcessPath(task, "Weld", false, "");
            task.ActivePathProcedure = _path;
            ArcStation.InitializeArcStation(); // not the arc station another test left
            ArcWeldingAddin.AddinMain();
            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.Add(_path);
        }

        public void Dispose() => StartTests.UnhookAddin();

        [Fact]
        public void AddProcessPathOpensItsPaneWhoseCreateButtonWeldsTheSeam()
        {
            PpPathProcessTemplate fillet = ProcessTemplateTests.Fillet();
            fillet.GetDefinition(PpInstructionType.ProcStart, false).ToolPosition.Offset = new Vector3(0, 0, 0.01);
            fillet.GetDefinition(PpInstructionType.ProcVia, false).ToolPosition = new ToolPosition(new Vector3(0, 0, 0.002), new Vector3(System.Math.PI / 6, 0, 0));
            ArcHelperFunctions.SaveProcessPathsCollectionProjectDocument(Station.ActiveStation, new PpPathProcessCollection(fillet), AppSettings.GetPathProcessListDocName(Station.ActiveStation.ActiveTask));
            CommandBarButton command = (CommandBarButton)UIEnvironment.GetContextMenu(typeof(RsPathProcedure)).Controls["ShowCreateProcessPathTool"];

            Assert.True(command.Update().Enabled);
            command.Execute();

            ToolWindow window = UIManager.Instance.RightTW;
            ucCreateProcessPath pane = Assert.IsType<ucCreateProcessPath>(window.Control);
            Assert.True(window.Visible);
            Assert.Equal("Fillet", pane.Controls["m_ProcessList"].Text);
            Assert.Equal("Seam", pane.Controls["m_SeamPart"].Text);

            ((Button)pane.Controls["m_Create"]).PerformClick();

            ((CheckBox)pane.Controls["m_ReversePath"]).Checked = true;
            ((Button)pane.Controls["m_Create"]).PerformClick();

            RsMoveInstruction[] moves = _path.Instructions.OfType<RsMoveInstruction>().ToArray();
            Matrix4[] frames = moves.Select(m => m.GetToTarget().Transform.GlobalMatrix).ToArray();
            Assert.Equal(new[] { "MoveJ", "ArcL", "ArcL", "MoveL", "MoveJ", "ArcL", "ArcL", "MoveL" }, moves.Select(m => m.Name));
            Assert.Equal(new[] { 0.5, 0.5, 0.7, 0.7, 0.7, 0.7, 0.5, 0.5 }, frames.Select(f => System.Math.Round(f.Translation.x, 6)));
            Assert.Equal(new[] { 0.102, 0.102, 0.102, 0.102 }, new[] { 1, 2, 5, 6 }.Select(i => System.Math.Round(frames[i].Translation.z, 6)));
            Assert.True(frames[1].ZVector.Distance(frames[5].ZVector) < 1e-9, frames[1].ZVector + " reversed " + frames[5].ZVector);
        }

        [Fact]
        public void AddProcessPathFromAnInstructionThenPickingTheSeamAppendsTheWeldToTheActivePath()
        {
            _path.Instructions.Add(new RsActionInstruction(Station.ActiveStation.ActiveTask, "PDispOff", "PDispOff"));
            ((CommandBarButton)UIEnvironment.GetContextMenu(typeof(RsMoveInstruction)).Controls["ShowCreateProcessPathTool"]).Execute();
            ucCreateProcessPath pane = Assert.IsType<ucCreateProcessPath>(UIManager.Instance.RightTW.Control);
            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.Add(Station.ActiveStation.GraphicComponents["Seam"]); // picked in the view: no instruction selected

            ((Button)pane.Controls["m_Create"]).PerformClick();

            Assert.Equal(new[] { "PDispOff", "MoveJ", "ArcL", "ArcL", "MoveL" }, _path.Instructions.Select(i => i.Name));
        }

        [Fact]
        public void AddAirMoveOpensItsPane()
        {
            Station.ActiveStation.ActiveTask.DataDeclarations.Add(new RsGenericDataDeclaration("v1000", "speeddata"));
            Station.ActiveStation.ActiveTask.DataDeclarations.Add(new RsGenericDataDeclaration("z10", "zonedata"));
            CommandBarButton command = (CommandBarButton)UIEnvironment.GetContextMenu(typeof(RsPathProcedure)).Controls["ShowCreateAirMovePathTool"];

            command.Execute();

            Assert.IsType<ucCreateAirMove>(UIManager.Instance.RightTW.Control);
            Assert.True(UIManager.Instance.RightTW.Visible);
        }

        [Fact]
        public void AddAirMovePaneOutlastsTheActiveTaskSetToNone()
        {
            Station stn = Station.ActiveStation;
            RsTask task = stn.ActiveTask;
            task.DataDeclarations.Add(new RsGenericDataDeclaration("v1000", "speeddata"));
            task.DataDeclarations.Add(new RsGenericDataDeclaration("z10", "zonedata"));
            ((CommandBarButton)UIEnvironment.GetContextMenu(typeof(RsPathProcedure)).Controls["ShowCreateAirMovePathTool"]).Execute();
            ucCreateAirMove pane = Assert.IsType<ucCreateAirMove>(UIManager.Instance.RightTW.Control);

            stn.ActiveTask = null; // e.g. its controller removed
            Assert.Equal("Not valid task", pane.Controls.Find("m_SelectedInstruction", true)[0].Text);
            stn.ActiveTask = task;
            Assert.EndsWith("(" + task.DisplayName + ")", pane.ControlHeaderText);
        }

        [Fact]
        public void AddSearchInstructionSearchesWithWireThenGasCupBetweenPDispOffAndPDispSet()
        {
            RsTask task = Station.ActiveStation.ActiveTask;
            SearchHelperTests.AddSearchL(task, true);
            RsProcessDefinition search = task.ProcessDefinitions["Search"];
            search.Name = "Search_1D"; // the search process the command asks for, with a joint template
            search.ProcessTemplates.Add(new RsProcessTemplate(new RsInstructionTemplate("MoveJ", MotionType.Joint), null, null) { Name = "Move" });
            Weld();
            CommandBarButton command = (CommandBarButton)UIEnvironment.GetContextMenu(typeof(RsPathProcedure)).Controls["ShowCreateSearchInstructionTool"];

            command.Execute();
            ucCreateSearchPanelHost pane = Assert.IsType<ucCreateSearchPanelHost>(UIManager.Instance.RightTW.Control);
            ((Button)pane.Controls["m_Create"]).PerformClick();
            ((ComboBox)pane.Controls["m_SearchTemplate"]).SelectedItem = "Search_1D : GasCup Search";
            pane.Controls["m_SearchDistance"].Text = "20";
            ((Button)pane.Controls["m_Create"]).PerformClick();

            Assert.Equal(new[] { "MoveL", "PDispOff", "SearchL", "SearchL", "PDispSet" }, _path.Instructions.Skip(3).Select(i => i.Name));
            Assert.True(task.ActiveTool.GetGeometryProperties().GasCupSearchActive);
            command.Execute(); // opened again: the gas-cup tool's search, the length last used
            Assert.Equal("Search_1D : GasCup Search", UIManager.Instance.RightTW.Control.Controls["m_SearchTemplate"].Text);
            Assert.Equal("20", UIManager.Instance.RightTW.Control.Controls["m_SearchDistance"].Text);
        }

        [Fact]
        public void EachClickOfAddSearchInstructionActsOnce()
        {
            foreach (ControllerInfo info in new NetworkScanner().GetControllers(NetworkScannerSearchCriterias.Virtual))
                Controller.Connect(info, ConnectionType.Standalone, true).RobotWare.Options.Add(new RobotWareOption("657-1 SmarTac"));
            CommandBarButton command = (CommandBarButton)UIEnvironment.GetContextMenu(typeof(RsPathProcedure)).Controls["ShowCreateSearchInstructionTool"];
            int logged = Logger.Messages.Count;

            for (int i = 0; i < 3; i++)
            {
                Assert.True(command.Update().Enabled);
                command.Execute(); // the station has no Search_1D process
            }

            Assert.Equal(3, Logger.Messages.Skip(logged).Count(m => m.Text == MessageText.Msg_Import_Search_1D));
        }

        [Fact]
        public void SyncWithFunctionsWritesTheTargetsAsFunctionsAndSyncsThePath()
        {
            RsMoveInstruction[] moves = Weld();
            RsTask task = _path.GetInternalParentOfType<RsTask>();
            task.ActivePathProcedure = ArcHelperFunctions.CreateProcessPath(task, "Other", false, "");
            CommandBarButton command = (CommandBarButton)UIEnvironment.GetContextMenu(typeof(RsPathProcedure)).Controls["ShowUpdateTargetFunctions"];

            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.Add(_path);
            Assert.True(command.Update().Enabled);
            command.Execute();

            Assert.Equal("RelTool(Target_20,0,0,0)", moves[0].GetToPointArgument().Value);
            Assert.Contains(Logger.Messages, m => m.Text == "Synchronizing: T_ROB1  [mWeld/Weld]");
        }

        [Fact]
        public void ModifyToolXAxisTurnsTheSelectedTargetsToTheToolsXAxis()
        {
            RsMoveInstruction[] moves = Weld();
            Station.ActiveStation.ActiveTask.ActiveTool.Frame.GlobalMatrix = new Matrix4(new Vector3(), new Vector3(0, 0, System.Math.PI / 2));
            StartTests.UnhookAddin(); // its selection handlers need the WPF path browser
            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.Add(moves[1]);

            CommandBarButton.FromID("ModifyToolXAxis").Execute();

            Assert.True(moves[1].GetToTarget().Transform.GlobalMatrix.XVector.Distance(new Vector3(0, 1, 0)) < 1e-9);
            Assert.False(moves[2].GetToTarget().Transform.GlobalMatrix.XVector.Distance(new Vector3(0, 1, 0)) < 1e-9);
        }

        [Fact]
        public void EachModifySpecialItemActsOnceAfterTheMenusAreCustomisedAgain()
        {
            RsMoveInstruction[] moves = Weld();
            UIManager.Instance.CustomizeContextMenuCommands();
            StartTests.UnhookAddin(); // its selection handlers need the WPF path browser
            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.Add(moves[1]);
            var popup = (CommandBarPopup)UIEnvironment.GetContextMenu(typeof(RsMoveInstruction)).Controls["ShowModifySpecial"];
            string[] items = popup.Controls.OfType<CommandBarButton>().Select(c => c.Id).Where(id => id != "Function").ToArray(); // Function shows a dialog
            int steps = Project.UndoContext.Steps.Count;

            foreach (string id in items)
                CommandBarButton.FromID(id).Execute();

            Assert.Equal(items, Project.UndoContext.Steps.Skip(steps));
        }

        [Fact]
        public void DeleteRemovesEverySelectedInstruction()
        {
            RsMoveInstruction[] moves = Weld();
            StartTests.UnhookAddin(); // its selection handlers need the WPF path browser
            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.Add(moves[1]);
            Selection.SelectedObjects.Add(moves[2]);

            // the "Delete" case of the WPF-bound cmdButton_ExecuteCommand; its last step, refreshing the WPF browsers, fails under Mono
            Record.Exception(() => Commands.DeleteSelectedInstructions());

            Assert.Equal(new[] { moves[0], moves[3] }, _path.Instructions);
        }

        [Fact]
        public void RemoveWorkpieceIsDisabledWithoutALicence()
        {
            Selection.SelectedObjects.Clear();
            Assert.False(CommandBarButton.FromID("RemoveWorkpiece_ID").Update().Enabled);
        }

        /// <summary>The seam welded through the add process path pane.</summary>
        private RsMoveInstruction[] Weld()
        {
            ((CommandBarButton)UIEnvironment.GetContextMenu(typeof(RsPathProcedure)).Controls["ShowCreateProcessPathTool"]).Execute();
            ((Button)UIManager.Instance.RightTW.Control.Controls["m_Create"]).PerformClick();
            return _path.Instructions.OfType<RsMoveInstruction>().ToArray();
        }
    }
}
