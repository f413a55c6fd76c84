namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    partial class ucInsertProcessInstPanelHost
    {
        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.m_Host = new System.Windows.Forms.Integration.ElementHost();
            this.m_Create = new System.Windows.Forms.Button();
            this.m_Close = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_Host
            // 
            this.m_Host.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_Host.Location = new System.Drawing.Point(0, 0);
            this.m_Host.Name = "m_Host";
            this.m_Host.Size = new System.Drawing.Size(300, 420);
            // 
            // m_Create
            // 
            this.m_Create.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_Create.Enabled = false;
            this.m_Create.Location = new System.Drawing.Point(140, 426);
            this.m_Create.Name = "m_Create";
            this.m_Create.Size = new System.Drawing.Size(75, 23);
            this.m_Create.Text = ResManager.GetString("CREATE");
            this.m_Create.Click += new System.EventHandler(this.m_Create_Click);
            // 
            // m_Close
            // 
            this.m_Close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_Close.Location = new System.Drawing.Point(221, 426);
            this.m_Close.Name = "m_Close";
            this.m_Close.Size = new System.Drawing.Size(75, 23);
            this.m_Close.Text = ResManager.GetString("BTN_CLOSE");
            this.m_Close.Click += new System.EventHandler(this.m_Close_Click);
            // 
            // ucInsertProcessInstPanelHost
            // 
            this.Controls.Add(this.m_Host);
            this.Controls.Add(this.m_Create);
            this.Controls.Add(this.m_Close);
            this.Name = "ucInsertProcessInstPanelHost";
            this.Size = new System.Drawing.Size(300, 456);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Integration.ElementHost m_Host;
        private System.Windows.Forms.Button m_Create;
        private System.Windows.Forms.Button m_Close;
    }
}
