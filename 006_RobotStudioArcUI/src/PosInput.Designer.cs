namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    partial class PosInput
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PosInput));
            this.m_LabelTriangle = new System.Windows.Forms.Label();
            this.imList = new System.Windows.Forms.ImageList(this.components);
            this.m_Modify = new System.Windows.Forms.Button();
            this.m_LabelText = new System.Windows.Forms.Label();
            this.m_xv = new System.Windows.Forms.Label();
            this.m_yv = new System.Windows.Forms.Label();
            this.m_zv = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_LabelTriangle
            // 
            this.m_LabelTriangle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_LabelTriangle.ImageIndex = 0;
            this.m_LabelTriangle.ImageList = this.imList;
            this.m_LabelTriangle.Location = new System.Drawing.Point(224, 25);
            this.m_LabelTriangle.Name = "m_LabelTriangle";
            this.m_LabelTriangle.Size = new System.Drawing.Size(16, 16);
            this.m_LabelTriangle.TabIndex = 1;
            this.m_LabelTriangle.Click += new System.EventHandler(this.m_LabelTriangle_Click);
            // 
            // imList
            // 
            this.imList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imList.ImageStream")));
            this.imList.TransparentColor = System.Drawing.Color.Transparent;
            this.imList.Images.SetKeyName(0, "");
            this.imList.Images.SetKeyName(1, "");
            // 
            // m_Modify
            // 
            this.m_Modify.AutoSize = true;
            this.m_Modify.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_Modify.Location = new System.Drawing.Point(3, 25);
            this.m_Modify.Name = "m_Modify";
            this.m_Modify.Size = new System.Drawing.Size(48, 23);
            this.m_Modify.TabIndex = 2;
            this.m_Modify.Text = "Modify";
            this.m_Modify.UseVisualStyleBackColor = true;
            this.m_Modify.Click += new System.EventHandler(this.m_Modify_Click);
            // 
            // m_LabelText
            // 
            this.m_LabelText.AutoSize = true;
            this.m_LabelText.Location = new System.Drawing.Point(0, 0);
            this.m_LabelText.Name = "m_LabelText";
            this.m_LabelText.Size = new System.Drawing.Size(54, 13);
            this.m_LabelText.TabIndex = 3;
            this.m_LabelText.Text = "LabelText";
            // 
            // m_xv
            // 
            this.m_xv.BackColor = System.Drawing.SystemColors.Window;
            this.m_xv.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_xv.Location = new System.Drawing.Point(57, 28);
            this.m_xv.Name = "m_xv";
            this.m_xv.Size = new System.Drawing.Size(38, 20);
            this.m_xv.TabIndex = 4;
            this.m_xv.Text = "0.00";
            this.m_xv.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_yv
            // 
            this.m_yv.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_yv.BackColor = System.Drawing.SystemColors.Window;
            this.m_yv.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_yv.Location = new System.Drawing.Point(101, 28);
            this.m_yv.Name = "m_yv";
            this.m_yv.Size = new System.Drawing.Size(38, 20);
            this.m_yv.TabIndex = 5;
            this.m_yv.Text = "0.00";
            this.m_yv.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_zv
            // 
            this.m_zv.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_zv.BackColor = System.Drawing.SystemColors.Window;
            this.m_zv.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_zv.Location = new System.Drawing.Point(145, 28);
            this.m_zv.Name = "m_zv";
            this.m_zv.Size = new System.Drawing.Size(38, 20);
            this.m_zv.TabIndex = 6;
            this.m_zv.Text = "0.00";
            this.m_zv.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PosInput
            // 
            this.Controls.Add(this.m_zv);
            this.Controls.Add(this.m_yv);
            this.Controls.Add(this.m_xv);
            this.Controls.Add(this.m_LabelText);
            this.Controls.Add(this.m_Modify);
            this.Controls.Add(this.m_LabelTriangle);
            this.Name = "PosInput";
            this.Size = new System.Drawing.Size(240, 53);
            this.Load += new System.EventHandler(this.PosInput_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button m_Modify;
        private System.Windows.Forms.Label m_LabelText;
        private System.Windows.Forms.Label m_xv;
        private System.Windows.Forms.Label m_yv;
        private System.Windows.Forms.Label m_zv;
        private System.Windows.Forms.Label m_LabelTriangle;
        private System.Windows.Forms.ImageList imList;
    }
}
