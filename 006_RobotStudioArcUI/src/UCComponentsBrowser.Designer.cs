namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    partial class UCComponentsBrowser
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbComponentsBrowser = new System.Windows.Forms.GroupBox();
            this.componentsTreeView = new DRAVEVIO.Robotics.RobotStudioArc.UI.UCWorkpieceTreeHost();
            this.gbComponentsBrowser.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbComponentsBrowser
            // 
            this.gbComponentsBrowser.Controls.Add(this.componentsTreeView);
            this.gbComponentsBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbComponentsBrowser.Location = new System.Drawing.Point(0, 0);
            this.gbComponentsBrowser.Name = "gbComponentsBrowser";
            this.gbComponentsBrowser.Size = new System.Drawing.Size(348, 683);
            this.gbComponentsBrowser.TabIndex = 0;
            this.gbComponentsBrowser.TabStop = false;
            // 
            // componentsTreeView
            // 
            this.componentsTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.componentsTreeView.Location = new System.Drawing.Point(3, 19);
            this.componentsTreeView.Name = "componentsTreeView";
            this.componentsTreeView.Size = new System.Drawing.Size(342, 661);
            this.componentsTreeView.TabIndex = 0;
            // 
            // UCComponentsBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbComponentsBrowser);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "UCComponentsBrowser";
            this.Size = new System.Drawing.Size(348, 683);
            this.gbComponentsBrowser.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbComponentsBrowser;
        private UCWorkpieceTreeHost componentsTreeView;
    }
}
