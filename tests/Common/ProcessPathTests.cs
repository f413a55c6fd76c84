using System.Linq;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIOInternal.ElementCommands;
using Xunit;

namespace RobotStudioArc.Tests.Common
{
    public class ProcessPathTests
    {
        [Theory]
        [InlineData("STN1", "ActUnit")]
        [InlineData("", null)]
        public void ProcessPathIsCreatedInItsOwnModuleWithTheUnitActivated(string mechUnit, string firstInstruction)
        {
            RsTask task = CommonStation.Open();

            RsPathProcedure path = ArcHelperFunctions.CreateProcessPath(task, "Weld", true, mechUnit);

            Assert.Same(path, task.PathProcedures["Weld_1"]);
            Assert.Equal("mWeld_1", path.ModuleName);
            Assert.Equal(PpPathProcedureType.ProcessPath, path.GetPathProcedureType());
            Assert.Equal(firstInstruction, path.Instructions.FirstOrDefault()?.Name);
            if (firstInstruction != null)
                Assert.Equal(mechUnit, path.Instructions[0].InstructionArguments[0].Value);
        }

        [Fact]
        public void ProcessSectionBecomesApproachWeldAndDepartInstructions()
        {
            RsTask task = CommonStation.Open();
            RsPathProcedure path = ArcHelperFunctions.CreateProcessPath(task, "Weld", true, "");
            Part seam = new Part { Name = "Seam" };
            Station.ActiveStation.GraphicComponents.Add(seam);
            PpProcessPathSection section = new PpProcessPathSection { PartName = "Seam", LastItem = true };
            section.ProcessPoints = new PpProcessPoints(seam, 0.02);
            section.ProcessPoints.AddProcessPoint(new Matrix4(new Vector3(0.5, 0, 0.1)), PpInstructionType.ProcStart, MotionType.Linear);
            section.ProcessPoints.AddProcessPoint(new Matrix4(new Vector3(0.6, 0, 0.1)), PpInstructionType.ProcVia, MotionType.Linear);
            section.ProcessPoints.AddProcessPoint(new Matrix4(new Vector3(0.7, 0, 0.1)), PpInstructionType.ProcEnd, MotionType.Linear);

            RsMoveInstruction last = ArcHelperFunctions.CreateProcessPathAfter(path, null, section, ProcessTemplateTests.Fillet(), new ElementNameServices());

            RsMoveInstruction[] moves = path.Instructions.OfType<RsMoveInstruction>().ToArray();
            Assert.Same(last, moves.Last());
            Assert.Equal(new[] { "MoveJ", "ArcL", "ArcL", "ArcL", "MoveL" }, moves.Select(m => m.Name));
            Assert.Equal("Approach,ProcStart,ProcVia,ProcEnd,Depart", string.Join(",", moves.Select(m => m.GetToTarget().GetInstructionType())));
            Assert.Equal(new[] { "Target_10", "Target_20", "Target_30", "Target_40", "Target_50" }, moves.Select(m => m.GetToPointArgument().Value));
            Assert.Equal("z1", moves[2].InstructionArguments["Zone"].Value);
            Assert.Equal("\"Seam\"", moves[2].InstructionArguments["SeamName"].Value);
            Assert.True(moves[2].GetToTarget().Transform.GlobalMatrix.Translation.AlmostEquals(new Vector3(0.6, 0, 0.1)));
            Assert.Equal("tWeldGun", moves[2].GetToolArgument().Value);
        }

        [Fact]
        public void ActivatingAPathWhoseMoveGoesToAPointNamedLikeAFunctionShowsOnlyThatPath()
        {
            RsTask task = CommonStation.Open();
            RsPathProcedure other = ArcHelperFunctions.CreateProcessPath(task, "Other", false, "");
            RsPathProcedure path = ArcHelperFunctions.CreateProcessPath(task, "Weld", false, "");
            path.Instructions.Add(new RsMoveInstruction(task, "Move", "Default", MotionType.Linear, "wobj0", "pOffset10", "tWeldGun"));

            ArcHelperFunctions.SetPathActive(path, out _);

            Assert.True(path.ShowName);
            Assert.False(other.Visible);
        }
    }
}
