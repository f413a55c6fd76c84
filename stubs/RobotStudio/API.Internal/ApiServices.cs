// Stand-in for the RobotStudio host: the internal services (graphics animation, geometry).
using System;
using System.Threading.Tasks;

namespace RobotStudio.API.Internal
{
    public static partial class ApiServices
    {
        public static GraphicsService Graphics { get; } = new GraphicsService();

        /// <summary>The geometry service.</summary>
        public static partial class Geometry
        {
            /// <summary>The walk along the coedges of a wire.</summary>
            public static partial class Coedge
            {
                /// <summary>The coedge after this one in its wire (the first after the last in a closed wire), or null.</summary>
                public static DRAVEVIO.Robotics.RobotStudio.Stations.Coedge Next(DRAVEVIO.Robotics.RobotStudio.Stations.Coedge coedge) => coedge?.Next;

                /// <summary>The coedge before this one in its wire (the last before the first in a closed wire), or null.</summary>
                public static DRAVEVIO.Robotics.RobotStudio.Stations.Coedge Previous(DRAVEVIO.Robotics.RobotStudio.Stations.Coedge coedge) => coedge?.Previous;
            }
        }
    }

    public partial class GraphicsService
    {
        public AnimationService Animation { get; } = new AnimationService();

        /// <summary>Redraws the 3D views (this stand-in has the same views for every station).</summary>
        public void UpdateGraphics(DRAVEVIO.Robotics.RobotStudio.Stations.Station station, bool immediate) { DRAVEVIO.Robotics.RobotStudio.Stations.Forms.GraphicControl.UpdateAll(); }
    }

    /// <summary>Runs an animation step function for t = 0 .. 1 in a fixed number of steps (no real-time wait).</summary>
    public partial class AnimationService
    {
        private volatile bool _abort;

        public int Steps { get; set; } = 10;

        public Task Animate(Action<double> step, double durationSec, string undoStepName)
        {
            _abort = false;
            for (int i = 0; i <= Steps && !_abort; i++) step((double)i / Steps);
            return Task.CompletedTask;
        }

        public void Abort() { _abort = true; }
    }
}
