/*
 * Looks up an ArcTask by id through the base collection; the as cast yields null for an object
 * that is not a task.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    public class ArcTaskCollection : BaseObjectCollection<ArcTask>
    {
        public ArcTask this[string id]
        {
            get
            {
                return base.GetBaseObjectByID(id) as ArcTask;
            }
        }
    }
}
