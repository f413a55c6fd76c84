using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Controllers;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudioArc.UI;
using DRAVEVIO.Robotics.RobotStudioArc.UI.Simulation;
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
        public void MoveToMovesTheRobotToTheInstruction()
        {
            RsTask task = VrModesTests.NewStation().ActiveTask;
            RsMoveInstruction move = (RsMoveInstruction)VrModesTests.AddPath(task, "Path_10", new Vector3(0.5, 0.2, 0.4)).Instructions[0];
            ArcStation.InitializeArcStation();

            SegmentMoveResult result = MoveToHelper.MoveToInstruction(move, CancellationToken.None, 5, false, true).GetAwaiter().GetResult();

            Assert.True(result.Complete);
            Assert.Equal(new[] { 0.5, 0.2, 0.4 }, task.Mechanism.GetJointValues().Take(3).Select(j => System.Math.Round(j, 3)));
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
            // the station's virtual controller, connected in the host as a started station's controller is
            var reference = new ControllerObjectReference(new Guid(ctrl.SystemId), ControllerType.RobotController, task.GetTaskContext().RobControllerConnection);
            ControllerManager.AddControllerReference(reference);
            try
            {
                ArcWeldingAddin.AddinMain();
                CommandBarComboBox programs = CommandBarComboBox.FromID("RBN_PROGRAM_COMBO_BOX_ID");
                Assert.Equal(1, programs.SelectedIndex);
                Assert.Same(path, programs.Items[1].Tag);

                List<string> taskList = path.GetSyncTasksList(true).GetAwaiter().GetResult();
                if (taskList.Count == 0) taskList.Add(task.Name);
                PostMotionCleanupPP cleanup = TabArcWeldingPP.SetupSimulation(ctrl, taskList, 1.0, 0.024, false, true, false, true).GetAwaiter().GetResult();
                UIHelper.GetCmdBarSimulatePlay().Execute();

                Assert.Equal("  [T_ROB1:Path_10]", cleanup.TaskListDisplayString());
                Assert.Equal("Path_10", Simulator.ActiveConfiguration.ControllerConfigurations[ctrl].TaskConfigurations[task].EntryPoint);
                Assert.Equal(false, CommandBarButton.FromID("Rbn_Full_Simulation_ID").Tag); // set by Simulator_StateChanged (its clean-up step, PostMotionCleanupPP.TryRestoreAllObjects, is internal)
            }
            finally
            {
                ControllerManager.RemoveControllerReference(reference);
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
    }
}
