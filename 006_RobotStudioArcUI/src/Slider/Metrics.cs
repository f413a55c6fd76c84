namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Slider
{
    /// <summary>
    /// Metrics class for the slider, like height, width, size, etc
    /// </summary>
    public class Metrics
    {
        /// <summary>
        /// All metrics are public static fields, so an instance holds no state of its own, and
        /// assigning a field changes the value for every reader of Metrics.
        /// </summary>
        public Metrics()
        {

        }

        /// <summary>
        /// Slider height
        /// </summary>
        public static int SliderHeight = 18;

        /// <summary>
        /// Slider minimum width, specifies the range in which the scroll is possible.
        /// </summary>
        public static int SliderMinWidth = 50;

        /// <summary>
        /// Gripper width.
        /// </summary>
        public static int SliderGripperWidth = 35;

        /// <summary>
        /// Button width
        /// </summary>
        public static int SliderButtonWidth = 22;

        /// <summary>
        /// Button height
        /// </summary>
        public static int SliderButtonHeight = 18;

    }

}
