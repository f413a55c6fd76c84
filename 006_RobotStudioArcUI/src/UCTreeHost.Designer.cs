namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    partial class UCTreeHost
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
            // UCTreeHost
            // 
            this.Controls.Add(this.elementHost1);
            this.Name = "UCTreeHost";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Integration.ElementHost elementHost1;
    }
}
