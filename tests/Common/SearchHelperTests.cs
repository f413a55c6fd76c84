using System.Linq;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using Xunit;

namespace RobotStudioArc.Tests.Common
{
    public class SearchHelperTests
    {
        /// <summary>The RAPID description of SearchL, with the Wire switch or another one.</summary>
        internal static void AddSearchL(RsTask task, bool withWire)
        {
            RsMoveInstructionDescription d = new RsMoveInstructionDescription("SearchL");
            foreach (RsInstructionParameter p in new[]
            {
                new RsInstructionParameter("ToPoint", "robtarget") { PointType = RsPointType.To },
                new RsInstructionParameter("SearchPoint", "robtarget") { PointType = RsPointType.Via },
                new RsInstructionParameter(withWire ? "Wire" : "Conc", "switch") { Optional = true },
                new RsInstructionParameter("Speed", "speeddata"),
                new RsInstructionParameter("Tool", "tooldata"),
                new RsInstructionParameter("WObj", "wobjdata") { Optional = true },
            })
            {
                RsInstructionParameterGroup g = new RsInstructionParameterGroup();
                g.InstructionParameters.Add(p);
                d.InstructionParameterGroups.Add(g);
            }
            task.InstructionDescriptions.Add(d);
        }

        private static RsInstructionTemplate SearchTemplate(RsTask task, bool withWire)
        {
            AddSearchL(task, withWire);
            return task.ProcessDefinitions["Search"].ProcessTemplates["Default"].InstructionTemplates["SearchL"];
        }

        [Theory]
        [InlineData(true, "Search : Wire Search", "ToPoint,Wire,Speed")]
        [InlineData(false, "Search : GasCup Search", "ToPoint,Speed")]
        public void SearchTemplateTakesTheWireSwitchOnlyForAWireSearch(bool addWire, string text, string arguments)
        {
            RsTask task = CommonStation.Open();

            PpSearchInstructionTemplate t = SearchHelper.GetSearchMoveInstruction(task, SearchTemplate(task, true), addWire);

            Assert.Equal(text, t.ToString());
            Assert.Equal("SearchPoint", t.ViaPointArgName);
            Assert.Equal(arguments, string.Join(",", t.EnabledInstructionArguments.Select(a => a.Name)));
            Assert.Equal("v1000", t.GetArgumentByName("Speed").Value);
        }

        [Fact]
        public void WireSearchNeedsAWireSwitch()
        {
            RsTask task = CommonStation.Open();
            Assert.Null(SearchHelper.GetSearchMoveInstruction(task, SearchTemplate(task, false), true));
        }

        private static RsPathProcedure SearchPath(RsTask task)
        {
            RsPathProcedure path = ArcHelperFunctions.CreateProcessPath(task, "Weld", true, "");
            path.Instructions.Add(new RsMoveInstruction(task, "Move", "Default", MotionType.Linear, "wobj0", "p10", "tWeldGun"));
            path.Instructions.Add(new RsMoveInstruction(task, "Search", "Default", MotionType.Linear, "wobj0", "p20", "tWeldGun"));
            path.Instructions.Add(SearchHelper.CreatePDispOffInstruction(task));
            path.Instructions.Add(new RsMoveInstruction(task, "Search", "Default", MotionType.Linear, "wobj0", "p30", "tWeldGun"));
            path.Instructions.Add(SearchHelper.CreatePDispSetInstruction(task, "fr1"));
            return path;
        }

        [Theory]
        [InlineData(0, 1, true, true, "Weld_1_S1")]
        [InlineData(1, 2, true, false, "Weld_1_S2")]
        [InlineData(2, 2, false, false, "Weld_1_S2")]
        [InlineData(3, 3, false, false, "Weld_1_S3")]
        [InlineData(4, 3, true, true, "Weld_1_S3")]
        public void SearchesAreNumberedAlongThePathAndAPDispSetStartsANewSeries(int index, int number, bool firstByActions, bool first, string name)
        {
            RsTask task = CommonStation.Open();
            RsPathProcedure path = SearchPath(task);

            Assert.Equal(number, SearchHelper.GetSearchInstructionIndex(path, index, out bool firstSearch));
            Assert.Equal(firstByActions, firstSearch);
            Assert.Equal(first, SearchHelper.IsFirstSearch(path.Instructions[index]));
            Assert.Equal(name, SearchHelper.GetDefaultSearchName(path.Instructions[index]));
        }

        [Fact]
        public void FirstInstructionIsTheFirstSearch()
        {
            Assert.True(SearchHelper.IsFirstSearch(null));
            Assert.Equal("Search", SearchHelper.GetDefaultSearchName(null));
        }

        [Theory]
        [InlineData("Move", true)]
        [InlineData("PDispOff", false)]
        public void PDispSetAfterASearchIsDeletedUnlessAPDispOffComesFirst(string between, bool deleted)
        {
            RsTask task = CommonStation.Open();
            RsPathProcedure path = ArcHelperFunctions.CreateProcessPath(task, "Weld", true, "");
            RsMoveInstruction search = new RsMoveInstruction(task, "Search", "Default", MotionType.Linear, "wobj0", "p20", "tWeldGun");
            path.Instructions.Add(search);
            path.Instructions.Add(between == "Move"
                ? (RsInstruction)new RsMoveInstruction(task, "Move", "Default", MotionType.Linear, "wobj0", "p30", "tWeldGun")
                : SearchHelper.CreatePDispOffInstruction(task));
            path.Instructions.Add(SearchHelper.CreatePDispSetInstruction(task, "fr1"));

            Assert.Equal(deleted, SearchHelper.DeleteNextPDispSetInstruction(search, "Delete search"));
            Assert.Equal(deleted ? 2 : 3, path.Instructions.Count);
            Assert.Equal(!deleted, path.Instructions.Any(i => i.Name == "PDispSet"));
        }
    }
}
