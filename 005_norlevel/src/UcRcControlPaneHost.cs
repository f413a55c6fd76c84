using DRAVEVIO.Robotics.RobotStudioArc.Common;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online
{
    /// <summary>
    /// Tool-window host of the RC control screen (UcRcControl); its controller events and IO list are set up
    /// when it is first shown.
    /// </summary>
    public partial class UcRcControlPaneHost : UCBase
    {
        private readonly UcRcControl _RcControl = new UcRcControl();
        private bool _Initialized;

        public UcRcControlPaneHost()
        {
            InitializeComponent();
            elementHost1.Child = _RcControl;
            this.ControlHeaderText = "RC Control";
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
