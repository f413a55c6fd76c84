/*
 * Looks up an ArcSequence by id through the base collection; the as cast yields null for an object
 * that is not a sequence.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    public class ArcSequenceCollection : BaseObjectCollection<ArcSequence>
    {
        public ArcSequence this[string id]
        {
            get
            {
                return base.GetBaseObjectByID(id) as ArcSequence;
            }
        }
    }
}
