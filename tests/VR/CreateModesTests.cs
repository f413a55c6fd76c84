using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using RobotStudio.API.Internal;
using RobotStudioArc.Tests.Common;
using Xunit;

namespace RobotStudioArc.Tests.VR
{
    /// <summary>
    /// The "Process" and "Search Instr" modes of 007 on the station of tests/Common (process definitions Move, ArcL, Search)
    /// with a plate, run as the host runs them: on a UI thread whose message loop brings the modes' awaits back.
    /// </summary>
    public class CreateModesTests
    {
        /// <summary>The station of tests/Common with a plate and a seam wire on its top face.</summary>
        internal static RsTask OpenStation()
        {
            Station station = VrModesTests.NewStation();
            RsTask task = station.ActiveTask;
            Part plate = new Part { Name = "Plate" };
            station.GraphicComponents.Add(plate);
            plate.Bodies.Add(Body.CreateSolidBox(new Matrix4(new Vector3(0.5, -0.1, -0.01)), new Vector3(0.4, 0.2, 0.01)));
            plate.Bodies.Add(Body.CreateLine(new Vector3(0.6, 0, 0), new Vector3(0.8, 0, 0)));
            return task;
        }

        /// <summary>Starts the session with the mode active on a WinForms synchronization context, as on the host's UI thread.</summary>
        internal static VrSession Start(string mode, Vector3 pointer)
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            VrSession session = VrModesTests.StartWithMenu();
            VrModesTests.ModeButton(session, mode).Click();
            session.RightController.PointerTransform = new Matrix4(pointer);
            return session;
        }

        /// <summary>One update, then the message loop runs the rest of the mode's awaited update.</summary>
        internal static void Step(VrSession session, bool trigger = false)
        {
            session.RightController.SetPressed(VrHandControllerButton.Trigger, trigger);
            session.Update();
            for (int i = 0; i < 30; i++) { Application.DoEvents(); Thread.Sleep(10); }
        }

        internal static void Click(VrSession session, string button) =>
            session.UserInterface.Panes.OfType<VrMenuPane>().Last().Items.OfType<VrMenuButton>().Single(b => b.Text == button).Click();

        [Fact]
        public void ProcessModeWeldsThePickedSeamIntoANewPath()
        {
            RsTask task = OpenStation();
            ArcHelperFunctions.SaveProcessPathsCollectionProjectDocument(Station.ActiveStation, new PpPathProcessCollection(ProcessTemplateTests.Fillet()), AppSettings.GetPathProcessListDocName(task));
            VrSession session = Start("Process", new Vector3(0.7, 0.02, 0.03));
            try
            {
                Step(session);          // wire selection mode
                Step(session);          // picks the seam
                Step(session);          // shows the tool on it
                Step(session, true);    // moves the robot there
                Step(session);          // generates the process points
                Click(session, "Create Process");

                RsMoveInstruction[] moves = task.ActivePathProcedure.Instructions.OfType<RsMoveInstruction>().ToArray();
                Assert.Equal("Approach,ProcStart,ProcEnd,Depart", string.Join(",", moves.Select(m => m.GetToTarget().GetInstructionType())));
                Assert.Equal(new[] { "MoveJ", "ArcL", "ArcL", "MoveL" }, moves.Select(m => m.Name));
                Assert.Equal(new[] { 0.6, 0.8 }, moves.Skip(1).Take(2).Select(m => System.Math.Round(m.GetToTarget().Transform.GlobalMatrix.Translation.x, 3)));
            }
            finally { VrEnvironment.EndSession(); }
        }

        [Theory]
        [InlineData(30, 0.03)]
        [InlineData(12, 0.07)]  // a length typed in the Search pane that the mode's list lacks: its last one
        public void SearchModeInsertsASearchBetweenPDispOffAndPDispSet(double searchLength, double startHeight)
        {
            RsTask task = OpenStation();
            SearchHelperTests.AddSearchL(task, true);
            task.ProcessDefinitions["Search"].Name = "Search_1D";   // the search process the mode asks for
            task.ProcessDefinitions["Search_1D"].ProcessTemplates["Default"].SetDefaultSearchLength(searchLength);
            task.DataDeclarations.Add(new RsGenericDataDeclaration("v100", "speeddata"));
            task.DataDeclarations.Add(new RsGenericDataDeclaration("peSearch", "pose"));
            task.ActivePathProcedure = VrModesTests.AddPath(task, "Path_10", new Vector3(0.5, 0, 0.2));
            VrSession session = Start("Search Instr", new Vector3(0.7, 0.05, 0.02));
            try
            {
                Step(session);          // picks the plate's top face
                Step(session, true);    // moves the robot to the hit point
                Click(session, "Create Inst");

                RsInstruction[] instructions = task.ActivePathProcedure.Instructions.ToArray();
                Assert.Equal(new[] { "MoveL", "PDispOff", "SearchL", "PDispSet" }, instructions.Select(i => i.Name));
                RsMoveInstruction search = (RsMoveInstruction)instructions[2];
                Assert.True(search.GetToTarget().Transform.GlobalMatrix.Translation.AlmostEquals(new Vector3(0.7, 0.05, 0)));
                RsTarget start = task.Targets.Single(t => t.Name == search.InstructionArguments["SearchPoint"].Value);
                Assert.True(start.Transform.GlobalMatrix.Translation.AlmostEquals(new Vector3(0.7, 0.05, startHeight)));
                Assert.Equal("peSearch", instructions[3].InstructionArguments["Frame"].Value);
            }
            finally { VrEnvironment.EndSession(); }
        }

        [Fact]
        public void SearchModeWithoutASearchTemplateShowsItIsMissing()
        {
            RsTask task = OpenStation();
            task.ProcessDefinitions["Search"].Name = "Search_1D";   // no SearchL description: no template is collected
            VrSession session = Start("Search Instr", new Vector3(0.7, 0.05, 0.02));
            try
            {
                Assert.Equal("Missing Search Inst", session.UserInterface.Panes.OfType<VrMenuPane>().Last().Items.OfType<VrMenuHeader>().Single().Text);
            }
            finally { VrEnvironment.EndSession(); }
        }

        [Fact]
        public void AirMoveModeMovesTheRobotToThePickedSurfaceAndInsertsAMoveThere()
        {
            RsTask task = OpenStation();
            task.ActiveProcessDefinition = task.ProcessDefinitions["Move"];
            task.ActiveProcessDefinition.ActiveProcessTemplate = task.ActiveProcessDefinition.ProcessTemplates.First();
            task.DataDeclarations.Add(new RsGenericDataDeclaration("v1000", "speeddata"));
            task.DataDeclarations.Add(new RsGenericDataDeclaration("z10", "zonedata"));
            VrSession session = Start("Move Instr", new Vector3(0.7, 0.05, 0.03));
            try
            {
                Step(session);          // picks the plate's top face
                Step(session, true);    // moves the robot onto it
                Click(session, "Create Inst");

                Assert.Equal(new[] { 0.7, 0.05, 0 }, task.Mechanism.GetJointValues().Take(3).Select(j => System.Math.Round(j, 3)));
                RsMoveInstruction move = Assert.IsType<RsMoveInstruction>(Assert.Single(task.ActivePathProcedure.Instructions));
                Assert.True(move.GetToTarget().Transform.GlobalMatrix.Translation.AlmostEquals(new Vector3(0.7, 0.05, 0)));
            }
            finally { VrEnvironment.EndSession(); }
        }

        [Fact]
        public void AirMoveModeStaysIdleOnATaskWithoutAnAirInstructionTemplate()
        {
            RsTask task = OpenStation();
            task.ProcessDefinitions.Remove(task.ProcessDefinitions["Move"]);
            VrSession session = Start("Move Instr", new Vector3(0.7, 0.05, 0.03));
            try
            {
                Step(session, true);
                Assert.DoesNotContain(session.UserInterface.Panes.OfType<VrMenuPane>().SelectMany(p => p.Items.OfType<VrMenuHeader>()), h => h.Text == "Insert Instruction");
                Assert.Equal(0, task.Mechanism.GetJointValues()[0]);
            }
            finally { VrEnvironment.EndSession(); }
        }
    }
}
