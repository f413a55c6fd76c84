// Stand-in for the RobotStudio host: the RAPID wobjdata value (user and object frames).
namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    public partial struct WobjData
    {
        public Pose Uframe;
        public Pose Oframe;

        public static WobjData Empty => new WobjData();
    }
}
