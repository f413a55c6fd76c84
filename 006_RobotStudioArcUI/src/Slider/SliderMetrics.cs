/*
 * Pixel sizes shared by slider layout; the button height equals SliderHeight, set at type
 * initialization.
 */
using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Slider
{
    class SliderMetrics
    {
        public static Int32 SliderHeight = 18;
        public static Int32 SliderMinWidth = 50;
        public static Int32 SliderGripperWidth = 35;
        public static Int32 SliderButtonWidth = 22;
        public static Int32 SliderButtonHeight = SliderHeight;
    }
}
