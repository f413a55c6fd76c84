using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Slider
{
    /// <summary>
    /// The window messages and the visual-styles (uxtheme) calls the slider uses to read its keys and draw its thumb.
    /// </summary>
    internal static class Win32
    {
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;

        // scroll bar thumb states (SBP_THUMBBTNHORZ / SBP_GRIPPERHORZ parts)
        public const int SCRBS_NORMAL = 1;
        public const int SCRBS_HOT = 2;
        public const int SCRBS_PRESSED = 3;

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public RECT(Rectangle rect)
            {
                left = rect.Left;
                top = rect.Top;
                right = rect.Right;
                bottom = rect.Bottom;
            }
        }

        [DllImport("uxtheme.dll")]
        public static extern int IsAppThemed();

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenThemeData(IntPtr hWnd, string classList);

        [DllImport("uxtheme.dll")]
        public static extern int DrawThemeBackground(IntPtr hTheme, IntPtr hdc, int partId, int stateId, ref RECT rect, ref RECT clipRect);
    }
}
