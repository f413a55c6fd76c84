using DRAVEVIO.Robotics.RobotStudioArc.Online;
using RobotStudio.API.Internal;
using Xunit;

namespace RobotStudioArc.Tests.Online
{
    public class OnlineHelperTests
    {
        private static ControllerID VirtualId(OnlineController cell) =>
            new ControllerID(cell.Virtual.SystemId, "IRC5_Sim", string.Empty, true);

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Finds_the_real_controller_linked_to_the_station_controller(bool virtualIsFirstEndPoint)
        {
            using (var cell = new OnlineController(virtualIsFirstEndPoint))
            {
                var found = OnlineHelper.GetMatchingRealRobControllerConnection(VirtualId(cell), out TransferRelation relation);

                Assert.Same(cell.Real, found);
                Assert.Same(cell.Relation, relation);
            }
        }

        [Fact]
        public void Finds_nothing_when_the_real_controller_is_not_connected()
        {
            using (var cell = new OnlineController(realConnected: false))
            {
                var found = OnlineHelper.GetMatchingRealRobControllerConnection(VirtualId(cell), out TransferRelation relation);

                Assert.Null(found);
                Assert.Null(relation);
            }
        }

        [Fact]
        public void Finds_nothing_for_a_controller_without_relation()
        {
            using (var cell = new OnlineController())
            {
                var other = new ControllerID("{00000000-0000-0000-0000-000000000001}", "IRC5_Sim", string.Empty, true);

                Assert.Null(OnlineHelper.GetMatchingRealRobControllerConnection(other, out TransferRelation relation));
            }
        }
    }
}
