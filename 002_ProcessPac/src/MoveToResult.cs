/*
 * Records the outcome of moving to one target: the target's name, motion type and chosen
 * configuration, plus flags for cancel, failure, missing solution and external-axes completion.
 */
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public class MoveToResult
    {
        public string ObjectName { get; set; } = string.Empty;
        public MotionType MotionType = MotionType.Joint;
        public ConfigurationData ConfigData { get; set; }
        public bool ExternalAxesMoveComplete;
        public bool Canceled { get; set; }
        public bool MoveFailed { get; set; }
        public int PathIndex { get; set; }
        public bool NoSolution { get; set; }
        public double AnimationPointEnd { get; set; }

        public MoveToResult() { }
        public MoveToResult(MotionType MotionType)
        {
            this.MotionType = MotionType;
        }

        public MoveToResult(RsMoveInstruction Instr)
        {
            // A null instruction leaves ObjectName empty. Otherwise the Cartesian target's name is
            // used, and the joint target's name applies only when there is no Cartesian target.
            if (Instr != null)
            {
                RsTarget Trg = Instr.GetToTarget();
                RsJointTarget JTrg = Instr.GetToJointTarget();
                if (Trg != null)
                {
                    ObjectName = Trg.Name;
                }
                else if (JTrg != null)
                {
                    ObjectName = JTrg.Name;
                }
            }
        }

        public MoveToResult(ConfigurationData ConfigData)
        {
            this.ConfigData = ConfigData;
        }

        public bool Complete
        {
            get
            {
                // Either a configuration with joint values or a finished external-axes move counts
                // as done.
                return ConfigurationHasJointValues || ExternalAxesMoveComplete;
            }
        }

        public bool ConfigurationHasJointValues
        {
            get
            {
                double[] JointValues = ConfigData.GetJointValues();
                // Needs more than one joint value; a null or single-value array counts as having
                // no joint values.
                return JointValues != null && JointValues.Length > 1;
            }
        }

    }
}
