/*
 * Character sets that filter keyboard input for the slider controls.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Slider
{
    class ValidChars
    {
        public static string activateChars = "-0123456789";

        public static string validateChars = "-0123456789,. ";
    }
}
