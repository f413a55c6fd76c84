// Stand-in for the RobotStudio host: queries over the station's attachments.
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIOInternal.AttachmentManager
{
    public static partial class AttachmentSupport
    {
        /// <summary>The objects attached to the parent (and, when recursive, to those in turn).</summary>
        public static IEnumerable<ProjectObject> GetAttachedChildren(ProjectObject parent, bool recursive)
        {
            var found = new List<ProjectObject>();
            var station = Station.ActiveStation;
            if (station == null || parent == null)
                return found;
            var queue = new Queue<ProjectObject>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                foreach (var child in station.Attachments.Where(a => a.AttachmentParent == current).Select(a => a.AttachmentChild))
                {
                    if (child == null || found.Contains(child))
                        continue;
                    found.Add(child);
                    if (recursive)
                        queue.Enqueue(child);
                }
            }
            return found;
        }
    }
}
