using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.UI;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Markup;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Simulation;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Retained;
using RobotStudioArc.Tests.VR;
using Xunit;

namespace RobotStudioArc.Tests.UI
{
    /// <summary>
    /// Arc tab commands whose handler (TabArcWeldingPP.cmd_ExecuteCommand) cannot be JIT-compiled under Mono:
    /// the rules of the code each handler case calls.
    /// </summary>
    public class ArcTabJobsTests
    {
        [Fact]
        public void MoveToMovesTheRobotAlongALinearMoveAfterAnotherMove()
        {
            RsTask task = VrModesTests.NewStation().ActiveTask;
            RsPathProcedure path = VrModesTests.AddPath(task, "Path_10", new Vector3(0.5, 0.2, 0.4), new Vector3(0.6, 0.1, 0.4));
            ArcStation.InitializeArcStation();

            // as ExecuteMoveToAnimated moves to each selected instruction
            Assert.True(MoveToHelper.MoveToInstruction((RsMoveInstruction)path.Instructions[0], CancellationToken.None, 5, false, true).GetAwaiter().GetResult().Complete);
            SegmentMoveResult result = MoveToHelper.MoveToInstruction((RsMoveInstruction)path.Instructions[1], CancellationToken.None, 5, false, true).GetAwaiter().GetResult();

            Assert.True(result.Complete);
            Assert.Equal(MotionType.Linear, result.MoveToResultEnd.MotionType);
            Assert.Equal(new[] { 0.6, 0.1, 0.4 }, task.Mechanism.GetJointValues().Take(3).Select(j => System.Math.Round(j, 3)));
        }

        [Fact]
        public void TargetPropertiesTurnOnlyTheTargetsStillSelectedFromTheAnglesShown()
        {
            RsTask task = VrModesTests.NewStation().ActiveTask;
            RsPathProcedure path = VrModesTests.AddPath(task, "Path_10", new Vector3(0.5, 0.2, 0.4), new Vector3(0.6, 0.1, 0.4));
            RsTarget first = ((RsMoveInstruction)path.Instructions[0]).GetToTarget(), second = ((RsMoveInstruction)path.Instructions[1]).GetToTarget();
            first.SetAngleXYS(new Vector3(12.3, -4.6, 30.2).Multiply(System.Math.PI / 180));
            Vector3 secondAngles = second.GetAngleXYS();
            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.Add(first);
            Selection.SelectedObjects.Add(second);
            var pane = new UCPropertiesTargetViewModel();   // as Rbn_MarkUp_Properties_ID's property pane opens on the selected targets
            try
            {
                Assert.Equal(new[] { 12.3, -4.6, 30.2 }, pane.XYSAngles);

                Selection.SelectedObjects.Remove(second);
                pane.XYSAngles[2] = 40.2;
                // the preview of the turned tool that the edit starts, then Apply
                ((Task)typeof(UCPropertiesTargetViewModel).GetMethod("ShowTempToolsXYS", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pane, null)).Wait();
                pane.ApplyCommand.Execute(null);

                Assert.Equal(new[] { 12.3, -4.6, 40.2 }, new[] { first.GetAngleXYS().x, first.GetAngleXYS().y, first.GetAngleXYS().z }.Select(a => System.Math.Round(a * 180 / System.Math.PI, 6)));
                Assert.Equal(secondAngles, second.GetAngleXYS());
            }
            finally
            {
                pane.DeactivateControl();
                Selection.SelectedObjects.Clear();
            }
        }

        [Fact]
        public void SyncAndPlaySimulatesTheActivePathFromItsEntry()
        {
            StartTests.OpenArcWeldingStation();
            RsTask task = Station.ActiveStation.ActiveTask;
            RsPathProcedure path = VrModesTests.AddPath(task, "Path_10", new Vector3(0.5, 0.2, 0.4));
            path.ModuleName = "mPath";
            task.ActivePathProcedure = path;
            ArcStation.InitializeArcStation();
            var ctrl = task.GetInternalParentOfType<RsIrc5Controller>();
            try
            {
                ArcWeldingAddin.AddinMain();
                CommandBarComboBox programs = CommandBarComboBox.FromID("RBN_PROGRAM_COMBO_BOX_ID");
                Assert.Equal(1, programs.SelectedIndex);
                Assert.Same(path, programs.Items[1].Tag);

                PostMotionCleanupPP cleanup = TabArcWeldingPP.SetupSimulation(ctrl, new List<string> { "T_ROB1" }, 1.0, 0.024, false, true, false, true).GetAwaiter().GetResult();
                cleanup.InitMessageCollector().GetAwaiter().GetResult();
                UIHelper.GetCmdBarSimulatePlay().Execute();
                task.GetTaskContext().RobControllerConnection.GetRetained().EventLog.Result.Add(
                    new RobRetainedEventLogMessage { Title = "Joint Out of Range", Message = { Type = RobEventLogMessageType.Error } });
                cleanup.DisableMessageCollector().GetAwaiter().GetResult();

                Assert.Equal("  [T_ROB1:Path_10]", cleanup.TaskListDisplayString());
                Assert.Equal("Path_10", Simulator.ActiveConfiguration.ControllerConfigurations[ctrl].TaskConfigurations[task].EntryPoint);
                Assert.Equal("Joint Out of Range", cleanup.GetControllerErrorText());
                Assert.Equal(false, CommandBarButton.FromID("Rbn_Full_Simulation_ID").Tag); // set by Simulator_StateChanged (its clean-up step, PostMotionCleanupPP.TryRestoreAllObjects, is internal)
            }
            finally
            {
                Project.ActiveProject = null;
                StartTests.UnhookAddin();
            }
        }

        [Fact]
        public void PlayingAPathNotYetSynchronizedFindsNoValidSimulationObjects()
        {
            RsTask task = VrModesTests.NewStation().ActiveTask;
            task.ActivePathProcedure = VrModesTests.AddPath(task, "Path_10", new Vector3(0.5, 0.2, 0.4));   // in no module yet
            RsIrc5Controller ctrl = task.GetInternalParentOfType<RsIrc5Controller>();

            PostMotionCleanupPP cleanup = TabArcWeldingPP.SetupSimulation(ctrl, new List<string> { task.Name }, 1.0, 0.024).GetAwaiter().GetResult();   // Play: no synchronize

            Assert.Equal("No valid simulation objects found", cleanup.SyncErrorMessage);
        }

        [Fact]
        public void MarkupToolAddsTheNewMarkupToTheStationOnTheWorkpieceUnderIt()
        {
            Station stn = VrModesTests.NewStation();
            Part plate = new Part { Name = "Plate" };
            stn.GraphicComponents.Add(plate);
            plate.Bodies.Add(Body.CreateSolidBox(new Matrix4(new Vector3(0.5, -0.1, -0.01)), new Vector3(0.4, 0.2, 0.01)));
            MethodInfo Method(string name) => typeof(UCMarkupTool).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                var tool = new UCMarkupTool();   // as LaunchMarkup opens it

                // what its pick of an edge of the plate's top face does (GraphicPicker_GraphicPick), then the Mono-compiled
                // steps of its Create button (m_CreateCurve_Click names the WPF tree node NodeWorkpieces)
                Method("HandleSelection").Invoke(tool, new object[] { plate.Bodies[0].Faces[1], new Vector3(0.7, -0.1, 0), false });
                object group = Method("GetActiveProcessMarkupGroup").Invoke(tool, new object[2]);
                Method("CreateCurve").Invoke(tool, new[] { group });

                Part markup = stn.FindGraphicComponentsByType(typeof(Part)).OfType<Part>().Single(p => p != plate);
                Assert.Same(group, markup.Parent);
                Assert.Same(stn, ((ProjectObject)group).Parent.Parent);
                Assert.Single(stn.GraphicComponents, c => c == ((ProjectObject)group).Parent);
                ShowLabelManager.Instance.RemoveLabel(markup);
            }
            finally
            {
                WorkPieceManager.Instance.DisposeOnStationClose();
                StartTests.UnhookAddin();
            }
        }

        [Fact]
        public void MarkupToolOpensInAStationWithoutRobotAndKeepsALineDrawnAwayFromAnyPart()
        {
            Station stn = new Station { Name = "Station" };
            Project.ActiveProject = stn;
            MethodInfo Method(string name) => typeof(UCMarkupTool).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                var tool = new UCMarkupTool();

                // the steps of its Create button for a line typed in (geometry template 2)
                object group = Method("GetActiveProcessMarkupGroup").Invoke(tool, new object[2]);
                tool._pathGenerator.AddWire(Body.CreateLine(new Vector3(0.5, 0, 0.5), new Vector3(0.7, 0, 0.5)).Wires[0]);
                Method("CreateCurve").Invoke(tool, new[] { group });

                Part markup = Assert.Single(stn.FindGraphicComponentsByType(typeof(Part)).OfType<Part>());
                Assert.Same(group, markup.Parent);
                ShowLabelManager.Instance.RemoveLabel(markup);
            }
            finally
            {
                WorkPieceManager.Instance.DisposeOnStationClose();
                Project.ActiveProject = null;
                StartTests.UnhookAddin();
            }
        }

        [Fact]
        public void WorkpieceIdentifiedFromTheStationIsStillOneWhenTheStationIsReopened()
        {
            StartTests.OpenArcWeldingStation();
            Station stn = Station.ActiveStation;
            var table = new GraphicComponentGroup { Name = "Table" };
            stn.GraphicComponents.Add(table);
            stn.GraphicComponents.Add(new GraphicComponentGroup { Name = "Fixture" });
            stn.GraphicComponents.Add(new Part { Name = "Plate" });
            ArcStation.InitializeArcStation();
            try
            {
                ArcWeldingAddin.AddinMain();
                var selectFromStation = (CommandBarGalleryPopup)CommandBarControl.FromID("Rbn_Import_SelectFromStation_ID");
                selectFromStation.RaiseUpdateContent();
                Assert.Equal(new[] { "Table", "Fixture" }, selectFromStation.GalleryControls.Select(c => c.Caption));

                // picking Table (its handler reaches the WPF workpiece tree): the workpiece WorkpieceHelper.CreateWorkpieces makes, kept by the station's workpieces
                Type helper = typeof(WorkPieceManager).Assembly.GetType("DRAVEVIO.Robotics.RobotStudioArc.UI.WorkpieceHelper");
                WorkPieceManager.Instance.WorkPieceCollection.AddWorkpieceRef((ArcWorkpiece)helper.GetMethod("CreateWorkpieces").Invoke(null, new object[] { table, true }));
                Project.ActiveProject = null;
                Project.ActiveProject = stn;

                Assert.Equal(new[] { table.UniqueId }, WorkPieceManager.Instance.WorkPieceCollection.WorkpieceRefs.Select(w => w.WorkPieceUniqueId));
                Assert.Single(stn.ArcWorkpiecesExt());
                selectFromStation.RaiseUpdateContent();
                Assert.Equal(new[] { "Fixture" }, selectFromStation.GalleryControls.Select(c => c.Caption));
            }
            finally
            {
                Project.ActiveProject = null;
                StartTests.UnhookAddin();
            }
        }

        [Fact]
        public void MarkupShowsAndClearsTheMarkupLabels()
        {
            StartTests.OpenArcWeldingStation();
            ArcStation.InitializeArcStation();
            try
            {
                ArcWeldingAddin.AddinMain();
                Part markup = new Part { Name = "Markup_1" };
                Station.ActiveStation.GraphicComponents.Add(markup);
                WorkPieceManager.Instance.DisposeOnStationClose();
                var gcg = new ArcMarkupGCG();
                gcg.AddMarkupRef(new ArcMarkUpPart { PartUniqueId = markup.UniqueId });
                var workpiece = new ArcWorkpiece();
                workpiece.AddMarkupRef(gcg);
                WorkPieceManager.Instance.WorkPieceCollection.AddWorkpieceRef(workpiece);

                ShowLabelManager.Instance.ShowAllMarkupLabels();   // "ShowMarkups"
                Assert.Equal(new[] { markup.UniqueId }, ShowLabelManager.Instance.ListParts.Keys);
                ShowLabelManager.Instance.RemoveAllLabel();         // "ClearMarkups"
                Assert.Empty(ShowLabelManager.Instance.ListParts);
            }
            finally
            {
                WorkPieceManager.Instance.DisposeOnStationClose();
                Project.ActiveProject = null;
                StartTests.UnhookAddin();
            }
        }

        [Fact]
        public void PropertiesTargetPositionAppliesOnlyToTheTargetsStillSelected()
        {
            RsTask task = VrModesTests.NewStation().ActiveTask;
            VrModesTests.AddPath(task, "Path_10", new Vector3(0.5, 0.2, 0.4), new Vector3(0.6, 0.1, 0.4));
            RsTarget kept = task.Targets.Single(t => t.RobTarget.Name == "Path_10_p10"), deselected = task.Targets.Single(t => t.RobTarget.Name == "Path_10_p20");
            FieldInfo positionOpen = typeof(UCPropertiesTargetViewModel).GetField("ispositionopen", BindingFlags.Static | BindingFlags.NonPublic);
            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.Add(kept);
            Selection.SelectedObjects.Add(deselected);
            positionOpen.SetValue(null, true); // the Position section of the target properties is open
            var position = new UCModifyTargetPositionViewModel();
            try
            {
                Selection.SelectedObjects.Remove(deselected);
                position.offset[0] = 100;
                position.PosApplyCommand.Execute(null);

                Assert.Equal(0.6, System.Math.Round(kept.Transform.GlobalMatrix.Translation.x, 6));
                Assert.Equal(0.6, System.Math.Round(deselected.Transform.GlobalMatrix.Translation.x, 6));
            }
            finally
            {
                position.ClearUI();
                positionOpen.SetValue(null, false);
                Selection.SelectedObjects.Clear();
            }
        }

        [Fact]
        public void MarkupLabelStandsAtTheStartOfEachWireInTheWorld()
        {
            Part markup = new Part { Name = "Markup_2" };
            markup.Transform.GlobalMatrix = new Matrix4(new Vector3(1, 0, 0), new Vector3(0, 0, System.Math.PI / 2));
            markup.Bodies.Add(Body.CreateLine(new Vector3(0.1, 0, 0), new Vector3(0.2, 0, 0)));
            markup.Bodies.Add(Body.CreateLine(new Vector3(0.2, 0, 0), new Vector3(0.2, 0.3, 0)));
            try
            {
                ShowLabelManager.Instance.AddLabel(markup, null); // as UCMarkupTool.CreateCurve labels a new markup
                var labels = GraphicControl.ActiveGraphicControl.TemporaryGraphics.Where(g => g.Kind == "Text:Markup_2").ToList();
                Assert.Equal(new[] { "1 0.1 0", "1 0.2 0" }, labels.Select(g => string.Join(" ", new[] { g.Frame.Translation.x, g.Frame.Translation.y, g.Frame.Translation.z }.Select(c => System.Math.Round(c, 6)))));
                Assert.All(labels, g => Assert.Equal(new LabelSpec().TextColor, g.Color));
            }
            finally
            {
                ShowLabelManager.Instance.RemoveLabel(markup);
            }
        }
    }
}
