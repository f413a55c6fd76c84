using DRAVEVIO.Robotics.PowerPacComponents.TreeView;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.ProgrammingBrowser.MultiMoveProgrammingBrowser
{
    public partial class UCMultiMoveHost : Common.UCBase
    {
        private System.Windows.Controls.UserControl ChildControl;
        private ProgramBrowser progBrowser;

        public UCMultiMoveHost(System.Windows.Controls.UserControl childControl, string caption, System.Windows.Size preferredSize, ProgramBrowser programBrowser, bool blockResize = false)
        {
            this.InitializeComponent();
            this.progBrowser = programBrowser;
            this.elementHost1.Child = childControl;
            this.ChildControl = childControl;
            this.ChildControl.MouseDown += this.ChildControl_MouseDown;

            // set the preferred size
            this.Size = new System.Drawing.Size((int)preferredSize.Width, (int)preferredSize.Height);

            // if not adjustable, set the maximum and minimum size to the preferred size
            if (blockResize)
            {
                this.MinimumSize = new System.Drawing.Size((int)preferredSize.Width, (int)preferredSize.Height);
                this.MaximumSize = new System.Drawing.Size((int)preferredSize.Width, (int)preferredSize.Height);
            }

            // use the common background colour
            this.BackColor = Common.UIHelper.GetBackGroundColor();
            this.ControlHeaderText = caption;
        }
        private void ChildControl_MouseDown(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UIManager.Instance.RefreshProjectBrowser();
            Selection.SelectedObjects.Clear();
            GenericTreeViewModel.MultiSelectedElements.Clear();           
        }
        public override void DeactivateControl()
        {
            BtnClose_Click();
            this.ChildControl.MouseDown -= this.ChildControl_MouseDown;
            progBrowser.UnsubscribeSelectionEvents();
            MultiMoveBrowserViewModel.SelectedTaskNodes.Clear();
            Selection.SelectedObjects.Clear();
            CommandBarContextPopup commandBar = UIEnvironment.GetContextMenu(typeof(RsTask));
            EnableMultipaneOptionForMotionTask(commandBar);
        }

        private void EnableMultipaneOptionForMotionTask(CommandBarContextPopup commandBar)
        {
            try
            {
                if (commandBar != null)
                {
                    var commandBarButton = commandBar.Controls.OfType<CommandBarButton>().ToList();
                    if (commandBarButton.Count > 0)
                    {
                        foreach (var item in commandBarButton.Cast<CommandBarButton>().Where(button => button.Id.Equals("MultiPane")))
                        {
                            item.DefaultEnabled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.OutputLog(LogMessageSeverity.Error, ex.Message);
            }
        }

        private void BtnClose_Click()
        {
            UIManager.Instance.CloseLeftNewTWControl();
            if (UIManager.Instance.PowerPacPathBrowser != null)
            {
                UIManager.Instance.EnableBrowserWindow();
                UIManager.Instance.PowerPacPathBrowser.browserToolWindow.ActiveTab = true;
            }
        }
    }
}
