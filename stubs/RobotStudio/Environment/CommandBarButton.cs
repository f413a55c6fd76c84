// Stand-in for the RobotStudio host: a command button; Execute raises ExecuteCommand, Update raises UpdateCommandUI.
namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public delegate void ExecuteCommandEventHandler(object sender, ExecuteCommandEventArgs e);
    public delegate void UpdateCommandUIEventHandler(object sender, UpdateCommandUIEventArgs e);

    public partial class CommandBarButton : CommandBarControl
    {
        private bool? _enabled;
        private bool? _checked;

        public CommandBarButton(string id) : base(id) { }

        public CommandBarButton(string id, string caption) : base(id)
        {
            Caption = caption;
        }

        public bool DefaultEnabled { get; set; }
        public bool DefaultChecked { get; set; }

        /// <summary>Enabled when no handler says otherwise (the same as DefaultEnabled here).</summary>
        public bool Enabled { get => DefaultEnabled; set => DefaultEnabled = value; }

        public System.Windows.Forms.Keys[] KeyboardShortcuts { get; set; }

        /// <summary>Enabled state from the last update (the default before any update).</summary>
        public bool IsEnabled => _enabled ?? DefaultEnabled;
        public bool IsChecked => _checked ?? DefaultChecked;

        public event ExecuteCommandEventHandler ExecuteCommand;
        public event UpdateCommandUIEventHandler UpdateCommandUI;

        public static new CommandBarButton FromID(string id) => CommandBarControl.FromID(id) as CommandBarButton;

        /// <summary>Asks the handlers for the enabled and checked state, as the host does before showing the button.</summary>
        public UpdateCommandUIEventArgs Update()
        {
            var e = new UpdateCommandUIEventArgs(Id) { Enabled = DefaultEnabled, Checked = DefaultChecked, Visible = Visible };
            Logger.RunEach(UpdateCommandUI, this, e); // a handler that throws keeps what it had set
            UIEnvironment.RaiseUpdateCommandUI(this, e);
            _enabled = e.Enabled;
            _checked = e.Checked;
            Visible = e.Visible;
            return e;
        }

        /// <summary>Clicks the button: the host's executing/executed events around the button's own handlers.</summary>
        public void Execute()
        {
            var executing = new ExecutingCommandEventArgs(this);
            UIEnvironment.RaiseExecutingCommand(this, executing);
            if (executing.Cancel)
                return;
            ExecuteCommand?.Invoke(this, new ExecuteCommandEventArgs(Id));
            UIEnvironment.RaiseExecutedCommand(this, new ExecutedCommandEventArgs(this));
        }
    }
}
