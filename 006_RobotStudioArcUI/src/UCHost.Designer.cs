namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    partial class UCHost
    {
        private System.Windows.Forms.Integration.ElementHost elementHost1;

        #region Windows Form Designer generated code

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
            // UCHost
            //
            this.AutoScroll = true;
            this.Controls.Add(this.elementHost1);
            this.Name = "UCHost";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
