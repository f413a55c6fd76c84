// Stand-in for the RobotStudio host: the host's user interface (ribbon tabs, windows, commands, context menus, events).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public static partial class UIEnvironment
    {
        private static readonly Dictionary<Type, CommandBarContextPopup> ContextMenus = new Dictionary<Type, CommandBarContextPopup>();
        private static RibbonTab _activeRibbonTab;

        static UIEnvironment()
        {
            HostCommands.Register();
            Application.Idle += (s, e) => Logger.RunEach(Idle, null, EventArgs.Empty);
        }

        /// <summary>True once the host's own commands are registered.</summary>
        internal static bool Started => CommandBarControls.Count > 0;

        public static RibbonTabCollection RibbonTabs { get; } = new RibbonTabCollection();
        public static WindowCollection Windows { get; } = new WindowCollection();

        /// <summary>The host's command list: adding a control registers it by id.</summary>
        public static CommandBarControlCollection CommandBarControls { get; } = new CommandBarControlCollection();

        public static CommandBarPopup QuickAccessToolBar { get; } = new CommandBarPopup();
        public static StatusBar StatusBar { get; } = new StatusBar();
        public static VisualStyle VisualStyle { get; } = new VisualStyle();
        public static IWin32Window MainWindow { get; } = new MainWindowHandle();

        public static RibbonTab ActiveRibbonTab
        {
            get => _activeRibbonTab;
            set
            {
                if (_activeRibbonTab == value)
                    return;
                _activeRibbonTab = value;
                ActiveRibbonTabChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static RibbonTab ActiveNonContextualRibbonTab => ActiveRibbonTab;

        public static event EventHandler ActiveRibbonTabChanged;
        public static event EventHandler Idle;
        public static event ExecutingCommandEventHandler ExecutingCommand;
        public static event ExecutedCommandEventHandler ExecutedCommand;
        public static event UpdateCommandUIEventHandler UpdateCommandUI;

        /// <summary>The host's context menu for a type of object (created on first use).</summary>
        public static CommandBarContextPopup GetContextMenu(object objectType)
        {
            Type type = objectType as Type ?? objectType.GetType();
            if (!ContextMenus.TryGetValue(type, out var popup))
            {
                popup = new CommandBarContextPopup();
                foreach (string id in HostCommands.ContextMenuIds(type))
                    popup.Controls.Add(CommandBarControl.FromID(id));
                ContextMenus[type] = popup;
            }
            return popup;
        }

        public static void ShowContextMenu(object[] objects, int x, int y)
        {
        }

        public static void ShowNotificationArea(Image image, string text, EventHandler clicked, string id)
            => ShowNotificationArea(image, text, clicked, id, null);

        public static void ShowNotificationArea(Image image, string text, EventHandler clicked, string id, Window window)
        {
        }

        public static void HideNotificationArea()
        {
        }

        internal static void RaiseExecutingCommand(object sender, ExecutingCommandEventArgs e) => Logger.RunEach(ExecutingCommand, sender, e);
        internal static void RaiseExecutedCommand(object sender, ExecutedCommandEventArgs e) => Logger.RunEach(ExecutedCommand, sender, e);
        internal static void RaiseUpdateCommandUI(object sender, UpdateCommandUIEventArgs e) => Logger.RunEach(UpdateCommandUI, sender, e);

        private sealed class MainWindowHandle : IWin32Window
        {
            // There is no native main window here, so its handle is none.
            public IntPtr Handle => IntPtr.Zero;
        }
    }
}
