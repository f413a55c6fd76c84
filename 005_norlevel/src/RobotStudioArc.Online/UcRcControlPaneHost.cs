using DRAVEVIO.Robotics.RobotStudioArc.Common;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online
{
    /// <summary>
    /// Tool-window host of the RC control screen (UcRcControl); its controller events and IO list are set up
    /// when it is first shown.
    /// </summary>
    public class UcRcControlPaneHost : UCBase
    {
        private readonly UcRcControl _RcControl = new UcRcControl();
        private bool _Initialized;

        public UcRcControlPaneHost()
        {
            this.ControlHeaderText = "RC Control";
            this.Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = _RcControl });
        }

        public override async void ActivateControl()
        {
            base.ActivateControl();
            if (_Initialized)
                return;
            _Initialized = true;
            await _RcControl.InitControllerEvents();
            await _RcControl.InitIOScreen();
        }

        public override async void DeactivateControl()
        {
            base.DeactivateControl();
            await _RcControl.DeactivateControl();
        }
    }
}
