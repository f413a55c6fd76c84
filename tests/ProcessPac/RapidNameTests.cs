using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using Xunit;

namespace RobotStudioArc.Tests.ProcessPac
{
    public class RapidNameTests
    {
        private static RsTask TaskWith(params string[] names)
        {
            RsTask task = new RsTask("T_ROB1");
            foreach (string n in names) task.DataDeclarations.Add(new RsGenericDataDeclaration(n, "num"));
            return task;
        }

        [Theory]
        [InlineData("Path_10", "", "Path_11")]      // index taken: next free index
        [InlineData("Target", "", "Target2")]       // no index: starts at 1, Target1 is taken
        [InlineData("Seam", "p", "pSeam1")]         // prefix goes in front
        public void GetValidRapidName_gives_the_next_free_name(string initial, string prefix, string expected)
        {
            RsTask task = TaskWith("Path_10", "Target1", "pSeam0");
            Assert.Equal(expected, task.GetValidRapidName(prefix, initial));
        }

        [Fact]
        public void GetValidRapidName_keeps_the_end_of_a_name_longer_than_32()
        {
            string name = new RsTask("T").GetValidRapidName("", "ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghij");
            Assert.Equal(32, name.Length);
            Assert.EndsWith("abcdefghij1", name);
        }

        [Theory]
        [InlineData("Path_12", "Path_", 12)]
        [InlineData("NoIndex", "NoIndex", 0)]
        public void RemoveIndexNumber_splits_off_the_trailing_number(string input, string rest, int index)
        {
            Assert.Equal(rest, input.RemoveIndexNumber(out int found));
            Assert.Equal(index, found);
        }
    }
}
