/*
 * Creates an ArcProcess for the given name and attaches it to the active station.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public class TemplateHelper
    {
        public static ArcProcess CreateArcProcess(string name)
        {
            // The type is registered under this name before the object is built.
            CustomProjectObject.RegisterType<ArcProcess>(name);
            var arcProcess = new ArcProcess(name);

            Station currStation = Station.ActiveStation;
            arcProcess.SetParent(currStation);
            // Copies the object's own UniqueId into ArcProcessUniqueId.
            arcProcess.ArcProcessUniqueId = arcProcess.UniqueId;

            return arcProcess;
        }
    }
}
