// Stand-in for the RobotStudio host: an axis-aligned box around points.
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.Math;

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public partial struct BoundingBox
    {
        public BoundingBox(IEnumerable<Vector3> points)
        {
            List<Vector3> p = points.ToList();
            min = p.Count == 0 ? new Vector3() : new Vector3(p.Min(v => v.x), p.Min(v => v.y), p.Min(v => v.z));
            max = p.Count == 0 ? new Vector3() : new Vector3(p.Max(v => v.x), p.Max(v => v.y), p.Max(v => v.z));
        }

        public Vector3 min;
        public Vector3 max;

        public Vector3 Center() => new Vector3((min.x + max.x) / 2, (min.y + max.y) / 2, (min.z + max.z) / 2);
    }
}
