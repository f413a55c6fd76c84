namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    /// <summary>
    /// Helpers of the path browser's view.
    /// </summary>
    internal static class TreeViewHelper
    {
        /// <summary>
        /// Shows or hides the path browser's tool bar (the Target/Instruction switch) while another browser is shown.
        /// </summary>
        internal static void ShowToolBar(bool show)
        {
            UCWPFPathBrowser browser = UIManager.Instance.PowerPacPathBrowser;
            if (browser == null)
            {
                return;
            }
            ShowToolBar(browser.Controls, show);
        }

        /// <summary>
        /// The element hosts anywhere below the controls, except inside the host of the tree itself.
        /// </summary>
        private static void ShowToolBar(System.Windows.Forms.Control.ControlCollection controls, bool show)
        {
            foreach (System.Windows.Forms.Control control in controls)
            {
                if (control is System.Windows.Forms.Integration.ElementHost)
                {
                    control.Visible = show;
                }
                else if (!(control is UCTreeHost))
                {
                    ShowToolBar(control.Controls, show);
                }
            }
        }
    }
}
