using System.Linq;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser;
using RobotStudioArc.Tests.Common;
using Xunit;

namespace RobotStudioArc.Tests.UI
{
    /// <summary>The end of a drop in the multi-move browser (NodeAction.DropItem, whose node class cannot load under Mono).</summary>
    public class MultiMoveDropTests
    {
        [Fact]
        public void DropCopiesAnActionInstructionAfterTheTargetInAnotherTasksPath()
        {
            RsTask task1 = CommonStation.Open();
            RsTask task2 = new RsTask("T_ROB2");
            task1.GetInternalParentOfType<RsIrc5Controller>().Tasks.Add(task2);
            RsPathProcedure source = new RsPathProcedure("Path_10"), target = new RsPathProcedure("Path_20");
            task1.PathProcedures.Add(source);
            task2.PathProcedures.Add(target);
            var dragged = new RsActionInstruction(task1, "PDispOff", "PDispOff");
            source.Instructions.Add(dragged);
            var first = new RsActionInstruction(task2, "ActUnit", "ActUnit");
            target.Instructions.Add(first);
            target.Instructions.Add(new RsActionInstruction(task2, "PDispSet", "PDispSet"));

            MultiMoveNodeHelper.UpdatedOnDrop(task2, task1, target, source, dragged, first, false);

            Assert.Equal(new[] { "ActUnit", "PDispOff", "PDispSet" }, target.Instructions.Select(i => i.Name));
            Assert.Equal(dragged.DisplayName, target.Instructions[1].DisplayName);
        }
    }
}
