using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online
{
    /// <summary>
    /// Tool-window host of the online stream screen (UcOnlineStream); streaming is set up when it is first shown.
    /// </summary>
    public partial class UcRcInterfacePaneHost : UCBase
    {
        private readonly UcOnlineStream _OnlineStream = new UcOnlineStream();
        private bool _Initialized;

        public UcRcInterfacePaneHost()
        {
            InitializeComponent();
            elementHost1.Child = _OnlineStream;
            this.ControlHeaderText = "Online Stream";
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
