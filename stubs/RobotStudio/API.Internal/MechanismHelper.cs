// Stand-in for the RobotStudio host: helpers on mechanisms and their mechanical units.
using System.Linq;
using System.Threading.Tasks;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace RobotStudio.API.Internal
{
    public static partial class MechanismHelper
    {
        public static RsMechanicalUnit[] GetMechanicalUnitsOfMode(RsTask task, MechanicalUnitActivationMode mode) => task.GetMechanicalUnitsOfMode(mode);

        /// <summary>The mechanical units of the station's controllers that drive the mechanism.</summary>
        public static RsMechanicalUnit[] GetMechanicalUnits(Mechanism mechanism)
        {
            Station st = mechanism.GetInternalParentOfType<Station>() ?? Station.ActiveStation;
            return st == null ? new RsMechanicalUnit[0] :
                st.Irc5Controllers.SelectMany(c => c.MechanicalUnits).Where(m => m.Mechanism == mechanism).ToArray();
        }

        /// <summary>Moves the external axes of the target's task to the target's external axis values.</summary>
        public static Task<bool> JumpEaxAsync(RsTarget target, bool updateController)
        {
            RsTask task = target.GetInternalParentOfType<RsTask>();
            if (task == null) return Task.FromResult(false);
            ExternalAxisValues eax = target.RobTarget.GetExternalAxes(true);
            foreach (RsMechanicalUnit mu in RsIrc5Controller.FindMechanicalUnitsByTask(task))
                if (mu.Mechanism != null && mu.Mechanism != task.Mechanism)
                    mu.Mechanism.SetJointValues(eax.GetAxisValues(mu.GetLogicalAxis()), updateController);
            return Task.FromResult(true);
        }
    }
}
