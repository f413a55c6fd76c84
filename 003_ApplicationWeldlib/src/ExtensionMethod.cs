/*
 * Lists the ArcWorkpieces among a station's Children, filtered lazily with OfType so the sequence
 * is only evaluated when enumerated.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    using System.Collections.Generic;
    using System.Linq;

    using DRAVEVIO.Robotics.RobotStudio;
    using DRAVEVIO.Robotics.RobotStudio.Stations;

    public static class ExtensionMethod
    {
        public static IEnumerable<ArcWorkpieces> ArcWorkpiecesExt(this Station s)
        {
            return s.Children.OfType<ArcWorkpieces>();
        }
    }
}
