using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.ProcessPac
{
    /// <summary>
    /// Links an animated segment to the target it changed, so the target can be updated afterwards.
    /// </summary>
    public class AnimationSegmentTargetData
    {
        /// <summary>
        /// Target identifier of target or taskdata declatation that were affected by animation
        /// </summary>
        public string TargetUniqueId { get; set; } = string.Empty;

        /// <summary>
        /// Configuration data to match when making position update to target in simulation
        /// </summary>
        public ConfigurationData ConfigData { get; set; }

        public AnimationSegmentTargetData()
        {

        }

        public AnimationSegmentTargetData(string TargetUniqueId)
        {
            this.TargetUniqueId = TargetUniqueId;
        }

        /// <summary>
        /// Keeps the unique id of the instruction's to-target. The configuration is taken as
        /// passed, not read from the instruction.
        /// </summary>
        public AnimationSegmentTargetData(RsMoveInstruction MoveInstruction, ConfigurationData ConfigData)
        {
            this.TargetUniqueId = MoveInstruction.GetToTarget().UniqueId;
            this.ConfigData = ConfigData;
        }
    }
}
