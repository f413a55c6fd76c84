using RobotStudio.API.Internal;


namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes
{
    /// <summary>
    /// To Be Implemented by UI for softscroller
    /// </summary>
    public interface IVrSnappingScroller
    {
        double Value
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable, so implementations must allow the lower bound to be unset.
        /// </summary>
        double? MinValue
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable like MinValue; the upper bound may also be unset.
        /// </summary>
        double? MaxValue
        {
            get;
            set;
        }

        /// <summary>
        /// Update 
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        bool Update(VrUpdateArgs args);
    }
}
