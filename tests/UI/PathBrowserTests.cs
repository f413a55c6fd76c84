using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser;
using RobotStudioArc.Tests.VR;
using Xunit;

namespace RobotStudioArc.Tests.UI
{
    /// <summary>
    /// Path browser drag and drop: its tree model's Drop (WpfTreeCustomModel, a WPF tree model that cannot load under Mono)
    /// hands each dropped instruction to MultiMoveNodeHelper.UpdatedOnDrop.
    /// </summary>
    public class PathBrowserTests
    {
        [Fact]
        public void DroppingAnInstructionOnAnotherPathsInstructionMovesItAfterThat()
        {
            RsTask task = VrModesTests.NewStation().ActiveTask;
            RsPathProcedure from = VrModesTests.AddPath(task, "Path_10", new Vector3(0.5, 0, 0.4), new Vector3(0.6, 0, 0.4));
            RsPathProcedure to = VrModesTests.AddPath(task, "Path_20", new Vector3(0.5, 0.2, 0.4), new Vector3(0.6, 0.2, 0.4));
            RsInstruction kept = from.Instructions[0], dragged = from.Instructions[1];
            RsInstruction[] onto = to.Instructions;

            // as Drop hands on a move dropped on Path_20's first move (through UpdateOnDrop, not a leaf node)
            MultiMoveNodeHelper.UpdatedOnDrop(task, task, to, from, dragged, onto[0], false);

            Assert.Equal(new[] { kept }, from.Instructions);
            Assert.Equal(new[] { onto[0], dragged, onto[1] }, to.Instructions);
        }
    }
}
