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
            foreach (System.Windows.Forms.Control control in browser.Controls)
            {
                if (control is System.Windows.Forms.Integration.ElementHost)
                {
                    control.Visible = show;
                }
            }
        }
    }
}
