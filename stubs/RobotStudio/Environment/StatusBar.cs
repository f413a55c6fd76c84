// Stand-in for the RobotStudio host: the status bar's text and panes, and the host's visual style.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public partial class StatusBar
    {
        public string Text { get; set; } = string.Empty;
        public List<object> Panes { get; } = new List<object>();
    }

    public enum Theme
    {
        Light,
        Dark
    }

    public enum ThemeColor
    {
        Default,
        Light0
    }

    public partial class VisualStyle
    {
        private Theme _theme = Theme.Light;

        public Theme Theme
        {
            get => _theme;
            set
            {
                _theme = value;
                ThemeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ThemeChanged;

        public Color GetThemeColor(ThemeColor color)
            => Theme == Theme.Dark ? (color == ThemeColor.Light0 ? Color.FromArgb(62, 62, 66) : Color.FromArgb(45, 45, 48))
                                   : (color == ThemeColor.Light0 ? Color.White : SystemColors.Control);
    }
}
