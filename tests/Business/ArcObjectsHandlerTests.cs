using System.Linq;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using Xunit;

namespace RobotStudioArc.Tests.Business
{
    public class ArcObjectsHandlerTests
    {
        /// <summary>Air move, approach, ArcLStart, ArcL, ArcLEnd, depart, air move.</summary>
        private static RsPathProcedure AddWeldPath(BusinessStation s, string name, string module)
        {
            RsPathProcedure path = s.AddPath(name, module);
            s.AddMove(path, "MoveJ", new Vector3(0, 0, 0.5), PpInstructionType.Air);
            s.AddMove(path, "MoveL", new Vector3(0.5, 0, 0.1), PpInstructionType.Approach);
            s.AddMove(path, "ArcLStart", new Vector3(0.5, 0, 0), PpInstructionType.ProcStart);
            s.AddMove(path, "ArcL", new Vector3(0.6, 0, 0), PpInstructionType.ProcVia);
            s.AddMove(path, "ArcLEnd", new Vector3(0.7, 0, 0), PpInstructionType.ProcEnd);
            s.AddMove(path, "MoveL", new Vector3(0.7, 0, 0.1), PpInstructionType.Depart);
            s.AddMove(path, "MoveJ", new Vector3(0, 0, 0.5), PpInstructionType.Air);
            return path;
        }

        private static ArcTask Initialize()
        {
            ArcStation.Instance.LoadControllers();
            new ArcObjectsHandler().InitializeArcObjects();
            return ArcStation.Instance.ActiveTask;
        }

        [Fact]
        public void InitializeArcObjects_BuildsOneProgramPerModuleAndOnePathPerProcedure()
        {
            var s = new BusinessStation();
            AddWeldPath(s, "Path_10", "m4");
            AddWeldPath(s, "Path_20", "m4");
            AddWeldPath(s, "Path_30", "m5");

            ArcTask task = Initialize();

            Assert.Equal(new[] { "m4", "m5" }, task.Programs.Select(p => p.Name));
            Assert.Equal(new[] { "Path_10", "Path_20" }, task.Programs[0].PathCollection.Select(p => p.Name));
            Assert.Equal(new[] { "Path_30" }, task.Programs[1].PathCollection.Select(p => p.Name));
        }

        [Theory]
        [InlineData(null, "ArcSection_2")]
        [InlineData("Seam_A", "Seam_A")]
        public void InitializeArcObjects_SplitsAPathIntoSectionsAtApproachAndDepart(string seamName, string expectedSeamSection)
        {
            var s = new BusinessStation();
            RsPathProcedure path = AddWeldPath(s, "Path_10", "m4");
            if (seamName != null)
                path.Instructions[2].InstructionArguments.Add(new RsInstructionArgument("SeamName", seamName));

            ArcPath arcPath = Initialize().Programs[0].PathCollection[0];

            Assert.Equal(new[] { "SupportInstruction_1", expectedSeamSection, "SupportInstruction_3" }, arcPath.PathElements.Select(e => e.Name));
            Assert.Equal(new[] { 1, 5, 1 }, arcPath.PathElements.Select(e => e.ArcStrokeContents.Count));
            var seam = arcPath.PathElements[1].ArcStrokeContents.Cast<ArcMoveInstruction>().ToList();
            Assert.Equal(new[] { MoveInstructionType.Move, MoveInstructionType.ArcL, MoveInstructionType.ArcL, MoveInstructionType.ArcL, MoveInstructionType.Move },
                seam.Select(m => m.Type).ToArray());
            Assert.Same(path.Instructions[2], seam[1].MoveInstruction);
            Assert.Equal("Path_10_p2", seam[1].ToPoint.Name);
        }

        [Fact]
        public void InitializeArcObjects_KeepsAPathWithoutSeamAsOneSupportSection()
        {
            var s = new BusinessStation();
            RsPathProcedure path = s.AddPath("Path_10", "m4");
            s.AddMove(path, "MoveJ", new Vector3(0, 0, 0.5), PpInstructionType.Air);
            s.AddMove(path, "MoveJ", new Vector3(0, 0.2, 0.5), PpInstructionType.Air);
            path.Instructions.Add(new RsPathCallInstruction("Path_20"));

            ArcPath arcPath = Initialize().Programs[0].PathCollection[0];

            ArcProcessSection section = Assert.Single(arcPath.PathElements);
            Assert.Equal("SupportInstruction_1", section.Name);
            Assert.IsType<ArcSequence>(section.ArcStrokeContents[2]);
        }

        [Fact]
        public void CreateArcPath_AddsAnActiveProcedureToTheTaskInTheProgramsModule()
        {
            var s = new BusinessStation();
            AddWeldPath(s, "Path_10", "m4");
            ArcProgram program = Initialize().Programs[0];

            ArcPath created = program.CreateArcPath("Path_40");

            Assert.Equal("Path_40", created.Name);
            Assert.Same(created.Path, s.Task.ActivePathProcedure);
            Assert.Equal("m4", created.Path.ModuleName);
            Assert.Contains(created.Path, s.Task.PathProcedures);
            Assert.Equal(new[] { "Path_10", "Path_40" }, program.PathCollection.Select(p => p.Name));
        }
    }
}
