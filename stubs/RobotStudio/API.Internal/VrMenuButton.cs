// Stand-in for the RobotStudio host: a VR menu button with an enabled test and an action.
using System;

namespace RobotStudio.API.Internal
{
    public partial class VrMenuButton : VrMenuItem
    {
        readonly Func<bool> _enabled;
        readonly Action _execute;

        public VrMenuButton(string text, Func<bool> enabledIfFunc, Action clickAction)
        {
            Text = text;
            _enabled = enabledIfFunc;
            _execute = clickAction;
        }

        public bool Enabled => _enabled == null || _enabled();

        public override void Click()
        {
            if (Enabled) _execute?.Invoke();
        }
    }
}
