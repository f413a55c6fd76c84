// Stand-in for the RobotStudio host: a window of the host (tool window or document window) holding a WinForms control.
using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public enum CloseButtonBehavior
    {
        Close,
        HideOnClose,
        Hidden
    }

    public partial class Window
    {
        private bool _visible = true;

        public Window(string id, Control control, string caption)
        {
            Id = id;
            Control = control;
            Caption = caption;
        }

        public string Id { get; }
        public Control Control { get; set; }
        public string Caption { get; set; }
        public object Tag { get; set; }
        /// <summary>True when the window is the shown tab of its tab group.</summary>
        public bool ActiveTab { get; set; }

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler VisibleChanged;
        public event EventHandler Closed;

        /// <summary>The focused window of the host.</summary>
        public static Window ActiveWindow { get; set; }

        /// <summary>Closes the window as the user would: it leaves the host's windows.</summary>
        public void Close()
        {
            UIEnvironment.Windows.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
