using DRAVEVIO.Robotics.RobotStudioArc.Common;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online
{
    /// <summary>
    /// Tool-window host of the online stream screen (UcOnlineStream); streaming is set up when it is first shown.
    /// </summary>
    public class UcRcInterfacePaneHost : UCBase
    {
        private readonly UcOnlineStream _OnlineStream = new UcOnlineStream();
        private bool _Initialized;

        public UcRcInterfacePaneHost()
        {
            this.ControlHeaderText = "Online Stream";
            this.Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = _OnlineStream });
        }

        public override async void ActivateControl()
        {
            base.ActivateControl();
            if (_Initialized)
                return;
            _Initialized = true;
            if (!_OnlineStream.ValidRelationsFound)
            {
                _OnlineStream.DeactivateInterface();
                return;
            }
            await _OnlineStream.InitStreaming();
        }

        public override void DeactivateControl()
        {
            base.DeactivateControl();
            _OnlineStream.DeactivateControl();
        }
    }
}
