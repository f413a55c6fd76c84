// Stand-in for the RobotStudio host: who holds a mastership resource.
namespace RobotStudio.Services.RobApi
{
    public partial class RobMastershipInfo
    {
        public RobMastershipInfo(bool heldByMe)
        {
            HeldByMe = heldByMe;
        }

        public bool HeldByMe { get; }

        /// <summary>The mastership info that a change notification describes.</summary>
        public static RobMastershipInfo FromStatus(RobControllerConnection connection, RobMastershipStatus status, bool heldByMe)
        {
            return new RobMastershipInfo(status != RobMastershipStatus.Released && heldByMe);
        }
    }
}
