// Stand-in for the RobotStudio host: info stream helpers.
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi
{
    public static partial class RobInfoStreamHelper
    {
        /// <summary>The event data the controller keeps for a segment the stream reported ("" when unknown).</summary>
        public static Task<string> GetSegmentEventData(RobControllerConnection connection, string segmentData)
        {
            connection.InfoStream.SegmentEventData.TryGetValue(segmentData, out var eventData);
            return Task.FromResult(eventData ?? string.Empty);
        }
    }
}
