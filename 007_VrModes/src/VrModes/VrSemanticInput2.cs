using System.Linq;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    /// <summary>
    /// The SemanticInput2 class handles session input from VR controllers,
    /// translating low-level button and axis inputs into mod-specific
    /// semantic names. 
    /// </summary>
    public class VrSemanticInput2
    {
        private const float AnalogClickValue = 0.5f;

        /// <summary>
        /// Internal, so code outside this assembly cannot create instances and goes through the
        /// session extension method instead.
        /// </summary>
        internal VrSemanticInput2(VrUpdateArgs args)
        {
        }

        /// <summary>
        /// True if the touchpad has been touched.
        /// </summary>
        public bool TouchPadTouched { get; }

        /// <summary>
        /// True if the touchpad has been clicked.
        /// </summary>
        public bool TouchPadClick { get; }

        /// <summary>
        /// Get-only, so this value can be set only in a constructor and cannot change afterwards.
        /// </summary>
        public bool AlternateTriggerUp { get; }

        public bool IsAlternateTriggerPressed { get; }
    }

    public static class VrExtensionMethods2
    {
        /// <summary>
        /// Returns a reference to the SemanticInput2 class for the current session
        /// </summary>
        public static VrSemanticInput2 SemanticInput2(this VrSession session)
        {
            return null;
        }
        
    }
}
