namespace DRAVEVIO.Robotics.RobotStudioArc.Online
{
    partial class UcRcInterfacePaneHost
    {
        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Name = "elementHost1";
            // 
            // UcRcInterfacePaneHost
            // 
            this.Controls.Add(this.elementHost1);
            this.Name = "UcRcInterfacePaneHost";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Integration.ElementHost elementHost1;
    }
}
